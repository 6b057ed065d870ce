/*
 * Declares a fixed catalogue of failure flags, each a public static StaticString field built from
 * a string literal, with no methods or other logic. The runtime creates all of the fields in the
 * class's static initialization the first time any member is touched, in the order they appear, so
 * every flag exists before a caller reads one. Callers reach a flag by its field name, but the
 * value it holds is the literal passed to the constructor. In all but two entries that literal
 * repeats the field name exactly. Related names sit next to each other.
 */
using Cyrotor;

/// <summary>
/// Being static, the class cannot be instantiated or derived from. It only offers a shared place to
/// read the flags, and every member is reached through the type name. If any StaticString
/// construction below threw during static initialization, the first access to any flag would fail
/// with a TypeInitializationException, not only access to that one.
/// </summary>
public static class FailureFlags
{
    /// <summary>
    /// Every entry follows one pattern. The literal given to the constructor is the text the flag
    /// carries, and the field name is only how code refers to it. Renaming a field leaves its text
    /// unchanged. Editing a literal changes the text, while every reference by field name keeps
    /// compiling. So name and text can drift apart without any compiler error. For example,
    /// ComingSoon holds "ComingSoon" only because both were written the same.
    /// </summary>
    public static StaticString NotInEarlyAccess = new StaticString("NotInEarlyAccess");

    public static StaticString ComingSoon = new StaticString("ComingSoon");

    public static StaticString DLCNotAvailable = new StaticString("DLCNotAvailable");

    /// <summary>
    /// The CannotAfford entries begin with the plain form and continue with variants that add a
    /// suffix, such as OnFleet, Retrofit and Buyout. Each is its own instance with its own text,
    /// even where one name is a prefix of another. For example, CannotAfford and CannotAffordBuyout
    /// carry "CannotAfford" and "CannotAffordBuyout", two different strings.
    /// </summary>
    public static StaticString CannotAfford = new StaticString("CannotAfford");

    public static StaticString CannotAffordOnFleet = new StaticString("CannotAffordOnFleet");

    public static StaticString CannotAffordRetrofit = new StaticString("CannotAffordRetrofit");

    public static StaticString CannotAffordBuyout = new StaticString("CannotAffordBuyout");

    /// <summary>
    /// From here the buyout variants come in pairs that differ by one word, EmpireMoney or
    /// EmpirePoint, for technology and for system. Picking the other member of a pair gives a
    /// different text, even though the field names look nearly alike. CannotAffordEmpirePointBuyout
    /// on this line has neither the Technology nor the System word, so it is separate from both
    /// pairs below.
    /// </summary>
    public static StaticString CannotAffordEmpirePointBuyout = new StaticString("CannotAffordEmpirePointBuyout");

    public static StaticString CannotAffordTechnologyEmpireMoneyBuyout = new StaticString("CannotAffordTechnologyEmpireMoneyBuyout");

    public static StaticString CannotAffordTechnologyEmpirePointBuyout = new StaticString("CannotAffordTechnologyEmpirePointBuyout");

    public static StaticString CannotAffordSystemEmpireMoneyBuyout = new StaticString("CannotAffordSystemEmpireMoneyBuyout");

    public static StaticString CannotAffordSystemEmpirePointBuyout = new StaticString("CannotAffordSystemEmpirePointBuyout");

    /// <summary>
    /// The outpost buyout entry has only one form here, with no EmpireMoney or EmpirePoint variant
    /// beside it, unlike the technology and system pairs above.
    /// </summary>
    public static StaticString CannotAffordOutpostBuyout = new StaticString("CannotAffordOutpostBuyout");

    /// <summary>
    /// Three ExtraCosts entries differ only in their last words: OnOneShip, OnAllShips and
    /// OnEmpire. Each carries its full name as text, so code choosing among them selects by that
    /// whole suffix.
    /// </summary>
    public static StaticString CannotAffordExtraCostsOnOneShip = new StaticString("CannotAffordExtraCostsOnOneShip");

    public static StaticString CannotAffordExtraCostsOnAllShips = new StaticString("CannotAffordExtraCostsOnAllShips");

    public static StaticString CannotAffordExtraCostsOnEmpire = new StaticString("CannotAffordExtraCostsOnEmpire");

    public static StaticString CannotAffordHeroHeal = new StaticString("CannotAffordHeroHeal");

    public static StaticString CannotAffordRepair = new StaticString("CannotAffordRepair");

    /// <summary>
    /// These last CannotAfford entries drop the Buyout suffix and end with EmpirePoints,
    /// EmpireMoney or ResourceCost. They are distinct from the EmpirePointBuyout and
    /// EmpireMoneyBuyout texts above, even though the names share words.
    /// </summary>
    public static StaticString CannotAffordEmpirePoints = new StaticString("CannotAffordEmpirePoints");

    public static StaticString CannotAffordEmpireMoney = new StaticString("CannotAffordEmpireMoney");

    public static StaticString CannotAffordResourceCost = new StaticString("CannotAffordResourceCost");

    /// <summary>
    /// The Buyout-prefixed entries here name refusals that are not about cost, unlike the
    /// CannotAfford…Buyout entries above. Each keeps its field name as its text.
    /// </summary>
    public static StaticString BuyoutTechnologyNotUnlocked = new StaticString("BuyoutTechnologyNotUnlocked");

    public static StaticString BuyoutForbiddenOnThisConstruction = new StaticString("BuyoutForbiddenOnThisConstruction");

    public static StaticString BuyoutIncompatibleAffinity = new StaticString("BuyoutIncompatibleAffinity");

