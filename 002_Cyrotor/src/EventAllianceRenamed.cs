/*
 * Empire event reporting an alliance rename, keeping both the alliance and the name it had before.
 */
using Cyrotor.Unity.Event;

public class EventAllianceRenamed : EmpireEvent
  {
    public EventAllianceRenamed(Empire empire, Alliance alliance, string oldAllianceName) : base(empire)
    {
			this.Alliance = alliance;
      this.OldAllianceName = oldAllianceName;
    }
    public Alliance Alliance { get; private set; }
    public string OldAllianceName { get; private set; }
  }
