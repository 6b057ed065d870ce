/*
 * Curiosity effect that reveals the curiosity's node and each neighbour returned by GetNeighbours
 * for the empire's wormhole technology and index. It runs on every side with no server check and
 * returns the neighbour reveal info for the node.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using System;

public class CuriosityEffectDefinition_RevealNeighbours : CuriosityEffectDefinition
{
	public CuriosityEffectDefinition_RevealNeighbours()
	{
	}

	public override CuriosityEffectInfo Apply(global::Empire empire, global::Curiosity curiosity, int applicationSeed, int effectIndex)
	{
		GameNode node = curiosity.GetNode();
		this.RevealNode(node, empire);
		foreach (GameNode gameNode in node.GetNeighbours(empire.HasWormholeTechnology, empire.Index))
		{
			this.RevealNode(gameNode, empire);
		}
		return new CuriosityEffectInfo_NeighboursRevealed(node);
	}

	/// <summary>
	/// Only raises levels: exploration goes up to Revealed and visibility up to Partial. For every
	/// system at the node that is not lost, an owner that is neither this empire nor a major empire
	/// is reported as seen, but only when the empire has a foreign affairs agency.
	/// </summary>
	private void RevealNode(GameNode gameNode, global::Empire empire)
	{
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		if (gameNode.Exploration.GetState(empire) < EntityExploration.State.Revealed)
		{
			gameNode.Exploration.SetState(empire, EntityExploration.State.Revealed);
		}
		if (gameNode.Visibility.GetLayer(empire) < EntityVisibility.Layer.Partial)
		{
			gameNode.Visibility.SetLayer(empire, EntityVisibility.Layer.Partial, false);
		}
		if (departmentOfForeignAffairs != null)
		{
			foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(gameNode.NodePosition))
			{
				if (colonizedStarSystem.State != global::StarSystemState.Lost)
				{
					global::Empire systemEmpire = colonizedStarSystem.Empire;
					if (!(systemEmpire == empire) && !(systemEmpire is MajorEmpire))
					{
						departmentOfForeignAffairs.OnEmpireSeen(systemEmpire, null);
					}
				}
			}
		}
	}
}
