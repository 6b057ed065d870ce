/*
 * Curiosity reward that reveals the curiosity's star system node and each neighbour reachable from
 * it. Neighbours come from GetNeighbours with the empire's wormhole technology and index, so the
 * set differs per empire. CanBePicked offers the reward only while some neighbour is still below
 * Revealed. Allocation raises exploration and visibility through RevealNode, which also lets the
 * empire meet non-major owners of systems there. The reward holds no data, so serialization does
 * nothing.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using System;
using System.IO;


public class CuriosityDroppableNeighboursReveal : Droppable, ICuriosityDroppable, IDroppableWithConstraint, IDroppableWithRewardAllocation
{
	public CuriosityDroppableNeighboursReveal()
	{
	}

	public bool Constrained
	{
		get { return true; }
	}

	public CuriosityEffectInfo GetCuriosityEffectInfo(Empire empire, StarSystemNode starSystemNode)
	{
		return new CuriosityEffectInfo_NeighboursRevealed(starSystemNode);
	}

	/// <summary>
	/// Runs on every side, with no server check. The parameter at index 0 must be a StarSystemNode;
	/// any other node type casts to null and fails the assert.
	/// </summary>
	void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
	{
		if (parameters.Length < 1)
		{
			Game.LogError("Cannot allocate reward without 1 parameter");
			return;
		}
		GameNode gameNode = parameters[0] as StarSystemNode;
		Game.AssertNotNull(gameNode);
		this.RevealNode(gameNode, empire);
		foreach (GameNode neighbour in gameNode.GetNeighbours(empire.HasWormholeTechnology, empire.Index))
		{
			this.RevealNode(neighbour, empire);
		}
	}

	/// <summary>
	/// Reads the node at index 1 and looks only at its neighbours, not at the node itself.
	/// </summary>
	bool IDroppableWithConstraint.CanBePicked(Empire empire, params object[] parameters)
	{
		if (parameters == null || parameters.Length < 2)
		{
			return false;
		}
		GameNode gameNode = parameters[1] as GameNode;
		if (gameNode == null)
		{
			return false;
		}
		foreach (GameNode neighbour in gameNode.GetNeighbours(empire.HasWormholeTechnology, empire.Index))
		{
			if (neighbour.Exploration.GetState(empire) < EntityExploration.State.Revealed)
			{
				return true;
			}
		}
		return false;
	}

	public override void Deserialize(BinaryReader reader)
	{
	}

	public override void Serialize(BinaryWriter writer)
	{
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
	}

	public override string ToGuiString()
	{
		return string.Empty;
	}

	/// <summary>
	/// Only raises levels: exploration goes up to Revealed and visibility up to Partial, and a
	/// higher level is never lowered. Then, for each system at the node that is not lost, an owner
	/// other than this empire that is not a major empire is reported as seen to foreign affairs.
	/// Without that agency, no owner is reported.
	/// </summary>
	private void RevealNode(GameNode gameNode, Empire empire)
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
					Empire ownerEmpire = colonizedStarSystem.Empire;
					if (!(ownerEmpire == empire) && !(ownerEmpire is MajorEmpire))
					{
						departmentOfForeignAffairs.OnEmpireSeen(ownerEmpire, null);
					}
				}
			}
		}
	}
}
