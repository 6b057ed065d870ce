/*
 * Tracks eternal star-system improvements in lists keyed by star-system node GUID, saved with the
 * game under the element name "ImmortalsByStarSystem". Registration and unregistration accept only
 * improvements whose Context is a ColonizedStarSystem and key them by that system's node; other
 * improvements are logged and ignored. The query methods read the same lists, either by
 * enumerating them or by scanning for one definition name.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

public class EternalImprovementManager : GameAncillary, IEternalImprovementManagementService, IService
{
	/// <summary>
	/// A node's list is created on its first registration and is never removed, even after
	/// unregistration empties it.
	/// </summary>
	private Dictionary<GameEntityGUID, List<StarSystemImprovement>> eternalImprovementByStarSystem = new Dictionary<GameEntityGUID, List<StarSystemImprovement>>();

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The result is assigned back, so on load the deserialized dictionary replaces the current
		// one.
		this.eternalImprovementByStarSystem = serializer.SerializeElement<GameEntityGUID, List<StarSystemImprovement>>("ImmortalsByStarSystem", this.eternalImprovementByStarSystem);
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IEternalImprovementManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		// The service is removed before the base unbinds, the reverse of the order used in
		// BindServices.
		serviceContainer.RemoveService<IEternalImprovementManagementService>();
		base.UnbindServices(serviceContainer);
	}

	public void RegisterEternalImprovement(StarSystemImprovement eternalImprovement)
	{
		List<StarSystemImprovement> eternalImprovementList = null;
		ColonizedStarSystem colonizedSystem = eternalImprovement.Context as ColonizedStarSystem;
		if (colonizedSystem != null)
		{
			StarSystemNode node = colonizedSystem.Node;
			if (!this.eternalImprovementByStarSystem.TryGetValue(node.GUID, out eternalImprovementList))
			{
				eternalImprovementList = new List<StarSystemImprovement>();
				this.eternalImprovementByStarSystem.Add(node.GUID, eternalImprovementList);
			}
			eternalImprovementList.Add(eternalImprovement);
			return;
		}
		// Reached only when Context is not a ColonizedStarSystem; the improvement is not stored.
		Game.LogWarning("Ignoring Eternal registering. Invalid Context. Expected ColonizedStarSystem. Got a {0}", new object[]
		{
			eternalImprovement.Context.GetType()
		});
	}

	public void UnregisterEternalImprovement(StarSystemImprovement eternalImprovement)
	{
		List<StarSystemImprovement> eternalImprovementList = null;
		ColonizedStarSystem colonizedSystem = eternalImprovement.Context as ColonizedStarSystem;
		if (colonizedSystem != null)
		{
			StarSystemNode node = colonizedSystem.Node;
			if (this.eternalImprovementByStarSystem.TryGetValue(node.GUID, out eternalImprovementList))
			{
				for (int index = 0; index < eternalImprovementList.Count; index++)
				{
					// Matches by Name, not by reference, and removes only the first match, so if
					// one system has two improvements with the same name, one call removes one of
					// them.
					if (eternalImprovementList[index].Name == eternalImprovement.Name)
					{
						eternalImprovementList.RemoveAt(index);
						return;
					}
				}
			}
		}
		// Reached both when no matching name was found and when the context is not a
		// ColonizedStarSystem.
		Game.LogWarning("Ignoring {0} unregistration (could not be found or invalid context)", new object[]
		{
			eternalImprovement
		});
	}

	/// <summary>
	/// An iterator, so the lookup runs on the first MoveNext, not when the method is called; a
	/// system with no entry yields an empty sequence.
	/// </summary>
	public IEnumerable<StarSystemImprovement> GetEternalImprovements(ColonizedStarSystem starSystemNode)
	{
		StarSystemNode node = starSystemNode.Node;
		List<StarSystemImprovement> improvementList = null;
		if (this.eternalImprovementByStarSystem.TryGetValue(node.GUID, out improvementList))
		{
			int index = 0;
			while (index < improvementList.Count)
			{
				yield return improvementList[index];
				index++;
			}
		}
		yield break;
	}

	/// <summary>
	/// Returns true only if some eternal improvement registered on this node has the definition
	/// name "StarSystemImprovementWonder3"; an unknown node gives false.
	/// </summary>
	public bool IsMarketplaceBuiltOnSystem(StarSystemNode systemNode)
	{
		List<StarSystemImprovement> improvements = null;
		if (this.eternalImprovementByStarSystem.TryGetValue(systemNode.GUID, out improvements) == false) return false;

		for (int i = 0; i < improvements.Count; i++)
		{
			if (improvements[i].StarSystemImprovementDefinition.Name == "StarSystemImprovementWonder3") return true;
		}

		return false;
	}

	protected override void Releasing()
	{
		// Clears all per-system lists after the base release.
		base.Releasing();
		this.eternalImprovementByStarSystem.Clear();
	}
}