    /// <summary>
    /// The Construction-prefixed entries run through here. NoRelevantConstruction closes the group
    /// even though it does not share the prefix, so a search by prefix alone would miss it.
    /// </summary>
    public static StaticString ConstructionIsTurnBased = new StaticString("ConstructionIsTurnBased");

    public static StaticString ConstructionAlreadyBoughtOut = new StaticString("ConstructionAlreadyBoughtOut");

    public static StaticString ConstructionWillBeFinishedNextTurn = new StaticString("ConstructionWillBeFinishedNextTurn");

    public static StaticString ConstructionWillBeCancelled = new StaticString("ConstructionWillBeCancelled");

    public static StaticString ConstructionAlreadyQueued = new StaticString("ConstructionAlreadyQueued");

    public static StaticString ConstructionNoLongerValid = new StaticString("ConstructionNoLongerValid");

    public static StaticString NoRelevantConstruction = new StaticString("NoRelevantConstruction");

    /// <summary>
    /// The fleet entries start here. FleetNotInOrbit, FleetNotInFriendlyOrbit and
    /// FleetsNotInSameOrbit are three separate texts. The last uses the plural Fleets, which a
    /// search for the singular prefix with its capital N would not find.
    /// </summary>
    public static StaticString FleetNotInOrbit = new StaticString("FleetNotInOrbit");

    public static StaticString FleetNotInFriendlyOrbit = new StaticString("FleetNotInFriendlyOrbit");

    public static StaticString FleetsNotInSameOrbit = new StaticString("FleetsNotInSameOrbit");

    public static StaticString FleetCannotBeModified = new StaticString("FleetCannotBeModified");

    /// <summary>
    /// Hero-ship entries are spread among the fleet ones: FleetCannotDisbandLoneHero,
    /// CannotMoveHeroShip and HeroShipCannotBeScrapped. Each has its own text, separate from the
    /// general ShipCannotBeScrapped two lines below.
    /// </summary>
    public static StaticString FleetCannotDisbandLoneHero = new StaticString("FleetCannotDisbandLoneHero");

    public static StaticString CannotMoveHeroShip = new StaticString("CannotMoveHeroShip");

    public static StaticString OneOfFleetsCannotBeModified = new StaticString("OneOfFleetsCannotBeModified");

    public static StaticString HeroShipCannotBeScrapped = new StaticString("HeroShipCannotBeScrapped");

    public static StaticString ShipCannotBeScrapped = new StaticString("ShipCannotBeScrapped");

    /// <summary>
    /// ShipIsInEncounter and OneOrMoreFleetsAreInEncounter are separate flags with separate texts.
    /// The encounter entries further down, such as EncounterInProgress, are yet another set.
    /// </summary>
    public static StaticString ShipIsInEncounter = new StaticString("ShipIsInEncounter");

    public static StaticString OneOrMoreFleetsAreInEncounter = new StaticString("OneOrMoreFleetsAreInEncounter");

    public static StaticString TooManyCommandPoints = new StaticString("TooManyCommandPoints");

    public static StaticString ShipCannotBeReassigned = new StaticString("ShipCannotBeReassigned");

    public static StaticString ShipCannotBeInHangar = new StaticString("ShipCannotBeInHangar");

    /// <summary>
    /// The selection entries here are separate from NoSelection and NoShipsSelected, which appear
    /// much further down with texts of their own.
    /// </summary>
    public static StaticString MustSelectOnlyFleets = new StaticString("MustSelectOnlyFleets");

    public static StaticString FleetsArentYours = new StaticString("FleetsArentYours");

    public static StaticString NoFleetSelected = new StaticString("NoFleetSelected");

    public static StaticString HangarIsSelectedInsteadOfFleet = new StaticString("HangarIsSelectedInsteadOfFleet");

    public static StaticString NeedTwoFleetsSelected = new StaticString("NeedTwoFleetsSelected");

    /// <summary>
    /// NotEnoughActionPoints sits among the fleet entries. Its text shares only the NotEnough
    /// prefix with NotEnoughManpower below, whose text is spelled differently from its field.
    /// </summary>
    public static StaticString NotEnoughActionPoints = new StaticString("NotEnoughActionPoints");

    public static StaticString FleetIsAllied = new StaticString("FleetIsAllied");

    /// <summary>
    /// From here to CannotAttackHangar the entries are about attack targets. FleetCannotFight and
    /// EnemyFleetCannotFight differ only by the Enemy word, and NoAttackableFleet and
    /// NoAttackableSystem differ only by their last word.
    /// </summary>
    public static StaticString PrivateersCannotAttackPirates = new StaticString("PrivateersCannotAttackPirates");

    public static StaticString PrivateersCannotAttackMinorSystem = new StaticString("PrivateersCannotAttackMinorSystem");

    public static StaticString FleetRequired = new StaticString("FleetRequired");

    public static StaticString FleetCannotFight = new StaticString("FleetCannotFight");

    public static StaticString EnemyFleetCannotFight = new StaticString("EnemyFleetCannotFight");

    public static StaticString NoAttackableFleet = new StaticString("NoAttackableFleet");

    public static StaticString NoAttackableSystem = new StaticString("NoAttackableSystem");

    public static StaticString FleetNoneAppropriateInOrbit = new StaticString("FleetNoneAppropriateInOrbit");

    public static StaticString CannotAttackHangar = new StaticString("CannotAttackHangar");

