/*
 * Event raised for an empire when a diplomatic contract changes state. It carries the contract and
 * the state it left, while ToString shows the contract's current state.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventDiplomaticContractStateChange : EmpireEvent
{
	public DiplomaticContract DiplomaticContract { get; private set; }

	public StaticString PreviousState { get; private set; }

	public EventDiplomaticContractStateChange(Empire empire, DiplomaticContract diplomaticContract, StaticString previousState)
		: base(empire)
	{
		this.DiplomaticContract = diplomaticContract;
		this.PreviousState = previousState;
	}

	public override string ToString()
	{
		return string.Format("Contract#{0}: {1}.", this.DiplomaticContract.GUID, this.DiplomaticContract.State);
	}
}
