/*
 * Defines the notification options service, which holds one boolean auto-popup toggle per
 * notification kind. Each toggle is a get/set property tagged with OptionTypeToggle and an option
 * key. Besides these typed properties, GetAutoPopupStatus and SetAutoPopupStatus read and write a
 * status by notification name given as a string. Each property name has the form
 * AutoPopupNotification plus the notification kind, and for every entry but one the toggle key is
 * the same text as the property name. A few toggles near the end also carry OptionTypeConstrained.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

/// <summary>
/// Derives from IService, like the other option and GUI services in this set.
/// </summary>
public interface IGuiNotificationOptionsService : IService
{
	/// <summary>
	/// The toggle attributes in this interface give only the option key; unlike those in
	/// IGuiOptionsService, they set no Priority or Latent values.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationAcademyColonized")]
	bool AutoPopupNotificationAcademyColonized { get; set; }

	[OptionTypeToggle("AutoPopupNotificationAcademyDiscovered")]
	bool AutoPopupNotificationAcademyDiscovered { get; set; }

	[OptionTypeToggle("AutoPopupNotificationAcademyLevelup")]
	bool AutoPopupNotificationAcademyLevelup { get; set; }

	[OptionTypeToggle("AutoPopupNotificationAllianceUpdate")]
	bool AutoPopupNotificationAllianceUpdate { get; set; }

	[OptionTypeToggle("AutoPopupNotificationAnarchyStarted")]
	bool AutoPopupNotificationAnarchyStarted { get; set; }

	[OptionTypeToggle("AutoPopupNotificationAutomatedFleetLost")]
	bool AutoPopupNotificationAutomatedFleetLost { get; set; }

	[OptionTypeToggle("AutoPopupNotificationBailiffImminent")]
	bool AutoPopupNotificationBailiffImminent { get; set; }

	[OptionTypeToggle("AutoPopupNotificationBailiffReport")]
	bool AutoPopupNotificationBailiffReport { get; set; }

	/// <summary>
	/// These two toggles cover battle setup and battle report; the ground battle toggles further
	/// down are separate properties, so the two kinds can be set apart.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationBattleSetup")]
	bool AutoPopupNotificationBattleSetup { get; set; }

	[OptionTypeToggle("AutoPopupNotificationBattleReport")]
	bool AutoPopupNotificationBattleReport { get; set; }

	[OptionTypeToggle("AutoPopupNotificationColonizationFailed")]
	bool AutoPopupNotificationColonizationFailed { get; set; }

	[OptionTypeToggle("AutoPopupNotificationConstellationOwnerChanged")]
	bool AutoPopupNotificationConstellationOwnerChanged { get; set; }

	[OptionTypeToggle("AutoPopupNotificationConstructionsCompleted")]
	bool AutoPopupNotificationConstructionsCompleted { get; set; }

	[OptionTypeToggle("AutoPopupNotificationConstructionQueueEmpty")]
	bool AutoPopupNotificationConstructionQueueEmpty { get; set; }

	/// <summary>
	/// The contextual diplomatic exchange has three toggles, for cancelled, started and updated,
	/// and each can be set on its own.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationContextualDiplomaticExchangeCancelled")]
	bool AutoPopupNotificationContextualDiplomaticExchangeCancelled { get; set; }

	[OptionTypeToggle("AutoPopupNotificationContextualDiplomaticExchangeStarted")]
	bool AutoPopupNotificationContextualDiplomaticExchangeStarted { get; set; }

	[OptionTypeToggle("AutoPopupNotificationContextualDiplomaticExchangeUpdated")]
	bool AutoPopupNotificationContextualDiplomaticExchangeUpdated { get; set; }

	[OptionTypeToggle("AutoPopupNotificationCuriosityDiscovered")]
	bool AutoPopupNotificationCuriosityDiscovered { get; set; }

	[OptionTypeToggle("AutoPopupNotificationCuriosityFailed")]
	bool AutoPopupNotificationCuriosityFailed { get; set; }

	[OptionTypeToggle("AutoPopupNotificationCuriosityGuardian")]
	bool AutoPopupNotificationCuriosityGuardian { get; set; }

	[OptionTypeToggle("AutoPopupNotificationDiplomaticContractStateChange")]
	bool AutoPopupNotificationDiplomaticContractStateChange { get; set; }

	[OptionTypeToggle("AutoPopupNotificationDiplomaticMoodMessage")]
	bool AutoPopupNotificationDiplomaticMoodMessage { get; set; }

	[OptionTypeToggle("AutoPopupNotificationDiplomaticRelationChange")]
	bool AutoPopupNotificationDiplomaticRelationChange { get; set; }

	[OptionTypeToggle("AutoPopupNotificationEnemyAutomatedFleetsDestroyed")]
	bool AutoPopupNotificationEnemyAutomatedFleetsDestroyed { get; set; }

	[OptionTypeToggle("AutoPopupNotificationForceTruceAnswered")]
	bool AutoPopupNotificationForceTruceAnswered { get; set; }

	[OptionTypeToggle("AutoPopupNotificationForceTruceProposed")]
	bool AutoPopupNotificationForceTruceProposed { get; set; }

	[OptionTypeToggle("AutoPopupNotificationForcedLawActivated")]
	bool AutoPopupNotificationForcedLawActivated { get; set; }

	[OptionTypeToggle("AutoPopupNotificationElectionSurvey")]
	bool AutoPopupNotificationElectionSurvey { get; set; }

	[OptionTypeToggle("AutoPopupNotificationEmpireCancelledAttackRestriction")]
	bool AutoPopupNotificationEmpireCancelledAttackRestriction { get; set; }

	[OptionTypeToggle("AutoPopupNotificationEmpireEliminated")]
	bool AutoPopupNotificationEmpireEliminated { get; set; }

	[OptionTypeToggle("AutoPopupNotificationEmpireIntroduction")]
	bool AutoPopupNotificationEmpireIntroduction { get; set; }

	[OptionTypeToggle("AutoPopupNotificationFleetFinishedAutoExplore")]
	bool AutoPopupNotificationFleetFinishedAutoExplore { get; set; }

	[OptionTypeToggle("AutoPopupNotificationFleetFinishedSleep")]
	bool AutoPopupNotificationFleetFinishedSleep { get; set; }

	[OptionTypeToggle("AutoPopupNotificationGalaxyDiscoveryMilestoneReached")]
	bool AutoPopupNotificationGalaxyDiscoveryMilestoneReached { get; set; }

	[OptionTypeToggle("AutoPopupNotificationGovernmentStarted")]
	bool AutoPopupNotificationGovernmentStarted { get; set; }

	/// <summary>
	/// The ground battle toggles are separate from BattleSetup and BattleReport above and add an
	/// aborted case that those two do not have.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationGroundBattleSetup")]
	bool AutoPopupNotificationGroundBattleSetup { get; set; }

	[OptionTypeToggle("AutoPopupNotificationGroundBattleReport")]
	bool AutoPopupNotificationGroundBattleReport { get; set; }

	[OptionTypeToggle("AutoPopupNotificationGroundBattleAborted")]
	bool AutoPopupNotificationGroundBattleAborted { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroInjured")]
	bool AutoPopupNotificationHeroInjured { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroLevelup")]
	bool AutoPopupNotificationHeroLevelup { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroRecovered")]
	bool AutoPopupNotificationHeroRecovered { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroRecruited")]
	bool AutoPopupNotificationHeroRecruited { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroRecruitment")]
	bool AutoPopupNotificationHeroRecruitment { get; set; }

	[OptionTypeToggle("AutoPopupNotificationHeroLeftUnassigned")]
	bool AutoPopupNotificationHeroLeftUnassigned { get; set; }

	[OptionTypeToggle("AutoPopupNotificationLawCancelled")]
	bool AutoPopupNotificationLawCancelled { get; set; }

	/// <summary>
	/// For this entry only, the option key and the property name differ: the key names
	/// KingOfTheHill and the property names Minigame. Any code that matches keys to properties by
	/// text must use the key as written here.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationKingOfTheHillObjectiveSecured")]
	bool AutoPopupNotificationMinigameObjectiveSecured { get; set; }

	[OptionTypeToggle("AutoPopupNotificationLuxuryDiscovered")]
	bool AutoPopupNotificationLuxuryDiscovered { get; set; }

	[OptionTypeToggle("AutoPopupNotificationLostRootsConnectivity")]
	bool AutoPopupNotificationLostRootsConnectivity { get; set; }

	[OptionTypeToggle("AutoPopupNotificationNewForeignOutpostOnRootedNode")]
	bool AutoPopupNotificationNewForeignOutpostOnRootedNode { get; set; }

	[OptionTypeToggle("AutoPopupNotificationLowEmpireManpower")]
	bool AutoPopupNotificationLowEmpireManpower { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMajorEmpireMet")]
	bool AutoPopupNotificationMajorEmpireMet { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMarketplaceAdvertisementPosted")]
	bool AutoPopupNotificationMarketplaceAdvertisementPosted { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMarketplaceEventStarted")]
	bool AutoPopupNotificationMarketplaceEventStarted { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMinorEmpireMet")]
	bool AutoPopupNotificationMinorEmpireMet { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMinorEmpireDead")]
	bool AutoPopupNotificationMinorEmpireDead { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMinorEmpireIntegrated")]
	bool AutoPopupNotificationMinorEmpireIntegrated { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMinorEmpireSuzerainChanged")]
	bool AutoPopupNotificationMinorEmpireSuzerainChanged { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMinorEmpireUnderInfluence")]
	bool AutoPopupNotificationMinorEmpireUnderInfluence { get; set; }

	/// <summary>
	/// Lost and reclaimed have separate mothership toggles, so either event can pop up without the
	/// other.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationMothershipLost")]
	bool AutoPopupNotificationMothershipLost { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMothershipReclaimed")]
	bool AutoPopupNotificationMothershipReclaimed { get; set; }

	[OptionTypeToggle("AutoPopupNotificationNarrativeEventBegun")]
	bool AutoPopupNotificationNarrativeEventBegun { get; set; }

	[OptionTypeToggle("AutoPopupNotificationNewDownloadableContent")]
	bool AutoPopupNotificationNewDownloadableContent { get; set; }

	[OptionTypeToggle("AutoPopupNotificationNarrativeEventCompleted")]
	bool AutoPopupNotificationNarrativeEventCompleted { get; set; }

	[OptionTypeToggle("AutoPopupNotificationOutpostConcurrence")]
	bool AutoPopupNotificationOutpostConcurrence { get; set; }

	[OptionTypeToggle("AutoPopupNotificationOutpostToColony")]
	bool AutoPopupNotificationOutpostToColony { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPopulationAlmostLost")]
	bool AutoPopupNotificationPopulationAlmostLost { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPopulationBoostEnded")]
	bool AutoPopupNotificationPopulationBoostEnded { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPlayDeckFreeCost")]
	bool AutoPopupNotificationPlayDeckFreeCost { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPlayDeckNewSlot")]
	bool AutoPopupNotificationPlayDeckNewSlot { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPopulationCollectionThresholdReached")]
	bool AutoPopupNotificationPopulationCollectionThresholdReached { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPopulationGained")]
	bool AutoPopupNotificationPopulationGained { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPopulationLost")]
	bool AutoPopupNotificationPopulationLost { get; set; }

	[OptionTypeToggle("AutoPopupNotificationQuestBegun")]
	bool AutoPopupNotificationQuestBegun { get; set; }

	[OptionTypeToggle("AutoPopupNotificationQuestCompleted")]
	bool AutoPopupNotificationQuestCompleted { get; set; }

	[OptionTypeToggle("AutoPopupNotificationDeedCompleted")]
	bool AutoPopupNotificationDeedCompleted { get; set; }

	[OptionTypeToggle("AutoPopupNotificationRebellionImminent")]
	bool AutoPopupNotificationRebellionImminent { get; set; }

	[OptionTypeToggle("AutoPopupNotificationRebellionRogueFleetCreated")]
	bool AutoPopupNotificationRebellionRogueFleetCreated { get; set; }

	[OptionTypeToggle("AutoPopupNotificationRootsColonized")]
	bool AutoPopupNotificationRootsColonized { get; set; }

	[OptionTypeToggle("AutoPopupNotificationSystemGainedFromInfluence")]
	bool AutoPopupNotificationSystemGainedFromInfluence { get; set; }

	[OptionTypeToggle("AutoPopupNotificationSystemLostToInfluence")]
	bool AutoPopupNotificationSystemLostToInfluence { get; set; }

	[OptionTypeToggle("AutoPopupNotificationSystemUnderInfluence")]
	bool AutoPopupNotificationSystemUnderInfluence { get; set; }

	/// <summary>
	/// Time bubbles have three toggles, for created, expired and unused.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationTimeBubbleCreated")]
	bool AutoPopupNotificationTimeBubbleCreated { get; set; }

	[OptionTypeToggle("AutoPopupNotificationTimeBubbleExpired")]
	bool AutoPopupNotificationTimeBubbleExpired { get; set; }

	[OptionTypeToggle("AutoPopupNotificationTimeBubbleUnused")]
	bool AutoPopupNotificationTimeBubbleUnused { get; set; }

	[OptionTypeToggle("AutoPopupNotificationTechnologyNeeded")]
	bool AutoPopupNotificationTechnologyNeeded { get; set; }

	[OptionTypeToggle("AutoPopupNotificationTechnologyUnlocked")]
	bool AutoPopupNotificationTechnologyUnlocked { get; set; }

	[OptionTypeToggle("AutoPopupNotificationTechnologyStageUnlocked")]
	bool AutoPopupNotificationTechnologyStageUnlocked { get; set; }

	[OptionTypeToggle("AutoPopupNotificationTradingHeadquarterUnlocked")]
	bool AutoPopupNotificationTradingHeadquarterUnlocked { get; set; }

	/// <summary>
	/// Special nodes have three toggles, for discovered, owned and lost.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationSpecialNodeDiscovered")]
	bool AutoPopupNotificationSpecialNodeDiscovered { get; set; }

	[OptionTypeToggle("AutoPopupNotificationSpecialNodeOwned")]
	bool AutoPopupNotificationSpecialNodeOwned { get; set; }

	[OptionTypeToggle("AutoPopupNotificationSpecialNodeLost")]
	bool AutoPopupNotificationSpecialNodeLost { get; set; }

	[OptionTypeToggle("AutoPopupNotificationVictoryImminent")]
	bool AutoPopupNotificationVictoryImminent { get; set; }

	[OptionTypeToggle("AutoPopupNotificationUniquePlanetDiscovered")]
	bool AutoPopupNotificationUniquePlanetDiscovered { get; set; }

	[OptionTypeToggle("AutoPopupNotificationMetaplotFinished")]
	bool AutoPopupNotificationMetaplotFinished { get; set; }

	[OptionTypeToggle("AutoPopupNotificationFactionPactCancelled")]
	bool AutoPopupNotificationFactionPactCancelled { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPirateEmpireEliminated")]
	bool AutoPopupNotificationPirateEmpireEliminated { get; set; }

	/// <summary>
	/// From here on, several toggles carry OptionTypeConstrained in addition to OptionTypeToggle,
	/// all with the same argument; NewUnlockedContent, which sits among them, carries only the
	/// toggle attribute.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationSystemMarkedByPirates")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationSystemMarkedByPirates { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPirateMissionReport")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationPirateMissionReport { get; set; }

	[OptionTypeToggle("AutoPopupNotificationShipLockedFromCombat")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationShipLockedFromCombat { get; set; }

	[OptionTypeToggle("AutoPopupNotificationShipLockedReactivated")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationShipLockedReactivated { get; set; }

	[OptionTypeToggle("AutoPopupNotificationEmpireFreeSuperColonization")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationEmpireFreeSuperColonization { get; set; }

	[OptionTypeToggle("AutoPopupNotificationNewUnlockedContent")]
	bool AutoPopupNotificationNewUnlockedContent { get; set; }

	[OptionTypeToggle("AutoPopupNotificationPiratePeaceExpired")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationPiratePeaceExpired { get; set; }

	/// <summary>
	/// Reads a toggle by notification name instead of through a typed property, so the caller can
	/// choose the notification at run time from a string.
	/// </summary>
	bool GetAutoPopupStatus(string notificationName);

	/// <summary>
	/// Writes a toggle by notification name; it is the counterpart of GetAutoPopupStatus.
	/// </summary>
	void SetAutoPopupStatus(string notificationName, bool state);
}
