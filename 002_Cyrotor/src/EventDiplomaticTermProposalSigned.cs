/*
 * Empire event carrying a signed diplomatic term proposal, whose text also serves as the event's
 * string form.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventDiplomaticTermProposalSigned : EmpireEvent
{
	public DiplomaticTermProposal DiplomaticTermProposal { get; set; }

	public EventDiplomaticTermProposalSigned(Empire empire, DiplomaticTermProposal diplomaticTerm)
		: base(empire)
	{
		DiplomaticTermProposal = diplomaticTerm;
	}

	public override string ToString()
	{
		// The text comes entirely from the proposal. The proposal must be non-null whenever
		// ToString is called, because its setter is public.
		return DiplomaticTermProposal.ToString();
	}
}
