/*
 * Quest action that grants experience to a set of fleets by posting an order through the server
 * player controller. Initialize binds the Fleets and Amount arguments to quest variables by name
 * and fails if either binding is invalid. ApplyAction then reads the fleets and the integer
 * amount, turns the fleets into GUIDs and sends them, with IncludeHeroShip, in one order.
 * GenerateActionDescription uses the generic localized description when a key is set and otherwise
 * builds a specific one from the same two arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeAction_AddExperienceToFleets : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleets")]
	public QuestInputArgument Fleets { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Amount")]
	public QuestInputArgument Amount { get; set; }

	/// <summary>
	/// Passed unchanged into the order; its effect is decided where the order is handled.
	/// </summary>
	[XmlAttribute(AttributeName = "IncludeHeroShip")]
	[DefaultValue(false)]
	public bool IncludeHeroShip { get; set; }

	public QuestExecutionTreeAction_AddExperienceToFleets()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.IncludeHeroShip = serializer.SerializeAttribute<bool>("IncludeHeroShip", this.IncludeHeroShip);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Fleets = serializer.SerializeElement<QuestInputArgument>("Fleets", this.Fleets);
		this.Amount = serializer.SerializeElement<QuestInputArgument>("Amount", this.Amount);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Arguments read from data carry only a variable name. Here they are replaced by arguments
		// bound to the quest variable of that name, so Initialize must run before ApplyAction or
		// GenerateActionDescription.
		this.Fleets = new QuestInputArgument(this.Fleets.VarName, context.RetrieveQuestVariableByName(this.Fleets.VarName));
		this.Amount = new QuestInputArgument(this.Amount.VarName, context.RetrieveQuestVariableByName(this.Amount.VarName));
		return this.Fleets.IsValid && this.Amount.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<Fleet> enumerable;
		if (!this.Fleets.TryGetEnumerableValue(out enumerable))
		{
			Quest.LogError("[Quests] in quest {0} a {1} node has an invalid fleets variable {2}!", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType(),
				this.Fleets.VarName
			});
			return QuestExecutionState.Failure;
		}
		int amount;
		if (!this.Amount.TryGetValue(out amount))
		{
			Quest.LogError("[Quests] in quest {0} a {1} node has an invalid amount variable {2}!", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType(),
				this.Amount.VarName
			});
			return QuestExecutionState.Failure;
		}
		// An empty fleet set is not rejected; the order is then posted with an empty GUID array.
		GameEntityGUID[] fleetGUIDs = (from fleet in enumerable
		select fleet.GUID).ToArray<GameEntityGUID>();
		OrderAddExperienceToFleets order_ = new OrderAddExperienceToFleets(fleetGUIDs, amount, this.IncludeHeroShip);
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
		Game.AssertNotNull(playerControllerRepositoryControl);
		// Orders go through the player controller with id "server". The action reports Success as
		// soon as the order is posted, without waiting for it to be applied.
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		Game.AssertNotNull(playerControllerById);
		playerControllerById.PostOrder(order_);
		return QuestExecutionState.Success;
	}

	public override QuestActionDescription GenerateActionDescription(IQuestContext context, bool isPreview)
	{
		QuestActionDescription questActionDescription = base.GenerateActionDescription(context, isPreview);
		// The specific description is built only when no localization key produced a generic one.
		// A null return here makes Execute log a warning instead of an entry.
		if (questActionDescription == null)
		{
			IEnumerable<IGameEntity> enumerable;
			int arg;
			if (!this.Amount.TryGetValue(out arg))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an amount !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return null;
			}
			if (!this.Fleets.TryGetEnumerableValue(out enumerable))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid fleets !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return null;
			}
			GameEntityGUID[] fleetGUIDs = (from entity in enumerable
			select entity.GUID).ToArray<GameEntityGUID>();
			questActionDescription = new QuestActionDescription_AddExperienceToFleets(isPreview, this.LocalizationKey, this.ContextLocalizationKey, arg, fleetGUIDs);
		}
		return questActionDescription;
	}
}