    /// <summary>
    /// Colonization entries begin here and run to CannotColonizeNeighboursOfEmpire. They mix names
    /// about the empire, the planet, the star system and the node. StarSystemStateIsntOutpost and
    /// StarSystemStateIsntColony are a pair that differs in its final word.
    /// </summary>
    public static StaticString EmpireCannotColonize = new StaticString("EmpireCannotColonize");

    public static StaticString PlanetsArentColonizable = new StaticString("PlanetsArentColonizable");

    public static StaticString NoProbeInStock = new StaticString("NoProbeInStock");

    public static StaticString StarSystemStateIsntOutpost = new StaticString("StarSystemStateIsntOutpost");

    public static StaticString StarSystemStateIsntColony = new StaticString("StarSystemStateIsntColony");

    public static StaticString PlanetColonizationQueued = new StaticString("PlanetColonizationQueued");

    public static StaticString PlanetAlreadyColonized = new StaticString("PlanetAlreadyColonized");

    public static StaticString NodeIsNotStarSystem = new StaticString("NodeIsNotStarSystem");

    public static StaticString SystemAlreadyColonized = new StaticString("SystemAlreadyColonized");

    /// <summary>
    /// MaximumOnePlanetPerOutpost is one of several Maximum-prefixed names. The trading-company
    /// ones appear much later, so they are not grouped with it.
    /// </summary>
    public static StaticString MaximumOnePlanetPerOutpost = new StaticString("MaximumOnePlanetPerOutpost");

    public static StaticString CannotColonizeUnderEnemyInfluence = new StaticString("CannotColonizeUnderEnemyInfluence");

    public static StaticString CannotColonizeHuntingGrounds = new StaticString("CannotColonizeHuntingGrounds");

    public static StaticString OutpostHasNoMigrationSource = new StaticString("OutpostHasNoMigrationSource");

    public static StaticString NodeIsNotVisible = new StaticString("NodeIsNotVisible");

    public static StaticString CannotColonizeNeighboursOfEmpire = new StaticString("CannotColonizeNeighboursOfEmpire");

    /// <summary>
    /// The two CannotAttackEmpireBecause entries share that prefix and then differ in their
    /// endings. Matching texts such as CannotAttackForDiplomaticReason and
    /// CannotAttackUnderEnemyInfluence are placed separately further down.
    /// </summary>
    public static StaticString CannotAttackEmpireBecauseContextualDiplomacy = new StaticString("CannotAttackEmpireBecauseContextualDiplomacy");

    public static StaticString CannotAttackEmpireBecauseTrespassingTermIsPending = new StaticString("CannotAttackEmpireBecauseTrespassingTermIsPending");

    /// <summary>
    /// Entries for actions already under way start here. EncounterAlreadyInProgress,
    /// EncounterInProgress, EncounterInPreparation and EncounterInProgressOnEmpire are four
    /// separate texts that differ only slightly, so each reference must use the exact field.
    /// </summary>
    public static StaticString GroundBattleInProgress = new StaticString("GroundBattleInProgress");

    public static StaticString EncounterAlreadyInProgress = new StaticString("EncounterAlreadyInProgress");

    public static StaticString EncounterInProgress = new StaticString("EncounterInProgress");

    public static StaticString EncounterInPreparation = new StaticString("EncounterInPreparation");

    public static StaticString EncounterInProgressOnEmpire = new StaticString("EncounterInProgressOnEmpire");

    public static StaticString ContenderHasRetreated = new StaticString("ContenderHasRetreated");

    /// <summary>
    /// The SystemIsBeing entries below differ only in their final verb, Invaded, Blockaded, Frozen
    /// or Converted. SiegeInProgress and NodeIsBeingGuarded sit next to them with different
    /// prefixes.
    /// </summary>
    public static StaticString NodeIsBeingGuarded = new StaticString("NodeIsBeingGuarded");

    public static StaticString SiegeInProgress = new StaticString("SiegeInProgress");

    public static StaticString SystemIsBeingInvaded = new StaticString("SystemIsBeingInvaded");

    public static StaticString SystemIsBeingBlockaded = new StaticString("SystemIsBeingBlockaded");

    public static StaticString SystemIsBeingFrozen = new StaticString("SystemIsBeingFrozen");

    public static StaticString SystemIsBeingConverted = new StaticString("SystemIsBeingConverted");

    /// <summary>
    /// Exploration and curiosity entries. CuriosityIsBeingResearched and NoSearchableCuriosity are
    /// here, while CuriosityIsLocked, CuriosityMustBeSearchedByFleet and
    /// CannotSearchCuriosityGuardian appear much later.
    /// </summary>
    public static StaticString NoExplorableNode = new StaticString("NoExplorableNode");

    public static StaticString CuriosityIsBeingResearched = new StaticString("CuriosityIsBeingResearched");

    public static StaticString NoSearchableCuriosity = new StaticString("NoSearchableCuriosity");

    public static StaticString MothershipAlreadyBeingReclaimed = new StaticString("MothershipAlreadyBeingReclaimed");

    public static StaticString NoWreckedMothership = new StaticString("NoWreckedMothership");

    /// <summary>
    /// This field's text does not match its name. It carries "NotEnoughManPower" with a capital P,
    /// while the field is spelled with a lowercase p. ManpowerFull further down keeps the lowercase
    /// p in both its name and its text. Anything that compares these texts as written sees the two
    /// manpower flags spelled differently.
    /// </summary>
    public static StaticString NotEnoughManpower = new StaticString("NotEnoughManPower");

