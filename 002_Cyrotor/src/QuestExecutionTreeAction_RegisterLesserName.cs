/*
 * Quest tree action that registers a lesser name for a set of entities. Targets come from two
 * optional inputs whose GUIDs are merged: Entities supplies game entities, and GUIDs supplies raw
 * ulong values cast to GameEntityGUID. Initialize binds each declared input to its quest variable
 * and fails only when a declared input is invalid. ApplyAction collects the GUIDs, reads the name
 * string, and posts one OrderRegisterLesserName through the player controller registered under the
 * id "server". It fails when the merged list is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class QuestExecutionTreeAction_RegisterLesserName : QuestExecutionTreeAction
{
	/// <summary>
	/// Optional. Both this input and GUIDs may be set, in which case their GUIDs are concatenated
	/// with no duplicate removal.
	/// </summary>
	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Entities")]
	public QuestInputArgument Entities { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_GUIDs")]
	[DefaultValue(null)]
	public QuestInputArgument GUIDs { get; set; }

	/// <summary>
	/// Initialize tolerates a missing Name, but ApplyAction reads it unconditionally, so a usable
	/// definition must declare it.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Name")]
	public QuestInputArgument Name { get; set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Entities = serializer.SerializeElement<QuestInputArgument>("Entities", this.Entities);
		this.GUIDs = serializer.SerializeElement<QuestInputArgument>("GUIDs", this.GUIDs);
		this.Name = serializer.SerializeElement<QuestInputArgument>("Name", this.Name);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.Entities != null)
		{
			this.Entities = new QuestInputArgument(this.Entities.VarName, context.RetrieveQuestVariableByName(this.Entities.VarName));
			if (!this.Entities.IsValid)
			{
				return false;
			}
		}
		if (this.GUIDs != null)
		{
			this.GUIDs = new QuestInputArgument(this.GUIDs.VarName, context.RetrieveQuestVariableByName(this.GUIDs.VarName));
			if (!this.GUIDs.IsValid)
			{
				return false;
			}
		}
		if (this.Name != null)
		{
			this.Name = new QuestInputArgument(this.Name.VarName, context.RetrieveQuestVariableByName(this.Name.VarName));
			if (!this.Name.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		// Accumulates GUIDs from both sources; its final count decides between posting the order
		// and failing.
		List<GameEntityGUID> entityGuids = new List<GameEntityGUID>();
		IEnumerable<IGameEntity> gameEntities = null;
		IEnumerable<ulong> guidValues = null;
		string lesserName = null;
		if (this.Entities != null)
		{
			if (!this.Entities.TryGetEnumerableValue<IGameEntity>(out gameEntities))
			{
				global::Quest.LogError("[Quests] in quest {0} a {1} node has an invalid entities variable {2}!", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType(),
					this.Entities.VarName
				});
				return QuestExecutionState.Failure;
			}
			// The Entities GUIDs go first, then the raw values. For example, two entities plus one
			// raw GUID give a three-element list in that order.
			entityGuids.AddRange(from entity in gameEntities
			select entity.GUID);
		}
		if (this.GUIDs != null)
		{
			if (!this.GUIDs.TryGetEnumerableValue<ulong>(out guidValues))
			{
				global::Quest.LogError("[Quests] in quest {0} a {1} node has an invalid guids variable {2}!", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType(),
					this.GUIDs.VarName
				});
				return QuestExecutionState.Failure;
			}
			entityGuids.AddRange(from guid in guidValues
			select (GameEntityGUID)guid);
		}
		// The name is read after both GUID sources, so an invalid Entities or GUIDs input fails
		// before the name is ever checked.
		if (!this.Name.TryGetValue<string>(out lesserName))
		{
			global::Quest.LogError("[Quests] in quest {0} a {1} node has an invalid name variable {2}!", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType(),
				this.Name.VarName
			});
			return QuestExecutionState.Failure;
		}
		// An empty list, whether because no input was declared or because the variables held no
		// values, logs an error and fails instead of posting.
		if (entityGuids.Count > 0)
		{
			GameEntityGUID[] entitiesGUID = entityGuids.ToArray();
			OrderRegisterLesserName order = new OrderRegisterLesserName(entitiesGUID, lesserName);
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
			Game.AssertNotNull(playerControllerRepositoryControl);
			PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
			Game.AssertNotNull(playerControllerById);
			playerControllerById.PostOrder(order);
			return QuestExecutionState.Success;
		}
		global::Quest.LogError("[Quests] in quest {0} a {1} node an empty GUID list!", new object[]
		{
			context.QuestDefinition.Name,
			base.GetType()
		});
		return QuestExecutionState.Failure;
	}
}
