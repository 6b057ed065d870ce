/*
 * Collects the text keys of simulation properties as static readonly fields, grouped into one
 * nested static class per kind of object that holds them: empire, star system, planet, ship,
 * fleet, battle participants, senate, marketplace, tradables and more. Most fields are
 * StaticString values converted from a string literal. Fourteen are plain strings whose text holds
 * {0} or {1} placeholders, so they yield a key only after composite formatting. The same text
 * often appears in several classes; the nesting only groups names for callers, and two fields with
 * equal text give an equal key. The fields are readonly and nothing here keeps other state, so no
 * call order is needed.
 */
using UnityEngine;
using Cyrotor;

/// <summary>
/// Lives in the global namespace and is static, so it is never instantiated and its keys are
/// reached by path, as SimulationProperties.Empire.Population. The fields are readonly rather than
/// const, so type initialization sets them and they cannot be reassigned afterwards. For the same
/// reason they cannot serve as switch case labels or attribute arguments.
/// </summary>
public static class SimulationProperties
{
	/// <summary>
	/// Has the same text as Empire.CurrentTurn, so both fields give an equal key; this one is
	/// reachable without naming a nested class. A member added at this level may not share a name
	/// with a nested class such as Population, because one type cannot hold two members of the same
	/// name.
	/// </summary>
	public static readonly StaticString CurrentTurn = "CurrentTurn";

	/// <summary>
	/// Keys read on an empire. The fields of this nested class are initialized no later than the
	/// first access to one of them, independently of the outer class and of the sibling classes. A
	/// field's C# name does not always match its text, and only the text travels with the value.
	/// </summary>
	public static class Empire
	{
		/// <summary>
		/// Has the same text as Tradable.Lifetime, so these two fields give an equal key even
		/// though they sit in different groups.
		/// </summary>
		public static readonly StaticString Lifetime = "Lifetime";

		/// <summary>
		/// Has the same text as the outer SimulationProperties.CurrentTurn; editing only one of the
		/// two strings would turn one key into two.
		/// </summary>
		public static readonly StaticString CurrentTurn = "CurrentTurn";

		/// <summary>
		/// Separate from CurrentTurn; the two texts share only the Turn suffix, so each is its own
		/// key.
		/// </summary>
		public static readonly StaticString LastTurn = "LastTurn";

		/// <summary>
		/// The text keeps the Empire prefix, unlike StarSystem.GlobalScore, whose text is
		/// SystemGlobalScore; the two are distinct keys.
		/// </summary>
		public static readonly StaticString EmpireGlobalScore = "EmpireGlobalScore";

		/// <summary>
		/// The NumberOf… keys that follow each hold text identical to their field names.
		/// </summary>
		public static readonly StaticString NumberOfGalaxyNodes = "NumberOfGalaxyNodes";

		public static readonly StaticString NumberOfInitialAvailableStarSystemNodes = "NumberOfInitialAvailableStarSystemNodes";

		public static readonly StaticString NumberOfMajorEmpires = "NumberOfMajorEmpires";

		public static readonly StaticString NumberOfMinorEmpires = "NumberOfMinorEmpires";

		/// <summary>
		/// This is a distinct key from NumberOfMajorEmpires, and from
		/// Marketplace.MajorEmpiresCount, whose text has no NumberOf prefix.
		/// </summary>
		public static readonly StaticString NumberOfNonEliminatedMajorEmpires = "NumberOfNonEliminatedMajorEmpires";

		/// <summary>
		/// Starts the Net…, Empire…, …Upkeep and …Accumulator families. These share resource
		/// suffixes such as Money, Research and EmpirePoint, while Growth, Production, Lifeforce
		/// and Manpower appear in only some of them. A resource added to one family gets no entry
		/// in the others unless it is added there too.
		/// </summary>
		public static readonly StaticString NetEmpireGrowth = "NetEmpireGrowth";

		public static readonly StaticString NetEmpireProduction = "NetEmpireProduction";

		public static readonly StaticString NetEmpireMoney = "NetEmpireMoney";

		public static readonly StaticString NetEmpireResearch = "NetEmpireResearch";

		public static readonly StaticString NetEmpireEmpirePoint = "NetEmpireEmpirePoint";

		/// <summary>
		/// NetEmpireLifeforce differs in text from Fleet.NetLifeforce, so the two are separate
		/// keys.
		/// </summary>
		public static readonly StaticString NetEmpireLifeforce = "NetEmpireLifeforce";

		public static readonly StaticString EmpireMoney = "EmpireMoney";

		public static readonly StaticString EmpireResearch = "EmpireResearch";

		public static readonly StaticString EmpireEmpirePoint = "EmpireEmpirePoint";

		/// <summary>
		/// Has the same text as Law.EmpireMoneyUpkeep, so both fields give an equal key.
		/// </summary>
		public static readonly StaticString EmpireMoneyUpkeep = "EmpireMoneyUpkeep";

		public static readonly StaticString EmpireResearchUpkeep = "EmpireResearchUpkeep";

		/// <summary>
		/// Has the same text as Law.EmpireEmpirePointUpkeep, so both fields give an equal key.
		/// </summary>
		public static readonly StaticString EmpireEmpirePointUpkeep = "EmpireEmpirePointUpkeep";

		/// <summary>
		/// Has the same text as TimeBubble.EmpireTimeBubblesMoneyUpkeep, so both fields give an
		/// equal key.
		/// </summary>
		public static readonly StaticString EmpireTimeBubblesMoneyUpkeep = "EmpireTimeBubblesMoneyUpkeep";

		/// <summary>
		/// The field name is EmpireLawsUpkeep but the text is LawUpkeep; only the quoted text
		/// travels with the value, so anything matching on the string must use LawUpkeep.
		/// </summary>
		public static readonly StaticString EmpireLawsUpkeep = "LawUpkeep";

		/// <summary>
		/// The text shares the LawUpkeep stem with the field above but is a separate key.
		/// </summary>
		public static readonly StaticString LawUpkeepMultiplier = "LawUpkeepMultiplier";

		/// <summary>
		/// The five Accumulator keys cover Money, Research, Growth, EmpirePoint and Production.
		/// CommandPointsAccumulator and TradingRoutesIncomeAccumulator further down follow the same
		/// suffix but are not part of this run.
		/// </summary>
		public static readonly StaticString EmpireMoneyAccumulator = "EmpireMoneyAccumulator";

		public static readonly StaticString EmpireResearchAccumulator = "EmpireResearchAccumulator";

		public static readonly StaticString EmpireGrowthAccumulator = "EmpireGrowthAccumulator";

		public static readonly StaticString EmpireEmpirePointAccumulator = "EmpireEmpirePointAccumulator";

		public static readonly StaticString EmpireProductionAccumulator = "EmpireProductionAccumulator";

		public static readonly StaticString BankAccount = "BankAccount";

		/// <summary>
		/// Has the same text as Marketplace.DustGlobalProduction, so both give an equal key;
		/// Marketplace also has a DustGlobalProductionLastTurn key with different text.
		/// </summary>
		public static readonly StaticString DustGlobalProduction = "DustGlobalProduction";

		public static readonly StaticString DustInflation = "DustInflation";

		/// <summary>
		/// The Stock keys pair with Maximum…Stock keys for Research, Lifeforce and, further down,
		/// Manpower. EmpireEmpirePointStock has no Maximum partner in this class.
		/// </summary>
		public static readonly StaticString EmpireEmpirePointStock = "EmpireEmpirePointStock";

		public static readonly StaticString EmpireResearchStock = "EmpireResearchStock";

		public static readonly StaticString MothershipCount = "MothershipCount";

		public static readonly StaticString MaximumEmpireResearchStock = "MaximumEmpireResearchStock";

		public static readonly StaticString EmpireLifeforceStock = "EmpireLifeforceStock";

		public static readonly StaticString MaximumEmpireLifeforceStock = "MaximumEmpireLifeforceStock";

		public static readonly StaticString EmpireGrowth = "EmpireGrowth";

		/// <summary>
		/// Has the same text as StarSystem.Happiness and Planet.Happiness; Planet.HappinessRaw is a
		/// separate key.
		/// </summary>
		public static readonly StaticString Happiness = "Happiness";

		public static readonly StaticString GovernmentChangeHappinessMultiplier = "GovernmentChangeHappinessMultiplier";

		public static readonly StaticString BoostHappinessOnColonies = "BoostHappinessOnColonies";

		public static readonly StaticString UnhappyPopulationPercent = "UnhappyPopulationPercent";

		public static readonly StaticString OverColonizationThreshold = "OverColonizationThreshold";

		public static readonly StaticString OverColonizationConstant = "OverColonizationConstant";

		/// <summary>
		/// Has the same text as StarSystem.Population and Planet.Population, but not as
		/// Population.PopulationCount. This field and the nested class Population share a name
		/// without conflict because they belong to different types.
		/// </summary>
		public static readonly StaticString Population = "Population";

		public static readonly StaticString PopulationBoostCostMultiplier = "PopulationBoostCostMultiplier";

		/// <summary>
		/// This text carries no Empire prefix, so it is the key named DetectionLevel wherever it is
		/// read.
		/// </summary>
		public static readonly StaticString DetectionLevel = "DetectionLevel";

		/// <summary>
		/// Has the same text as Fleet.ExpeditionPower, so both fields give an equal key.
		/// </summary>
		public static readonly StaticString ExpeditionPower = "ExpeditionPower";

		/// <summary>
		/// The empire-level probe keys carry a Probe prefix in their text, so ProbeVisionRange and
		/// ProbeSpeed are distinct from Probe.VisionRange and Probe.Speed, whose texts are plain
		/// VisionRange and Speed.
		/// </summary>
		public static readonly StaticString ProbeVisionRange = "ProbeVisionRange";

		/// <summary>
		/// Three lifetime keys follow: base, flat random and variable random. Each is a separate
		/// key, and nothing here combines them.
		/// </summary>
		public static readonly StaticString ProbeBaseLifetime = "ProbeBaseLifetime";

		public static readonly StaticString ProbeFlatRandomLifetime = "ProbeFlatRandomLifetime";

		public static readonly StaticString ProbeVariableRandomLifetime = "ProbeVariableRandomLifetime";

		public static readonly StaticString ProbeSpeed = "ProbeSpeed";

		/// <summary>
		/// KnownSystemCount and SystemCount are distinct texts, so they give separate keys.
		/// </summary>
		public static readonly StaticString KnownSystemCount = "KnownSystemCount";

		public static readonly StaticString SystemCount = "SystemCount";

		/// <summary>
		/// OutpostCount, ProgressingOutpostCount and OutpostsSold are three independent keys;
		/// nothing here relates their values.
		/// </summary>
		public static readonly StaticString OutpostCount = "OutpostCount";

		public static readonly StaticString ProgressingOutpostCount = "ProgressingOutpostCount";

		public static readonly StaticString OutpostsSold = "OutpostsSold";

		public static readonly StaticString SystemOutpostSupply = "SystemOutpostSupply";

		/// <summary>
		/// The Can…, Has… and Ignores… keys are plain names; the key carries no value type, so the
		/// consumers decide what each holds.
		/// </summary>
		public static readonly StaticString HasAccessToMarketplace = "HasAccessToMarketplace";

		public static readonly StaticString CanSellShips = "CanSellShips";

		public static readonly StaticString CanBuyHeroes = "CanBuyHeroes";

		public static readonly StaticString CanHaveTradingCompanies = "CanHaveTradingCompanies";

		public static readonly StaticString IgnoresColdWarRules = "IgnoresColdWarRules";

		public static readonly StaticString HasPopulationDiversityEffect = "HasPopulationDiversityEffect";

		public static readonly StaticString PopulationImmigrationRatio = "PopulationImmigrationRatio";

		public static readonly StaticString ProductionSpentGainedAsEmpirePointEnabled = "ProductionSpentGainedAsEmpirePointEnabled";

		public static readonly StaticString CanRootSystems = "CanRootSystems";

		public static readonly StaticString HasSuperColonizer = "HasSuperColonizer";

		/// <summary>
		/// The field name says MaximumTurnsSince…, but the text below it is
		/// SuperColonizationGoldenAgeDurationMax. That text shares a stem with
		/// SuperColonizationGoldenAgeDurationIncrement two lines down, not with the field name.
		/// </summary>
		public static readonly StaticString TurnsBeforeNextFreeSuperColonization = "TurnsBeforeNextFreeSuperColonization";

		public static readonly StaticString MaximumTurnsSinceSuperColonization = "SuperColonizationGoldenAgeDurationMax";

		public static readonly StaticString SuperColonizationGoldenAgeDurationIncrement = "SuperColonizationGoldenAgeDurationIncrement";

