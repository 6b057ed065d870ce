/*
 * Decorator that succeeds when a battle ends for the event's empire and the result matches the
 * configured filters. The filters are the required outcome (won, lost, survived or any), the
 * presence of a given hero in that empire's group, and the participation of a given empire.
 * Initialize binds the optional hero, empire and output arguments to quest variables by name, and
 * a successful match writes the battle's orbit to the output variable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class QuestExecutionTreeDecorator_BattleEnded : QuestExecutionTreeDecorator_EmpireEvent<EventBattleEnded>
{
	public QuestExecutionTreeDecorator_BattleEnded()
	{
		// DontCare makes Execute skip the outcome check.
		RequiredState = BattleState.DontCare;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		RequiredState = serializer.SerializeAttribute<BattleState>("RequiredState", RequiredState);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		TargetHero = serializer.SerializeElement<QuestInputArgument>("TargetHero", TargetHero);
		Empire = serializer.SerializeElement<QuestInputArgument>("Empire", Empire);
		OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", OutputNode);
	}

	[XmlAttribute(AttributeName = "Status")]
	[DefaultValue(BattleState.DontCare)]
	public BattleState RequiredState { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Hero")]
	[DefaultValue(null)]
	public QuestInputArgument TargetHero { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	[DefaultValue(null)]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputNode { get; set; }

	/// <summary>
	/// Each configured argument is rebuilt around the quest variable of the same name, and a name
	/// that does not give a valid argument fails initialization. Unset arguments are skipped.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (TargetHero != null)
		{
			TargetHero = new QuestInputArgument(TargetHero.VarName, context.RetrieveQuestVariableByName(TargetHero.VarName));
			if (!TargetHero.IsValid)
			{
				return false;
			}
		}
		if (Empire != null)
		{
			Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
			if (!Empire.IsValid)
			{
				return false;
			}
		}
		if (OutputNode != null)
		{
			OutputNode = new QuestOutputArgument(OutputNode.VarName, context.RetrieveQuestVariableByName(OutputNode.VarName));
			if (!OutputNode.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventBattleEnded e)
	{
		Encounter encounter = e.Encounter;
		// The outcome and hero checks both use the group of the contender that belongs to the
		// event's empire.
		EncounterContender contenderByEmpireIndex = encounter.GetContenderByEmpireIndex(e.Empire.Index);
		EncounterGroup group = contenderByEmpireIndex.Group;
		// A VictoryLevel above 0 counts as won and below 0 as lost, so a level of 0 matches
		// neither Won nor Lost.
		int winner = group.VictoryLevel;
		switch (RequiredState)
		{
		case BattleState.Won:
			if (winner <= 0)
			{
				return QuestExecutionState.Running;
			}
			break;
		case BattleState.Lost:
			if (winner >= 0)
			{
				return QuestExecutionState.Running;
			}
			break;
		case BattleState.Survived:
			{
				bool anyShipSurvived = false;
				// Simple encounters are checked through the ship entities recorded in the initial
				// setup, where a ship still in the repository and not disposed counts as
				// surviving. Other encounters use each encounter ship's status.
				if (encounter.IsSimpleEncounter)
				{
					IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
					Game.AssertNotNull(gameEntityRepositoryService);
					List<EncounterShipSetup> initialSetupShipSetups = group.GetInitialSetupShipSetups();
					for (int i = 0; i < initialSetupShipSetups.Count; i++)
					{
						EncounterShipSetup encounterShipSetup = initialSetupShipSetups[i];
						Ship ship;
						if (gameEntityRepositoryService.TryGetValue<Ship>(encounterShipSetup.ShipGUID, out ship) && !ship.Disposed)
						{
							anyShipSurvived = true;
							break;
						}
					}
				}
				else
				{
					foreach (EncounterShip encounterShip in group.GetEncounterShips())
					{
						if (encounterShip.Status != EncounterEntityStatus.Destroyed)
						{
							anyShipSurvived = true;
							break;
						}
					}
				}
				if (!anyShipSurvived)
				{
					return QuestExecutionState.Running;
				}
				break;
			}
		}
		if (TargetHero != null)
		{
			Hero hero = null;
			if (!TargetHero.TryGetValue<Hero>(out hero))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target hero !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			bool heroFought = false;
			// The hero counts as having fought if any ship in the group is a HeroShip carrying
			// that hero, looked up the same two ways as in the survival check.
			if (encounter.IsSimpleEncounter)
			{
				foreach (EncounterShipSetup heroShipSetup in group.GetInitialSetupShipSetups())
				{
					HeroShip heroShip = heroShipSetup.Ship as HeroShip;
					if (heroShip != null && heroShip.Hero == hero)
					{
						heroFought = true;
						break;
					}
				}
			}
			else
			{
				foreach (EncounterShip heroEncounterShip in group.GetEncounterShips())
				{
					HeroShip encounterHeroShip = heroEncounterShip.Ship as HeroShip;
					if (encounterHeroShip != null && encounterHeroShip.Hero == hero)
					{
						heroFought = true;
						break;
					}
				}
			}
			if (!heroFought)
			{
				return QuestExecutionState.Running;
			}
		}
		if (Empire != null)
		{
			Empire empire = null;
			if (!Empire.TryGetValue<Empire>(out empire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// The empire argument only requires that empire to be one of the encounter's
			// contenders, on any side.
			EncounterContender empireContender = encounter.GetContenderByEmpireIndex(empire.Index);
			if (empireContender == null)
			{
				return QuestExecutionState.Running;
			}
		}
		if (OutputNode != null)
		{
			// The output is written only after every check has passed.
			OutputNode.OutputVariable.Object = encounter.Orbit;
		}
		return QuestExecutionState.Success;
	}

	public enum BattleState
	{
		Won,
		Lost,
		Survived,
		DontCare
	}
}