    /// <summary>
    /// CannotAttackOwnSystem differs from the later CannotDestroyYourOwnSystem in both verb and
    /// wording. The two texts are unrelated strings, even though the names read alike.
    /// </summary>
    public static StaticString CannotAttackOwnSystem = new StaticString("CannotAttackOwnSystem");

    public static StaticString NoSuitableSystemFound = new StaticString("NoSuitableSystemFound");

    public static StaticString NoSuitablePlanetFound = new StaticString("NoSuitablePlanetFound");

    public static StaticString NotUnderSiege = new StaticString("NotUnderSiege");

    /// <summary>
    /// OpponentMilitaryPower and SystemAlreadyAttackedThisTurn sit among the system-search entries.
    /// Each carries its own name as text.
    /// </summary>
    public static StaticString OpponentMilitaryPower = new StaticString("OpponentMilitaryPower");

    public static StaticString SystemAlreadyAttackedThisTurn = new StaticString("SystemAlreadyAttackedThisTurn");

    /// <summary>
    /// The path and direction entries here are separate from the movement entries further down,
    /// such as CannotSeeValidPath and NoMovementPoints, which have texts of their own.
    /// </summary>
    public static StaticString CannotFollowPath = new StaticString("CannotFollowPath");

    public static StaticString DirectionIsInvalid = new StaticString("DirectionIsInvalid");

    public static StaticString ResourceDoesntExistHere = new StaticString("ResourceDoesntExistHere");

    /// <summary>
    /// Hangar and ship-maintenance entries. ShipsArentDocked, AllShipsUpToDate and
    /// AllShipsAreHealthy sit beside the retrofit refusals. CannotRetrofitHeroShip and
    /// CannotRetrofitShip are two separate texts.
    /// </summary>
    public static StaticString SystemHasNoHangar = new StaticString("SystemHasNoHangar");

    public static StaticString NoShipsSelected = new StaticString("NoShipsSelected");

    public static StaticString AllShipsUpToDate = new StaticString("AllShipsUpToDate");

    public static StaticString ShipsArentDocked = new StaticString("ShipsArentDocked");

    public static StaticString AllShipsAreHealthy = new StaticString("AllShipsAreHealthy");

    public static StaticString CannotRetrofitHeroShip = new StaticString("CannotRetrofitHeroShip");

    public static StaticString CannotRetrofitShip = new StaticString("CannotRetrofitShip");

    public static StaticString ShipLockedInGarrison = new StaticString("ShipLockedInGarrison");

    /// <summary>
    /// Only these two entries use the Error prefix in both name and text.
    /// </summary>
    public static StaticString ErrorMissingContext = new StaticString("ErrorMissingContext");

    public static StaticString ErrorShipInvalid = new StaticString("ErrorShipInvalid");

    /// <summary>
    /// AcademyNotDiscovered is separate from AcademyLocationUnknown and YouDontOwnTheAcademy
    /// further down. Each academy-related entry keeps its own name as its text.
    /// </summary>
    public static StaticString AcademyNotDiscovered = new StaticString("AcademyNotDiscovered");

    public static StaticString NoEmpireMet = new StaticString("NoEmpireMet");

    public static StaticString MissingMilitaryTech = new StaticString("MissingMilitaryTech");

    public static StaticString NoQuestReceived = new StaticString("NoQuestReceived");

    public static StaticString PlanetNotOwned = new StaticString("PlanetNotOwned");

    public static StaticString NoReductionAvailable = new StaticString("NoReductionAvailable");

    public static StaticString NoTerraformationAvailable = new StaticString("NoTerraformationAvailable");

    public static StaticString SystemAlreadyAtMaxLevel = new StaticString("SystemAlreadyAtMaxLevel");

    /// <summary>
    /// Recipe entries run from EmptyRecipe to RecipeTechnologyNotResearched. AlreadyExists has no
    /// recipe word in its name or text, although it sits in this group.
    /// </summary>
    public static StaticString EmptyRecipe = new StaticString("EmptyRecipe");

    public static StaticString WrongNumberOfIngredients = new StaticString("WrongNumberOfIngredients");

    public static StaticString IncompleteIngredients = new StaticString("IncompleteIngredients");

    public static StaticString AlreadyExists = new StaticString("AlreadyExists");

    public static StaticString CannotCreateRecipe = new StaticString("CannotCreateRecipe");

    public static StaticString RecipeTechnologyNotResearched = new StaticString("RecipeTechnologyNotResearched");

    /// <summary>
    /// The two MustHave…OrFindAcademy entries share a pattern and differ in their middle word.
    /// </summary>
    public static StaticString AcademyLocationUnknown = new StaticString("AcademyLocationUnknown");

    public static StaticString YouDontOwnTheAcademy = new StaticString("YouDontOwnTheAcademy");

    public static StaticString MustHaveTechnologyOrFindAcademy = new StaticString("MustHaveTechnologyOrFindAcademy");

    public static StaticString MustBuildImprovementOrFindAcademy = new StaticString("MustBuildImprovementOrFindAcademy");

    public static StaticString HeroUnlockIsCurrentlyLocked = new StaticString("HeroUnlockIsCurrentlyLocked");

    public static StaticString HeroHealingIsCurrentlyLocked = new StaticString("HeroHealingIsCurrentlyLocked");

    /// <summary>
    /// This field's text does not match its name. MustHaveTechnology carries just "Technology",
    /// while the next entry, MustntHaveTechnology, keeps its full name as its text. The pair is
    /// therefore not symmetrical: one text is "Technology" and the other is "MustntHaveTechnology".
    /// No other field in the class carries "Technology" as its text.
    /// </summary>
    public static StaticString MustHaveTechnology = new StaticString("Technology");