		/// <summary>
		/// Two blockade keys follow, one with a ColdWar infix and one without; they are separate
		/// keys.
		/// </summary>
		public static readonly StaticString IgnoresColdWarTradingRouteBlockade = "IgnoresColdWarTradingRouteBlockade";

		public static readonly StaticString IgnoresTradingRouteBlockade = "IgnoresTradingRouteBlockade";

		/// <summary>
		/// Each Base… movement key has a Fleet counterpart without the prefix: Fleet.WarpSpeed,
		/// WormholeSpeed, PortalMaximumCost and FreeMovementSpeed. The prefix makes each pair two
		/// distinct keys.
		/// </summary>
		public static readonly StaticString BaseWarpSpeed = "BaseWarpSpeed";

		public static readonly StaticString BaseWormholeSpeed = "BaseWormholeSpeed";

		/// <summary>
		/// CanUsePortals and CannotUsePortals are two separate keys, not one key and its negation.
		/// Nothing in this class links their values.
		/// </summary>
		public static readonly StaticString CanUsePortals = "CanUsePortals";

		public static readonly StaticString CannotUsePortals = "CannotUsePortals";

		public static readonly StaticString BasePortalMaximumCost = "BasePortalMaximumCost";

		public static readonly StaticString BaseFreeMovementSpeed = "BaseFreeMovementSpeed";

		/// <summary>
		/// Has the same text as Fleet.MaximumCommandPoints;
		/// PirateEmpire.AdditionalMaximumCommandPoints has different text and is its own key.
		/// </summary>
		public static readonly StaticString MaximumCommandPoints = "MaximumCommandPoints";

		/// <summary>
		/// GameSpeedMultiplier and GameSpeedTimeMultiplier differ only by Time and are distinct
		/// keys.
		/// </summary>
		public static readonly StaticString GameSpeedMultiplier = "GameSpeedMultiplier";

		public static readonly StaticString GameSpeedTimeMultiplier = "GameSpeedTimeMultiplier";

		public static readonly StaticString BuyoutActivated = "BuyoutActivated";

		public static readonly StaticString EmpirePointBuyoutActivated = "EmpirePointBuyoutActivated";

		/// <summary>
		/// The Unlocked and Locked keys for HeroRecruitment and GovernmentGameplay are independent
		/// pairs. The same holds for AcademyRestored and AcademyDestroyed: setting one does not
		/// change the other.
		/// </summary>
		public static readonly StaticString MinorFactionsGameplayUnlocked = "MinorFactionsGameplayUnlocked";

		public static readonly StaticString MilitaryScreenGameplayUnlocked = "MilitaryScreenGameplayUnlocked";

		public static readonly StaticString GovernmentGameplayUnlocked = "GovernmentGameplayUnlocked";

		public static readonly StaticString TerraformationGameplayUnlocked = "TerraformationGameplayUnlocked";

		public static readonly StaticString HeroRecruitmentUnlocked = "HeroRecruitmentUnlocked";

		public static readonly StaticString HeroRecruitmentLocked = "HeroRecruitmentLocked";

		public static readonly StaticString HeroHealingLocked = "HeroHealingLocked";

		public static readonly StaticString GovernmentGameplayLocked = "GovernmentGameplayLocked";

		public static readonly StaticString HeroPurchaseInvisible = "HeroPurchaseInvisible";

		public static readonly StaticString AcademyRestored = "AcademyRestored";

		public static readonly StaticString AcademyDestroyed = "AcademyDestroyed";

		public static readonly StaticString CuriositiesDiscovered = "CuriositiesDiscovered";

		public static readonly StaticString CommandPointsAccumulator = "CommandPointsAccumulator";

		/// <summary>
		/// Headquarters are covered by Available, Maximum and NumberOf keys, while subsidiaries
		/// have only Maximum and NumberOf.
		/// </summary>
		public static readonly StaticString AvailableNumberOfTradingCompanyHeadquarters = "AvailableNumberOfTradingCompanyHeadquarters";

		public static readonly StaticString MaximumNumberOfTradingCompanyHeadquarters = "MaximumNumberOfTradingCompanyHeadquarters";

		public static readonly StaticString MaximumNumberOfTradingCompanySubsidiaries = "MaximumNumberOfTradingCompanySubsidiaries";

		public static readonly StaticString NumberOfTradingCompanies = "NumberOfTradingCompanies";

		public static readonly StaticString NumberOfTradingCompanyHeadquarters = "NumberOfTradingCompanyHeadquarters";

		public static readonly StaticString NumberOfTradingCompanySubsidiaries = "NumberOfTradingCompanySubsidiaries";

		/// <summary>
		/// Accumulator, threshold and previous threshold form a triple with the same shape as
		/// TradingCompany's experience, threshold and previous threshold keys.
		/// </summary>
		public static readonly StaticString TradingRoutesIncomeAccumulator = "TradingRoutesIncomeAccumulator";

		public static readonly StaticString TradingRoutesIncomeThreshold = "TradingRoutesIncomeThreshold";

		public static readonly StaticString TradingRoutesIncomePreviousThreshold = "TradingRoutesIncomePreviousThreshold";

		public static readonly StaticString TradingRouteBlockadePowerMultiplier = "TradingRouteBlockadePowerMultiplier";

		/// <summary>
		/// The text joins TradingRouteIncome_ to the EmpireMoney text, and the next field does the
		/// same with EmpireResearch. The underscore is in the text but not in the field names.
		/// </summary>
		public static readonly StaticString TradingRouteIncomeEmpireMoney = "TradingRouteIncome_EmpireMoney";

		public static readonly StaticString TradingRouteIncomeEmpireResearch = "TradingRouteIncome_EmpireResearch";

		/// <summary>
		/// CanBuyoutOutposts and CanBuyoutAllOutposts are separate keys.
		/// </summary>
		public static readonly StaticString CanBuyoutOutposts = "CanBuyoutOutposts";

		public static readonly StaticString CanBuyoutAllOutposts = "CanBuyoutAllOutposts";

		/// <summary>
		/// The stock and its maximum are separate keys; nothing here bounds one by the other.
		/// </summary>
		public static readonly StaticString OutpostBuyoutCostTurnMalusStock = "OutpostBuyoutCostTurnMalusStock";

		public static readonly StaticString MaximumOutpostBuyoutCostTurnMalus = "MaximumOutpostBuyoutCostTurnMalus";

		public static readonly StaticString CanConvertSystem = "CanConvertSystem";

		public static readonly StaticString CanAutoConvertSystem = "CanAutoConvertSystem";

		/// <summary>
		/// The manpower keys use the same Stock, plain, Net, Upkeep and Maximum…Stock shape as the
		/// resources above.
		/// </summary>
		public static readonly StaticString EmpireManpowerStock = "EmpireManpowerStock";

		public static readonly StaticString EmpireManpower = "EmpireManpower";

		public static readonly StaticString NetEmpireManpower = "NetEmpireManpower";

		public static readonly StaticString EmpireManpowerUpkeep = "EmpireManpowerUpkeep";

		public static readonly StaticString MaximumEmpireManpowerStock = "MaximumEmpireManpowerStock";

		public static readonly StaticString BonusManpower = "BonusManpower";

		public static readonly StaticString MaximumManpowerPerGroundBattleTurn = "MaximumManpowerPerGroundBattleTurn";

		/// <summary>
		/// The text is TotalManpowerWeight, which differs from the field name. It is one fixed key,
		/// whereas the {0}ManpowerWeight format below yields a key per name.
		/// </summary>
		public static readonly StaticString TroopTypeManpowerTotalWeight = "TotalManpowerWeight";

		/// <summary>
		/// The troop-type fields from here are plain strings with a {0} placeholder at the front.
		/// For example, string.Format(TroopTypeUnlocked, "Alpha") gives the string
		/// AlphaManpowerUnlocked. The result is a string, not a StaticString.
		/// </summary>
		public static readonly string TroopTypeUnlocked = "{0}ManpowerUnlocked";

		/// <summary>
		/// The CustomWeight and Weight formats differ only by Custom, so the same name gives two
		/// distinct keys.
		/// </summary>
		public static readonly string TroopTypeManpowerCustomWeight = "{0}ManpowerCustomWeight";

		public static readonly string TroopTypeManpowerWeight = "{0}ManpowerWeight";

		public static readonly string TroopTypeManpowerCost = "{0}ManpowerCost";

		/// <summary>
		/// For the name Alpha, the health and damage formats give AlphaMaxHealth, AlphaMinDamages
		/// and AlphaMaxDamages. Each is a separate key per name.
		/// </summary>
		public static readonly string TroopTypeMaxHealth = "{0}MaxHealth";

		public static readonly string TroopTypeMinDamages = "{0}MinDamages";

		public static readonly string TroopTypeMaxDamages = "{0}MaxDamages";

		/// <summary>
		/// This format takes two arguments. string.Format with Alpha and Beta gives
		/// AlphaDamagesMultiplierAgainstBeta, and swapping the arguments gives a different key.
		/// Supplying only one argument makes string.Format throw a FormatException.
		/// </summary>
		public static readonly string TroopTypeDamagesMultiplierAgainstTroopType = "{0}DamagesMultiplierAgainst{1}";

		/// <summary>
		/// These two formats end with the same DestructionProbability stems as the StarSystem
		/// ground-battle keys. The name prefix and the Bonus suffix make them separate keys.
		/// </summary>
		public static readonly string TroopTypeImprovementDestructionProbabilityBonus = "{0}ImprovementDestructionProbabilityBonus";

		public static readonly string TroopTypePopulationDestructionProbabilityBonus = "{0}PopulationDestructionProbabilityBonus";

		public static readonly StaticString LuxuryUnlockLevel = "LuxuryUnlockLevel";

		public static readonly StaticString TutorialLevel = "TutorialLevel";

		/// <summary>
		/// This text is spelled ForceTruce, while the Diplomacy thresholds use ForcedTruce; a text
		/// search for either spelling misses the other.
		/// </summary>
		public static readonly StaticString ForceTruceCooldown = "ForceTruceCooldown";

		public static readonly StaticString QuestsCompleted = "QuestsCompleted";

		public static readonly StaticString WarsWon = "WarsWon";

		public static readonly StaticString ProductionSpentOnVictoryWonders = "ProductionSpentOnVictoryWonders";

		/// <summary>
		/// The slot count and unlocked slot count are separate keys, as are the remaining
		/// change-cost turns and their maximum.
		/// </summary>
		public static readonly StaticString PlayDeckSlotsCount = "PlayDeckSlotsCount";

		public static readonly StaticString PlayDeckUnlockedSlotsCount = "PlayDeckUnlockedSlotsCount";

		public static readonly StaticString PlayDeckChangeCostRemainingTurns = "PlayDeckChangeCostRemainingTurns";

		public static readonly StaticString PlayDeckChangeCostTurnsMax = "PlayDeckChangeCostTurnsMax";

		/// <summary>
		/// The time-bubble keys are a maximum, a current count and a running total built; the three
		/// are independent keys.
		/// </summary>
		public static readonly StaticString MaximumTimeBubblesCount = "MaximumTimeBubblesCount";

		public static readonly StaticString TimeBubblesCount = "TimeBubblesCount";

		public static readonly StaticString TotalTimeBubblesBuiltCount = "TotalTimeBubblesBuiltCount";

		public static readonly StaticString DeedsAchieved = "DeedsAchieved";

		public static readonly StaticString SeesAllFleets = "SeesAllFleets";

		/// <summary>
		/// EmpireBattleWon and EmpireBattleWonStock differ only by the Stock suffix and are
		/// distinct keys.
		/// </summary>
		public static readonly StaticString EmpireBattleWon = "EmpireBattleWon";

		public static readonly StaticString EmpireBattleWonStock = "EmpireBattleWonStock";

		public static readonly StaticString TechnologiesUnlockedFirst = "TechnologiesUnlockedFirst";

		public static readonly StaticString HappinessStatusMinimumRebellionIndex = "HappinessStatusMinimumRebellionIndex";

		/// <summary>
		/// A plain string with the placeholder first. The field name ends in OnPolitics but the
		/// text does not, so string.Format with Alpha gives AlphaMoneyBasedElectionActions.
		/// </summary>
		public static readonly string MoneyBasedElectionActionsOnPolitics = "{0}MoneyBasedElectionActions";

		/// <summary>
		/// RootingDecreasePerTurn has a Fleet counterpart named RootingIncreasePerTurn. The Roots…
		/// keys use Radius, unlike the …Range keys on systems and ships.
		/// </summary>
		public static readonly StaticString RootingDecreasePerTurn = "RootingDecreasePerTurn";

		public static readonly StaticString RootingIsolatedRadius = "RootingIsolatedRadius";

		public static readonly StaticString RootsVisionRadius = "RootsVisionRadius";

		public static readonly StaticString RootsFogOfWarRadius = "RootsFogOfWarRadius";

