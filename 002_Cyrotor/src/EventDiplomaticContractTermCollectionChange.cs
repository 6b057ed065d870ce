/*
 * Event telling an empire that a diplomatic contract's collection of terms has changed; it carries
 * only the contract.
 */
using Cyrotor.Unity.Event;

public class EventDiplomaticContractTermCollectionChange : EmpireEvent
{
	public DiplomaticContract DiplomaticContract { get; private set; }

	public EventDiplomaticContractTermCollectionChange(Empire empire, DiplomaticContract diplomaticContract) : base(empire)
	{
		this.DiplomaticContract = diplomaticContract;
	}

	public override string ToString()
	{
		return string.Format("Contract#{0}: TermCollectionChange.", this.DiplomaticContract.GUID);
	}
}