    public static StaticString MustntHaveTechnology = new StaticString("MustntHaveTechnology");

    public static StaticString MustntHaveAffinity = new StaticString("MustntHaveAffinity");

    /// <summary>
    /// Hero entries run from here to HeroAssignmentLockedBecauseContextualDiplomacy.
    /// FleetAlreadyHasAHero and SystemAlreadyHasAHero differ only in their first word.
    /// </summary>
    public static StaticString HeroAssignmentOnCooldown = new StaticString("HeroAssignmentOnCooldown");

    public static StaticString HeroIsInjured = new StaticString("HeroIsInjured");

    public static StaticString NoHeroesInDepartment = new StaticString("NoHeroesInDepartment");

    public static StaticString FleetAlreadyHasAHero = new StaticString("FleetAlreadyHasAHero");

    public static StaticString CannotDoThisOnAttachedMothership = new StaticString("CannotDoThisOnAttachedMothership");

    public static StaticString FleetIsBusy = new StaticString("FleetIsBusy");

    public static StaticString SystemAlreadyHasAHero = new StaticString("SystemAlreadyHasAHero");

    public static StaticString FleetIsEmpty = new StaticString("FleetIsEmpty");

    public static StaticString FleetIsPrivateers = new StaticString("FleetIsPrivateers");

    public static StaticString FleetIsAutomated = new StaticString("FleetIsAutomated");

    public static StaticString NotHeroAssignation = new StaticString("NotHeroAssignation");

    public static StaticString HeroAssignmentLockedBecauseContextualDiplomacy = new StaticString("HeroAssignmentLockedBecauseContextualDiplomacy");

    /// <summary>
    /// The trading-company entries come in two triples of closely related names: three
    /// Maximum…Reached entries and the Invalid…Headquarters and Invalid…Subsidiaries pair, followed
    /// by the …SubsidiariesIsZero entry.
    /// </summary>
    public static StaticString MaximumNumberOfTradingCompaniesReached = new StaticString("MaximumNumberOfTradingCompaniesReached");

    public static StaticString MaximumNumberOfTradingCompanyHeadquartersReached = new StaticString("MaximumNumberOfTradingCompanyHeadquartersReached");

    public static StaticString MaximumNumberOfTradingCompanySubsidiariesReached = new StaticString("MaximumNumberOfTradingCompanySubsidiariesReached");

    public static StaticString InvalidColonizedStarSystemWithTradingCompanyHeadquarters = new StaticString("InvalidColonizedStarSystemWithTradingCompanyHeadquarters");

    public static StaticString InvalidColonizedStarSystemWithTradingCompanySubsidiaries = new StaticString("InvalidColonizedStarSystemWithTradingCompanySubsidiaries");

    public static StaticString MaximumNumberOfTradingCompanySubsidiariesIsZero = new StaticString("MaximumNumberOfTradingCompanySubsidiariesIsZero");

    /// <summary>
    /// ShipDesignIsUnchanged and ShipDesignIsInvalid are a pair with different texts.
    /// </summary>
    public static StaticString ShipDesignIsUnchanged = new StaticString("ShipDesignIsUnchanged");

    public static StaticString ShipDesignIsInvalid = new StaticString("ShipDesignIsInvalid");

    /// <summary>
    /// The PowerTooLow entries differ only in their Empire or Fleet prefix. DetectionLevelTooLow
    /// shares the TooLow ending.
    /// </summary>
    public static StaticString DetectionLevelTooLow = new StaticString("DetectionLevelTooLow");

    public static StaticString EmpireExpeditionPowerTooLow = new StaticString("EmpireExpeditionPowerTooLow");

    public static StaticString FleetExpeditionPowerTooLow = new StaticString("FleetExpeditionPowerTooLow");

    public static StaticString CuriosityIsLocked = new StaticString("CuriosityIsLocked");

    public static StaticString QuestConditionsNotMet = new StaticString("QuestConditionsNotMet");

    public static StaticString CuriosityMustBeSearchedByFleet = new StaticString("CuriosityMustBeSearchedByFleet");

    /// <summary>
    /// Three CannotAttack entries with different endings sit together here, apart from the
    /// CannotAttackEmpireBecause pair and CannotAttackOwnSystem above.
    /// </summary>
    public static StaticString CannotAttackUnderEnemyInfluence = new StaticString("CannotAttackUnderEnemyInfluence");

    public static StaticString CannotAttackForDiplomaticReason = new StaticString("CannotAttackForDiplomaticReason");

    public static StaticString CannotAttackForUnknownReason = new StaticString("CannotAttackForUnknownReason");

    public static StaticString CannotDoThisWhenAtWar = new StaticString("CannotDoThisWhenAtWar");

    public static StaticString CannotConvertRoots = new StaticString("CannotConvertRoots");

    /// <summary>
    /// CannotRaidSystem and CannotRaidSystemBecauseContextualDiplomacy carry separate texts. The
    /// second is one of several names ending in BecauseContextualDiplomacy across the class.
    /// </summary>
    public static StaticString CannotRaidSystem = new StaticString("CannotRaidSystem");

    public static StaticString CannotRaidSystemBecauseContextualDiplomacy = new StaticString("CannotRaidSystemBecauseContextualDiplomacy");

    /// <summary>
    /// These three entries share no prefix, and each keeps its own name as its text.
    /// </summary>
    public static StaticString FleetLogisticsModulesFull = new StaticString("FleetLogisticsModulesFull");