		/// <summary>
		/// The friendly and hostile lane multipliers are two keys that differ only in their first
		/// word.
		/// </summary>
		public static readonly StaticString FriendlyRootLaneCostMultiplier = "FriendlyRootLaneCostMultiplier";

		public static readonly StaticString HostileRootLaneCostMultiplier = "HostileRootLaneCostMultiplier";

		public static readonly StaticString GlobalGuardiansCount = "GlobalGuardiansCount";

		public static readonly StaticString UnrootedSystemsCount = "UnrootedSystemsCount";

		public static readonly StaticString MaximumFleetCount = "MaximumFleetCount";

		/// <summary>
		/// The text uses the Neighbouring spelling, as do NeighbourRadius and
		/// Diplomacy.TurnsBeforeNeighbourColonizationIsAllowed. A match must use that spelling
		/// exactly.
		/// </summary>
		public static readonly StaticString NeighbouringMajorEmpiresCount = "NeighbouringMajorEmpiresCount";

		public static readonly StaticString NeighbouringMinorEmpiresCount = "NeighbouringMinorEmpiresCount";

		/// <summary>
		/// A base cooldown and a stock key; PirateEmpire has a similar Base and unprefixed pair for
		/// fleet spawning.
		/// </summary>
		public static readonly StaticString BaseMinorFleetSpawnCooldown = "BaseMinorFleetSpawnCooldown";

		public static readonly StaticString MinorFleetSpawnCooldownStock = "MinorFleetSpawnCooldownStock";

		/// <summary>
		/// InfluencedSystemsCount differs in text from Diplomacy.SystemsUnderInfluence, so the two
		/// are separate keys.
		/// </summary>
		public static readonly StaticString InfluencedSystemsCount = "InfluencedSystemsCount";

		public static readonly StaticString NeighbourRadius = "NeighbourRadius";

		public static readonly StaticString RetrofitCostMultiplier = "RetrofitCostMultiplier";

		public static readonly StaticString CanUseStrategicForRecipe = "CanUseStrategicForRecipe";

		/// <summary>
		/// Its PirateMarks sibling below relates by name to
		/// DiplomaticEmpire.PirateMarksFleetRecruitmentRange, but each text is distinct.
		/// </summary>
		public static readonly StaticString PirateLairsDestroyed = "PirateLairsDestroyed";

		public static readonly StaticString PirateMarksBought = "PirateMarksBought";

		public static readonly StaticString SimplifiedBattleDamageMultiplier = "SimplifiedBattleDamageMultiplier";
	}

	/// <summary>
	/// Three keys grouped apart from Empire. None of their texts occurs in Empire, so
	/// FactionPactEmpirePointUpkeep is a distinct key from EmpireEmpirePointUpkeep despite the
	/// resemblance.
	/// </summary>
	public static class DiplomaticEmpire
	{
		public static readonly StaticString FactionPactCurrentTurn = "FactionPactCurrentTurn";

		public static readonly StaticString FactionPactEmpirePointUpkeep = "FactionPactEmpirePointUpkeep";

		public static readonly StaticString PirateMarksFleetRecruitmentRange = "PirateMarksFleetRecruitmentRange";
	}

	/// <summary>
	/// Pirate-empire keys. AdditionalMaximumCommandPoints differs in text from
	/// Empire.MaximumCommandPoints and is its own key.
	/// </summary>
	public static class PirateEmpire
	{
		public static readonly StaticString AdditionalMaximumCommandPoints = "AdditionalMaximumCommandPoints";

		public static readonly StaticString PowerPointsStock = "PowerPointsStock";

		public static readonly StaticString MaximumLairsByEmpire = "MaximumLairsByEmpire";

		/// <summary>
		/// TurnsBeforeFleetSpawn and BaseTurnsBeforeFleetSpawn differ only by the Base prefix and
		/// are separate keys.
		/// </summary>
		public static readonly StaticString TurnsBeforeFleetSpawn = "TurnsBeforeFleetSpawn";

		public static readonly StaticString BaseTurnsBeforeFleetSpawn = "BaseTurnsBeforeFleetSpawn";

		public static readonly StaticString PirateReinforcementsStock = "PirateReinforcementsStock";
	}

	/// <summary>
	/// A single key, distinct in text from Empire.MaximumFleetCount.
	/// </summary>
	public static class PirateLair
	{
		public static readonly StaticString MaximumPirateFleetCount = "MaximumPirateFleetCount";
	}

	/// <summary>
	/// Keys read on a star system. Some texts coincide with Empire or Planet keys, such as
	/// Population, Happiness and MaximumPopulation. Others carry a System prefix in the text even
	/// where the field name lacks it.
	/// </summary>
	public static class StarSystem
	{
		/// <summary>
		/// The text is SystemGlobalScore, not the field name GlobalScore.
		/// </summary>
		public static readonly StaticString GlobalScore = "SystemGlobalScore";

		public static readonly StaticString Population = "Population";

		/// <summary>
		/// Has the same text as Planet.MaximumPopulation, so both fields give an equal key;
		/// MaximumPlanetPopulation below is a separate key.
		/// </summary>
		public static readonly StaticString MaximumPopulation = "MaximumPopulation";

		public static readonly StaticString MaximumPlanetPopulation = "MaximumPlanetPopulation";

		/// <summary>
		/// Net growth, growth stock and PopulationWithGrowth are three distinct keys.
		/// </summary>
		public static readonly StaticString NetSystemGrowth = "NetSystemGrowth";

		public static readonly StaticString SystemGrowthStock = "SystemGrowthStock";

		public static readonly StaticString PopulationWithGrowth = "PopulationWithGrowth";

		/// <summary>
		/// The parasite keys form a triple of stock, net value and threshold, each a separate key.
		/// </summary>
		public static readonly StaticString ParasitePointsStock = "ParasitePointsStock";

		public static readonly StaticString NetParasitePoints = "NetParasitePoints";

		public static readonly StaticString ParasitePointsThreshold = "ParasitePointsThreshold";

		/// <summary>
		/// The migration keys here lack the Outpost infix that OutpostMigrationFlux uses, so the
		/// two sets never collide.
		/// </summary>
		public static readonly StaticString MigrationScore = "MigrationScore";

		public static readonly StaticString SystemMigrationGrowthStock = "SystemMigrationGrowthStock";

		public static readonly StaticString NetSystemMigrationGrowth = "NetSystemMigrationGrowth";

		/// <summary>
		/// The spaceport capacity and its maximum are separate keys; nothing here bounds one by the
		/// other.
		/// </summary>
		public static readonly StaticString SpaceportCapacity = "SpaceportCapacity";

		public static readonly StaticString SpaceportMaximumCapacity = "SpaceportMaximumCapacity";

		/// <summary>
		/// Pairs by name with OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest, which lacks the
		/// Base prefix; the texts differ.
		/// </summary>
		public static readonly StaticString BaseTurnsBeforeAutomatedShipRequest = "BaseTurnsBeforeAutomatedShipRequest";

		public static readonly StaticString Happiness = "Happiness";

		/// <summary>
		/// Distinct in text from Happiness above.
		/// </summary>
		public static readonly StaticString HappinessMalusFromPoliticsSupport = "HappinessMalusFromPoliticsSupport";

		/// <summary>
		/// Ownership is written with a lower-case s, while the two rate keys use OwnerShip with a
		/// capital S. Keep each text exactly as written when matching.
		/// </summary>
		public static readonly StaticString Ownership = "Ownership";

		public static readonly StaticString OwnerShipRecoveryRate = "OwnerShipRecoveryRate";

		public static readonly StaticString OwnerShipDecayRate = "OwnerShipDecayRate";

		/// <summary>
		/// The Net…, Upkeep and Stock keys for systems follow the Empire pattern with System in
		/// place of Empire.
		/// </summary>
		public static readonly StaticString NetSystemProduction = "NetSystemProduction";

		public static readonly StaticString NetSystemMoney = "NetSystemMoney";

		public static readonly StaticString NetSystemResearch = "NetSystemResearch";

		public static readonly StaticString NetSystemEmpirePoint = "NetSystemEmpirePoint";

		public static readonly StaticString SystemMoneyUpkeep = "SystemMoneyUpkeep";

		public static readonly StaticString SystemGrowthUpkeep = "SystemGrowthUpkeep";

		/// <summary>
		/// Influence stock, radius, next-radius estimate and invader influence are four separate
		/// keys.
		/// </summary>
		public static readonly StaticString SystemProductionStock = "SystemProductionStock";

		public static readonly StaticString SystemInfluenceStock = "SystemInfluenceStock";

		public static readonly StaticString SystemInfluenceRadius = "SystemInfluenceRadius";

		public static readonly StaticString SystemNextInfluenceRadiusEstimation = "SystemNextInfluenceRadiusEstimation";

		public static readonly StaticString SystemInfluenceForInvader = "SystemInfluenceForInvader";

		/// <summary>
		/// VisionRange and FogOfWarRange have the same text as in Ship, Fleet and Probe, so they
		/// are equal keys across those classes. AdditionalVisionRange is separate.
		/// </summary>
		public static readonly StaticString VisionRange = "VisionRange";

		public static readonly StaticString AdditionalVisionRange = "AdditionalVisionRange";

		public static readonly StaticString FogOfWarRange = "FogOfWarRange";

		/// <summary>
		/// The five manpower keys mirror Ship's manpower keys, with System in place of Ship.
		/// </summary>
		public static readonly StaticString SystemManpowerStock = "SystemManpowerStock";

		public static readonly StaticString NetSystemManpower = "NetSystemManpower";

		public static readonly StaticString MaximumSystemManpower = "MaximumSystemManpower";

		public static readonly StaticString SystemManpowerRefillRate = "SystemManpowerRefillRate";

		public static readonly StaticString MaximumSystemManpowerRefillRate = "MaximumSystemManpowerRefillRate";

		/// <summary>
		/// GroundBattleRoundCountPerTurn is a fixed key with no placeholder, unlike the four fields
		/// that follow.
		/// </summary>
		public static readonly StaticString GroundBattleRoundCountPerTurn = "GroundBattleRoundCountPerTurn";

		/// <summary>
		/// Unlike the Empire formats, these four ground-battle keys with a {0} placeholder are
		/// declared StaticString, and the placeholder is part of their stored text. Filling {0}
		/// with Alpha gives GroundBattleAlphaManpowerLimitBonus, a value different from the field
		/// itself.
		/// </summary>
		public static readonly StaticString GroundBattleOpponentManpowerLimitBonus = "GroundBattle{0}ManpowerLimitBonus";

		public static readonly StaticString GroundBattleOpponentTroopsMaxHealthMultiplier = "GroundBattle{0}TroopsMaxHealthMultiplier";

		/// <summary>
		/// The Min and Max bombardment damage formats are separate keys; nothing here keeps Min at
		/// or below Max.
		/// </summary>
		public static readonly StaticString GroundBattleBombardmentOpponentDamagesMin = "GroundBattleBombardment{0}DamagesMin";

		public static readonly StaticString GroundBattleBombardmentOpponentDamagesMax = "GroundBattleBombardment{0}DamagesMax";

		/// <summary>
		/// Four fixed probability keys cover bombardment and round, each for improvement and for
		/// population.
		/// </summary>
		public static readonly StaticString GroundBattleBombardmentImprovementDestructionProbability = "GroundBattleBombardmentImprovementDestructionProbability";

		public static readonly StaticString GroundBattleBombardmentPopulationDestructionProbability = "GroundBattleBombardmentPopulationDestructionProbability";

		public static readonly StaticString GroundBattleRoundImprovementDestructionProbability = "GroundBattleRoundImprovementDestructionProbability";

		public static readonly StaticString GroundBattleRoundPopulationDestructionProbability = "GroundBattleRoundPopulationDestructionProbability";

		public static readonly StaticString GroundBattleDestroyedImprovementCount = "GroundBattleDestroyedImprovementCount";

		public static readonly StaticString GroundBattleDestroyedPopulationCount = "GroundBattleDestroyedPopulationCount";

		/// <summary>
		/// The conversion keys come as permanent and temporary pairs, each with a rate and a count.
		/// </summary>
		public static readonly StaticString GroundBattlePopulationToManpowerPermanentConversionRate = "GroundBattlePopulationToManpowerPermanentConversionRate";

		public static readonly StaticString GroundBattlePopulationPermanentConversionCount = "GroundBattlePopulationPermanentConversionCount";

		public static readonly StaticString GroundBattlePopulationToManpowerTemporaryConversionRate = "GroundBattlePopulationToManpowerTemporaryConversionRate";

		public static readonly StaticString GroundBattlePopulationTemporaryConversionCount = "GroundBattlePopulationTemporaryConversionCount";

		public static readonly StaticString GroundBattleDefenderSurrender = "GroundBattleDefenderSurrender";

