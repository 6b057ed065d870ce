/// <summary>
/// Mutating side of a contract: option count, term changes and state.
/// </summary>
public interface IDiplomaticContractManagement
{
	void ChangeOptionCount(int count);
	void ApplyDiplomaticTermChange(DiplomaticTermChange diplomaticTermChange);
	void SetDiplomaticState(DiplomaticContractState destinationState);
}
