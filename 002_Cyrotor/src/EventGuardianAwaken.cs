/*
 * Colonized-planet event that names an awakener empire, besides the empire, system and planet
 * given to the base.
 */
using Cyrotor.Unity.Event;

public class EventGuardianAwaken : EventOnColonizedPlanet
{
	#region Constructors and Destructor

	public EventGuardianAwaken(Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet, Empire awakenerEmpire)
		: base(empire, colonizedStarSystem, colonizedPlanet)
	{
		this.AwakenerEmpire = awakenerEmpire;
	}

	#endregion


	public Empire AwakenerEmpire { get; private set; }

}
