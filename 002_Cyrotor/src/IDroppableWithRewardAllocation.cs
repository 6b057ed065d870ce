/// <summary>
/// Allocates a reward to an empire, with extra untyped parameters.
/// </summary>
public interface IDroppableWithRewardAllocation
{
	void AllocateRewardTo(Empire empire, params object[] parameters);
}