		/// <summary>
		/// The orbiting offensive and siege power keys are distinct from Fleet.SiegePower, whose
		/// text has no Orbiting prefix.
		/// </summary>
		public static readonly StaticString OrbitingOffensivePower = "OrbitingOffensivePower";

		public static readonly StaticString OrbitingSiegePower = "OrbitingSiegePower";

		public static readonly StaticString SystemDefenseLoss = "SystemDefenseLoss";

		public static readonly StaticString SystemManpowerLoss = "SystemManpowerLoss";

		/// <summary>
		/// Defense and SystemDefense, defined further down in this class, are two different texts
		/// and therefore two keys.
		/// </summary>
		public static readonly StaticString Defense = "Defense";

		/// <summary>
		/// The maximum stocks match SystemGrowthStock and SystemProductionStock by name; the values
		/// themselves are not linked here.
		/// </summary>
		public static readonly StaticString MaximumSystemGrowthStock = "MaximumSystemGrowthStock";

		public static readonly StaticString MaximumSystemProductionStock = "MaximumSystemProductionStock";

		public static readonly StaticString SystemLevel = "SystemLevel";

		public static readonly StaticString NbConstructedRecipes = "NbConstructedRecipes";

		public static readonly StaticString TotalNetLuxury = "TotalNetLuxury";

		/// <summary>
		/// The base income, cumulated length modifiers and output bonus are three independent
		/// trading-route keys.
		/// </summary>
		public static readonly StaticString TradingRouteSystemBaseIncome = "TradingRouteSystemBaseIncome";

		public static readonly StaticString TradingRoutesCumulatedLengthModifiers = "TradingRoutesCumulatedLengthModifiers";

		public static readonly StaticString TradingRoutesSystemOutputBonus = "TradingRoutesSystemOutputBonus";

		/// <summary>
		/// The text is TradingRoutesBonus_Growth, with plural Routes and the word Bonus, unlike
		/// Empire's TradingRouteIncome_ prefix. The next field uses the same TradingRoutesBonus_
		/// pattern.
		/// </summary>
		public static readonly StaticString TradingRouteIncomeGrowth = "TradingRoutesBonus_Growth";

		public static readonly StaticString TradingRouteIncomeProduction = "TradingRoutesBonus_Production";

		public static readonly StaticString OutpostActionTradeRoutesCrossingBonus = "OutpostActionTradeRoutesCrossingBonus";

		public static readonly StaticString OverPopulationPenaltiesReduction = "OverPopulationPenaltiesReduction";

		public static readonly StaticString OverColonizationPenalties = "OverColonizationPenalties";

		public static readonly StaticString SystemDefense = "SystemDefense";

		/// <summary>
		/// The counts of representatives with and without a party are separate keys.
		/// </summary>
		public static readonly StaticString RepresentativeWithPartyInSenateCount = "RepresentativeWithPartyInSenateCount";

		public static readonly StaticString RepresentativeWithoutPartyInSenateCount = "RepresentativeWithoutPartyInSenateCount";

		/// <summary>
		/// SystemFood sits beside SystemGrowth in the same family, so both Food and Growth exist as
		/// separate system keys.
		/// </summary>
		public static readonly StaticString SystemFood = "SystemFood";

		public static readonly StaticString SystemGrowth = "SystemGrowth";

		public static readonly StaticString SystemProduction = "SystemProduction";

		public static readonly StaticString SystemMoney = "SystemMoney";

		public static readonly StaticString SystemResearch = "SystemResearch";

		public static readonly StaticString SystemEmpirePoint = "SystemEmpirePoint";

		/// <summary>
		/// The five BonusHeroSystem suffixes are Food, Industry, Dust, Science and Prestige, the
		/// same set used by Planet's Planet… families and Population's BonusPopulation… keys.
		/// </summary>
		public static readonly StaticString BonusHeroSystemFood = "BonusHeroSystemFood";

		public static readonly StaticString BonusHeroSystemIndustry = "BonusHeroSystemIndustry";

		public static readonly StaticString BonusHeroSystemDust = "BonusHeroSystemDust";

		public static readonly StaticString BonusHeroSystemScience = "BonusHeroSystemScience";

		public static readonly StaticString BonusHeroSystemPrestige = "BonusHeroSystemPrestige";

		public static readonly StaticString WreckedMothershipCount = "WreckedMothershipCount";

		/// <summary>
		/// The docked fleet counts split owned, hostile and friendly into three keys.
		/// </summary>
		public static readonly StaticString OwnedDockedFleetsCount = "OwnedDockedFleetsCount";

		public static readonly StaticString HostileDockedFleetsCount = "HostileDockedFleetsCount";

		public static readonly StaticString FriendlyDockedFleetsCount = "FriendlyDockedFleetsCount";

		public static readonly StaticString BlockadeOrbitingMilitaryPower = "BlockadeOrbitingMilitaryPower";

		public static readonly StaticString HoldsMarketplace = "HoldsMarketplace";

		/// <summary>
		/// IsFrozen and RefillMovementPoints are separate flags; nothing here ties one to the
		/// other.
		/// </summary>
		public static readonly StaticString IsFrozen = "IsFrozen";

		public static readonly StaticString RefillMovementPoints = "RefillMovementPoints";

		/// <summary>
		/// The replay permissions for space and ground battles are separate keys.
		/// </summary>
		public static readonly StaticString AllowSpaceBattleReplay = "AllowSpaceBattleReplay";

		public static readonly StaticString AllowGroundBattleReplay = "AllowGroundBattleReplay";

		public static readonly StaticString PoliticalOppositionThreshold = "PoliticalOppositionThreshold";

		public static readonly StaticString Quality = "Quality";

		public static readonly StaticString HasNativeHomeSystemOwner = "HasNativeHomeSystemOwner";

		/// <summary>
		/// The incoming automated ship count and its maximum are separate keys; nothing here bounds
		/// one by the other.
		/// </summary>
		public static readonly StaticString IncomingAutomatedShips = "IncomingAutomatedShips";

		public static readonly StaticString MaximumIncomingAutomatedShips = "MaximumIncomingAutomatedShips";

		/// <summary>
		/// The two docked regeneration keys mirror Ship.FlatHealthRegeneration and
		/// HealthRegenerationRatio with a DockedFleets prefix, so the texts differ.
		/// </summary>
		public static readonly StaticString DockedFleetsFlatHealthRegeneration = "DockedFleetsFlatHealthRegeneration";

		public static readonly StaticString DockedFleetsHealthRegenerationRatio = "DockedFleetsHealthRegenerationRatio";

		public static readonly StaticString HasPortal = "HasPortal";
	}

	/// <summary>
	/// Keys of an outpost migration flux. Each text carries the word Outpost or differs from the
	/// StarSystem keys, so none of them collides with a system key.
	/// </summary>
	public static class OutpostMigrationFlux
	{
		public static readonly StaticString TurnsBeforeAutomatedShipRequest = "TurnsBeforeAutomatedShipRequest";

		/// <summary>
		/// The Net form is a separate key from the unprefixed TurnsBeforeAutomatedShipRequest
		/// above.
		/// </summary>
		public static readonly StaticString NetTurnsBeforeAutomatedShipRequest = "NetTurnsBeforeAutomatedShipRequest";

		/// <summary>
		/// Net, plain and Stock form a triple for outpost migration growth.
		/// </summary>
		public static readonly StaticString NetSystemOutpostMigrationGrowth = "NetSystemOutpostMigrationGrowth";

		public static readonly StaticString SystemOutpostMigrationGrowth = "SystemOutpostMigrationGrowth";

		public static readonly StaticString SystemOutpostMigrationGrowthStock = "SystemOutpostMigrationGrowthStock";
	}

	/// <summary>
	/// Per-planet keys. Population and MaximumPopulation share text with StarSystem, and Population
	/// and Happiness also with Empire.
	/// </summary>
	public static class Planet
	{
		public static readonly StaticString Population = "Population";

		public static readonly StaticString MaximumPopulation = "MaximumPopulation";

		/// <summary>
		/// Base, Raw and plain MaximumPopulation are three distinct keys.
		/// </summary>
		public static readonly StaticString BaseMaximumPopulation = "BaseMaximumPopulation";

		public static readonly StaticString RawMaximumPopulation = "RawMaximumPopulation";

		public static readonly StaticString ColonizedModifier = "ColonizedModifier";

		/// <summary>
		/// The over-population malus and its population-percent key are separate values.
		/// </summary>
		public static readonly StaticString OverPopulationMalus = "OverPopulationMalus";

		public static readonly StaticString PopulationPercentForOverPopulation = "PopulationPercentForOverPopulation";

		/// <summary>
		/// The five-resource run of Food, Industry, Dust, Science and Prestige repeats with the
		/// prefixes Planet, PlanetInitial, PlanetRaw, PlanetPopulation and PlanetOutpost. A
		/// resource added to one family gets no entry in the others.
		/// </summary>
		public static readonly StaticString PlanetFood = "PlanetFood";

		public static readonly StaticString PlanetIndustry = "PlanetIndustry";

		public static readonly StaticString PlanetDust = "PlanetDust";

		public static readonly StaticString PlanetScience = "PlanetScience";

		public static readonly StaticString PlanetPrestige = "PlanetPrestige";

		public static readonly StaticString PlanetInitialFood = "PlanetInitialFood";

		public static readonly StaticString PlanetInitialIndustry = "PlanetInitialIndustry";

		public static readonly StaticString PlanetInitialDust = "PlanetInitialDust";

		public static readonly StaticString PlanetInitialScience = "PlanetInitialScience";

		public static readonly StaticString PlanetInitialPrestige = "PlanetInitialPrestige";

		public static readonly StaticString Happiness = "Happiness";

		/// <summary>
		/// HappinessRaw is separate from Happiness; the two texts differ by the Raw suffix.
		/// </summary>
		public static readonly StaticString HappinessRaw = "HappinessRaw";

		public static readonly StaticString PlanetRawFood = "PlanetRawFood";

		public static readonly StaticString PlanetRawIndustry = "PlanetRawIndustry";

		public static readonly StaticString PlanetRawDust = "PlanetRawDust";

		public static readonly StaticString PlanetRawScience = "PlanetRawScience";

		public static readonly StaticString PlanetRawPrestige = "PlanetRawPrestige";

		public static readonly StaticString PlanetPopulationFood = "PlanetPopulationFood";

		public static readonly StaticString PlanetPopulationIndustry = "PlanetPopulationIndustry";

		public static readonly StaticString PlanetPopulationDust = "PlanetPopulationDust";

		public static readonly StaticString PlanetPopulationScience = "PlanetPopulationScience";

		public static readonly StaticString PlanetPopulationPrestige = "PlanetPopulationPrestige";

		/// <summary>
		/// A second output set uses Growth, Production, Money, Research and EmpirePoint, the same
		/// suffixes as StarSystem's System… keys, and is distinct in text from the Food-to-Prestige
		/// families.
		/// </summary>
		public static readonly StaticString PlanetGrowth = "PlanetGrowth";

		public static readonly StaticString PlanetProduction = "PlanetProduction";

		public static readonly StaticString PlanetMoney = "PlanetMoney";

		public static readonly StaticString PlanetResearch = "PlanetResearch";

		public static readonly StaticString PlanetEmpirePoint = "PlanetEmpirePoint";

		public static readonly StaticString PlanetOutpostFood = "PlanetOutpostFood";

		public static readonly StaticString PlanetOutpostIndustry = "PlanetOutpostIndustry";

		public static readonly StaticString PlanetOutpostDust = "PlanetOutpostDust";

		public static readonly StaticString PlanetOutpostScience = "PlanetOutpostScience";

		public static readonly StaticString PlanetOutpostPrestige = "PlanetOutpostPrestige";

		public static readonly StaticString ResourceBonus = "ResourceBonus";

		/// <summary>
		/// The depletion field names drop a Planet prefix that their texts keep: DepletionPoints is
		/// PlanetDepletionPoints, and likewise for Max and PerTurn.
		/// </summary>
		public static readonly StaticString DepletionPoints = "PlanetDepletionPoints";

		public static readonly StaticString DepletionMax = "PlanetDepletionMax";

		public static readonly StaticString DepletionPerTurn = "PlanetDepletionPerTurn";

		/// <summary>
		/// Has the same text as ShipModule_Destruction.TurnsBeforeDestruction, so both fields give
		/// an equal key.
		/// </summary>
		public static readonly StaticString TurnsBeforeDestruction = "TurnsBeforeDestruction";

		public static readonly StaticString Guardians = "Guardians";

		/// <summary>
		/// A plain string format: string.Format(CuriosityCountFormat, 2) gives
		/// CuriositiesLevel2Count, so each level number yields its own key.
		/// </summary>
		public static readonly string CuriosityCountFormat = "CuriositiesLevel{0}Count";

		public static readonly StaticString PlanetIsDestroyed = "PlanetIsDestroyed";
	}

