/*
 * Adds a definition's simulation descriptors to every fleet docked at a set of target nodes, and
 * keeps that up to date by listening to each node's docked-entities change event. A new effect
 * records its targets' GUIDs next to the live nodes. Serialization stores only the definition (as
 * a database reference), its own GUID and those target GUIDs. Load rebuilds Targets from the
 * entity repository. Apply and UnApply walk the non-null targets, changing fleet descriptors and
 * subscribing or unsubscribing the handler.
 */
using System;
using System.ComponentModel;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class NodeEffect : ISerializable, IGameEntity
{
	public NodeEffectDefinition Definition { get; set; }

	public GameNode[] Targets { get; private set; }

	public GameEntityGUID GUID { get; private set; }

	private GameEntityGUID[] TargetGUIDs { get; set; }

	public NodeEffect(GameEntityGUID gameEntityGUID, NodeEffectDefinition nodeEffectDefinition, GameNode[] targets)
	{
		// Preconditions: a definition and a non-empty target array; an effect with no targets is
		// rejected here.
		Game.AssertNotNull(nodeEffectDefinition);
		Game.AssertNotNull(targets);
		Game.Assert(targets.Length > 0);
		GUID = gameEntityGUID;
		Definition = nodeEffectDefinition;
		Targets = targets;
		// TargetGUIDs mirrors Targets index for index, because only the GUIDs are saved and Load
		// turns them back into nodes.
		TargetGUIDs = new GameEntityGUID[Targets.Length];
		for (int i = 0; i < Targets.Length; i++)
		{
			TargetGUIDs[i] = Targets[i].GUID;
		}
	}

	/// <summary>
	/// Used when deserializing; the fields are filled by SerializeElements and Targets afterwards
	/// by Load.
	/// </summary>
	protected NodeEffect()
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The definition is saved as a reference into the NodeEffectDefinition database, and on
		// reading the resolved element is assigned back.
		DatabaseElementSerializer<NodeEffectDefinition> serializable = new DatabaseElementSerializer<NodeEffectDefinition>(Definition, Databases.GetDatabase<NodeEffectDefinition>());
		Definition = (NodeEffectDefinition)serializer.SerializeElement("Definition", serializable);
		GUID = serializer.SerializeElement("GUID", GUID);
		TargetGUIDs = serializer.SerializeElement("TargetGUIDs", TargetGUIDs);
	}

	public void Load()
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		Game.AssertNotNull(TargetGUIDs);
		// A GUID that is not found leaves a null slot at its index, which Apply and UnApply skip.
		Targets = new GameNode[TargetGUIDs.Length];
		for (int i = 0; i < TargetGUIDs.Length; i++)
		{
			GameEntityGUID guid = TargetGUIDs[i];
			GameNode value;
			if (!gameEntityRepositoryService.TryGetValue<GameNode>(guid, out value))
			{
				Game.LogError("Could not find GameNode with GUID#{0} in repository", guid);
			}
			else
			{
				Targets[i] = value;
				// Subscribing here lets fleets that dock or leave after loading gain or lose the
				// descriptors.
				Targets[i].OnDockedEntitiesCollectionChanged += NodeEffect_OnDockedEntitiesCollectionChanged;
			}
		}
	}

	public void Apply()
	{
		for (int i = 0; i < Targets.Length; i++)
		{
			GameNode gameNode = Targets[i];
			if (gameNode != null)
			{
				ApplyOn(gameNode);
				gameNode.OnDockedEntitiesCollectionChanged += NodeEffect_OnDockedEntitiesCollectionChanged;
			}
		}
	}

	public void UnApply()
	{
		for (int i = 0; i < Targets.Length; i++)
		{
			GameNode gameNode = Targets[i];
			if (gameNode != null)
			{
				UnApplyOn(gameNode);
				gameNode.OnDockedEntitiesCollectionChanged -= NodeEffect_OnDockedEntitiesCollectionChanged;
			}
		}
	}

	/// <summary>
	/// Applies to each entity currently docked at the node; later arrivals are handled by the
	/// change-event handler.
	/// </summary>
	private void ApplyOn(GameNode node)
	{
		if (node != null)
		{
			for (int i = 0; i < node.DockedEntities.Count; i++)
			{
				ApplyOn(node.DockedEntities[i]);
			}
		}
	}

	private void UnApplyOn(GameNode node)
	{
		if (node != null)
		{
			for (int i = 0; i < node.DockedEntities.Count; i++)
			{
				UnApplyOn(node.DockedEntities[i]);
			}
		}
	}

	/// <summary>
	/// Adds each of the definition's descriptors to the fleet; UnApplyOn(Fleet) removes the same
	/// list.
	/// </summary>
	private void ApplyOn(Fleet fleet)
	{
		for (int i = 0; i < Definition.Descriptors.Length; i++)
		{
			fleet.AddDescriptor(Definition.Descriptors[i]);
		}
	}

	private void UnApplyOn(Fleet fleet)
	{
		for (int i = 0; i < Definition.Descriptors.Length; i++)
		{
			fleet.RemoveDescriptor(Definition.Descriptors[i]);
		}
	}

	/// <summary>
	/// Add applies the descriptors to the new element and Remove takes them off; Refresh and any
	/// other action throw NotSupportedException.
	/// </summary>
	private void NodeEffect_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case CollectionChangeAction.Add:
			ApplyOn(e.Element as Fleet);
			break;
		case CollectionChangeAction.Remove:
			UnApplyOn(e.Element as Fleet);
			break;
		case CollectionChangeAction.Refresh:
		default:
			throw new NotSupportedException();
		}
	}
}
