/*
 * Empire event reporting that an empire joined an alliance, with the alliance and the joining
 * member's entry.
 */
using Cyrotor.Unity.Event;

public class EventEmpireJoinedAlliance : EmpireEvent
  {
    public EventEmpireJoinedAlliance(Empire empire, Alliance alliance, AllianceEmpire joiningAllianceEmpire) : base(empire)
    {
			this.Alliance = alliance;
      this.AllianceEmpire = joiningAllianceEmpire;
    }
    public Alliance Alliance { get; private set; }
    public AllianceEmpire AllianceEmpire { get; private set; }
  }