    public static StaticString SystemResourcesEmpty = new StaticString("SystemResourcesEmpty");

    public static StaticString SystemIsAlreadyBeingLeeched = new StaticString("SystemIsAlreadyBeingLeeched");

    /// <summary>
    /// Movement entries, separate from CannotFollowPath and DirectionIsInvalid above.
    /// </summary>
    public static StaticString NextNodeUnknown = new StaticString("NextNodeUnknown");

    public static StaticString DiplomacyPreventsPassing = new StaticString("DiplomacyPreventsPassing");

    public static StaticString CannotSeeValidPath = new StaticString("CannotSeeValidPath");

    public static StaticString NeedFreeMovement = new StaticString("NeedFreeMovement");

    public static StaticString NoMovementPoints = new StaticString("NoMovementPoints");

    /// <summary>
    /// The Request-prefixed entries and the diplomacy-state entries follow. NotAtWarWithEmpire and
    /// InAllianceWithEmpire differ in both wording and text.
    /// </summary>
    public static StaticString RequestNotInGalaxyView = new StaticString("RequestNotInGalaxyView");

    public static StaticString RequestEmpireNotInAnAlliance = new StaticString("RequestEmpireNotInAnAlliance");

    public static StaticString NotAtWarWithEmpire = new StaticString("NotAtWarWithEmpire");

    public static StaticString InAllianceWithEmpire = new StaticString("InAllianceWithEmpire");

    /// <summary>
    /// The three ForcedTruce entries differ only in their last words: Threshold, Cooldown and
    /// AlreadyPending. ThresholdNotMet, two entries below, is a separate text without the
    /// ForcedTruce prefix.
    /// </summary>
    public static StaticString ForcedTruceThreshold = new StaticString("ForcedTruceThreshold");

    public static StaticString ForcedTruceCooldown = new StaticString("ForcedTruceCooldown");

    public static StaticString ForcedTruceAlreadyPending = new StaticString("ForcedTruceAlreadyPending");

    public static StaticString DemandAlreadyInProgress = new StaticString("DemandAlreadyInProgress");

    public static StaticString ThresholdNotMet = new StaticString("ThresholdNotMet");

    /// <summary>
    /// Alliance entries. EmpireAlreadyInAnAlliance is separate from RequestEmpireNotInAnAlliance
    /// above, even though the two names share most of their words.
    /// </summary>
    public static StaticString EmpireAlreadyInAnAlliance = new StaticString("EmpireAlreadyInAnAlliance");

    public static StaticString NotEnoughPlayersForAlliance = new StaticString("NotEnoughPlayersForAlliance");

    public static StaticString AllianceIsFull = new StaticString("AllianceIsFull");

    public static StaticString AllianceIsPremade = new StaticString("AllianceIsPremade");

    /// <summary>
    /// These entries share no common prefix, and each carries its own name as its text.
    /// </summary>
    public static StaticString OtherEmpireCannotReceiveResource = new StaticString("OtherEmpireCannotReceiveResource");

    public static StaticString PrerequisitesNotMet = new StaticString("PrerequisitesNotMet");

    public static StaticString MarketplaceNotAccessible = new StaticString("MarketplaceNotAccessible");

    public static StaticString NoOpponentOutposts = new StaticString("NoOpponentOutposts");

    public static StaticString NoAdjacentColonizedStarSystem = new StaticString("NoAdjacentColonizedStarSystem");

    /// <summary>
    /// ManpowerFull keeps the lowercase p in its text, unlike the text held by NotEnoughManpower
    /// above.
    /// </summary>
    public static StaticString ManpowerFull = new StaticString("ManpowerFull");

    public static StaticString SystemGrowthEmpty = new StaticString("SystemGrowthEmpty");

    public static StaticString SystemPopulationFull = new StaticString("SystemPopulationFull");

    /// <summary>
    /// The two DepositPlanets entries differ only in their last words, NotOwnedAtAll and
    /// PartiallyOwned.
    /// </summary>
    public static StaticString DepositPlanetsNotOwnedAtAll = new StaticString("DepositPlanetsNotOwnedAtAll");

    public static StaticString DepositPlanetsPartiallyOwned = new StaticString("DepositPlanetsPartiallyOwned");

    /// <summary>
    /// BuyoutOutpostBlockedBecauseOfInfluence and BuyoutSystemImpossible use the Buyout prefix, but
    /// they are placed apart from the buyout entries near the top.
    /// </summary>
    public static StaticString BuyoutOutpostBlockedBecauseOfInfluence = new StaticString("BuyoutOutpostBlockedBecauseOfInfluence");

    public static StaticString BuyoutSystemImpossible = new StaticString("BuyoutSystemImpossible");

    /// <summary>
    /// The two MinorFactionQuest entries differ in their ending, AlreadyInProgress or Available.
    /// </summary>
    public static StaticString MinorFactionQuestAlreadyInProgress = new StaticString("MinorFactionQuestAlreadyInProgress");

    public static StaticString NoMinorFactionQuestAvailable = new StaticString("NoMinorFactionQuestAvailable");

    /// <summary>
    /// NoTradableSelected and TransactionInProgress carry texts separate from the other selection
    /// and in-progress entries.
    /// </summary>
    public static StaticString NoTradableSelected = new StaticString("NoTradableSelected");

    public static StaticString TransactionInProgress = new StaticString("TransactionInProgress");

    /// <summary>
    /// The Spaceport entries differ only in their endings, and each keeps its field name as its
    /// text.
    /// </summary>
    public static StaticString SpaceportNoDestination = new StaticString("SpaceportNoDestination");

