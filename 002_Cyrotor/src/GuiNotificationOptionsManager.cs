/*
 * Keeps one boolean switch per notification kind, recording whether that notification should pop
 * up automatically, and saves every change to the application registry as soon as a property
 * setter runs. Each public property returns its backing field. On assignment it stores the field
 * and calls SaveToRegistry, using the key RegistryPathPrefix followed by the property's own name.
 * BindServices registers the instance as IGuiNotificationOptionsService, then walks the options
 * that Option.GetOptions reports for that interface, reads each stored value from the registry and
 * applies it; until that has run, the field initializers are the values in effect.
 * GetAutoPopupStatus and SetAutoPopupStatus reach the same properties by name through reflection,
 * so callers only need a string. The private Check methods report, for six of the switches,
 * whether one downloadable content is subscribed.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

/// <summary>
/// Holds all switch state in its own instance fields and uses the registry only as the stored copy:
/// setters write to it, and BindServices reads from it. The class adds no locking, and each setter
/// does a field write followed by a registry write, so concurrent setters on the same switch can
/// leave the field and the registry holding different values.
/// </summary>
public class GuiNotificationOptionsManager : Manager, IGuiNotificationOptionsService, IService
{
    /// <summary>
    /// Every registry key is this prefix plus a property name, for example
    /// "UserOptions/Notifications/" + "AutoPopupNotificationQuestBegun" gives
    /// "UserOptions/Notifications/AutoPopupNotificationQuestBegun". SaveToRegistry and BindServices
    /// both cast it to string and concatenate, so changing the text, including the trailing slash,
    /// moves every key. Values saved under the old prefix would then no longer be read back.
    /// </summary>
    private static readonly StaticString RegistryPathPrefix = "UserOptions/Notifications/";
    
    /// <summary>
    /// The initializer on each backing field is the switch's value until BindServices applies a
    /// stored value, and whenever no stored value replaces it. These first three fields start true,
    /// and the run that follows changes the default.
    /// </summary>
    private bool autoPopupNotificationAcademyColonized = true;
    private bool autoPopupNotificationAcademyDiscovered = true;
    private bool autoPopupNotificationAcademyLevelup = true;
    /// <summary>
    /// From this field through autoPopupNotificationPiratePeaceExpired every default is false, so
    /// these notifications stay switched off for a user who has never saved a choice. The field
    /// order here does not follow the property order further down. Nothing depends on declaration
    /// order: a field is tied to its registry key only by the string literal inside its own setter.
    /// </summary>
    private bool autoPopupNotificationColonizationFailed = false;
    private bool autoPopupNotificationConstellationOwnerChanged = false;
    private bool autoPopupNotificationConstructionsCompleted = false;
    private bool autoPopupNotificationCuriosityFailed = false;
    private bool autoPopupNotificationElectionSurvey = false;
    private bool autoPopupNotificationEmpireCancelledAttackRestriction = false;
    private bool autoPopupNotificationEmpireEliminated = false;
    private bool autoPopupNotificationGalaxyDiscoveryMilestoneReached = false;
    private bool autoPopupNotificationHeroInjured = false;
    private bool autoPopupNotificationHeroLevelup = false;
    private bool autoPopupNotificationHeroRecovered = false;
    private bool autoPopupNotificationHeroRecruited = false;
    private bool autoPopupNotificationMinigameObjectiveSecured = false;
    private bool autoPopupNotificationLawCancelled = false;
    private bool autoPopupNotificationLuxuryDiscovered = false;
    private bool autoPopupNotificationMarketplaceAdvertisementPosted = false;
    private bool autoPopupNotificationMarketplaceEventStarted = false;
    private bool autoPopupNotificationMinorEmpireDead = false;
    private bool autoPopupNotificationMinorEmpireIntegrated = false;
    private bool autoPopupNotificationMinorEmpireSuzerainChanged = false;
    private bool autoPopupNotificationMinorEmpireUnderInfluence = false;
    private bool autoPopupNotificationMothershipLost = false;
    private bool autoPopupNotificationMothershipReclaimed = false;
    private bool autoPopupNotificationNarrativeEventCompleted = false;
    private bool autoPopupNotificationOutpostConcurrence = false;
    private bool autoPopupNotificationPlayDeckFreeCost = false;
    private bool autoPopupNotificationPopulationGained = false;
    private bool autoPopupNotificationPopulationLost = false;
    private bool autoPopupNotificationRootsColonized = false;
    private bool autoPopupNotificationSystemUnderInfluence = false;
    private bool autoPopupNotificationTechnologyStageUnlocked = false;
    private bool autoPopupNotificationSpecialNodeDiscovered = false;
    private bool autoPopupNotificationSpecialNodeLost = false;
    private bool autoPopupNotificationSpecialNodeOwned = false;
    private bool autoPopupNotificationPiratePeaceExpired = false;
    /// <summary>
    /// From this field to the end of the list every default is true. Moving a field between the
    /// false and true runs changes the behaviour only for users who have no stored value, because a
    /// registry value applied in BindServices overrides the initializer.
    /// </summary>
    private bool autoPopupNotificationAllianceUpdate = true;
    private bool autoPopupNotificationAnarchyStarted = true;
    private bool autoPopupNotificationAutomatedFleetLost = true;
    private bool autoPopupNotificationBailiffImminent = true;
    private bool autoPopupNotificationBailiffReport = true;
    private bool autoPopupNotificationBattleSetup = true;
    private bool autoPopupNotificationBattleReport = true;
    private bool autoPopupNotificationConstructionQueueEmpty = true;
    private bool autoPopupNotificationContextualDiplomaticExchangeCancelled = true;
    private bool autoPopupNotificationContextualDiplomaticExchangeStarted = true;
    private bool autoPopupNotificationContextualDiplomaticExchangeUpdated = true;
    private bool autoPopupNotificationCuriosityDiscovered = true;
    private bool autoPopupNotificationCuriosityGuardian = true;
    private bool autoPopupNotificationDiplomaticContractStateChange = true;
    private bool autoPopupNotificationDiplomaticMoodMessage = true;
    private bool autoPopupNotificationDiplomaticRelationChange = true;
    private bool autoPopupNotificationEmpireIntroduction = true;
    private bool autoPopupNotificationEnemyAutomatedFleetsDestroyed = true;
    private bool autoPopupNotificationFleetFinishedAutoExplore = true;
    private bool autoPopupNotificationFleetFinishedSleep = true;
    private bool autoPopupNotificationForceTruceAnswered = true;
    private bool autoPopupNotificationForceTruceProposed = true;
    private bool autoPopupNotificationForcedLawActivated = true;
    private bool autoPopupNotificationGovernmentStarted = true;
    private bool autoPopupNotificationGroundBattleSetup = true;
    private bool autoPopupNotificationGroundBattleReport = true;
    private bool autoPopupNotificationGroundBattleAborted = true;
    private bool autoPopupNotificationHeroRecruitment = true;
    private bool autoPopupNotificationHeroLeftUnassigned = true;
    private bool autoPopupNotificationLostRootsConnectivity = true;
    private bool autoPopupNotificationNewForeignOutpostOnRootedNode = true;
    private bool autoPopupNotificationLowEmpireManpower = true;
    private bool autoPopupNotificationMajorEmpireMet = true;
    private bool autoPopupNotificationMinorEmpireMet = true;
    private bool autoPopupNotificationNarrativeEventBegun = true;
    private bool autoPopupNotificationNewDownloadableContent = true;
    private bool autoPopupNotificationOutpostToColony = true;
    private bool autoPopupNotificationPlayDeckNewSlot = true;
    private bool autoPopupNotificationPopulationAlmostLost = true;
    private bool autoPopupNotificationPopulationBoostEnded = true;
    private bool autoPopupNotificationPopulationCollectionThresholdReached = true;
    private bool autoPopupNotificationQuestBegun = true;
    private bool autoPopupNotificationQuestCompleted = true;
    private bool autoPopupNotificationDeedCompleted = true;
    private bool autoPopupNotificationRebellionImminent = true;
    private bool autoPopupNotificationRebellionRogueFleetCreated = true;
    private bool autoPopupNotificationSystemGainedFromInfluence = true;
    private bool autoPopupNotificationSystemLostToInfluence = true;
    private bool autoPopupNotificationTradingHeadquarterUnlocked = true;
    private bool autoPopupNotificationTimeBubbleCreated = true;
    private bool autoPopupNotificationTimeBubbleExpired = true;
    private bool autoPopupNotificationTimeBubbleUnused = true;
    private bool autoPopupNotificationTechnologyNeeded = true;
    private bool autoPopupNotificationTechnologyUnlocked = true;
    private bool autoPopupNotificationUniquePlanetDiscovered = true;
    private bool autoPopupNotificationVictoryImminent = true;
    private bool autoPopupNotificationMetaplotFinished = true;
    private bool autoPopupNotificationFactionPactCancelled = true;
    private bool autoPopupNotificationPirateEmpireEliminated = true;
    private bool autoPopupNotificationSystemMarkedByPirates = true;
    private bool autoPopupNotificationPirateMissionReport = true;
    private bool autoPopupNotificationShipLockedFromCombat = true;
    private bool autoPopupNotificationShipLockedReactivated = true;
    private bool autoPopupNotificationEmpireFreeSuperColonization = true;
    private bool autoPopupNotificationNewUnlockedContent = true;

    /// <summary>
    /// Every AutoPopup property follows this shape: the getter returns the field, and the setter
    /// assigns the field and then writes the same value to the registry. GetAutoPopupStatus and
    /// SetAutoPopupStatus find these members by exact name through reflection. Renaming a property
    /// therefore breaks string lookups that use the old name, and it also changes the registry key
    /// the setter writes, unless the literal is kept as it was.
    /// </summary>
    public bool AutoPopupNotificationAcademyColonized
    {
        get { return this.autoPopupNotificationAcademyColonized; }
        // The setter does not compare the new value with the old one, so assigning the current
        // value again still writes to the registry. The field is updated before the write, so a
        // getter called after SaveToRegistry returns sees the new value even if the registry write
        // itself misbehaves.
        set
        {
            this.autoPopupNotificationAcademyColonized = value;
            // The key literal is the property's name, and the value passed is the field that was
            // just assigned. For this switch the full key is
            // "UserOptions/Notifications/AutoPopupNotificationAcademyColonized". BindServices
            // builds its read key from option.PropertyName, so this literal should stay identical
            // to that name, or a saved choice lands under a key that is never read.
            this.SaveToRegistry("AutoPopupNotificationAcademyColonized", this.autoPopupNotificationAcademyColonized);
        }
    }

    public bool AutoPopupNotificationAcademyDiscovered
    {
        get { return this.autoPopupNotificationAcademyDiscovered; }
        set
        {
            this.autoPopupNotificationAcademyDiscovered = value;
            this.SaveToRegistry("AutoPopupNotificationAcademyDiscovered", this.autoPopupNotificationAcademyDiscovered);
        }
    }

    public bool AutoPopupNotificationAcademyLevelup
    {
        get { return this.autoPopupNotificationAcademyLevelup; }
        set
        {
            this.autoPopupNotificationAcademyLevelup = value;
            this.SaveToRegistry("AutoPopupNotificationAcademyLevelup", this.autoPopupNotificationAcademyLevelup);
        }
    }

    public bool AutoPopupNotificationAllianceUpdate
    {
        get { return this.autoPopupNotificationAllianceUpdate; }
        set
        {
            this.autoPopupNotificationAllianceUpdate = value;
            this.SaveToRegistry("AutoPopupNotificationAllianceUpdate", this.autoPopupNotificationAllianceUpdate);
        }
    }

    public bool AutoPopupNotificationAnarchyStarted
    {
        get { return this.autoPopupNotificationAnarchyStarted; }
        set
        {
            this.autoPopupNotificationAnarchyStarted = value;
            this.SaveToRegistry("AutoPopupNotificationAnarchyStarted", this.autoPopupNotificationAnarchyStarted);
        }
    }

    public bool AutoPopupNotificationAutomatedFleetLost
    {
        get { return this.autoPopupNotificationAutomatedFleetLost; }
        set
        {
            this.autoPopupNotificationAutomatedFleetLost = value;
            this.SaveToRegistry("AutoPopupNotificationAutomatedFleetLost", this.autoPopupNotificationAutomatedFleetLost);
        }
    }

    public bool AutoPopupNotificationBailiffImminent
    {
        get { return this.autoPopupNotificationBailiffImminent; }
        set
        {
            this.autoPopupNotificationBailiffImminent = value;
            this.SaveToRegistry("AutoPopupNotificationBailiffImminent", this.autoPopupNotificationBailiffImminent);
        }
    }

    public bool AutoPopupNotificationBailiffReport
    {
        get { return this.autoPopupNotificationBailiffReport; }
        set
        {
            this.autoPopupNotificationBailiffReport = value;
            this.SaveToRegistry("AutoPopupNotificationBailiffReport", this.autoPopupNotificationBailiffReport);
        }
    }

    public bool AutoPopupNotificationBattleSetup
    {
        get { return this.autoPopupNotificationBattleSetup; }
        set
        {
            this.autoPopupNotificationBattleSetup = value;
            this.SaveToRegistry("AutoPopupNotificationBattleSetup", this.autoPopupNotificationBattleSetup);
        }
    }

    public bool AutoPopupNotificationBattleReport
    {
        get { return this.autoPopupNotificationBattleReport; }
        set
        {
            this.autoPopupNotificationBattleReport = value;
            this.SaveToRegistry("AutoPopupNotificationBattleReport", this.autoPopupNotificationBattleReport);
        }
    }

    /// <summary>
    /// Unlike the academy switches above it, ColonizationFailed starts false. Until a true value is
    /// stored and loaded, or set through this property or SetAutoPopupStatus,
    /// GetAutoPopupStatus("NotificationColonizationFailed") returns false.
    /// </summary>
    public bool AutoPopupNotificationColonizationFailed
    {
        get { return this.autoPopupNotificationColonizationFailed; }
        set
        {
            this.autoPopupNotificationColonizationFailed = value;
            this.SaveToRegistry("AutoPopupNotificationColonizationFailed", this.autoPopupNotificationColonizationFailed);
        }
    }

    public bool AutoPopupNotificationConstellationOwnerChanged
    {
        get { return this.autoPopupNotificationConstellationOwnerChanged; }
        set
        {
            this.autoPopupNotificationConstellationOwnerChanged = value;
            this.SaveToRegistry("AutoPopupNotificationConstellationOwnerChanged", this.autoPopupNotificationConstellationOwnerChanged);
        }
    }

    public bool AutoPopupNotificationConstructionsCompleted
    {
        get { return this.autoPopupNotificationConstructionsCompleted; }
        set
        {
            this.autoPopupNotificationConstructionsCompleted = value;
            this.SaveToRegistry("AutoPopupNotificationConstructionsCompleted", this.autoPopupNotificationConstructionsCompleted);
        }
    }

    public bool AutoPopupNotificationConstructionQueueEmpty
    {
        get { return this.autoPopupNotificationConstructionQueueEmpty; }
        set
        {
            this.autoPopupNotificationConstructionQueueEmpty = value;
            this.SaveToRegistry("AutoPopupNotificationConstructionQueueEmpty", this.autoPopupNotificationConstructionQueueEmpty);
        }
    }

    /// <summary>
    /// Long names are not shortened anywhere. The key is the full prefix plus
    /// "AutoPopupNotificationContextualDiplomaticExchangeCancelled", and a reflection lookup must
    /// pass "NotificationContextualDiplomaticExchangeCancelled" in full, because GetProperty
    /// matches only the whole name.
    /// </summary>
    public bool AutoPopupNotificationContextualDiplomaticExchangeCancelled
    {
        get { return this.autoPopupNotificationContextualDiplomaticExchangeCancelled; }
        set
        {
            this.autoPopupNotificationContextualDiplomaticExchangeCancelled = value;
            this.SaveToRegistry("AutoPopupNotificationContextualDiplomaticExchangeCancelled", this.autoPopupNotificationContextualDiplomaticExchangeCancelled);
        }
    }

    public bool AutoPopupNotificationContextualDiplomaticExchangeStarted
    {
        get { return this.autoPopupNotificationContextualDiplomaticExchangeStarted; }
        set
        {
            this.autoPopupNotificationContextualDiplomaticExchangeStarted = value;
            this.SaveToRegistry("AutoPopupNotificationContextualDiplomaticExchangeStarted", this.autoPopupNotificationContextualDiplomaticExchangeStarted);
        }
    }

    public bool AutoPopupNotificationContextualDiplomaticExchangeUpdated
    {
        get { return this.autoPopupNotificationContextualDiplomaticExchangeUpdated; }
        set
        {
            this.autoPopupNotificationContextualDiplomaticExchangeUpdated = value;
            this.SaveToRegistry("AutoPopupNotificationContextualDiplomaticExchangeUpdated", this.autoPopupNotificationContextualDiplomaticExchangeUpdated);
        }
    }

    public bool AutoPopupNotificationCuriosityDiscovered
    {
        get { return this.autoPopupNotificationCuriosityDiscovered; }
        set
        {
            this.autoPopupNotificationCuriosityDiscovered = value;
            this.SaveToRegistry("AutoPopupNotificationCuriosityDiscovered", this.autoPopupNotificationCuriosityDiscovered);
        }
    }

    public bool AutoPopupNotificationCuriosityFailed
    {
        get { return this.autoPopupNotificationCuriosityFailed; }
        set
        {
            this.autoPopupNotificationCuriosityFailed = value;
            this.SaveToRegistry("AutoPopupNotificationCuriosityFailed", this.autoPopupNotificationCuriosityFailed);
        }
    }

    public bool AutoPopupNotificationCuriosityGuardian
    {
        get { return this.autoPopupNotificationCuriosityGuardian; }
        set
        {
            this.autoPopupNotificationCuriosityGuardian = value;
            this.SaveToRegistry("AutoPopupNotificationCuriosityGuardian", this.autoPopupNotificationCuriosityGuardian);
        }
    }

    public bool AutoPopupNotificationDiplomaticContractStateChange
    {
        get { return this.autoPopupNotificationDiplomaticContractStateChange; }
        set
        {
            this.autoPopupNotificationDiplomaticContractStateChange = value;
            this.SaveToRegistry("AutoPopupNotificationDiplomaticContractStateChange", this.autoPopupNotificationDiplomaticContractStateChange);
        }
    }

    public bool AutoPopupNotificationDiplomaticMoodMessage
    {
        get { return this.autoPopupNotificationDiplomaticMoodMessage; }
        set
        {
            this.autoPopupNotificationDiplomaticMoodMessage = value;
            this.SaveToRegistry("AutoPopupNotificationDiplomaticMoodMessage", this.autoPopupNotificationDiplomaticMoodMessage);
        }
    }

    public bool AutoPopupNotificationDiplomaticRelationChange
    {
        get { return this.autoPopupNotificationDiplomaticRelationChange; }
        set
        {
            this.autoPopupNotificationDiplomaticRelationChange = value;
            this.SaveToRegistry("AutoPopupNotificationDiplomaticRelationChange", this.autoPopupNotificationDiplomaticRelationChange);
        }
    }

    public bool AutoPopupNotificationEnemyAutomatedFleetsDestroyed
    {
        get { return this.autoPopupNotificationEnemyAutomatedFleetsDestroyed; }
        set
        {
            this.autoPopupNotificationEnemyAutomatedFleetsDestroyed = value;
            this.SaveToRegistry("AutoPopupNotificationEnemyAutomatedFleetsDestroyed", this.autoPopupNotificationEnemyAutomatedFleetsDestroyed);
        }
    }

    public bool AutoPopupNotificationFleetFinishedAutoExplore
    {
        get { return this.autoPopupNotificationFleetFinishedAutoExplore; }
        set
        {
            this.autoPopupNotificationFleetFinishedAutoExplore = value;
            this.SaveToRegistry("AutoPopupNotificationFleetFinishedAutoExplore", this.autoPopupNotificationFleetFinishedAutoExplore);
        }
    }

    public bool AutoPopupNotificationFleetFinishedSleep
    {
        get { return this.autoPopupNotificationFleetFinishedSleep; }
        set
        {
            this.autoPopupNotificationFleetFinishedSleep = value;
            this.SaveToRegistry("AutoPopupNotificationFleetFinishedSleep", this.autoPopupNotificationFleetFinishedSleep);
        }
    }

    public bool AutoPopupNotificationForceTruceAnswered
    {
        get { return this.autoPopupNotificationForceTruceAnswered; }
        set
        {
            this.autoPopupNotificationForceTruceAnswered = value;
            this.SaveToRegistry("AutoPopupNotificationForceTruceAnswered", this.autoPopupNotificationForceTruceAnswered);
        }
    }

    public bool AutoPopupNotificationForceTruceProposed
    {
        get { return this.autoPopupNotificationForceTruceProposed; }
        set
        {
            this.autoPopupNotificationForceTruceProposed = value;
            this.SaveToRegistry("AutoPopupNotificationForceTruceProposed", this.autoPopupNotificationForceTruceProposed);
        }
    }

    public bool AutoPopupNotificationForcedLawActivated
    {
        get { return this.autoPopupNotificationForcedLawActivated; }
        set
        {
            this.autoPopupNotificationForcedLawActivated = value;
            this.SaveToRegistry("AutoPopupNotificationForcedLawActivated", this.autoPopupNotificationForcedLawActivated);
        }
    }

    /// <summary>
    /// Properties are declared in an order that differs from both the field list and the alphabet.
    /// Nothing iterates them in declaration order within this class, since BindServices goes
    /// through the options list that Option.GetOptions returns.
    /// </summary>
    public bool AutoPopupNotificationElectionSurvey
    {
        get { return this.autoPopupNotificationElectionSurvey; }
        set
        {
            this.autoPopupNotificationElectionSurvey = value;
            this.SaveToRegistry("AutoPopupNotificationElectionSurvey", this.autoPopupNotificationElectionSurvey);
        }
    }

    public bool AutoPopupNotificationEmpireCancelledAttackRestriction
    {
        get { return this.autoPopupNotificationEmpireCancelledAttackRestriction; }
        set
        {
            this.autoPopupNotificationEmpireCancelledAttackRestriction = value;
            this.SaveToRegistry("AutoPopupNotificationEmpireCancelledAttackRestriction", this.autoPopupNotificationEmpireCancelledAttackRestriction);
        }
    }

    public bool AutoPopupNotificationEmpireEliminated
    {
        get { return this.autoPopupNotificationEmpireEliminated; }
        set
        {
            this.autoPopupNotificationEmpireEliminated = value;
            this.SaveToRegistry("AutoPopupNotificationEmpireEliminated", this.autoPopupNotificationEmpireEliminated);
        }
    }

    public bool AutoPopupNotificationEmpireIntroduction
    {
        get { return this.autoPopupNotificationEmpireIntroduction; }
        set
        {
            this.autoPopupNotificationEmpireIntroduction = value;
            this.SaveToRegistry("AutoPopupNotificationEmpireIntroduction", this.autoPopupNotificationEmpireIntroduction);
        }
    }

    public bool AutoPopupNotificationGalaxyDiscoveryMilestoneReached
    {
        get { return this.autoPopupNotificationGalaxyDiscoveryMilestoneReached; }
        set
        {
            this.autoPopupNotificationGalaxyDiscoveryMilestoneReached = value;
            this.SaveToRegistry("AutoPopupNotificationGalaxyDiscoveryMilestoneReached", this.autoPopupNotificationGalaxyDiscoveryMilestoneReached);
        }
    }

    public bool AutoPopupNotificationGovernmentStarted
    {
        get { return this.autoPopupNotificationGovernmentStarted; }
        set
        {
            this.autoPopupNotificationGovernmentStarted = value;
            this.SaveToRegistry("AutoPopupNotificationGovernmentStarted", this.autoPopupNotificationGovernmentStarted);
        }
    }

    public bool AutoPopupNotificationGroundBattleSetup
    {
        get { return this.autoPopupNotificationGroundBattleSetup; }
        set
        {
            this.autoPopupNotificationGroundBattleSetup = value;
            this.SaveToRegistry("AutoPopupNotificationGroundBattleSetup", this.autoPopupNotificationGroundBattleSetup);
        }
    }

    public bool AutoPopupNotificationGroundBattleReport
    {
        get { return this.autoPopupNotificationGroundBattleReport; }
        set
        {
            this.autoPopupNotificationGroundBattleReport = value;
            this.SaveToRegistry("AutoPopupNotificationGroundBattleReport", this.autoPopupNotificationGroundBattleReport);
        }
    }

    public bool AutoPopupNotificationGroundBattleAborted
    {
        get { return this.autoPopupNotificationGroundBattleAborted; }
        set
        {
            this.autoPopupNotificationGroundBattleAborted = value;
            this.SaveToRegistry("AutoPopupNotificationGroundBattleAborted", this.autoPopupNotificationGroundBattleAborted);
        }
    }

    public bool AutoPopupNotificationHeroInjured
    {
        get { return this.autoPopupNotificationHeroInjured; }
        set
        {
            this.autoPopupNotificationHeroInjured = value;
            this.SaveToRegistry("AutoPopupNotificationHeroInjured", this.autoPopupNotificationHeroInjured);
        }
    }

    public bool AutoPopupNotificationHeroLevelup
    {
        get { return this.autoPopupNotificationHeroLevelup; }
        set
        {
            this.autoPopupNotificationHeroLevelup = value;
            this.SaveToRegistry("AutoPopupNotificationHeroLevelup", this.autoPopupNotificationHeroLevelup);
        }
    }

    public bool AutoPopupNotificationHeroRecovered
    {
        get { return this.autoPopupNotificationHeroRecovered; }
        set
        {
            this.autoPopupNotificationHeroRecovered = value;
            this.SaveToRegistry("AutoPopupNotificationHeroRecovered", this.autoPopupNotificationHeroRecovered);
        }
    }

    public bool AutoPopupNotificationHeroRecruited
    {
        get { return this.autoPopupNotificationHeroRecruited; }
        set
        {
            this.autoPopupNotificationHeroRecruited = value;
            this.SaveToRegistry("AutoPopupNotificationHeroRecruited", this.autoPopupNotificationHeroRecruited);
        }
    }

    /// <summary>
    /// HeroRecruitment and HeroRecruited are separate switches with separate keys and different
    /// defaults: this one starts true and HeroRecruited starts false. A lookup must name one of
    /// them exactly. GetAutoPopupStatus("NotificationHeroRecruit") matches neither property, so it
    /// returns the fallback value true.
    /// </summary>
    public bool AutoPopupNotificationHeroRecruitment
    {
        get { return this.autoPopupNotificationHeroRecruitment; }
        set
        {
            this.autoPopupNotificationHeroRecruitment = value;
            this.SaveToRegistry("AutoPopupNotificationHeroRecruitment", this.autoPopupNotificationHeroRecruitment);
        }
    }

    public bool AutoPopupNotificationHeroLeftUnassigned
    {
        get { return this.autoPopupNotificationHeroLeftUnassigned; }
        set
        {
            this.autoPopupNotificationHeroLeftUnassigned = value;
            this.SaveToRegistry("AutoPopupNotificationHeroLeftUnassigned", this.autoPopupNotificationHeroLeftUnassigned);
        }
    }

    public bool AutoPopupNotificationLawCancelled
    {
        get { return this.autoPopupNotificationLawCancelled; }
        set
        {
            this.autoPopupNotificationLawCancelled = value;
            this.SaveToRegistry("AutoPopupNotificationLawCancelled", this.autoPopupNotificationLawCancelled);
        }
    }

    public bool AutoPopupNotificationMinigameObjectiveSecured
    {
        get { return this.autoPopupNotificationMinigameObjectiveSecured; }
        set
        {
            this.autoPopupNotificationMinigameObjectiveSecured = value;
            this.SaveToRegistry("AutoPopupNotificationMinigameObjectiveSecured", this.autoPopupNotificationMinigameObjectiveSecured);
        }
    }

    public bool AutoPopupNotificationLuxuryDiscovered
    {
        get { return this.autoPopupNotificationLuxuryDiscovered; }
        set
        {
            this.autoPopupNotificationLuxuryDiscovered = value;
            this.SaveToRegistry("AutoPopupNotificationLuxuryDiscovered", this.autoPopupNotificationLuxuryDiscovered);
        }
    }

    public bool AutoPopupNotificationLostRootsConnectivity
    {
        get { return this.autoPopupNotificationLostRootsConnectivity; }
        set
        {
            this.autoPopupNotificationLostRootsConnectivity = value;
            this.SaveToRegistry("AutoPopupNotificationLostRootsConnectivity", this.autoPopupNotificationLostRootsConnectivity);
        }
    }

    public bool AutoPopupNotificationNewForeignOutpostOnRootedNode
    {
        get { return this.autoPopupNotificationNewForeignOutpostOnRootedNode; }
        set
        {
            this.autoPopupNotificationNewForeignOutpostOnRootedNode = value;
            this.SaveToRegistry("AutoPopupNotificationNewForeignOutpostOnRootedNode", this.autoPopupNotificationNewForeignOutpostOnRootedNode);
        }
    }

    public bool AutoPopupNotificationLowEmpireManpower
    {
        get { return this.autoPopupNotificationLowEmpireManpower; }
        set
        {
            this.autoPopupNotificationLowEmpireManpower = value;
            this.SaveToRegistry("AutoPopupNotificationLowEmpireManpower", this.autoPopupNotificationLowEmpireManpower);
        }
    }

    public bool AutoPopupNotificationMajorEmpireMet
    {
        get { return this.autoPopupNotificationMajorEmpireMet; }
        set
        {
            this.autoPopupNotificationMajorEmpireMet = value;
            this.SaveToRegistry("AutoPopupNotificationMajorEmpireMet", this.autoPopupNotificationMajorEmpireMet);
        }
    }

    public bool AutoPopupNotificationMarketplaceAdvertisementPosted
    {
        get { return this.autoPopupNotificationMarketplaceAdvertisementPosted; }
        set
        {
            this.autoPopupNotificationMarketplaceAdvertisementPosted = value;
            this.SaveToRegistry("AutoPopupNotificationMarketplaceAdvertisementPosted", this.autoPopupNotificationMarketplaceAdvertisementPosted);
        }
    }

    public bool AutoPopupNotificationMarketplaceEventStarted
    {
        get { return this.autoPopupNotificationMarketplaceEventStarted; }
        set
        {
            this.autoPopupNotificationMarketplaceEventStarted = value;
            this.SaveToRegistry("AutoPopupNotificationMarketplaceEventStarted", this.autoPopupNotificationMarketplaceEventStarted);
        }
    }

    public bool AutoPopupNotificationMinorEmpireMet
    {
        get { return this.autoPopupNotificationMinorEmpireMet; }
        set
        {
            this.autoPopupNotificationMinorEmpireMet = value;
            this.SaveToRegistry("AutoPopupNotificationMinorEmpireMet", this.autoPopupNotificationMinorEmpireMet);
        }
    }

    public bool AutoPopupNotificationMinorEmpireDead
    {
        get { return this.autoPopupNotificationMinorEmpireDead; }
        set
        {
            this.autoPopupNotificationMinorEmpireDead = value;
            this.SaveToRegistry("AutoPopupNotificationMinorEmpireDead", this.autoPopupNotificationMinorEmpireDead);
        }
    }

    public bool AutoPopupNotificationMinorEmpireIntegrated
    {
        get { return this.autoPopupNotificationMinorEmpireIntegrated; }
        set
        {
            this.autoPopupNotificationMinorEmpireIntegrated = value;
            this.SaveToRegistry("AutoPopupNotificationMinorEmpireIntegrated", this.autoPopupNotificationMinorEmpireIntegrated);
        }
    }

    public bool AutoPopupNotificationMinorEmpireSuzerainChanged
    {
        get { return this.autoPopupNotificationMinorEmpireSuzerainChanged; }
        set
        {
            this.autoPopupNotificationMinorEmpireSuzerainChanged = value;
            this.SaveToRegistry("AutoPopupNotificationMinorEmpireSuzerainChanged", this.autoPopupNotificationMinorEmpireSuzerainChanged);
        }
    }

    public bool AutoPopupNotificationMinorEmpireUnderInfluence
    {
        get { return this.autoPopupNotificationMinorEmpireUnderInfluence; }
        set
        {
            this.autoPopupNotificationMinorEmpireUnderInfluence = value;
            this.SaveToRegistry("AutoPopupNotificationMinorEmpireUnderInfluence", this.autoPopupNotificationMinorEmpireUnderInfluence);
        }
    }

    public bool AutoPopupNotificationMothershipLost
    {
        get { return this.autoPopupNotificationMothershipLost; }
        set
        {
            this.autoPopupNotificationMothershipLost = value;
            this.SaveToRegistry("AutoPopupNotificationMothershipLost", this.autoPopupNotificationMothershipLost);
        }
    }

    public bool AutoPopupNotificationMothershipReclaimed
    {
        get { return this.autoPopupNotificationMothershipReclaimed; }
        set
        {
            this.autoPopupNotificationMothershipReclaimed = value;
            this.SaveToRegistry("AutoPopupNotificationMothershipReclaimed", this.autoPopupNotificationMothershipReclaimed);
        }
    }

    public bool AutoPopupNotificationNarrativeEventBegun
    {
        get { return this.autoPopupNotificationNarrativeEventBegun; }
        set
        {
            this.autoPopupNotificationNarrativeEventBegun = value;
            this.SaveToRegistry("AutoPopupNotificationNarrativeEventBegun", this.autoPopupNotificationNarrativeEventBegun);
        }
    }

    /// <summary>
    /// NewDownloadableContent and NewUnlockedContent, further down, are independent switches that
    /// both default to true. Setting one writes only its own key and leaves the other untouched.
    /// </summary>
    public bool AutoPopupNotificationNewDownloadableContent
    {
        get { return this.autoPopupNotificationNewDownloadableContent; }
        set
        {
            this.autoPopupNotificationNewDownloadableContent = value;
            this.SaveToRegistry("AutoPopupNotificationNewDownloadableContent", this.autoPopupNotificationNewDownloadableContent);
        }
    }

    public bool AutoPopupNotificationNarrativeEventCompleted
    {
        get { return this.autoPopupNotificationNarrativeEventCompleted; }
        set
        {
            this.autoPopupNotificationNarrativeEventCompleted = value;
            this.SaveToRegistry("AutoPopupNotificationNarrativeEventCompleted", this.autoPopupNotificationNarrativeEventCompleted);
        }
    }

    public bool AutoPopupNotificationOutpostConcurrence
    {
        get { return this.autoPopupNotificationOutpostConcurrence; }
        set
        {
            this.autoPopupNotificationOutpostConcurrence = value;
            this.SaveToRegistry("AutoPopupNotificationOutpostConcurrence", this.autoPopupNotificationOutpostConcurrence);
        }
    }

    public bool AutoPopupNotificationOutpostToColony
    {
        get { return this.autoPopupNotificationOutpostToColony; }
        set
        {
            this.autoPopupNotificationOutpostToColony = value;
            this.SaveToRegistry("AutoPopupNotificationOutpostToColony", this.autoPopupNotificationOutpostToColony);
        }
    }

    public bool AutoPopupNotificationPlayDeckFreeCost
    {
        get { return this.autoPopupNotificationPlayDeckFreeCost; }
        set
        {
            this.autoPopupNotificationPlayDeckFreeCost = value;
            this.SaveToRegistry("AutoPopupNotificationPlayDeckFreeCost", this.autoPopupNotificationPlayDeckFreeCost);
        }
    }

    public bool AutoPopupNotificationPlayDeckNewSlot
    {
        get { return this.autoPopupNotificationPlayDeckNewSlot; }
        set
        {
            this.autoPopupNotificationPlayDeckNewSlot = value;
            this.SaveToRegistry("AutoPopupNotificationPlayDeckNewSlot", this.autoPopupNotificationPlayDeckNewSlot);
        }
    }

    public bool AutoPopupNotificationPopulationAlmostLost
    {
        get { return this.autoPopupNotificationPopulationAlmostLost; }
        set
        {
            this.autoPopupNotificationPopulationAlmostLost = value;
            this.SaveToRegistry("AutoPopupNotificationPopulationAlmostLost", this.autoPopupNotificationPopulationAlmostLost);
        }
    }

    public bool AutoPopupNotificationPopulationBoostEnded
    {
        get { return this.autoPopupNotificationPopulationBoostEnded; }
        set
        {
            this.autoPopupNotificationPopulationBoostEnded = value;
            this.SaveToRegistry("AutoPopupNotificationPopulationBoostEnded", this.autoPopupNotificationPopulationBoostEnded);
        }
    }

    public bool AutoPopupNotificationPopulationCollectionThresholdReached
    {
        get { return this.autoPopupNotificationPopulationCollectionThresholdReached; }
        set
        {
            this.autoPopupNotificationPopulationCollectionThresholdReached = value;
            this.SaveToRegistry("AutoPopupNotificationPopulationCollectionThresholdReached", this.autoPopupNotificationPopulationCollectionThresholdReached);
        }
    }

    public bool AutoPopupNotificationPopulationGained
    {
        get { return this.autoPopupNotificationPopulationGained; }
        set
        {
            this.autoPopupNotificationPopulationGained = value;
            this.SaveToRegistry("AutoPopupNotificationPopulationGained", this.autoPopupNotificationPopulationGained);
        }
    }

    public bool AutoPopupNotificationPopulationLost
    {
        get { return this.autoPopupNotificationPopulationLost; }
        set
        {
            this.autoPopupNotificationPopulationLost = value;
            this.SaveToRegistry("AutoPopupNotificationPopulationLost", this.autoPopupNotificationPopulationLost);
        }
    }

    public bool AutoPopupNotificationQuestBegun
    {
        get { return this.autoPopupNotificationQuestBegun; }
        set
        {
            this.autoPopupNotificationQuestBegun = value;
            this.SaveToRegistry("AutoPopupNotificationQuestBegun", this.autoPopupNotificationQuestBegun);
        }
    }

    public bool AutoPopupNotificationQuestCompleted
    {
        get { return this.autoPopupNotificationQuestCompleted; }
        set
        {
            this.autoPopupNotificationQuestCompleted = value;
            this.SaveToRegistry("AutoPopupNotificationQuestCompleted", this.autoPopupNotificationQuestCompleted);
        }
    }

    public bool AutoPopupNotificationDeedCompleted
    {
        get { return this.autoPopupNotificationDeedCompleted; }
        set
        {
            this.autoPopupNotificationDeedCompleted = value;
            this.SaveToRegistry("AutoPopupNotificationDeedCompleted", this.autoPopupNotificationDeedCompleted);
        }
    }

    public bool AutoPopupNotificationRebellionImminent
    {
        get { return this.autoPopupNotificationRebellionImminent; }
        set
        {
            this.autoPopupNotificationRebellionImminent = value;
            this.SaveToRegistry("AutoPopupNotificationRebellionImminent", this.autoPopupNotificationRebellionImminent);
        }
    }

    public bool AutoPopupNotificationRebellionRogueFleetCreated
    {
        get { return this.autoPopupNotificationRebellionRogueFleetCreated; }
        set
        {
            this.autoPopupNotificationRebellionRogueFleetCreated = value;
            this.SaveToRegistry("AutoPopupNotificationRebellionRogueFleetCreated", this.autoPopupNotificationRebellionRogueFleetCreated);
        }
    }

    public bool AutoPopupNotificationRootsColonized
    {
        get { return this.autoPopupNotificationRootsColonized; }
        set
        {
            this.autoPopupNotificationRootsColonized = value;
            this.SaveToRegistry("AutoPopupNotificationRootsColonized", this.autoPopupNotificationRootsColonized);
        }
    }

    public bool AutoPopupNotificationSystemGainedFromInfluence
    {
        get { return this.autoPopupNotificationSystemGainedFromInfluence; }
        set
        {
            this.autoPopupNotificationSystemGainedFromInfluence = value;
            this.SaveToRegistry("AutoPopupNotificationSystemGainedFromInfluence", this.autoPopupNotificationSystemGainedFromInfluence);
        }
    }

    public bool AutoPopupNotificationSystemLostToInfluence
    {
        get { return this.autoPopupNotificationSystemLostToInfluence; }
        set
        {
            this.autoPopupNotificationSystemLostToInfluence = value;
            this.SaveToRegistry("AutoPopupNotificationSystemLostToInfluence", this.autoPopupNotificationSystemLostToInfluence);
        }
    }

    public bool AutoPopupNotificationSystemUnderInfluence
    {
        get { return this.autoPopupNotificationSystemUnderInfluence; }
        set
        {
            this.autoPopupNotificationSystemUnderInfluence = value;
            this.SaveToRegistry("AutoPopupNotificationSystemUnderInfluence", this.autoPopupNotificationSystemUnderInfluence);
        }
    }

    public bool AutoPopupNotificationTimeBubbleCreated
    {
        get { return this.autoPopupNotificationTimeBubbleCreated; }
        set
        {
            this.autoPopupNotificationTimeBubbleCreated = value;
            this.SaveToRegistry("AutoPopupNotificationTimeBubbleCreated", this.autoPopupNotificationTimeBubbleCreated);
        }
    }

    public bool AutoPopupNotificationTimeBubbleExpired
    {
        get { return this.autoPopupNotificationTimeBubbleExpired; }
        set
        {
            this.autoPopupNotificationTimeBubbleExpired = value;
            this.SaveToRegistry("AutoPopupNotificationTimeBubbleExpired", this.autoPopupNotificationTimeBubbleExpired);
        }
    }

    public bool AutoPopupNotificationTimeBubbleUnused
    {
        get { return this.autoPopupNotificationTimeBubbleUnused; }
        set
        {
            this.autoPopupNotificationTimeBubbleUnused = value;
            this.SaveToRegistry("AutoPopupNotificationTimeBubbleUnused", this.autoPopupNotificationTimeBubbleUnused);
        }
    }

    public bool AutoPopupNotificationTechnologyNeeded
    {
        get { return this.autoPopupNotificationTechnologyNeeded; }
        set
        {
            this.autoPopupNotificationTechnologyNeeded = value;
            this.SaveToRegistry("AutoPopupNotificationTechnologyNeeded", this.autoPopupNotificationTechnologyNeeded);
        }
    }

    public bool AutoPopupNotificationTechnologyUnlocked
    {
        get { return this.autoPopupNotificationTechnologyUnlocked; }
        set
        {
            this.autoPopupNotificationTechnologyUnlocked = value;
            this.SaveToRegistry("AutoPopupNotificationTechnologyUnlocked", this.autoPopupNotificationTechnologyUnlocked);
        }
    }

    public bool AutoPopupNotificationTechnologyStageUnlocked
    {
        get { return this.autoPopupNotificationTechnologyStageUnlocked; }
        set
        {
            this.autoPopupNotificationTechnologyStageUnlocked = value;
            this.SaveToRegistry("AutoPopupNotificationTechnologyStageUnlocked", this.autoPopupNotificationTechnologyStageUnlocked);
        }
    }

    public bool AutoPopupNotificationTradingHeadquarterUnlocked
    {
        get { return this.autoPopupNotificationTradingHeadquarterUnlocked; }
        set
        {
            this.autoPopupNotificationTradingHeadquarterUnlocked = value;
            this.SaveToRegistry("AutoPopupNotificationTradingHeadquarterUnlocked", this.autoPopupNotificationTradingHeadquarterUnlocked);
        }
    }

    public bool AutoPopupNotificationSpecialNodeDiscovered
    {
        get { return this.autoPopupNotificationSpecialNodeDiscovered; }
        set
        {
            this.autoPopupNotificationSpecialNodeDiscovered = value;
            this.SaveToRegistry("AutoPopupNotificationSpecialNodeDiscovered", this.autoPopupNotificationSpecialNodeDiscovered);
        }
    }

    public bool AutoPopupNotificationSpecialNodeOwned
    {
        get { return this.autoPopupNotificationSpecialNodeOwned; }
        set
        {
            this.autoPopupNotificationSpecialNodeOwned = value;
            this.SaveToRegistry("AutoPopupNotificationSpecialNodeOwned", this.autoPopupNotificationSpecialNodeOwned);
        }
    }

    public bool AutoPopupNotificationSpecialNodeLost
    {
        get { return this.autoPopupNotificationSpecialNodeLost; }
        set
        {
            this.autoPopupNotificationSpecialNodeLost = value;
            this.SaveToRegistry("AutoPopupNotificationSpecialNodeLost", this.autoPopupNotificationSpecialNodeLost);
        }
    }

    public bool AutoPopupNotificationVictoryImminent
    {
        get { return this.autoPopupNotificationVictoryImminent; }
        set
        {
            this.autoPopupNotificationVictoryImminent = value;
            this.SaveToRegistry("AutoPopupNotificationVictoryImminent", this.autoPopupNotificationVictoryImminent);
        }
    }

    public bool AutoPopupNotificationUniquePlanetDiscovered
    {
        get { return this.autoPopupNotificationUniquePlanetDiscovered; }
        set
        {
            this.autoPopupNotificationUniquePlanetDiscovered = value;
            this.SaveToRegistry("AutoPopupNotificationUniquePlanetDiscovered", this.autoPopupNotificationUniquePlanetDiscovered);
        }
    }

    public bool AutoPopupNotificationMetaplotFinished
    {
        get { return this.autoPopupNotificationMetaplotFinished; }
        set
        {
            this.autoPopupNotificationMetaplotFinished = value;
            this.SaveToRegistry("AutoPopupNotificationMetaplotFinished", this.autoPopupNotificationMetaplotFinished);
        }
    }

    public bool AutoPopupNotificationFactionPactCancelled
    {
        get { return this.autoPopupNotificationFactionPactCancelled; }
        set
        {
            this.autoPopupNotificationFactionPactCancelled = value;
            this.SaveToRegistry("AutoPopupNotificationFactionPactCancelled", this.autoPopupNotificationFactionPactCancelled);
        }
    }

    public bool AutoPopupNotificationPirateEmpireEliminated
    {
        get { return this.autoPopupNotificationPirateEmpireEliminated; }
        set
        {
            this.autoPopupNotificationPirateEmpireEliminated = value;
            this.SaveToRegistry("AutoPopupNotificationPirateEmpireEliminated", this.autoPopupNotificationPirateEmpireEliminated);
        }
    }

    /// <summary>
    /// This is the first of six switches that have a private Check method with the same name after
    /// the "Check" prefix. All six test the same downloadable content through
    /// CheckDownloadableContentConstraint. The property itself does not consult that check: its
    /// getter and setter work whatever the subscription state.
    /// </summary>
    public bool AutoPopupNotificationSystemMarkedByPirates
    {
        get { return this.autoPopupNotificationSystemMarkedByPirates; }
        set
        {
            this.autoPopupNotificationSystemMarkedByPirates = value;
            this.SaveToRegistry("AutoPopupNotificationSystemMarkedByPirates", this.autoPopupNotificationSystemMarkedByPirates);
        }
    }

    public bool AutoPopupNotificationPirateMissionReport
    {
        get { return this.autoPopupNotificationPirateMissionReport; }
        set
        {
            this.autoPopupNotificationPirateMissionReport = value;
            this.SaveToRegistry("AutoPopupNotificationPirateMissionReport", this.autoPopupNotificationPirateMissionReport);
        }
    }

    public bool AutoPopupNotificationShipLockedFromCombat
    {
        get { return this.autoPopupNotificationShipLockedFromCombat; }
        set
        {
            this.autoPopupNotificationShipLockedFromCombat = value;
            this.SaveToRegistry("AutoPopupNotificationShipLockedFromCombat", this.autoPopupNotificationShipLockedFromCombat);
        }
    }

    public bool AutoPopupNotificationShipLockedReactivated
    {
        get { return this.autoPopupNotificationShipLockedReactivated; }
        set
        {
            this.autoPopupNotificationShipLockedReactivated = value;
            this.SaveToRegistry("AutoPopupNotificationShipLockedReactivated", this.autoPopupNotificationShipLockedReactivated);
        }
    }

    public bool AutoPopupNotificationEmpireFreeSuperColonization
    {
        get { return this.autoPopupNotificationEmpireFreeSuperColonization; }
        set
        {
            this.autoPopupNotificationEmpireFreeSuperColonization = value;
            this.SaveToRegistry("AutoPopupNotificationEmpireFreeSuperColonization", this.autoPopupNotificationEmpireFreeSuperColonization);
        }
    }

    public bool AutoPopupNotificationNewUnlockedContent
    {
        get { return this.autoPopupNotificationNewUnlockedContent; }
        set
        {
            this.autoPopupNotificationNewUnlockedContent = value;
            this.SaveToRegistry("AutoPopupNotificationNewUnlockedContent", this.autoPopupNotificationNewUnlockedContent);
        }
    }

    /// <summary>
    /// PiratePeaceExpired is the only one of the six content-checked switches whose field starts
    /// false; SystemMarkedByPirates, PirateMissionReport, ShipLockedFromCombat,
    /// ShipLockedReactivated and EmpireFreeSuperColonization all start true.
    /// </summary>
    public bool AutoPopupNotificationPiratePeaceExpired
    {
        get { return this.autoPopupNotificationPiratePeaceExpired; }
        set
        {
            this.autoPopupNotificationPiratePeaceExpired = value;
            this.SaveToRegistry("AutoPopupNotificationPiratePeaceExpired", this.autoPopupNotificationPiratePeaceExpired);
        }
    }

    /// <summary>
    /// Runs as an enumerator, so the base binding is yielded first and the statements after it run
    /// only when enumeration resumes. Stored values are applied only here. Code that reads a switch
    /// before this enumerator has finished gets the field initializer, not the user's saved choice.
    /// </summary>
    public override System.Collections.IEnumerator BindServices()
    {
        // Yields the base class's BindServices enumerator before doing anything else, so this
        // manager's own registration and registry loading come after whatever the base binding
        // does.
        yield return base.BindServices();
        // The instance is registered under IGuiNotificationOptionsService before any stored value
        // is applied. Anything that resolves the service while the loop below is still running
        // gets this object, with some switches still holding their initializer defaults.
        Services.AddService<IGuiNotificationOptionsService>(this);
        // Only the options that Option.GetOptions returns for this interface are loaded. A switch
        // that has a property here but no matching option keeps its initializer value after
        // BindServices, even if its setter has written a key earlier.
        Option[] options = Option.GetOptions<IGuiNotificationOptionsService>(false);
        foreach (Option option in options)
        {
            // The read key is the prefix plus option.PropertyName, the same shape SaveToRegistry
            // writes, and option.Value is passed as the second argument. The value comes back
            // typed as object and is handed on unchanged, so converting it to the property's type
            // is left to the Option object.
            object value = Application.Registry.GetValue<object>((string)RegistryPathPrefix + option.PropertyName, option.Value);
            // Each option receives its value in the order GetOptions returned them. Because every
            // switch has its own field and its own key, that order does not change the final
            // state.
            option.SetValue(value);
        }
    }

    /// <summary>
    /// Maps a short notification name to a switch by adding the "AutoPopup" prefix and reading that
    /// public property through reflection. For example, "NotificationBattleReport" becomes
    /// "AutoPopupNotificationBattleReport" and returns that field. Matching is exact and
    /// case-sensitive, so "notificationBattleReport" finds nothing.
    /// </summary>
    public bool GetAutoPopupStatus(string notificationName)
    {
        // Starts at true, so a name that does not match any property counts as switched on. With a
        // null name the lookup uses the bare "AutoPopup", which matches none of the properties
        // here, so the result is true.
        bool returnedValue = true;
        // Type.GetProperty with only a name searches public instance and static members of the
        // runtime type. Every AutoPopup property here is public, so each one can be found. The
        // lookup runs on every call, and nothing caches it.
        System.Reflection.PropertyInfo propertyInfo = this.GetType().GetProperty("AutoPopup" + notificationName);
        if (propertyInfo != null)
        {
            // Casts the boxed result to bool. This succeeds for every AutoPopup property declared
            // here, since all of them are bool, but a property of another type matching the built
            // name would throw InvalidCastException.
            returnedValue = (bool)propertyInfo.GetValue(this, null);
        }
        return returnedValue;
    }

    /// <summary>
    /// Writes a switch by short name, using the same "AutoPopup" prefix as GetAutoPopupStatus. If
    /// no property matches, the call returns without doing anything and gives no error, so a
    /// misspelled name leaves both the field and the registry unchanged.
    /// </summary>
    public void SetAutoPopupStatus(string notificationName, bool state)
    {
        // Builds the name the same way as GetAutoPopupStatus, so a name that reads correctly
        // through one method also writes correctly through the other. For example,
        // "NotificationQuestBegun" targets AutoPopupNotificationQuestBegun in both.
        System.Reflection.PropertyInfo propertyInfo = this.GetType().GetProperty("AutoPopup" + notificationName);
        if (propertyInfo != null)
        {
            // Goes through the property setter rather than the field, so the new state is also
            // written to the registry key for that property, exactly as a direct assignment would
            // do.
            propertyInfo.SetValue(this, state, null);
        }
    }

    /// <summary>
    /// The single place where switches are written to the registry. The key is the prefix cast to
    /// string plus optionName, and the value is stored as bool. Every property setter passes its
    /// own name as optionName, which makes the written key match the key BindServices reads for the
    /// same option.
    /// </summary>
    private void SaveToRegistry(string optionName, bool value)
    {
        Application.Registry.SetValue<bool>((string)RegistryPathPrefix + optionName, value);
    }

    /// <summary>
    /// Returns the result of the shared content check for DownloadableContent9.ReadOnlyName. The
    /// method's name is "Check" followed by the name of the property it goes with. The five methods
    /// below repeat this for the other pirate and ship-lock switches, all against the same content
    /// name.
    /// </summary>
    private OptionTypeConstrainedResult CheckAutoPopupNotificationSystemMarkedByPirates()
    {
        return CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationPirateMissionReport()
    {
        return CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationShipLockedFromCombat()
    {
        return CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationShipLockedReactivated()
    {
        return CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationEmpireFreeSuperColonization()
    {
        return CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationPiratePeaceExpired()
    {
        return CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
    }

    /// <summary>
    /// Turns the subscription state of one downloadable content into a constraint result, with
    /// three possible outcomes. If the GUI wrapper has no entry for the name, the result is
    /// MinusInfinity. If the entry's accessibility flags include Subscribed, the result is NoError.
    /// If the entry exists without that flag, the result is ActivableNotOwned.
    /// </summary>
    private OptionTypeConstrainedResult CheckDownloadableContentConstraint(StaticString name)
    {
        // The StaticString is cast to string for the lookup. A null result is treated below as a
        // separate case, so an unknown name never reaches the accessibility test.
        GuiDLC guiDLC = Gui.GuiWrapperProviderService.GetGuiDLC((string)name);
        if (guiDLC != null)
        {
            // A flag test: it masks the accessibility value with Subscribed and compares the
            // result with Subscribed, so other bits set alongside it do not matter. For example,
            // Subscribed combined with any other flag still gives NoError.
            if ((guiDLC.DownloadableContent.Accessibility & DownloadableContentAccessibility.Subscribed) == DownloadableContentAccessibility.Subscribed)
            {
                return OptionTypeConstrainedResult.NoError;
            }
            // Reached when the content entry exists but the Subscribed bits are not all set in its
            // accessibility value.
            return OptionTypeConstrainedResult.ActivableNotOwned;
        }
        // Returned only when GetGuiDLC gives null for the name, which is a separate outcome from
        // an entry that exists but is not subscribed.
        return OptionTypeConstrainedResult.MinusInfinity;
    }
}