	/// <summary>
	/// Keys on a population object. This class's name collides with no field because nested types
	/// and fields live in separate containing types; none of its texts is the plain Population key.
	/// </summary>
	public static class Population
	{
		/// <summary>
		/// PopulationCount differs in text from the Population key used by Empire, StarSystem and
		/// Planet.
		/// </summary>
		public static readonly StaticString PopulationCount = "PopulationCount";

		/// <summary>
		/// The score stock and net score form a stock and net pair.
		/// </summary>
		public static readonly StaticString PopulationScoreStock = "PopulationScoreStock";

		public static readonly StaticString NetPopulationScore = "NetPopulationScore";

		/// <summary>
		/// BonusPopulation… uses the same five suffixes as StarSystem's BonusHeroSystem… keys.
		/// </summary>
		public static readonly StaticString BonusPopulationFood = "BonusPopulationFood";

		public static readonly StaticString BonusPopulationIndustry = "BonusPopulationIndustry";

		public static readonly StaticString BonusPopulationDust = "BonusPopulationDust";

		public static readonly StaticString BonusPopulationScience = "BonusPopulationScience";

		public static readonly StaticString BonusPopulationPrestige = "BonusPopulationPrestige";

		/// <summary>
		/// Migration input and output are separate keys.
		/// </summary>
		public static readonly StaticString GrowthInputFromMigration = "GrowthInputFromMigration";

		public static readonly StaticString GrowthOutputFromMigration = "GrowthOutputFromMigration";

		public static readonly StaticString CannotMigrate = "CannotMigrate";

		public static readonly StaticString ShouldPopulationGrow = "ShouldPopulationGrow";

		public static readonly StaticString PoliticsScoreDecayStep = "PoliticsScoreDecayStep";

		public static readonly StaticString CanBeBoosted = "CanBeBoosted";
	}

	/// <summary>
	/// Keys on a ship. Many texts are shared with ShipSection, ShipModule, Garrison, Fleet and
	/// Hero, so a search for a text such as Health or Level finds fields in several classes.
	/// </summary>
	public static class Ship
	{
		/// <summary>
		/// Health and MaximumHealth have the same text in ShipSection, ShipModule,
		/// ShipModule_Squadron and Salvo, and Health also in Hero.
		/// </summary>
		public static readonly StaticString Health = "Health";

		public static readonly StaticString MaximumHealth = "MaximumHealth";

		/// <summary>
		/// The flat and ratio regeneration keys are separate; StarSystem has DockedFleets-prefixed
		/// versions of both.
		/// </summary>
		public static readonly StaticString FlatHealthRegeneration = "FlatHealthRegeneration";

		public static readonly StaticString HealthRegenerationRatio = "HealthRegenerationRatio";

		/// <summary>
		/// Shield and MaximumShield are shared with ShipSection and Flotilla, and ShieldRadius with
		/// ShipSection; Flotilla uses ShieldRadiusFactor instead.
		/// </summary>
		public static readonly StaticString Shield = "Shield";

		public static readonly StaticString MaximumShield = "MaximumShield";

		public static readonly StaticString ShieldRadius = "ShieldRadius";

		/// <summary>
		/// Has the same text as EncounterGroup.CommandPoints and Garrison.CommandPoints.
		/// </summary>
		public static readonly StaticString CommandPoints = "CommandPoints";

		/// <summary>
		/// MilitaryPower and the Offensive and Defensive keys are shared with Garrison, and the
		/// latter two also with ShipModule. RelativeMilitaryPower and MainRelativeMilitaryPower are
		/// distinct keys.
		/// </summary>
		public static readonly StaticString MilitaryPower = "MilitaryPower";

		public static readonly StaticString RelativeMilitaryPower = "RelativeMilitaryPower";

		public static readonly StaticString MainRelativeMilitaryPower = "MainRelativeMilitaryPower";

		public static readonly StaticString OffensiveMilitaryPower = "OffensiveMilitaryPower";

		public static readonly StaticString DefensiveMilitaryPower = "DefensiveMilitaryPower";

		/// <summary>
		/// Movement and MaximumMovement are shared with Fleet; SpentMovement appears only here.
		/// </summary>
		public static readonly StaticString Movement = "Movement";

		public static readonly StaticString SpentMovement = "SpentMovement";

		public static readonly StaticString MaximumMovement = "MaximumMovement";

		public static readonly StaticString VisionRange = "VisionRange";

		public static readonly StaticString FogOfWarRange = "FogOfWarRange";

		/// <summary>
		/// Has the same text as Garrison.GarrisonMoneyUpkeep, so both fields give an equal key.
		/// </summary>
		public static readonly StaticString GarrisonMoneyUpkeep = "GarrisonMoneyUpkeep";

		/// <summary>
		/// SlotMultiplierType and SlotMultiplierProperty both hold Multiplier, so the two fields
		/// are equal values. They can be told apart only by where each is used, not by comparing
		/// them.
		/// </summary>
		public static readonly StaticString SlotMultiplierType = "Multiplier";

		public static readonly StaticString SlotMultiplierProperty = "Multiplier";

		/// <summary>
		/// The five manpower keys mirror StarSystem's, with Ship in place of System; Fleet shares
		/// ShipManpowerStock.
		/// </summary>
		public static readonly StaticString ShipManpowerStock = "ShipManpowerStock";

		public static readonly StaticString NetShipManpower = "NetShipManpower";

		public static readonly StaticString MaximumShipManpower = "MaximumShipManpower";

		public static readonly StaticString ShipManpowerRefillRate = "ShipManpowerRefillRate";

		public static readonly StaticString MaximumShipManpowerRefillRate = "MaximumShipManpowerRefillRate";

		public static readonly StaticString CriticalHitChanceModifier = "CriticalHitChanceModifier";

		public static readonly StaticString Evasion = "Evasion";

		/// <summary>
		/// The Strength trio has the same text in ShipModule and Garrison.
		/// </summary>
		public static readonly StaticString Strength = "Strength";

		public static readonly StaticString AttackStrength = "AttackStrength";

		public static readonly StaticString DefenseStrength = "DefenseStrength";

		/// <summary>
		/// Experience and NextLevelRequestedExperience are shared with Hero. ExperiencePerTurn is
		/// also in Garrison and Hero.
		/// </summary>
		public static readonly StaticString Experience = "Experience";

		public static readonly StaticString NextLevelRequestedExperience = "NextLevelRequestedExperience";

		public static readonly StaticString ExperienceReward = "ExperienceReward";

		public static readonly StaticString ExperiencePerTurn = "ExperiencePerTurn";

		/// <summary>
		/// Level has the same text as Hero.Level and TradingCompany.Level.
		/// </summary>
		public static readonly StaticString Level = "Level";

		/// <summary>
		/// ActionPoints is shared with Fleet, but Garrison uses ActionPointStock, a different text.
		/// </summary>
		public static readonly StaticString ActionPoints = "ActionPoints";

		/// <summary>
		/// The probe stock and its maximum are separate keys; Fleet shares the maximum, and
		/// ShipModule_Support has NetShipProbe.
		/// </summary>
		public static readonly StaticString MaximumShipProbeStock = "MaximumShipProbeStock";

		public static readonly StaticString ShipProbeStock = "ShipProbeStock";

		public static readonly StaticString VisualImportanceScore = "VisualImportanceScore";

		public static readonly StaticString ShipHullIndex = "ShipHullIndex";

		public static readonly StaticString DamagePerSecond = "DamagePerSecond";

		public static readonly StaticString TradeValue = "TradeValue";

		/// <summary>
		/// The two AutomatedShip keys have the same text in Fleet.
		/// </summary>
		public static readonly StaticString AutomatedShipGrowthStock = "AutomatedShipGrowthStock";

		public static readonly StaticString AutomatedShipPopulationCount = "AutomatedShipPopulationCount";

		/// <summary>
		/// Damage per second is split by weapon kind here and by range (Long, Medium, Short)
		/// further down. The range suffixes match ShipModule_Weapon's range penalties by name.
		/// </summary>
		public static readonly StaticString DamagePerSecondKinetic = "DamagePerSecondKinetic";

		public static readonly StaticString DamagePerSecondMissile = "DamagePerSecondMissile";

		public static readonly StaticString DamagePerSecondLaser = "DamagePerSecondLaser";

		public static readonly StaticString DamagePerSecondBeam = "DamagePerSecondBeam";

		/// <summary>
		/// The Squadron…, …UnitsCount, Initial… and Destroyed… keys each come as a Fighter and
		/// Bomber pair.
		/// </summary>
		public static readonly StaticString SquadronFighterCount = "SquadronFighterCount";

		public static readonly StaticString SquadronBomberCount = "SquadronBomberCount";

		public static readonly StaticString FighterUnitsCount = "FighterUnitsCount";

		public static readonly StaticString BomberUnitsCount = "BomberUnitsCount";

		public static readonly StaticString InitialFightersCount = "InitialFightersCount";

		public static readonly StaticString InitialBombersCount = "InitialBombersCount";

		public static readonly StaticString DestroyedFightersCount = "DestroyedFightersCount";

		public static readonly StaticString DestroyedBombersCount = "DestroyedBombersCount";

		public static readonly StaticString HullWeakness = "HullWeakness";

		/// <summary>
		/// ShipHealth differs in text from Health above and is a separate key.
		/// </summary>
		public static readonly StaticString ShipHealth = "ShipHealth";

		/// <summary>
		/// The hull plating and shield absorption keys share the Absorption suffix but are distinct
		/// keys.
		/// </summary>
		public static readonly StaticString HullPlatingAbsorption = "HullPlatingAbsorption";

		public static readonly StaticString ShieldAbsorption = "ShieldAbsorption";

		public static readonly StaticString DamagePerSecondLong = "DamagePerSecondLong";

		public static readonly StaticString DamagePerSecondMedium = "DamagePerSecondMedium";

		public static readonly StaticString DamagePerSecondShort = "DamagePerSecondShort";
	}

	/// <summary>
	/// Keys on a ship inside a battle encounter: destruction-sequence tuning, battle-card sizing,
	/// and damage and shot tallies.
	/// </summary>
	public static class EncounterShip
	{
		public static readonly StaticString DestructionSequenceDuration = "DestructionSequenceDuration";

		/// <summary>
		/// Roll speed, horizontal drift and vertical drift each come as a Min and Max pair. Each
		/// bound is its own key, and nothing here keeps Min at or below Max.
		/// </summary>
		public static readonly StaticString DestructionSequenceRollSpeedMin = "DestructionSequenceRollSpeedMin";

		public static readonly StaticString DestructionSequenceRollSpeedMax = "DestructionSequenceRollSpeedMax";

		public static readonly StaticString DestructionSequenceHorizontalDriftMin = "DestructionSequenceHorizontalDriftMin";

		public static readonly StaticString DestructionSequenceHorizontalDriftMax = "DestructionSequenceHorizontalDriftMax";

		public static readonly StaticString DestructionSequenceVerticalDriftMin = "DestructionSequenceVerticalDriftMin";

		public static readonly StaticString DestructionSequenceVerticalDriftMax = "DestructionSequenceVerticalDriftMax";

		public static readonly StaticString DestructionSequenceFinalSpeed = "DestructionSequenceFinalSpeed";

		/// <summary>
		/// The three damping durations cover speed, drift and facing as separate keys.
		/// </summary>
		public static readonly StaticString DestructionSequenceSpeedDampingDuration = "DestructionSequenceSpeedDampingDuration";

		public static readonly StaticString DestructionSequenceDriftDampingDuration = "DestructionSequenceDriftDampingDuration";

		public static readonly StaticString DestructionSequenceFacingDampingDuration = "DestructionSequenceFacingDampingDuration";

		public static readonly StaticString VisualWeight = "VisualWeight";

		/// <summary>
		/// The four GuiBattleCard keys recur with the same text in EncounterModule_Squadron and
		/// Flotilla.
		/// </summary>
		public static readonly StaticString GuiBattleCardScaleFactor = "GuiBattleCardScaleFactor";

		public static readonly StaticString GuiBattleCardDistanceMin = "GuiBattleCardDistanceMin";

		public static readonly StaticString GuiBattleCardDistanceMax = "GuiBattleCardDistanceMax";

		public static readonly StaticString GuiBattleCardDistanceSimplified = "GuiBattleCardDistanceSimplified";

		/// <summary>
		/// The applied and received damage keys each have shield and hull-plating absorption
		/// variants. The applied ones share text with Flotilla, and DamageApplied also with
		/// EncounterModule_Weapon.
		/// </summary>
		public static readonly StaticString DamageApplied = "DamageApplied";

		public static readonly StaticString DamageAppliedAbsorbedByShield = "DamageAppliedAbsorbedByShield";

		public static readonly StaticString DamageAppliedAbsorbedByHullPlating = "DamageAppliedAbsorbedByHullPlating";