    public static StaticString SpaceportUnderBlockade = new StaticString("SpaceportUnderBlockade");

    public static StaticString SpaceportUnderSege = new StaticString("SpaceportUnderSege");

    public static StaticString SpaceportDestinationIsPosition = new StaticString("SpaceportDestinationIsPosition");

    /// <summary>
    /// Government entries: Empty, Cooldown and Locked variants.
    /// </summary>
    public static StaticString GovernmentSelectionEmpty = new StaticString("GovernmentSelectionEmpty");

    public static StaticString GovernmentChangeCooldown = new StaticString("GovernmentChangeCooldown");

    public static StaticString GovernmentChangeLocked = new StaticString("GovernmentChangeLocked");

    /// <summary>
    /// Deck entries. NoChangesDeck follows the same NoChanges pattern as NoChangesMods and
    /// NoChangesDLC further down, but each has its own text.
    /// </summary>
    public static StaticString BattlePlayCardAlreadyInDeck = new StaticString("BattlePlayCardAlreadyInDeck");

    public static StaticString NoChangesDeck = new StaticString("NoChangesDeck");

    /// <summary>
    /// CannotColonizeSystem and CannotColonizePlanet are separate from the CannotColonize entries
    /// in the colonization group above.
    /// </summary>
    public static StaticString CannotColonizeSystem = new StaticString("CannotColonizeSystem");

    public static StaticString CannotColonizePlanet = new StaticString("CannotColonizePlanet");

    /// <summary>
    /// The entries about previous positions and population differ in their subjects, and each
    /// carries its full name as text.
    /// </summary>
    public static StaticString NoPreviousPosition = new StaticString("NoPreviousPosition");

    public static StaticString DifferentPreviousPositions = new StaticString("DifferentPreviousPositions");

    public static StaticString NoPopulationOnSystem = new StaticString("NoPopulationOnSystem");

    public static StaticString NoRepresentativesOnSystem = new StaticString("NoRepresentativesOnSystem");

    /// <summary>
    /// Planet-destruction entries run to DestructionWeaponCharging. The CannotDestroy names differ
    /// in small wording: Influenced, Owned, YourOwnSystem and YourOwnPlanet. Each is its own text.
    /// </summary>
    public static StaticString PlanetAlreadyDestroyed = new StaticString("PlanetAlreadyDestroyed");

    public static StaticString CannotDestroyInfluencedPlanets = new StaticString("CannotDestroyInfluencedPlanets");

    public static StaticString CannotDestroyOwnedPlanets = new StaticString("CannotDestroyOwnedPlanets");

    public static StaticString CannotDestroyYourOwnSystem = new StaticString("CannotDestroyYourOwnSystem");

    public static StaticString CannotDestroyYourOwnPlanet = new StaticString("CannotDestroyYourOwnPlanet");

    public static StaticString PlanetCannotBeDestroyed = new StaticString("PlanetCannotBeDestroyed");

    public static StaticString QuestPlanetCannotBeDestroyed = new StaticString("QuestPlanetCannotBeDestroyed");

    public static StaticString DestructionWeaponCharging = new StaticString("DestructionWeaponCharging");

    /// <summary>
    /// The two TimeBubble entries differ in their endings.
    /// </summary>
    public static StaticString TimeBubbleAlreadyPresent = new StaticString("TimeBubbleAlreadyPresent");

    public static StaticString TimeBubbleCannotBePlacedBecauseContextualDiplomacy = new StaticString("TimeBubbleCannotBePlacedBecauseContextualDiplomacy");

    /// <summary>
    /// Rooting entries run from AlreadyRooted to IsRooting. CannotRootColonize and
    /// CannotRootColonizeArmy differ only by the trailing Army, and CannotConvertRoots appears
    /// earlier outside this group.
    /// </summary>
    public static StaticString AlreadyRooted = new StaticString("AlreadyRooted");

    public static StaticString NotConnectedToRootNetwork = new StaticString("NotConnectedToRootNetwork");

    public static StaticString CannotRootEnemy = new StaticString("CannotRootEnemy");

    public static StaticString CannotRootColonize = new StaticString("CannotRootColonize");

    public static StaticString CannotRootColonizeArmy = new StaticString("CannotRootColonizeArmy");

    public static StaticString CannotRootEmpireBecauseContextualDiplomacy = new StaticString("CannotRootEmpireBecauseContextualDiplomacy");

    public static StaticString IsRooting = new StaticString("IsRooting");

    /// <summary>
    /// These general entries share no prefix. NoValidDestination is separate from
    /// SpaceportNoDestination above.
    /// </summary>
    public static StaticString PreviousAutomatedFleetStillAlive = new StaticString("PreviousAutomatedFleetStillAlive");

    public static StaticString ActionAlreadyInProgress = new StaticString("ActionAlreadyInProgress");

    public static StaticString NoValidDestination = new StaticString("NoValidDestination");

    public static StaticString NoSelection = new StaticString("NoSelection");

    /// <summary>
    /// Mod entries run to ModUploadError, with two non-Mod names in between, SteamNotRunning and
    /// NoChangesMods. The three ModAlreadyActive-style entries differ in their middle word.
    /// </summary>
    public static StaticString ModConfigurationInvalid = new StaticString("ModConfigurationInvalid");

    public static StaticString SteamNotRunning = new StaticString("SteamNotRunning");

    public static StaticString NoChangesMods = new StaticString("NoChangesMods");

