/*
 * Quest action that adds levels to heroes, given either as hero objects or as raw GUID values, by
 * posting one order through the server player controller. Initialize binds whichever hero input is
 * present, plus the required Amount, to quest variables. ApplyAction collects the GUIDs, reads the
 * amount and sends them together. GenerateActionDescription is not overridden, so a log entry
 * appears only when a localization key is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeAction_AddLevelsToHeroes : QuestExecutionTreeAction
{
	/// <summary>
	/// Heroes and HeroGUIDs are alternatives; both may be null in data, but ApplyAction fails if
	/// neither is set.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Heroes")]
	[DefaultValue(null)]
	public QuestInputArgument Heroes { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroGUIDs")]
	[DefaultValue(null)]
	public QuestInputArgument HeroGUIDs { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Amount")]
	public QuestInputArgument Amount { get; set; }

	public QuestExecutionTreeAction_AddLevelsToHeroes()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Heroes = serializer.SerializeElement<QuestInputArgument>("Heroes", this.Heroes);
		this.HeroGUIDs = serializer.SerializeElement<QuestInputArgument>("HeroGUIDs", this.HeroGUIDs);
		this.Amount = serializer.SerializeElement<QuestInputArgument>("Amount", this.Amount);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Optional inputs are bound only when present, but a present input that does not resolve
		// to a valid variable fails initialization.
		if (this.Heroes != null)
		{
			this.Heroes = new QuestInputArgument(this.Heroes.VarName, context.RetrieveQuestVariableByName(this.Heroes.VarName));
			if (!this.Heroes.IsValid)
			{
				return false;
			}
		}
		if (this.HeroGUIDs != null)
		{
			this.HeroGUIDs = new QuestInputArgument(this.HeroGUIDs.VarName, context.RetrieveQuestVariableByName(this.HeroGUIDs.VarName));
			if (!this.HeroGUIDs.IsValid)
			{
				return false;
			}
		}
		this.Amount = new QuestInputArgument(this.Amount.VarName, context.RetrieveQuestVariableByName(this.Amount.VarName));
		return this.Amount.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		List<GameEntityGUID> list = new List<GameEntityGUID>();
		int amount = 0;
		// Heroes takes precedence: when both inputs are set, HeroGUIDs is ignored.
		if (this.Heroes != null)
		{
			IEnumerable<Hero> enumerable;
			if (!this.Heroes.TryGetEnumerableValue(out enumerable))
			{
				Quest.LogError("[Quests] in quest {0} a {1} node has an invalid Input_Heroes {2}!", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType(),
					this.Heroes.VarName
				});
				return QuestExecutionState.Failure;
			}
			foreach (Hero hero in enumerable)
			{
				list.Add(hero.GUID);
			}
		}
		else if (this.HeroGUIDs != null)
		{
			IEnumerable<ulong> heroGUIDValues;
			if (!this.HeroGUIDs.TryGetEnumerableValue(out heroGUIDValues))
			{
				Quest.LogError("[Quests] in quest {0} a {1} node has an invalid Input_HeroGUIDs {2}!", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType(),
					this.HeroGUIDs.VarName
				});
				return QuestExecutionState.Failure;
			}
			// Each ulong converts to a GameEntityGUID as it is added, so both branches yield the
			// same list type.
			foreach (ulong value in heroGUIDValues)
			{
				list.Add(value);
			}
		}
		else
		{
			Quest.LogError("[Quests] in quest {0} a {1} node is missing a Input_Heroes or a Input_HeroGUIDs!", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType()
			});
			return QuestExecutionState.Failure;
		}
		// The hero list is gathered before the amount is checked, so a bad amount still fails the
		// whole action and nothing is posted.
		if (!this.Amount.TryGetValue(out amount))
		{
			Quest.LogError("[Quests] in quest {0} a {1} node has an invalid Input_Amount {2}!", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType(),
				this.Amount.VarName
			});
			return QuestExecutionState.Failure;
		}
		// Duplicate or empty hero lists are passed on as they are. For example, two GUIDs with
		// amount 3 post a single order carrying both GUIDs and the value 3.
		GameEntityGUID[] heroGUIDs = list.ToArray();
		OrderAddLevelsToHeroes order_ = new OrderAddLevelsToHeroes(heroGUIDs, amount);
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
		Game.AssertNotNull(playerControllerRepositoryControl);
		// Success is returned once the order is posted to the "server" controller; whether the
		// levels are applied is not checked here.
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		Game.AssertNotNull(playerControllerById);
		playerControllerById.PostOrder(order_);
		return QuestExecutionState.Success;
	}
}