		public static readonly StaticString DamageReceived = "DamageReceived";

		public static readonly StaticString DamageReceivedAbsorbedByShield = "DamageReceivedAbsorbedByShield";

		public static readonly StaticString DamageReceivedAbsorbedByHullPlating = "DamageReceivedAbsorbedByHullPlating";

		/// <summary>
		/// Shots and hits come as sent and received keys. Flotilla shares the sent ones, while
		/// EncounterModule_Weapon uses TotalShot and TotalHit without Sent.
		/// </summary>
		public static readonly StaticString TotalShotSent = "TotalShotSent";

		public static readonly StaticString TotalHitSent = "TotalHitSent";

		public static readonly StaticString TotalShotReceived = "TotalShotReceived";

		public static readonly StaticString TotalHitReceived = "TotalHitReceived";

		public static readonly StaticString ActiveBoardingPodCount = "ActiveBoardingPodCount";
	}

	/// <summary>
	/// All five texts here also appear in Ship.
	/// </summary>
	public static class ShipSection
	{
		public static readonly StaticString Health = "Health";

		public static readonly StaticString MaximumHealth = "MaximumHealth";

		public static readonly StaticString Shield = "Shield";

		public static readonly StaticString MaximumShield = "MaximumShield";

		public static readonly StaticString ShieldRadius = "ShieldRadius";
	}

	/// <summary>
	/// DamageReceived has the same text as EncounterShip.DamageReceived; DamageReceivedCritical is
	/// distinct.
	/// </summary>
	public static class EncounterShipSection
	{
		public static readonly StaticString DamageReceived = "DamageReceived";

		public static readonly StaticString DamageReceivedCritical = "DamageReceivedCritical";
	}

	/// <summary>
	/// All seven texts here also appear in Ship.
	/// </summary>
	public static class ShipModule
	{
		public static readonly StaticString Health = "Health";

		public static readonly StaticString MaximumHealth = "MaximumHealth";

		public static readonly StaticString Strength = "Strength";

		public static readonly StaticString AttackStrength = "AttackStrength";

		public static readonly StaticString DefenseStrength = "DefenseStrength";

		public static readonly StaticString OffensiveMilitaryPower = "OffensiveMilitaryPower";

		public static readonly StaticString DefensiveMilitaryPower = "DefensiveMilitaryPower";
	}

	/// <summary>
	/// Weapon module keys for timing, accuracy, damage and range penalties.
	/// </summary>
	public static class ShipModule_Weapon
	{
		public static readonly StaticString Cooldown = "Cooldown";

		public static readonly StaticString ShotsCountPerSalvo = "ShotsCountPerSalvo";

		public static readonly StaticString ShootingDuration = "ShootingDuration";

		public static readonly StaticString PreparationDuration = "PreparationDuration";

		/// <summary>
		/// The preparation-duration factors are a Min and Max pair of separate keys; nothing here
		/// orders them.
		/// </summary>
		public static readonly StaticString PreparationDurationFactorMin = "PreparationDurationFactorMin";

		public static readonly StaticString PreparationDurationFactorMax = "PreparationDurationFactorMax";

		public static readonly StaticString ProjectileSpeed = "ProjectileSpeed";

		public static readonly StaticString CriticalHitChance = "CriticalHitChance";

		public static readonly StaticString Accuracy = "Accuracy";

		/// <summary>
		/// Has the same text as Ship.DamagePerSecond, so both fields give an equal key.
		/// </summary>
		public static readonly StaticString DamagePerSecond = "DamagePerSecond";

		/// <summary>
		/// The Long, Medium and Short range penalties match the Ship damage-per-second range
		/// suffixes by name only; the texts differ.
		/// </summary>
		public static readonly StaticString LongRangePenalty = "LongRangePenalty";

		public static readonly StaticString MediumRangePenalty = "MediumRangePenalty";

		public static readonly StaticString ShortRangePenalty = "ShortRangePenalty";

		/// <summary>
		/// These texts carry a WeaponType prefix that the field names drop: TypePhysical is
		/// WeaponTypePhysical, and TypeEnergy is WeaponTypeEnergy.
		/// </summary>
		public static readonly StaticString TypePhysical = "WeaponTypePhysical";

		public static readonly StaticString TypeEnergy = "WeaponTypeEnergy";
	}

	/// <summary>
	/// DamageApplied is shared with EncounterShip and Flotilla. TotalShot and TotalHit lack the
	/// Sent suffix used there.
	/// </summary>
	public static class EncounterModule_Weapon
	{
		public static readonly StaticString DamageApplied = "DamageApplied";

		public static readonly StaticString TotalShot = "TotalShot";

		public static readonly StaticString TotalHit = "TotalHit";
	}

	public static class ShipModule_Defense
	{
		public static readonly StaticString DefenseCore = "DefenseCore";
	}

	public static class ShipModule_Support
	{
		/// <summary>
		/// NetShipProbe matches Ship's probe stock keys by name; the texts differ.
		/// </summary>
		public static readonly StaticString NetShipProbe = "NetShipProbe";
	}

	public static class ShipModule_Destruction
	{
		/// <summary>
		/// Has the same text as Planet.TurnsBeforeDestruction, so both fields give an equal key.
		/// </summary>
		public static readonly StaticString TurnsBeforeDestruction = "TurnsBeforeDestruction";

		public static readonly StaticString StartChargeTurn = "StartChargeTurn";
	}

	/// <summary>
	/// Squadron module keys for movement, health, unit counts, chances and sequence durations.
	/// </summary>
	public static class ShipModule_Squadron
	{
		/// <summary>
		/// The text Speed is equal to Probe.Speed but differs from Empire.ProbeSpeed.
		/// </summary>
		public static readonly StaticString Speed = "Speed";

		public static readonly StaticString Health = "Health";

		public static readonly StaticString MaximumHealth = "MaximumHealth";

		/// <summary>
		/// The base and remaining unit counts are separate keys; RemainingUnitsCount also appears
		/// in EncounterModule_Squadron.
		/// </summary>
		public static readonly StaticString BaseUnitsCount = "BaseUnitsCount";

		public static readonly StaticString RemainingUnitsCount = "RemainingUnitsCount";

		public static readonly StaticString CriticalAttackChance = "CriticalAttackChance";

		public static readonly StaticString DodgeChance = "DodgeChance";

		public static readonly StaticString ProjectilesFlyingDuration = "ProjectilesFlyingDuration";

		public static readonly StaticString ProjectilesCount = "ProjectilesCount";

		/// <summary>
		/// Has the same text as ShipModule_Weapon.ShootingDuration, so both fields give an equal
		/// key.
		/// </summary>
		public static readonly StaticString ShootingDuration = "ShootingDuration";

		/// <summary>
		/// Assault and duel each have a sequence and an attack duration, while chase has only a
		/// sequence duration.
		/// </summary>
		public static readonly StaticString AssaultSequenceDuration = "AssaultSequenceDuration";

		public static readonly StaticString AssaultAttackDuration = "AssaultAttackDuration";

		public static readonly StaticString DuelSequenceDuration = "DuelSequenceDuration";

		public static readonly StaticString DuelAttackDuration = "DuelAttackDuration";

		public static readonly StaticString ChaseSequenceDuration = "ChaseSequenceDuration";
	}

	/// <summary>
	/// Per-encounter squadron keys. RemainingUnitsCount and the four GuiBattleCard keys share text
	/// with other classes.
	/// </summary>
	public static class EncounterModule_Squadron
	{
		public static readonly StaticString LastAttackOverallDamage = "LastAttackOverallDamage";

		public static readonly StaticString LastAttackCriticalAttack = "LastAttackCriticalAttack";

		public static readonly StaticString HealthRatio = "HealthRatio";

		public static readonly StaticString RemainingUnitsCount = "RemainingUnitsCount";

		public static readonly StaticString GuiBattleCardScaleFactor = "GuiBattleCardScaleFactor";

		public static readonly StaticString GuiBattleCardDistanceMin = "GuiBattleCardDistanceMin";

		public static readonly StaticString GuiBattleCardDistanceMax = "GuiBattleCardDistanceMax";

		public static readonly StaticString GuiBattleCardDistanceSimplified = "GuiBattleCardDistanceSimplified";
	}

	/// <summary>
	/// Health and MaximumHealth share text with Ship and the other module classes; EffectiveDamage
	/// is distinct.
	/// </summary>
	public static class Salvo
	{
		public static readonly StaticString Health = "Health";

		public static readonly StaticString MaximumHealth = "MaximumHealth";

		public static readonly StaticString EffectiveDamage = "EffectiveDamage";
	}

	/// <summary>
	/// Three keys on an encounter target, none shared with another class here.
	/// </summary>
	public static class EncounterTarget
	{
		public static readonly StaticString TargetersCount = "TargetersCount";

		public static readonly StaticString EscortsCount = "EscortsCount";

		public static readonly StaticString LastSquadronAttackCriticalDodge = "LastSquadronAttackCriticalDodge";
	}

	/// <summary>
	/// Keys on a group in an encounter. CommandPoints is shared with Ship and Garrison.
	/// </summary>
	public static class EncounterGroup
	{
		public static readonly StaticString CommandPoints = "CommandPoints";

		/// <summary>
		/// DestroyedCP and LostCP keep the abbreviation CP in their text, unlike CommandPoints.
		/// </summary>
		public static readonly StaticString DestroyedCP = "DestroyedCP";

		public static readonly StaticString LostCP = "LostCP";

		/// <summary>
		/// Main and Reinforcement military power each come as Initial, current and RelativeDelta
		/// keys, six in all.
		/// </summary>
		public static readonly StaticString InitialMainMilitaryPower = "InitialMainMilitaryPower";

		public static readonly StaticString InitialReinforcementMilitaryPower = "InitialReinforcementMilitaryPower";

		public static readonly StaticString MainMilitaryPower = "MainMilitaryPower";

		public static readonly StaticString ReinforcementMilitaryPower = "ReinforcementMilitaryPower";

		public static readonly StaticString MainMilitaryPowerRelativeDelta = "MainMilitaryPowerRelativeDelta";

		public static readonly StaticString ReinforcementMilitaryPowerRelativeDelta = "ReinforcementMilitaryPowerRelativeDelta";

		public static readonly StaticString MyHeroesCount = "MyHeroesCount";

		public static readonly StaticString EnemyHeroesKilledCount = "EnemyHeroesKilledCount";

		public static readonly StaticString VictoryLevel = "VictoryLevel";

		/// <summary>
		/// The flotilla counts cross own or Opponent, main or Reinforcement, and plain or
		/// Effective, giving eight Initial… keys. Opponent sits before Effective, and Effective
		/// before Reinforcement, as in InitialOpponentEffectiveReinforcementFlotillasCount.
		/// </summary>
		public static readonly StaticString InitialFlotillasCount = "InitialFlotillasCount";

		public static readonly StaticString InitialEffectiveFlotillasCount = "InitialEffectiveFlotillasCount";

		public static readonly StaticString InitialReinforcementFlotillasCount = "InitialReinforcementFlotillasCount";

		public static readonly StaticString InitialEffectiveReinforcementFlotillasCount = "InitialEffectiveReinforcementFlotillasCount";

		public static readonly StaticString InitialOpponentFlotillasCount = "InitialOpponentFlotillasCount";

		public static readonly StaticString InitialOpponentEffectiveFlotillasCount = "InitialOpponentEffectiveFlotillasCount";

		public static readonly StaticString InitialOpponentReinforcementFlotillasCount = "InitialOpponentReinforcementFlotillasCount";

		public static readonly StaticString InitialOpponentEffectiveReinforcementFlotillasCount = "InitialOpponentEffectiveReinforcementFlotillasCount";

		public static readonly StaticString MoraleBonus = "MoraleBonus";

		/// <summary>
		/// The offensive and defensive stance ratios are separate keys; nothing here makes them sum
		/// to any total.
		/// </summary>
		public static readonly StaticString FightersWithOffensiveStanceRatio = "FightersWithOffensiveStanceRatio";

		public static readonly StaticString FightersWithDefensiveStanceRatio = "FightersWithDefensiveStanceRatio";
	}

	/// <summary>
	/// Every text here except ActionPointStock and ExperienceAtShipCreation also appears in Ship.
	/// </summary>
	public static class Garrison
	{
		public static readonly StaticString CommandPoints = "CommandPoints";

		public static readonly StaticString MilitaryPower = "MilitaryPower";

		public static readonly StaticString OffensiveMilitaryPower = "OffensiveMilitaryPower";

		public static readonly StaticString DefensiveMilitaryPower = "DefensiveMilitaryPower";

		public static readonly StaticString GarrisonMoneyUpkeep = "GarrisonMoneyUpkeep";

		public static readonly StaticString ActionPointStock = "ActionPointStock";

