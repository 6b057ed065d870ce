/*
 * Empire event for an alliance member changing state toward a target empire; the initiator is also
 * passed to the base event.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventAllianceStateChange : EmpireEvent
{
  public EventAllianceStateChange(Empire empire, Empire initiator, Empire target, Alliance alliance, StaticString stateName) : base(empire, initiator)
  {
		this.Initiator = initiator;
		this.Target = target;
		this.Alliance = alliance;
    this.StateName = stateName;
  }
    public Empire Initiator { get; private set; }
    public Empire Target { get; private set; }
    public Alliance Alliance { get; private set; }
    public StaticString StateName { get; private set; }
    /// <summary>
    /// The message names the initiator, alliance, state and target through their own string forms,
    /// and asks whether to follow or leave the alliance.
    /// </summary>
    public override string ToString()
    {
      return string.Format("#FF80FF#{0} of {1} changed state to '{2}' toward {3}.\nDo you want to follow or leave the alliance?#REVERT#", this.Initiator, this.Alliance, this.StateName, this.Target);
    }
}
