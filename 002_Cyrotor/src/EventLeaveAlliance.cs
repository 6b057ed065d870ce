/*
 * Empire event reporting that an empire left an alliance; the member GUIDs are copied at
 * construction, so later membership changes do not alter the list.
 */
using System.Collections.Generic;

using Cyrotor.Unity.Event;

public class EventLeaveAlliance : EmpireEvent
  {
    public EventLeaveAlliance(Empire empire, Alliance alliance, Empire leavingEmpire) : base(empire)
    {
			this.Alliance = alliance;
			this.LeavingEmpire = leavingEmpire;
      this.AllianceEmpiresGuids = new List<ulong>(alliance.AllianceEmpiresGuids);
    }
    public Alliance Alliance { get; private set; }
    public List<ulong> AllianceEmpiresGuids { get; private set; }
    public Empire LeavingEmpire { get; private set; }
  }
