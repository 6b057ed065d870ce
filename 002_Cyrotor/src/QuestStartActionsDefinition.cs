/*
 * Lists every action element a quest step's start-action block may contain and maps each XML
 * element name to its action class, so that XmlSerializer can read a mixed list of actions into
 * one array. Each element is read into an object of the class named beside it, and the objects are
 * kept in document order. QuestStepDefinition holds one of these under its StartActions element.
 * For a new action class to be read here, its element name and type must be added as another
 * attribute on the Actions property.
 */
using System.Xml.Serialization;


/// <summary>
/// Holds the actions from one StartActions element. All the behaviour comes from the XmlElement
/// attributes on its only property, which tell XmlSerializer how to turn element names into
/// concrete QuestExecutionTreeAction subclasses and back. Because the array is not wrapped in
/// XmlArray, each action element sits directly inside the StartActions element, with no container
/// tag of its own. Some element names are plural while the class is singular, for example
/// Action_SpawnFleets maps to QuestExecutionTreeAction_SpawnFleet, so data files must use the
/// element name exactly as it is written here.
/// </summary>
public class QuestStartActionsDefinition
{
  /// <summary>
  /// XmlSerializer uses the ElementName to pick the type when reading, and uses the object's
  /// runtime type to pick the element name when writing. Every Type listed must be assignable to
  /// QuestExecutionTreeAction. When writing, an object whose exact class is not listed makes
  /// serialization throw an InvalidOperationException. When reading, an element name that is not
  /// listed is passed to the serializer's unknown-element handling instead of being added to the
  /// array. Two entries with the same ElementName or the same Type would make the serializer reject
  /// the whole class.
  /// </summary>
  [XmlElement(ElementName="Action_ChooseOutcome",			Type=typeof(QuestExecutionTreeAction_ChooseOutcome))]
  [XmlElement(ElementName="Action_AddQuestMarkers",			Type=typeof(QuestExecutionTreeAction_AddQuestMarker))]
  [XmlElement(ElementName="Action_RemoveQuestMarkers",			Type=typeof(QuestExecutionTreeAction_RemoveQuestMarker))]
  [XmlElement(ElementName="Action_RefreshInterpretedVariable",	Type=typeof(QuestExecutionTreeAction_RefreshInterpretedVariable))]
  [XmlElement(ElementName="Action_Fail",						Type=typeof(QuestExecutionTreeAction_Fail))]
  [XmlElement(ElementName="Action_SpawnFleets",					Type=typeof(QuestExecutionTreeAction_SpawnFleet))]
  [XmlElement(ElementName="Action_DestroyFleets",				Type=typeof(QuestExecutionTreeAction_DestroyFleet))]
  [XmlElement(ElementName="Action_DestroyShip",					Type=typeof(QuestExecutionTreeAction_DestroyShip))]
  [XmlElement(ElementName="Action_SpawnPopulation",				Type=typeof(QuestExecutionTreeAction_SpawnPopulation))]
  [XmlElement(ElementName="Action_SpawnCuriosity",				Type=typeof(QuestExecutionTreeAction_SpawnCuriosity))]
  [XmlElement(ElementName="Action_ApplyQuestEffect",				Type=typeof(QuestExecutionTreeAction_ApplyQuestEffect))]
  [XmlElement(ElementName="Action_RemoveQuestEffect",				Type=typeof(QuestExecutionTreeAction_RemoveQuestEffect))]
  [XmlElement(ElementName="Action_TransferResource",				Type=typeof(QuestExecutionTreeAction_TransferResource))]
  [XmlElement(ElementName="Action_Message",						Type=typeof(QuestExecutionTreeAction_Message))]
  [XmlElement(ElementName="Action_EliminateEmpire",				Type=typeof(QuestExecutionTreeAction_EliminateEmpire))]
  [XmlElement(ElementName="Action_UnlockTechnology",				Type=typeof(QuestExecutionTreeAction_UnlockTechnology))]
  [XmlElement(ElementName="Action_RemoveCuriosity",				Type=typeof(QuestExecutionTreeAction_RemoveCuriosity))]
  [XmlElement(ElementName="Action_ApplyDescriptor",				Type=typeof(QuestExecutionTreeAction_ApplyDescriptor))]
  [XmlElement(ElementName="Action_SetProgress",					Type=typeof(QuestExecutionTreeAction_SetProgress))]
  [XmlElement(ElementName="Action_SpawnHero",					Type=typeof(QuestExecutionTreeAction_SpawnHero))]
  [XmlElement(ElementName="Action_HealFleets",					Type=typeof(QuestExecutionTreeAction_HealFleets))]
  [XmlElement(ElementName="Action_AddExperienceToFleets",			Type=typeof(QuestExecutionTreeAction_AddExperienceToFleets))]
  [XmlElement(ElementName="Action_TriggerPopulationEvent",		Type=typeof(QuestExecutionTreeAction_TriggerPopulationEvent))]
  [XmlElement(ElementName="Action_CreateFleetMissions",			Type=typeof(QuestExecutionTreeAction_CreateFleetMission))]
  [XmlElement(ElementName="Action_RevealEntities",				Type=typeof(QuestExecutionTreeAction_RevealEntities))]
  [XmlElement(ElementName="Action_SpawnAnomaly",					Type=typeof(QuestExecutionTreeAction_SpawnAnomaly))]
  [XmlElement(ElementName="Action_RemoveAnomaly",					Type=typeof(QuestExecutionTreeAction_RemoveAnomaly))]
  [XmlElement(ElementName="Action_AssignHero",					Type=typeof(QuestExecutionTreeAction_AssignHero))]
  [XmlElement(ElementName="Action_RefreshGameNodesVisibility",	Type=typeof(QuestExecutionTreeAction_RefreshGameNodesVisibility))]
  [XmlElement(ElementName="Action_TriggerTutorial",				Type=typeof(QuestExecutionTreeAction_TriggerTutorial))]
  [XmlElement(ElementName="Action_SetForceGuiDisable",			Type=typeof(QuestExecutionTreeAction_SetForceGuiDisable))]
  [XmlElement(ElementName="Action_HighlightGui",					Type=typeof(QuestExecutionTreeAction_HighlightGui))]
  [XmlElement(ElementName="Action_SetNotificationSilent",			Type=typeof(QuestExecutionTreeAction_SetNotificationSilent))]
  [XmlElement(ElementName="Action_ClearForceGuiDisable",			Type=typeof(QuestExecutionTreeAction_ClearForceGuiDisable))]
  [XmlElement(ElementName="Action_ClearSilentNotifications",		Type=typeof(QuestExecutionTreeAction_ClearSilentNotifications))]
  [XmlElement(ElementName="Action_SetQuestVisibility",			Type=typeof(QuestExecutionTreeAction_SetQuestVisibility))]
  [XmlElement(ElementName="Action_RegisterLesserName",			Type=typeof(QuestExecutionTreeAction_RegisterLesserName))]
  [XmlElement(ElementName="Action_SpawnImprovement",				Type=typeof(QuestExecutionTreeAction_SpawnImprovement))]
  [XmlElement(ElementName="Action_AssimilateMinorEmpire",			Type=typeof(QuestExecutionTreeAction_AssimilateMinorEmpire))]
  [XmlElement(ElementName="Action_Colonize",						Type=typeof(QuestExecutionTreeAction_Colonize))]
  [XmlElement(ElementName="Action_SetInvisibility",				Type=typeof(QuestExecutionTreeAction_SetInvisibility))]
  [XmlElement(ElementName="Action_SetMinorRelationPoints",		Type=typeof(QuestExecutionTreeAction_SetMinorRelationPoints))]
  [XmlElement(ElementName="Action_RenameSystem",					Type=typeof(QuestExecutionTreeAction_RenameSystem))]
  [XmlElement(ElementName="Action_ApplyStarSystemDefinition",		Type=typeof(QuestExecutionTreeAction_ApplyStarSystemDefinition))]
  [XmlElement(ElementName="Action_LockTargets",					Type=typeof(QuestExecutionTreeAction_LockTargets))]
  [XmlElement(ElementName="Action_CopyVariable",					Type=typeof(QuestExecutionTreeAction_CopyVariable))]
  [XmlElement(ElementName="Action_TruncateVariable",				Type=typeof(QuestExecutionTreeAction_TruncateVariable))]
  [XmlElement(ElementName="Action_TransferLocalManpower",			Type=typeof(QuestExecutionTreeAction_TransferLocalManpower))]
  [XmlElement(ElementName="Action_SetHappinessStatusSet",			Type=typeof(QuestExecutionTreeAction_SetHappinessStatusSet))]
  [XmlElement(ElementName="Action_StartMinigame",					Type=typeof(QuestExecutionTreeAction_StartMinigame))]
  [XmlElement(ElementName="Action_BuildMinigameTeam",				Type=typeof(QuestExecutionTreeAction_BuildMinigameTeam))]
  [XmlElement(ElementName="Action_StartTimer",					Type=typeof(QuestExecutionTreeAction_StartTimer))]
  [XmlElement(ElementName="Action_SetComparativeProgress",		Type=typeof(QuestExecutionTreeAction_SetComparativeProgress))]
  [XmlElement(ElementName="Action_CompetitiveQuestWarning",		Type=typeof(QuestExecutionTreeAction_CompetitiveQuestWarning))]
  [XmlElement(ElementName="Action_SwitchEmpireFaction",			Type=typeof(QuestExecutionTreeAction_SwitchEmpireFaction))]
  [XmlElement(ElementName="Action_AddLevelsToHeroes",				Type=typeof(QuestExecutionTreeAction_AddLevelsToHeroes))]
  [XmlElement(ElementName="Action_ApplyNodeEffect",				Type=typeof(QuestExecutionTreeAction_ApplyNodeEffect))]
  [XmlElement(ElementName="Action_RemoveNodeEffect",				Type=typeof(QuestExecutionTreeAction_RemoveNodeEffect))]
  [XmlElement(ElementName="Action_DoNothing",						Type=typeof(QuestExecutionTreeAction_DoNothing))]
  public QuestExecutionTreeAction[] Actions { get; set; }
}
