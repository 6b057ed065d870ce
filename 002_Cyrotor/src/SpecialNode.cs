/*
 * A galaxy node whose visibility definition is a SpecialNodeDefinition. It adds a saved name and
 * fills interpreter contexts with its category and the active player's exploration state. It moves
 * the definition's simulation descriptors onto whichever colonized star system currently
 * influences it. It raises events when that influence passes between empires and when an empire
 * discovers or reveals it. Encounter data is extended with the definition's entities and global
 * effects, and arena-selection keys and context values are derived from the definition's name.
 */
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using StaticString = Cyrotor.StaticString;

public class SpecialNode : GameNode
{
	/// <summary>
	/// Registered as NodeType in the arena-selection context.
	/// </summary>
	private static StaticString nodeType = "SpecialNode";

	/// <summary>
	/// Null when the base definition is not a SpecialNodeDefinition.
	/// </summary>
	public SpecialNodeDefinition SpecialNodeDefinition
	{
		get
		{
			return NodeVisibilityConditionsDefinition as SpecialNodeDefinition;
		}
	}

	public override StaticString Name { get; set; }

	public SpecialNode(GameEntityGUID guid, NodePosition nodePosition, Vector3 galaxyPosition, float orbitRadius, StaticString name, SpecialNodeDefinition definition, Constellation constellation)
		: base(guid, nodePosition, galaxyPosition, orbitRadius, definition, constellation)
	{
		Name = name;
	}

