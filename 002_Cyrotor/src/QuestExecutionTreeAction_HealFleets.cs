/*
 * Quest tree action that heals a set of fleets by a given amount and can also describe that action
 * for display. Initialize binds both Fleets and Amount to their quest variables and fails unless
 * both are valid. ApplyAction and GenerateActionDescription then read those bound values.
 * ApplyAction turns the fleets into an array of GUIDs and posts one OrderHealFleets through the
 * player controller registered under the id "server", rather than through a fleet's empire. The
 * IncludeHeroShip attribute is passed straight into the order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class QuestExecutionTreeAction_HealFleets : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleets")]
	public QuestInputArgument Fleets { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Amount")]
	public QuestInputArgument Amount { get; set; }

	/// <summary>
	/// Serialized as an attribute in SerializeAttributes, unlike the two inputs, which are
	/// serialized as elements.
	/// </summary>
	[XmlAttribute(AttributeName = "IncludeHeroShip")]
	[DefaultValue(false)]
	public bool IncludeHeroShip { get; set; }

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
		// Both arguments are dereferenced without a null check, so both elements must be present
		// in the definition.
		this.Fleets = new QuestInputArgument(this.Fleets.VarName, context.RetrieveQuestVariableByName(this.Fleets.VarName));
		this.Amount = new QuestInputArgument(this.Amount.VarName, context.RetrieveQuestVariableByName(this.Amount.VarName));
		return this.Fleets.IsValid && this.Amount.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<Fleet> value = null;
		int amount = 0;
		if (!this.Fleets.TryGetEnumerableValue<Fleet>(out value))
		{
			global::Quest.LogError("[Quests] in quest {0} a {1} node has an invalid fleets variable {2}!", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType(),
				this.Fleets.VarName
			});
			return QuestExecutionState.Failure;
		}
		// Amount must resolve to an int. For example, a variable holding 25 yields
		// OrderHealFleets(guids, 25, IncludeHeroShip).
		if (!this.Amount.TryGetValue<int>(out amount))
		{
			global::Quest.LogError("[Quests] in quest {0} a {1} node has an invalid amount variable {2}!", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType(),
				this.Amount.VarName
			});
			return QuestExecutionState.Failure;
		}
		// An empty fleet set still produces an order, with an empty GUID array.
		GameEntityGUID[] guids = value.Select((Fleet fleet) => fleet.GUID).ToArray<GameEntityGUID>();
		Cyrotor.Unity.Game.Orders.Order order = new OrderHealFleets(guids, amount, this.IncludeHeroShip);
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		// The repository service must implement IPlayerControllerRepositoryControl; otherwise the
		// cast yields null, which the assertion then reports.
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
		Game.AssertNotNull(playerControllerRepositoryControl);
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		Game.AssertNotNull(playerControllerById);
		playerControllerById.PostOrder(order);
		return QuestExecutionState.Success;
	}

	/// <summary>
	/// A description from the base class takes precedence. Only when the base returns null is a
	/// heal-fleets description built from the bound variables.
	/// </summary>
	public override QuestActionDescription GenerateActionDescription(IQuestContext context, bool isPreview)
	{
		QuestActionDescription questActionDescription = base.GenerateActionDescription(context, isPreview);
		if (questActionDescription == null)
		{
			int amount = 0;
			if (!this.Amount.TryGetValue<int>(out amount))
			{
				global::Quest.LogError("[Quests] in quest {0}, a {1} node has an amount !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return null;
			}
			IEnumerable<IGameEntity> enumerable;
			// Here the fleets are read as IGameEntity values, and only their GUIDs are used.
			if (!this.Fleets.TryGetEnumerableValue<IGameEntity>(out enumerable))
			{
				global::Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid fleets !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return null;
			}
			GameEntityGUID[] fleetIds = (from entity in enumerable
			select entity.GUID).ToArray<GameEntityGUID>();
			// If either lookup above fails, the method returns null instead of a description.
			questActionDescription = new QuestActionDescription_HealFleets(isPreview, this.LocalizationKey, this.ContextLocalizationKey, amount, fleetIds);
		}
		return questActionDescription;
	}
}