    public static StaticString ModAlreadyActive = new StaticString("ModAlreadyActive");

    public static StaticString ModConversionAlreadyActive = new StaticString("ModConversionAlreadyActive");

    public static StaticString ModStandaloneAlreadyActive = new StaticString("ModStandaloneAlreadyActive");

    public static StaticString ModAlreadyExistsInWorkshop = new StaticString("ModAlreadyExistsInWorkshop");

    public static StaticString ModIsDownloading = new StaticString("ModIsDownloading");

    public static StaticString ModUpdateError = new StaticString("ModUpdateError");

    public static StaticString ModUploadError = new StaticString("ModUploadError");

    /// <summary>
    /// Faction-customization entries. Each has its own name as its text.
    /// </summary>
    public static StaticString CannotCustomizeRandomFaction = new StaticString("CannotCustomizeRandomFaction");

    public static StaticString CannotEditFaction = new StaticString("CannotEditFaction");

    public static StaticString CustomFactionsNotAllowed = new StaticString("CustomFactionsNotAllowed");

    /// <summary>
    /// These session-state entries are separate flags from NotInEarlyAccess at the top, even though
    /// both use the NotIn prefix.
    /// </summary>
    public static StaticString NotReady = new StaticString("NotReady");

    public static StaticString NotInGame = new StaticString("NotInGame");

    public static StaticString InMultiplayerSession = new StaticString("InMultiplayerSession");

    public static StaticString NotHostingSession = new StaticString("NotHostingSession");

    public static StaticString NotInStateTurnMain = new StaticString("NotInStateTurnMain");

    public static StaticString GameIsSaving = new StaticString("GameIsSaving");

    /// <summary>
    /// NoChangesDLC and DLCNotInstalled are separate from DLCNotAvailable near the top of the
    /// class.
    /// </summary>
    public static StaticString NoChangesDLC = new StaticString("NoChangesDLC");

    public static StaticString DLCNotInstalled = new StaticString("DLCNotInstalled");

    public static StaticString CannotSearchCuriosityGuardian = new StaticString("CannotSearchCuriosityGuardian");

    public static StaticString IncompatibleWithModdingTools = new StaticString("IncompatibleWithModdingTools");

    public static StaticString RequiresModdingTools = new StaticString("RequiresModdingTools");

    /// <summary>
    /// OnlyOncePerTurn and CannotAddFactionTrait stand alone between the modding and diplomacy
    /// entries.
    /// </summary>
    public static StaticString OnlyOncePerTurn = new StaticString("OnlyOncePerTurn");

    public static StaticString CannotAddFactionTrait = new StaticString("CannotAddFactionTrait");

    /// <summary>
    /// The diplomatic-term entries. The four ContextualTerm names differ only in their endings, and
    /// DiplomaticTermAlreadySelected differs from ContextualTermAlreadySelected only in its first
    /// word.
    /// </summary>
    public static StaticString DiplomaticTermAlreadySelected = new StaticString("DiplomaticTermAlreadySelected");

    public static StaticString ContextualTermAlreadySelected = new StaticString("ContextualTermAlreadySelected");

    public static StaticString ContextualTermOnCooldown = new StaticString("ContextualTermOnCooldown");

    public static StaticString ContextualTermRequiresContext = new StaticString("ContextualTermRequiresContext");

    public static StaticString ContextualTermDynamicEffectAlreadyChosen = new StaticString("ContextualTermDynamicEffectAlreadyChosen");

    public static StaticString DemandIncomplete = new StaticString("DemandIncomplete");

    public static StaticString SuggestTerms = new StaticString("SuggestTerms");

    /// <summary>
    /// NoHomeSystem and NoHomeSystemForAction are two texts. The second extends the first, but the
    /// two are separate instances.
    /// </summary>
    public static StaticString NoHomeSystem = new StaticString("NoHomeSystem");

    public static StaticString NoHomeSystemForAction = new StaticString("NoHomeSystemForAction");

    /// <summary>
    /// ArgosyDestroyed and ContractNoLongerValid share no prefix. ContractNoLongerValid has the
    /// same ending as ConstructionNoLongerValid near the top, but a different text.
    /// </summary>
    public static StaticString ArgosyDestroyed = new StaticString("ArgosyDestroyed");

    public static StaticString ContractNoLongerValid = new StaticString("ContractNoLongerValid");

    /// <summary>
    /// The pirate entries differ in wording, and each carries its full name as text.
    /// </summary>
    public static StaticString TargetIsAlliedToPirates = new StaticString("TargetIsAlliedToPirates");

    public static StaticString NoPirateFleetsAvailableForTarget = new StaticString("NoPirateFleetsAvailableForTarget");

    /// <summary>
    /// The mark entries run to the end of the class. TargetAlreadyMarked, CannotCancelOwnMark and
    /// MarkAlreadyInterrupted each keep their own names as their texts.
    /// </summary>
    public static StaticString TargetAlreadyMarked = new StaticString("TargetAlreadyMarked");

    public static StaticString CanOnlyMarkOtherMajorEmpireStarSystem = new StaticString("CanOnlyMarkOtherMajorEmpireStarSystem");

    public static StaticString CannotCancelOwnMark = new StaticString("CannotCancelOwnMark");

    /// <summary>
    /// MarkAlreadyInterrupted is the last field, so it is also the last one created during static
    /// initialization. The catalogue is complete only once this line has run.
    /// </summary>
    public static StaticString MarkAlreadyInterrupted = new StaticString("MarkAlreadyInterrupted");
}