	/// <summary>
	/// Used when deserializing; SerializeVisibilityCondition restores the definition.
	/// </summary>
	protected SpecialNode()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Name is written after the base elements, and reading must follow the same order.
		Name = serializer.SerializeElement("Name", Name);
	}

	public override bool TryResolve(out string mappingName)
	{
		mappingName = "ClassSpecialNode";
		return true;
	}

	public override bool TryResolve(out InterpreterContext context)
	{
		context = new InterpreterContext();
		context.Register("GUID", GUID);
		// Strips the prefix from the category, e.g. "CategorySpecialNodeX" registers "X" as both
		// Category and Type; the assertion requires that prefix.
		string mask = "CategorySpecialNode";
		string elementName = (string)SpecialNodeDefinition.Category;
		Game.Assert(elementName.StartsWith(mask), "'{0}' doesn't start with '{1}'", elementName, mask);
		elementName = elementName.Remove(0, mask.Length);
		context.Register("Category", elementName);
		context.Register("Type", elementName);
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		Game.AssertNotNull(playerControllerRepositoryService);
		Game.AssertNotNull(playerControllerRepositoryService.ActivePlayerController);
		// The active player's empire is cast to MajorEmpire, so the active player must control a
		// MajorEmpire.
		context.Register("ExplorationState", Exploration[(MajorEmpire)playerControllerRepositoryService.ActivePlayerController.Empire]);
		return true;
	}

	protected override void SerializeVisibilityCondition(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Saved as a database reference; the read element replaces the node's visibility
		// definition and must be a SpecialNodeDefinition.
		DatabaseElementSerializer<SpecialNodeDefinition> serializable = new DatabaseElementSerializer<SpecialNodeDefinition>(SpecialNodeDefinition, Databases.GetDatabase<SpecialNodeDefinition>());
		serializable = serializer.SerializeElement("Definition", serializable);
		NodeVisibilityConditionsDefinition = serializable.Element;
		Game.AssertNotNull(SpecialNodeDefinition);
	}

	public override void SetSystemWhichInfluences(ColonizedStarSystem systemWhichInfluences)
	{
		// Events fire only when the influencing empire changes. Lost goes to the previous empire,
		// if any. Owned goes to the new one only when the new system's GUID also differs from
		// systemWhichInfluencesGUID.
		Empire previousEmpire = ((SystemWhichInfluences != null) ? SystemWhichInfluences.Empire : null);
		Empire newEmpire = ((systemWhichInfluences != null) ? systemWhichInfluences.Empire : null);
		if (previousEmpire != newEmpire)
		{
			if (previousEmpire != null)
			{
				IEventService eventService = Services.GetService<IEventService>();
				Game.AssertNotNull(eventService);
				eventService.Notify(new EventSpecialNodeLost(previousEmpire, newEmpire, this));
			}
			if (newEmpire != null && systemWhichInfluences.GUID != systemWhichInfluencesGUID)
			{
				IEventService eventService = Services.GetService<IEventService>();
				Game.AssertNotNull(eventService);
				eventService.Notify(new EventSpecialNodeOwned(newEmpire, previousEmpire, this));
			}
		}
		// Descriptors come off the old system before the base swaps systems and go onto the new
		// one after, so the same system gets them removed and added again.
		if (SystemWhichInfluences != null && SpecialNodeDefinition.SimulationDescriptors != null)
		{
			for (int i = 0; i < SpecialNodeDefinition.SimulationDescriptors.Length; i++)
			{
				SystemWhichInfluences.RemoveDescriptor(SpecialNodeDefinition.SimulationDescriptors[i]);
			}
			SystemWhichInfluences.Refresh();
		}
		base.SetSystemWhichInfluences(systemWhichInfluences);
		if (SystemWhichInfluences != null && SpecialNodeDefinition.SimulationDescriptors != null)
		{
			for (int j = 0; j < SpecialNodeDefinition.SimulationDescriptors.Length; j++)
			{
				SystemWhichInfluences.AddDescriptor(SpecialNodeDefinition.SimulationDescriptors[j]);
			}
			SystemWhichInfluences.Refresh();
		}
	}

	/// <summary>
	/// Yields the base node's entries first, then the definition's; the global-effect method below
	/// follows the same order.
	/// </summary>
	public override IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
	{
		foreach (EncounterEntityDefinition item in base.GetEncounterEntities())
		{
			yield return item;
		}
		foreach (EncounterEntityDefinition item in SpecialNodeDefinition.GetEncounterEntities())
		{
			yield return item;
		}
	}

	public override IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
	{
		foreach (SimulationDescriptor item in base.GetEncounterGlobalEffectDescriptors())
		{
			yield return item;
		}
		foreach (SimulationDescriptor item in SpecialNodeDefinition.GetEncounterGlobalEffectDescriptors())
		{
			yield return item;
		}
	}

	protected override void InitEncounterArenaSelectionVariationMaxRegistryKey()
	{
		if (SpecialNodeDefinition != null)
		{
			// A per-definition key (path, definition name, suffix) is kept only when the registry
			// holds a value for it; otherwise the shared special-node key is used.
			encounterArenaBackgroundVariationMaxRegistryKey = string.Format("{0}{1}{2}", ArenaBackgroundVariationMaxPath, SpecialNodeDefinition.Name, ArenaBackgroundVariationMaxSuffix);
			int value = 0;
			if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue(encounterArenaBackgroundVariationMaxRegistryKey, out value))
			{
				return;
			}
		}
		encounterArenaBackgroundVariationMaxRegistryKey = SpecialNodeArenaBackgroundVariationMaxKey;
	}

	protected override void InitEncounterArenaSelectionPrerequisiteContext()
	{
		encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("NodeType", nodeType);
		if (SpecialNodeDefinition != null)
		{
			// E.g. a definition named "SpecialNodeX" registers "X" as SpecialType; without a
			// definition SpecialType is empty.
			string mask = "SpecialNode";
			string elementName = (string)SpecialNodeDefinition.Name;
			Game.Assert(elementName.StartsWith(mask), "'{0}' doesn't start with '{1}'", elementName, mask);
			elementName = elementName.Remove(0, mask.Length);
			encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("SpecialType", elementName);
		}
		else
		{
			encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("SpecialType", string.Empty);
		}
		// Formatted with two digits, e.g. variation 3 becomes "03".
		encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("Variation", encounterArenaSelectionVariation.ToString("D2"));
	}

	protected override void NotifyDiscovery(Empire empire, EntityExploration.State previousState)
	{
		// Discovered is notified on every call; Revealed only when the state moves from below
		// Visited to Visited or beyond.
		base.NotifyDiscovery(empire, previousState);
		IEventService eventService = Services.GetService<IEventService>();
		eventService.Notify(new EventSpecialNodeDiscovered(empire, this, previousState));
		if (previousState < EntityExploration.State.Visited && Exploration.GetState(empire) >= EntityExploration.State.Visited)
		{
			eventService.Notify(new EventSpecialNodeRevealed(empire, this));
		}
	}
}
