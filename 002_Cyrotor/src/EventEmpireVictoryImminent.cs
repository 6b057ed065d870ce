/*
 * Carries an empire and a victory condition; the base receives only the condition's definition,
 * while the empire and the live condition object are kept here.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpireVictoryImminent : EventOnVictoryCondition
{
	#region Constructors and Destructor
	/// <summary>
	/// A null victoryCondition throws NullReferenceException when its Definition is read for the
	/// base call, before the body runs.
	/// </summary>
	public EventEmpireVictoryImminent
		(Empire empire, VictoryCondition victoryCondition)
		: base
		(victoryCondition.Definition)
	{
		this.Empire = empire;
		this.VictoryCondition = victoryCondition;
	}
	#endregion

	#region public Property

	/// <summary>
	/// Unlike VictoryCondition, this has a public setter, so it can be reassigned after
	/// construction.
	/// </summary>
	public Empire Empire { get; set; }

	public VictoryCondition VictoryCondition { get; private set; }

	#endregion

}
