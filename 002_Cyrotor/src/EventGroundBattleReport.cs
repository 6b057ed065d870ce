/*
 * Ground battle report for one empire, holding the battle and the war exhaust trend difference.
 * The battle is given to the base and also kept here.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventGroundBattleReport : EmpireEvent
{
	#region Constructors and Destructor

	public EventGroundBattleReport(Empire empire, GroundBattle groundBattle, float warExhaustTrendDifference)
		: base(empire, groundBattle)
	{
		this.GroundBattle = groundBattle;
		this.WarExhaustTrendDifference = warExhaustTrendDifference;
	}
	#endregion

	#region Public Properties

	public GroundBattle GroundBattle { get; private set; }

	public float WarExhaustTrendDifference { get; private set; }
	#endregion

}
