/*
 * Gameplay unlock event with no extra data; its type alone tells it apart.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;


public class EventGameplayUnlockedHeroes : EventGameplayUnlocked
{
	#region Constructors and Destructor

	public EventGameplayUnlockedHeroes(Empire empire)
		: base(empire)
	{}
	#endregion
}
