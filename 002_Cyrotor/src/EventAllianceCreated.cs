/*
 * Empire event reporting that an alliance was created, carrying that alliance.
 */
using Cyrotor.Unity.Event;

public class EventAllianceCreated : EmpireEvent
{
  public EventAllianceCreated(Empire empire, Alliance alliance) : base(empire)
  {
		this.Alliance = alliance;
  }
    public Alliance Alliance { get; private set; }
}