		public static readonly StaticString Strength = "Strength";

		public static readonly StaticString AttackStrength = "AttackStrength";

		public static readonly StaticString DefenseStrength = "DefenseStrength";

		public static readonly StaticString ExperienceAtShipCreation = "ExperienceAtShipCreation";

		public static readonly StaticString ExperiencePerTurn = "ExperiencePerTurn";
	}

	/// <summary>
	/// Keys on a fleet. Several texts are shared with Ship or Empire, and others differ from
	/// close-looking Empire keys by a prefix.
	/// </summary>
	public static class Fleet
	{
		/// <summary>
		/// MaximumCommandPoints is shared with Empire. Movement and MaximumMovement are shared with
		/// Ship.
		/// </summary>
		public static readonly StaticString MaximumCommandPoints = "MaximumCommandPoints";

		public static readonly StaticString MaximumMovement = "MaximumMovement";

		public static readonly StaticString Movement = "Movement";

		/// <summary>
		/// WarpSpeed, FreeMovementSpeed, WormholeSpeed and PortalMaximumCost lack the Base prefix
		/// of their Empire counterparts, so they are distinct keys.
		/// </summary>
		public static readonly StaticString WarpSpeed = "WarpSpeed";

		public static readonly StaticString FreeMovementSpeed = "FreeMovementSpeed";

		public static readonly StaticString WormholeSpeed = "WormholeSpeed";

		public static readonly StaticString PortalMaximumCost = "PortalMaximumCost";

		public static readonly StaticString VisionRange = "VisionRange";

		public static readonly StaticString FogOfWarRange = "FogOfWarRange";

		public static readonly StaticString ExpeditionPower = "ExpeditionPower";

		public static readonly StaticString ActionPoints = "ActionPoints";

		public static readonly StaticString MaximumShipProbeStock = "MaximumShipProbeStock";

		/// <summary>
		/// SiegePower differs from StarSystem.OrbitingSiegePower, and TradingRouteBlockadePower
		/// from Empire.TradingRouteBlockadePowerMultiplier.
		/// </summary>
		public static readonly StaticString SiegePower = "SiegePower";

		public static readonly StaticString TradingRouteBlockadePower = "TradingRouteBlockadePower";

		/// <summary>
		/// NetLifeforce differs in text from Empire.NetEmpireLifeforce.
		/// </summary>
		public static readonly StaticString NetLifeforce = "NetLifeforce";

		public static readonly StaticString ScaleMultiplier = "ScaleMultiplier";

		public static readonly StaticString AutomatedFleetMoneyGainOnDestruction = "AutomatedFleetMoneyGainOnDestruction";

		public static readonly StaticString AutomatedShipGrowthStock = "AutomatedShipGrowthStock";

		public static readonly StaticString AutomatedShipPopulationCount = "AutomatedShipPopulationCount";

		/// <summary>
		/// RootingIncreasePerTurn is the counterpart by name of Empire.RootingDecreasePerTurn; the
		/// texts differ.
		/// </summary>
		public static readonly StaticString RootingIncreasePerTurn = "RootingIncreasePerTurn";

		public static readonly StaticString ShipManpowerStock = "ShipManpowerStock";

		/// <summary>
		/// FleetMaximumHealth differs in text from the MaximumHealth key that Ship uses.
		/// </summary>
		public static readonly StaticString FleetMaximumHealth = "FleetMaximumHealth";
	}

	/// <summary>
	/// Keys on a flotilla. Shield, damage and battle-card texts are shared with Ship or
	/// EncounterShip.
	/// </summary>
	public static class Flotilla
	{
		public static readonly StaticString Shield = "Shield";

		public static readonly StaticString MaximumShield = "MaximumShield";

		/// <summary>
		/// ShieldRadiusFactor is a separate key from the ShieldRadius used by Ship and ShipSection.
		/// </summary>
		public static readonly StaticString ShieldRadiusFactor = "ShieldRadiusFactor";

		/// <summary>
		/// DamageApplied is followed by eight per-source keys: Railgun, Kinetic, Missile, Laser,
		/// Beam, Fighter, Bomber and AOE. Each is separate, and nothing here sums them into the
		/// total.
		/// </summary>
		public static readonly StaticString DamageApplied = "DamageApplied";

		public static readonly StaticString DamageAppliedByRailgun = "DamageAppliedByRailgun";

		public static readonly StaticString DamageAppliedByKinetic = "DamageAppliedByKinetic";

		public static readonly StaticString DamageAppliedByMissile = "DamageAppliedByMissile";

		public static readonly StaticString DamageAppliedByLaser = "DamageAppliedByLaser";

		public static readonly StaticString DamageAppliedByBeam = "DamageAppliedByBeam";

		public static readonly StaticString DamageAppliedAbsorbedByShield = "DamageAppliedAbsorbedByShield";

		public static readonly StaticString DamageAppliedAbsorbedByHullPlating = "DamageAppliedAbsorbedByHullPlating";

		public static readonly StaticString DamageAppliedByFighter = "DamageAppliedByFighter";

		public static readonly StaticString DamageAppliedByBomber = "DamageAppliedByBomber";

		public static readonly StaticString DamageAppliedByAOE = "DamageAppliedByAOE";

		public static readonly StaticString TotalShotSent = "TotalShotSent";

		public static readonly StaticString TotalHitSent = "TotalHitSent";

		public static readonly StaticString GuiBattleCardScaleFactor = "GuiBattleCardScaleFactor";

		public static readonly StaticString GuiBattleCardDistanceMin = "GuiBattleCardDistanceMin";

		public static readonly StaticString GuiBattleCardDistanceMax = "GuiBattleCardDistanceMax";

		public static readonly StaticString GuiBattleCardDistanceSimplified = "GuiBattleCardDistanceSimplified";
	}

	/// <summary>
	/// Senate and rebellion keys, plus two election-score keys whose field names say Experience
	/// where the text says Election.
	/// </summary>
	public static class Senate
	{
		public static readonly StaticString TurnsBetweenElections = "TurnsBetweenElections";

		public static readonly StaticString ElectionCount = "ElectionCount";

		public static readonly StaticString TurnsBeforeSurvey = "TurnsBeforeSurvey";

		public static readonly StaticString CandidateChangePoliticsThresholdModifier = "CandidateChangePoliticsThresholdModifier";

		public static readonly StaticString CandidateElectionDeterministicRatio = "CandidateElectionDeterministicRatio";

		public static readonly StaticString AnarchyDuration = "AnarchyDuration";

		public static readonly StaticString NumberOfSenatorSlots = "NumberOfSenatorSlots";

		public static readonly StaticString UnlockedPoliticsCount = "UnlockedPoliticsCount";

		public static readonly StaticString NumberOfActiveLawSlots = "NumberOfActiveLawSlots";

		/// <summary>
		/// Rebellion trigger values and per-turn increase and decrease rates come as StarSystem and
		/// Empire pairs. Only Empire adds a per-suppression-action decrease.
		/// </summary>
		public static readonly StaticString RebellionStarSystemTriggerValue = "RebellionStarSystemTriggerValue";

		public static readonly StaticString RebellionEmpireTriggerValue = "RebellionEmpireTriggerValue";

		public static readonly StaticString RebellionStarSystemIncreasePerTurn = "RebellionStarSystemIncreasePerTurn";

		public static readonly StaticString RebellionStarSystemDecreasePerTurn = "RebellionStarSystemDecreasePerTurn";

		public static readonly StaticString RebellionEmpireIncreasePerTurn = "RebellionEmpireIncreasePerTurn";

		public static readonly StaticString RebellionEmpireDecreasePerTurn = "RebellionEmpireDecreasePerTurn";

		public static readonly StaticString RebellionEmpireDecreasePerSuppressionAction = "RebellionEmpireDecreasePerSuppressionAction";

		public static readonly StaticString RebellionArmyMilitaryPowerPerPopulation = "RebellionArmyMilitaryPowerPerPopulation";

		/// <summary>
		/// The texts contain RebellionSuppressionAction_ with an underscore that the field names
		/// drop.
		/// </summary>
		public static readonly StaticString RebellionSuppressionActionInvestManpowerCost = "RebellionSuppressionAction_InvestManpowerCost";

		public static readonly StaticString RebellionSuppressionActionInvestLuxuryCost = "RebellionSuppressionAction_InvestLuxuryCost";

		/// <summary>
		/// Equals the PoliticsExperienceScore format below filled with Politics00:
		/// string.Format("{0}ElectionScore", "Politics00") gives Politics00ElectionScore, so the
		/// fixed key and that formatted key coincide.
		/// </summary>
		public static readonly StaticString NeutralPoliticsExperienceScore = "Politics00ElectionScore";

		/// <summary>
		/// A plain string format; string.Format with Alpha gives AlphaElectionScore.
		/// </summary>
		public static readonly string PoliticsExperienceScore = "{0}ElectionScore";
	}

	public static class Senator
	{
		public static readonly StaticString Support = "Support";
	}

	public static class Law
	{
		public static readonly StaticString CancelDurationReached = "CancelDurationReached";

		public static readonly StaticString PrerequisitesChecked = "PrerequisitesChecked";

		/// <summary>
		/// Both upkeep texts are equal to Empire's EmpireMoneyUpkeep and EmpireEmpirePointUpkeep.
		/// </summary>
		public static readonly StaticString EmpireMoneyUpkeep = "EmpireMoneyUpkeep";

		public static readonly StaticString EmpireEmpirePointUpkeep = "EmpireEmpirePointUpkeep";

		public static readonly StaticString ElapsedTurns = "ElapsedTurns";

		/// <summary>
		/// The text is PoliticsElectionScoreRequired; as in Senate, the field name says Experience
		/// where the text says Election.
		/// </summary>
		public static readonly StaticString PoliticsExperienceScoreRequired = "PoliticsElectionScoreRequired";
	}

	/// <summary>
	/// Plain VisionRange, Speed and FogOfWarRange texts. These are shared with StarSystem, Ship,
	/// Fleet and ShipModule_Squadron, and differ from Empire's Probe-prefixed keys.
	/// </summary>
	public static class Probe
	{
		public static readonly StaticString VisionRange = "VisionRange";

		public static readonly StaticString Speed = "Speed";

		public static readonly StaticString FogOfWarRange = "FogOfWarRange";
	}

	public static class Diplomacy
	{
		/// <summary>
		/// Pressure comes as a base and multiplier pair three times, unprefixed, My and Their,
		/// giving six keys.
		/// </summary>
		public static readonly StaticString BasePressure = "BasePressure";

		public static readonly StaticString BasePressureMultiplier = "BasePressureMultiplier";

		public static readonly StaticString MyBasePressure = "MyBasePressure";

		public static readonly StaticString MyBasePressureMultiplier = "MyBasePressureMultiplier";

		public static readonly StaticString TheirBasePressure = "TheirBasePressure";

		public static readonly StaticString TheirBasePressureMultiplier = "TheirBasePressureMultiplier";

		public static readonly StaticString PressureTrend = "PressureTrend";

		public static readonly StaticString PressureValue = "PressureValue";

		public static readonly StaticString SystemsUnderInfluence = "SystemsUnderInfluence";

		public static readonly StaticString SystemsBorderFrictionValue = "SystemsBorderFrictionValue";

		public static readonly StaticString ContextualDiplomacyPressureBonus = "ContextualDiplomacyPressureBonus";

		public static readonly StaticString CurrentRelationMultiplier = "CurrentRelationMultiplier";

		public static readonly StaticString CurrentEffectsBonus = "CurrentEffectsBonus";

		/// <summary>
		/// The low and high forced-truce thresholds are separate keys; nothing here orders them.
		/// </summary>
		public static readonly StaticString ForcedTruceLowThreshold = "ForcedTruceLowThreshold";

		public static readonly StaticString ForcedTruceHighThreshold = "ForcedTruceHighThreshold";

		public static readonly StaticString ScienceAgreementDuration = "ScienceAgreementDuration";

		/// <summary>
		/// Five TurnsBefore… keys, each gating a different action by its name; the text of each is
		/// distinct.
		/// </summary>
		public static readonly StaticString TurnsBeforeNeighbourColonizationIsAllowed = "TurnsBeforeNeighbourColonizationIsAllowed";

		public static readonly StaticString TurnsBeforeAttackIsAllowed = "TurnsBeforeAttackIsAllowed";

		public static readonly StaticString TurnsBeforeLeechingIsAllowed = "TurnsBeforeLeechingIsAllowed";

		public static readonly StaticString TurnsBeforeTimeBubblesAreAllowed = "TurnsBeforeTimeBubblesAreAllowed";

		public static readonly StaticString TurnsBeforeRootingIsAllowed = "TurnsBeforeRootingIsAllowed";

		public static readonly StaticString InfluenceConversionGainMultiplier = "InfluenceConversionGainMultiplier";
	}

