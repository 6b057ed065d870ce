/*
 * Empire event reporting an alliance's destruction, with the GUID of the empire that caused it and
 * a copy of the member GUIDs.
 */
using System.Collections.Generic;

using Cyrotor.Unity.Event;

public class EventAllianceDestroyed : EmpireEvent
  {
    public EventAllianceDestroyed(Empire empire, Alliance alliance, Empire empireWhoCausedDestruction) : base(empire)
    {
			this.Alliance = alliance;
      // The causing empire must not be null; its GUID is stored as a ulong, and members are
      // copied, not shared.
      this.EmpireWhoCausedDestructionGuid = (ulong) empireWhoCausedDestruction.GUID;
      this.AllianceEmpiresGuids = new List<ulong>(alliance.AllianceEmpiresGuids);
    }
    public Alliance Alliance { get; private set; }
    public List<ulong> AllianceEmpiresGuids { get; private set; }
    public ulong EmpireWhoCausedDestructionGuid { get; private set; }
  }
