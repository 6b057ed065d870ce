/*
 * Debug coroutines that change what an empire can see. RevealAll gives the empire's home system a
 * large extra vision range. RevealHomeSystems marks every home star system in the galaxy as
 * revealed to the empire. Each body runs in full on the first MoveNext, because calling an
 * iterator method does nothing by itself.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public static class _DebugExploration
{
	public static IEnumerator RevealAll(MajorEmpire empire)
	{
		Game.AssertNotNull(empire);
		_DebugExploration.AddVisionToHomeSystem(empire);
		yield break;
	}

	public static IEnumerator RevealHomeSystems(MajorEmpire empire)
	{
		Game.AssertNotNull(empire);
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (Game)gameService.Game;
		foreach (StarSystemNode starSystemNode in game.Galaxy.StarSystemNodes)
		{
			if (starSystemNode.IsHomeSystem)
			{
				starSystemNode.Exploration.SetState(empire, EntityExploration.State.Revealed);
			}
		}
		yield break;
	}

	private static void AddVisionToHomeSystem(Empire empire)
	{
		Game.AssertNotNull(empire);
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.HomeSystem;
		if (colonizedStarSystem != null)
		{
			// Sets the base value, recomputes the system's properties with Refresh, then flags its
			// vision as dirty.
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.AdditionalVisionRange, 1000f);
			colonizedStarSystem.Refresh(false);
			colonizedStarSystem.VisionDirty = true;
		}
		else
		{
			// An empire without a home system only gets a logged warning.
			Game.LogWarning("{0} has no home system.", new object[]
			{
				empire
			});
		}
	}
}