	/// <summary>
	/// Hero keys. Experience, ExperiencePerTurn, NextLevelRequestedExperience, Level and Health
	/// share text with Ship.
	/// </summary>
	public static class Hero
	{
		public static readonly StaticString Experience = "Experience";

		public static readonly StaticString ExperiencePerTurn = "ExperiencePerTurn";

		public static readonly StaticString NextLevelRequestedExperience = "NextLevelRequestedExperience";

		public static readonly StaticString Level = "Level";

		public static readonly StaticString Upkeep = "Upkeep";

		public static readonly StaticString Health = "Health";

		public static readonly StaticString HealthPerTurn = "HealthPerTurn";

		/// <summary>
		/// Assignment cooldown comes as a current value, a base duration and a per-turn decrement;
		/// lockdown duration is a separate key.
		/// </summary>
		public static readonly StaticString AssignmentCooldown = "AssignmentCooldown";

		public static readonly StaticString AssignmentCooldownBaseDuration = "AssignmentCooldownBaseDuration";

		public static readonly StaticString AssignmentCooldownDecrementPerTurn = "AssignmentCooldownDecrementPerTurn";

		public static readonly StaticString CanBeAssignedOutOfTerritory = "CanBeAssignedOutOfTerritory";

		public static readonly StaticString AssignmentLockdownDuration = "AssignmentLockdownDuration";

		public static readonly StaticString SkillPoints = "SkillPoints";

		public static readonly StaticString SpecializationPoints = "SpecializationPoints";

		/// <summary>
		/// Four mastery keys, each with a HeroMastery prefix in its text.
		/// </summary>
		public static readonly StaticString HeroMasteryWit = "HeroMasteryWit";

		public static readonly StaticString HeroMasteryLabour = "HeroMasteryLabour";

		public static readonly StaticString HeroMasteryCommand = "HeroMasteryCommand";

		public static readonly StaticString HeroMasteryCuriosity = "HeroMasteryCuriosity";
	}

	/// <summary>
	/// The level and maximum level are separate keys; Empire.MothershipCount is unrelated in text.
	/// </summary>
	public static class Mothership
	{
		public static readonly StaticString MothershipLevel = "MothershipLevel";

		public static readonly StaticString MaximumMothershipLevel = "MaximumMothershipLevel";

		public static readonly StaticString MaximumPopulationGrowthStock = "MaximumPopulationGrowthStock";

		public static readonly StaticString MaximumPopulationCountOnShip = "MaximumPopulationCountOnShip";
	}

	/// <summary>
	/// Two system-side keys that name the mothership in their text but share none with Mothership.
	/// </summary>
	public static class ExploitedStarSystem
	{
		public static readonly StaticString MaximumPopulationFromMothership = "MaximumPopulationFromMothership";

		public static readonly StaticString PopulationOnMothership = "PopulationOnMothership";
	}

	public static class TradingCompany
	{
		/// <summary>
		/// Base, current and gain efficiency are three separate keys.
		/// </summary>
		public static readonly StaticString BaseEfficiency = "BaseEfficiency";

		public static readonly StaticString Efficiency = "Efficiency";

		public static readonly StaticString EfficiencyGain = "EfficiencyGain";

		/// <summary>
		/// Level has the same text as Ship.Level and Hero.Level.
		/// </summary>
		public static readonly StaticString Level = "Level";

		public static readonly StaticString Power = "Power";

		public static readonly StaticString NumberOfTradingRoutes = "NumberOfTradingRoutes";

		public static readonly StaticString NumberOfExternalTradingRoutes = "NumberOfExternalTradingRoutes";

		/// <summary>
		/// Experience, threshold and previous threshold mirror Empire's TradingRoutesIncome triple
		/// in shape only.
		/// </summary>
		public static readonly StaticString TradingRoutesExperience = "TradingRoutesExperience";

		public static readonly StaticString TradingRoutesExperienceThreshold = "TradingRoutesExperienceThreshold";

		public static readonly StaticString TradingRoutesPreviousExperienceThreshold = "TradingRoutesPreviousExperienceThreshold";

		public static readonly StaticString NumberOfImprovementsOfSubCategoryEfficiency = "NumberOfImprovementsOfSubCategoryEfficiency";

		public static readonly StaticString NumberOfImprovementsOfSubCategoryShips = "NumberOfImprovementsOfSubCategoryShips";
	}

	/// <summary>
	/// Marketplace keys for tax rates, cooldowns, spawn counts and diplomatic-state tallies.
	/// </summary>
	public static class Marketplace
	{
		/// <summary>
		/// The text is Turn, distinct from CurrentTurn.
		/// </summary>
		public static readonly StaticString Turn = "Turn";

		/// <summary>
		/// The owner tax rate has Minimum and Maximum keys; nothing here keeps the rate between
		/// them.
		/// </summary>
		public static readonly StaticString OwnerTaxRate = "OwnerTaxRate";

		public static readonly StaticString MinimumOwnerTaxRate = "MinimumOwnerTaxRate";

		public static readonly StaticString MaximumOwnerTaxRate = "MaximumOwnerTaxRate";

		public static readonly StaticString AbstractTaxRate = "AbstractTaxRate";

		public static readonly StaticString TurnsSinceLastTaxRateChange = "TurnsSinceLastTaxRateChange";

		public static readonly StaticString TradableHistorySpanTurnCount = "TradableHistorySpanTurnCount";

		/// <summary>
		/// DustGlobalProduction is shared with Empire; its LastTurn variant has distinct text.
		/// </summary>
		public static readonly StaticString DustGlobalProduction = "DustGlobalProduction";

		public static readonly StaticString DustGlobalProductionLastTurn = "DustGlobalProductionLastTurn";

		/// <summary>
		/// The event cooldown comes as Base, plain and Net keys, and the HeroSpawn and ShipSpawn
		/// cooldowns repeat that triple in their own order.
		/// </summary>
		public static readonly StaticString BaseEventCooldown = "BaseEventCooldown";

		public static readonly StaticString EventCooldown = "EventCooldown";

		public static readonly StaticString NetEventCooldown = "NetEventCooldown";

		/// <summary>
		/// A plain string format: string.Format(MarketplaceEventChance, 1) gives
		/// MarketplaceEventPass1Chance.
		/// </summary>
		public static readonly string MarketplaceEventChance = "MarketplaceEventPass{0}Chance";

		public static readonly StaticString HeroSpawnCooldown = "HeroSpawnCooldown";

		public static readonly StaticString NetHeroSpawnCooldown = "NetHeroSpawnCooldown";

		public static readonly StaticString BaseHeroSpawnCooldown = "BaseHeroSpawnCooldown";

		public static readonly StaticString HeroMaximumLevelDifference = "HeroMaximumLevelDifference";

		public static readonly StaticString ShipSpawnCooldown = "ShipSpawnCooldown";

		public static readonly StaticString NetShipSpawnCooldown = "NetShipSpawnCooldown";

		public static readonly StaticString BaseShipSpawnCooldown = "BaseShipSpawnCooldown";

		/// <summary>
		/// The minimum and maximum ship spawn counts are separate keys; nothing here orders them.
		/// </summary>
		public static readonly StaticString ShipSpawnMinimumCount = "ShipSpawnMinimumCount";

		public static readonly StaticString ShipSpawnMaximumCount = "ShipSpawnMaximumCount";

		/// <summary>
		/// ColdWar, War, Peace and Alliance counts each pair with a LastTurn key, giving eight
		/// independent keys.
		/// </summary>
		public static readonly StaticString ColdWarCount = "ColdWarCount";

		public static readonly StaticString ColdWarCountLastTurn = "ColdWarCountLastTurn";

		public static readonly StaticString WarCount = "WarCount";

		public static readonly StaticString WarCountLastTurn = "WarCountLastTurn";

		public static readonly StaticString PeaceCount = "PeaceCount";

		public static readonly StaticString PeaceCountLastTurn = "PeaceCountLastTurn";

		public static readonly StaticString AllianceCount = "AllianceCount";

		public static readonly StaticString AllianceCountLastTurn = "AllianceCountLastTurn";

		/// <summary>
		/// MajorEmpiresCount differs in text from Empire.NumberOfMajorEmpires.
		/// </summary>
		public static readonly StaticString MajorEmpiresCount = "MajorEmpiresCount";

		public static readonly StaticString MarketplaceSiegeTime = "MarketplaceSiegeTime";

		public static readonly StaticString MarketplaceBlockadeTime = "MarketplaceBlockadeTime";
	}

	/// <summary>
	/// The first text equals Empire.EmpireTimeBubblesMoneyUpkeep.
	/// </summary>
	public static class TimeBubble
	{
		public static readonly StaticString EmpireTimeBubblesMoneyUpkeep = "EmpireTimeBubblesMoneyUpkeep";

		public static readonly StaticString EmpireMoneyUpkeepMultiplierPerTurn = "EmpireMoneyUpkeepMultiplierPerTurn";

		/// <summary>
		/// These keys use Radius, not Range, so they are distinct from the VisionRange and
		/// FogOfWarRange keys elsewhere.
		/// </summary>
		public static readonly StaticString VisionRadius = "VisionRadius";

		public static readonly StaticString FogOfWarRadius = "FogOfWarRadius";
	}

	/// <summary>
	/// Every text here except MaximumCount also appears in TradableResource.
	/// </summary>
	public static class TradableCategory
	{
		public static readonly StaticString MaximumCount = "MaximumCount";

		public static readonly StaticString QuantityBoughtThisTurn = "QuantityBoughtThisTurn";

		public static readonly StaticString QuantitySoldThisTurn = "QuantitySoldThisTurn";

		public static readonly StaticString QuantityBoughtLastTurn = "QuantityBoughtLastTurn";

		public static readonly StaticString QuantitySoldLastTurn = "QuantitySoldLastTurn";

		public static readonly StaticString TurnsSinceLastTimeBought = "TurnsSinceLastTimeBought";

		public static readonly StaticString TurnsSinceLastTimeSold = "TurnsSinceLastTimeSold";
	}

	/// <summary>
	/// Value, demand and lifetime keys of a tradable; Lifetime is shared with Empire.
	/// </summary>
	public static class Tradable
	{
		public static readonly StaticString BaseValue = "BaseValue";

		public static readonly StaticString Quantity = "Quantity";

		public static readonly StaticString MaximumQuantity = "MaximumQuantity";

		/// <summary>
		/// Value and ValueLastTurn, like Demand and DemandLastTurn below, are independent keys.
		/// </summary>
		public static readonly StaticString Value = "Value";

		public static readonly StaticString ValueLastTurn = "ValueLastTurn";

		public static readonly StaticString Lifetime = "Lifetime";

		public static readonly StaticString MaximumLifetime = "MaximumLifetime";

		public static readonly StaticString Demand = "Demand";

		public static readonly StaticString DemandLastTurn = "DemandLastTurn";
	}

	/// <summary>
	/// The first six texts equal TradableCategory's; ChancesToRefill and StockIncreasePerTurn
	/// appear only here.
	/// </summary>
	public static class TradableResource
	{
		public static readonly StaticString QuantityBoughtThisTurn = "QuantityBoughtThisTurn";

		public static readonly StaticString QuantitySoldThisTurn = "QuantitySoldThisTurn";

		public static readonly StaticString QuantityBoughtLastTurn = "QuantityBoughtLastTurn";

		public static readonly StaticString QuantitySoldLastTurn = "QuantitySoldLastTurn";

		public static readonly StaticString TurnsSinceLastTimeBought = "TurnsSinceLastTimeBought";

		public static readonly StaticString TurnsSinceLastTimeSold = "TurnsSinceLastTimeSold";

		public static readonly StaticString ChancesToRefill = "ChancesToRefill";

		public static readonly StaticString StockIncreasePerTurn = "StockIncreasePerTurn";
	}

	/// <summary>
	/// Three research progress keys, none shared with another class.
	/// </summary>
	public static class Research
	{
		public static readonly StaticString TechnologyQuadrantGlobalProgress = "TechnologyQuadrantGlobalProgress";

		public static readonly StaticString TechnologyTotalStageUnlocked = "TechnologyTotalStageUnlocked";

		public static readonly StaticString UnlockedTechnologyCount = "UnlockedTechnologyCount";
	}

	/// <summary>
	/// RelationPoint and Trend each have a Minimum partner, and HasSuzerain stands alone. Nothing
	/// here enforces either minimum.
	/// </summary>
	public static class MinorRelation
	{
		public static readonly StaticString RelationPoint = "RelationPoint";

		public static readonly StaticString MinimumRelationPoint = "MinimumRelationPoint";

		public static readonly StaticString Trend = "Trend";

		public static readonly StaticString MinimumTrend = "MinimumTrend";

		public static readonly StaticString HasSuzerain = "HasSuzerain";
	}
}
