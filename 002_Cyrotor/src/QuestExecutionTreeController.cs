/*
 * Defines a composite node of a quest execution tree. It holds an array of child nodes, which may
 * be further controllers, actions or decorators, and passes the lifecycle calls it receives down
 * to each child. Loading uses SerializeAttributes and SerializeElements, or the XmlSerializer
 * attributes on Children. PostDeserialization then hands the owning quest, step and objective set
 * definitions to every child, Initialize binds the subtree to a quest context, and Reset and
 * Release return it to a starting state. Execute adds nothing over the base node. MustReset lets a
 * caller decide from ResetPolicy whether a finished controller should be reset.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Quests;

/// <summary>
/// Composite node driven by its Children array and ResetPolicy. Children may be null; every method
/// here that walks the array checks for null first and then behaves as if there were no children.
/// </summary>
public class QuestExecutionTreeController : QuestExecutionTreeNode
{
	public QuestExecutionTreeController()
	{
		// ResetPolicy is assigned explicitly because the DefaultValue attribute on the property
		// only tells XmlSerializer which value it may omit when writing; it never assigns a value
		// to a new instance.
		ResetPolicy = QuestExecutionTreeResetPolicy.None;
	}

	#region IXmlSerializable implementation

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// The base node's attributes are handled before ResetPolicy, so inherited attributes come
		// ahead of this class's own.
		base.SerializeAttributes(serializer, versionProvider);

		// The value SerializeAttribute returns is assigned back to ResetPolicy, with the current
		// value passed in. After the call the property holds whatever the serializer produced for
		// the "ResetPolicy" attribute.
		ResetPolicy = serializer.SerializeAttribute<QuestExecutionTreeResetPolicy>("ResetPolicy", this.ResetPolicy);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		// The whole array goes through one "Children" element with the SerializeTypeName and
		// AllowNull options. A controller whose Children is null is passed to the serializer as
		// null rather than as an empty array.
		Children = serializer.SerializeElement<QuestExecutionTreeNode>("Children", this.Children, SerializationOption.SerializeTypeName | SerializationOption.AllowNull);
	}

	#endregion

	#region Serialized members

	/// <summary>
	/// Decides what MustReset reports: OnCompletion after Success, OnFail after Failure, and None
	/// never. When the value equals None, XmlSerializer may leave the attribute out.
	/// </summary>
	[XmlAttribute("ResetPolicy")]
	[DefaultValue(QuestExecutionTreeResetPolicy.None)]
	public QuestExecutionTreeResetPolicy ResetPolicy
	{
		get;
		set;
	}

	/// <summary>
	/// Each XmlElement entry maps one element name inside the array to the concrete node type
	/// XmlSerializer creates for it, so a new node type needs its own line here. Several element
	/// names differ from their type names. For example, QuestExecutionTreeAction_AddQuestMarker is
	/// written as Action_AddQuestMarkers and QuestExecutionTreeDecorator_FleetHasShipCount as
	/// Decorator_FleetShipCount, so XML files must use the ElementName.
	/// </summary>
	[XmlElement(Type = typeof(QuestExecutionTreeController_Sequence), ElementName = "Sequence")]
	[XmlElement(Type = typeof(QuestExecutionTreeController_Parallel), ElementName = "Parallel")]
	[XmlElement(Type = typeof(QuestExecutionTreeController_Loop), ElementName = "Loop")]

	[XmlElement(Type = typeof(QuestExecutionTreeAction_ChooseOutcome), ElementName = "Action_ChooseOutcome")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_AddQuestMarker), ElementName = "Action_AddQuestMarkers")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_RemoveQuestMarker), ElementName = "Action_RemoveQuestMarkers")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_RefreshInterpretedVariable), ElementName = "Action_RefreshInterpretedVariable")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_Fail), ElementName = "Action_Fail")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SpawnFleet), ElementName = "Action_SpawnFleets")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_DestroyFleet), ElementName = "Action_DestroyFleets")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_DestroyShip), ElementName = "Action_DestroyShip")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SpawnPopulation), ElementName = "Action_SpawnPopulation")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SpawnCuriosity), ElementName = "Action_SpawnCuriosity")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_ApplyQuestEffect), ElementName = "Action_ApplyQuestEffect")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_RemoveQuestEffect), ElementName = "Action_RemoveQuestEffect")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_TransferResource), ElementName = "Action_TransferResource")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_Message), ElementName = "Action_Message")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_EliminateEmpire), ElementName = "Action_EliminateEmpire")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_UnlockTechnology), ElementName = "Action_UnlockTechnology")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_RemoveCuriosity), ElementName = "Action_RemoveCuriosity")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_ApplyDescriptor), ElementName = "Action_ApplyDescriptor")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SetProgress), ElementName = "Action_SetProgress")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SpawnHero), ElementName = "Action_SpawnHero")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_HealFleets), ElementName = "Action_HealFleets")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_AddExperienceToFleets), ElementName = "Action_AddExperienceToFleets")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_TriggerPopulationEvent), ElementName = "Action_TriggerPopulationEvent")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_CreateFleetMission), ElementName = "Action_CreateFleetMissions")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_RevealEntities), ElementName = "Action_RevealEntities")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SpawnAnomaly), ElementName = "Action_SpawnAnomaly")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_RemoveAnomaly), ElementName = "Action_RemoveAnomaly")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_AssignHero), ElementName = "Action_AssignHero")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_RefreshGameNodesVisibility), ElementName = "Action_RefreshGameNodesVisibility")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_TriggerTutorial), ElementName = "Action_TriggerTutorial")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_HighlightGui), ElementName = "Action_HighlightGui")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SetForceGuiDisable), ElementName = "Action_SetForceGuiDisable")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SetNotificationSilent), ElementName = "Action_SetNotificationSilent")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_ClearForceGuiDisable), ElementName = "Action_ClearForceGuiDisable")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_ClearSilentNotifications), ElementName = "Action_ClearSilentNotifications")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SetQuestVisibility), ElementName = "Action_SetQuestVisibility")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_RegisterLesserName), ElementName = "Action_RegisterLesserName")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SpawnImprovement), ElementName = "Action_SpawnImprovement")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_AssimilateMinorEmpire), ElementName = "Action_AssimilateMinorEmpire")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_Colonize), ElementName = "Action_Colonize")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SetInvisibility), ElementName = "Action_SetInvisibility")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SetMinorRelationPoints), ElementName = "Action_SetMinorRelationPoints")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_RenameSystem), ElementName = "Action_RenameSystem")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_ApplyStarSystemDefinition), ElementName = "Action_ApplyStarSystemDefinition")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_LockTargets), ElementName = "Action_LockTargets")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_CopyVariable), ElementName = "Action_CopyVariable")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_TruncateVariable), ElementName = "Action_TruncateVariable")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_TransferLocalManpower), ElementName = "Action_TransferLocalManpower")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SetHappinessStatusSet), ElementName = "Action_SetHappinessStatusSet")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_StartMinigame), ElementName = "Action_StartMinigame")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_BuildMinigameTeam), ElementName = "Action_BuildMinigameTeam")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_StartTimer), ElementName = "Action_StartTimer")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SetComparativeProgress), ElementName = "Action_SetComparativeProgress")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_CompetitiveQuestWarning), ElementName = "Action_CompetitiveQuestWarning")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_SwitchEmpireFaction), ElementName = "Action_SwitchEmpireFaction")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_AddLevelsToHeroes), ElementName = "Action_AddLevelsToHeroes")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_ApplyNodeEffect), ElementName = "Action_ApplyNodeEffect")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_RemoveNodeEffect), ElementName = "Action_RemoveNodeEffect")]
	[XmlElement(Type = typeof(QuestExecutionTreeAction_DoNothing), ElementName = "Action_DoNothing")]

	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_BeginTurn), ElementName = "Decorator_BeginTurn")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_PostEndTurn), ElementName = "Decorator_PostEndTurn")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_TechnologyUnlocked), ElementName = "Decorator_TechnologyUnlocked")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ColonizedSystem), ElementName = "Decorator_ColonizedSystem")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ColonizedPlanet), ElementName = "Decorator_ColonizedPlanet")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_SystemLevelChanged), ElementName = "Decorator_SystemLevelChanged")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_OutpostCreated), ElementName = "Decorator_OutpostCreated")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ConstructionProgressed), ElementName = "Decorator_ConstructionProgressed")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ConstructionCancelled), ElementName = "Decorator_ConstructionCancelled")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ConstructionCompleted), ElementName = "Decorator_ConstructionCompleted")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_MothershipAttached), ElementName = "Decorator_MothershipAttached")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ExploredNode), ElementName = "Decorator_ExploredNode")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_CuriosityDiscovered), ElementName = "Decorator_CuriosityDiscovered")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_BattleEnded), ElementName = "Decorator_BattleEnded")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_HeroLevelUp), ElementName = "Decorator_HeroLevelUp")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ShipLevelUp), ElementName = "Decorator_ShipLevelUp")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ShipConstructed), ElementName = "Decorator_ShipConstructed")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ShipDestroyed), ElementName = "Decorator_ShipDestroyed")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_FleetDocked), ElementName = "Decorator_FleetDocked")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_FleetHasShipCount), ElementName = "Decorator_FleetShipCount")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_EntityCreated), ElementName = "Decorator_EntityCreated")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_MinorFactionRelation), ElementName = "Decorator_MinorFactionRelation")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ShipHasModule), ElementName = "Decorator_ShipHasModule")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_IsShipInGarrison), ElementName = "Decorator_ShipIsInGarrison")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_Wait), ElementName = "Decorator_Wait")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_GuardNode), ElementName = "Decorator_GuardNode")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_Intercept), ElementName = "Decorator_Intercept")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_PopulationGained), ElementName = "Decorator_PopulationGained")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_InvadeSystem), ElementName = "Decorator_InvadeSystem")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_QuestEffectFinished), ElementName = "Decorator_QuestEffectFinished")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_GovernmentChanged), ElementName = "Decorator_GovernmentChanged")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_LawActivated), ElementName = "Decorator_LawActivated")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_DiplomaticRelationChanged), ElementName = "Decorator_DiplomaticRelationChanged")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_DiplomaticContractStateChanged), ElementName = "Decorator_DiplomaticContractStateChanged")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_NameChanged), ElementName = "Decorator_NameChanged")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_HasTutorialKeys), ElementName = "Decorator_HasTutorialKeys")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ResearchQueued), ElementName = "Decorator_ResearchQueued")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ConstructionQueued), ElementName = "Decorator_ConstructionQueued")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_HeroAssigned), ElementName = "Decorator_HeroAssigned")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_FleetMoved), ElementName = "Decorator_FleetMoved")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ProbeLaunched), ElementName = "Decorator_ProbeLaunched")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_RecipeCreated), ElementName = "Decorator_RecipeCreated")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_LawAbrogated), ElementName = "Decorator_LawAbrogated")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ShipDesignCreated), ElementName = "Decorator_ShipDesignCreated")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ElectionActionApplied), ElementName = "Decorator_ElectionActionApplied")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_OutpostActionStarted), ElementName = "Decorator_OutpostActionStarted")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_MinorEmpireIntegrated), ElementName = "Decorator_MinorEmpireIntegrated")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_SystemGainedFromInfluence), ElementName = "Decorator_SystemGainedFromInfluence")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_ShipDisbanded), ElementName = "Decorator_ShipDisbanded")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_Tutorial_IngredientSelectedForRecipe), ElementName = "Decorator_Tutorial_IngredientSelectedForRecipe")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_Tutorial_FleetsSelected), ElementName = "Decorator_Tutorial_FleetsSelected")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_Tutorial_ElectionStepValidated), ElementName = "Decorator_Tutorial_ElectionStepValidated")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_Tutorial_BattleSetupElementSelected), ElementName = "Decorator_Tutorial_BattleSetupElementSelected")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_Tutorial_DisplayedTutorialChanged), ElementName = "Decorator_Tutorial_DisplayedTutorialChanged")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_Tutorial_TechnologySelected), ElementName = "Decorator_Tutorial_TechnologySelected")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_Tutorial_SimpleActionExecuted), ElementName = "Decorator_Tutorial_SimpleActionExecuted")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_TutorialPageOpened), ElementName = "Decorator_TutorialPageOpened")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_MinigameWon), ElementName = "Decorator_MinigameWon")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecoratorMinigameObjectiveSecured), ElementName = "Decorator_MinigameObjectiveSecured")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_PlanetTerraformed), ElementName = "Decorator_PlanetTerraformed")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_QuestFinished), ElementName = "Decorator_QuestFinished")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_PlanetDestroyed), ElementName = "Decorator_PlanetDestroyed")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_TimeBubbleCreated), ElementName = "Decorator_TimeBubbleCreated")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_HeroRecruited), ElementName = "Decorator_HeroRecruited")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_PopulationTransferredToSpaceport), ElementName = "Decorator_PopulationTransferredToSpaceport")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_PopulationBoostApplied), ElementName = "Decorator_PopulationBoostApplied")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_SystemDecolonized), ElementName = "Decorator_SystemDecolonized")]
	[XmlElement(Type = typeof(QuestExecutionTreeDecorator_FleetUsedPortal), ElementName = "Decorator_FleetUsedPortal")]
	public QuestExecutionTreeNode[] Children
	{
		get;
		set;
	}

	#endregion

	#region ICloneable methods

	public override object Clone()
	{
		// MemberwiseClone copies ResetPolicy and the base fields, but it would leave the copy
		// pointing at the same Children array. Running or resetting the copy would then change the
		// nodes of the original tree.
		QuestExecutionTreeController item = base.MemberwiseClone() as QuestExecutionTreeController;

		// A null Children needs no work: the memberwise copy already holds null.
		if (this.Children != null)
		{
			// A fresh array of the same length is built so that the copy owns its own children.
			item.Children = new QuestExecutionTreeNode[this.Children.Length];
			for (int i = 0; i < this.Children.Length; i++)
			{
				// Each child's own Clone is called, so nested controllers copy their subtrees the
				// same way, recursively to any depth.
				item.Children[i] = this.Children[i].Clone() as QuestExecutionTreeNode;
			}
		}

		return item;
	}

	#endregion

	#region IQuestContextInitializer members

	public override bool Initialize(IQuestInitializationContext context)
	{
		// If the base node fails to initialize, the children are never touched and the method
		// returns false.
		if (!base.Initialize(context))
		{
			return false;
		}

		// With no children the result stays true, so the method reports only the base node's
		// success.
		bool allInitialized = true;

		if (this.Children != null)
		{
			for (int i = 0; i < this.Children.Length; i++)
			{
				// Because && short-circuits, once one child returns false the remaining children
				// are not initialized at all. For three children where the second fails, the first
				// two run Initialize, the third is skipped and the method returns false.
				allInitialized = allInitialized && this.Children[i].Initialize(context);
			}
		}

		return allInitialized;
	}

	#endregion

	#region IExecutableNode implementation

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		// Only forwards to the base node; the children are not executed from here.
		return base.Execute(context, e);
	}

	#endregion

	#region IResettableElement implementation

	public override void Release()
	{
		// Children are released before the base node, the reverse of Reset and
		// PostDeserialization, which handle the base node first.
		if (this.Children != null)
		{
			for (int i = 0; i < this.Children.Length; i++)
			{
				this.Children[i].Release();
			}
		}

		base.Release();
	}

	public override void Reset()
	{
		// The controller's own base state is reset first, then each child in array order. When
		// this returns, the whole subtree is back at its start.
		base.Reset();

		if (this.Children != null)
		{
			for (int i = 0; i < this.Children.Length; i++)
			{
				this.Children[i].Reset();
			}
		}
	}

	#endregion

	#region IPostDeserializationTarget implementation

	public override void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition)
	{
		// The base node receives the definitions first. The same quest, step and objective set
		// definitions are then handed to every child, so nested nodes at any depth learn which
		// definitions own them.
		base.PostDeserialization(questDefinition, stepDefinition, objectiveSetDefinition);

		if (this.Children != null)
		{
			for (int i = 0; i < this.Children.Length; i++)
			{
				this.Children[i].PostDeserialization(questDefinition, stepDefinition, objectiveSetDefinition);
			}
		}
	}

	#endregion

	public bool MustReset(QuestExecutionState state)
	{
		// Returns true only for OnCompletion with Success or OnFail with Failure. For example,
		// OnFail with Success gives false, and None gives false for every state. This method only
		// reports the decision; performing the reset is left to the caller.
		return (this.ResetPolicy == QuestExecutionTreeResetPolicy.OnCompletion && state == QuestExecutionState.Success) || (this.ResetPolicy == QuestExecutionTreeResetPolicy.OnFail && state == QuestExecutionState.Failure);
	}
}
