/*
 * Manages a single hero academy: a pool of hero definitions offered for recruitment, the heroes
 * currently in play, an academy level driven by those heroes' level-ups, and the World Academy
 * star system's discovery and owner. A new game calls Initialize, which shuffles the pool by
 * galaxy seed. A loaded game gets its state from SerializeElements and then Load, which rebuilds
 * the pool from saved names. Either way, LoadGame or LoadEmpire registers the heroes in play, and
 * Release unhooks every subscription. Recruitment picks, level thresholds and level-up points come
 * from registry formulas, tokenized lazily and run in one static interpreter context that is
 * locked around each evaluation.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.UI;
using Cyrotor.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;

#pragma warning disable 1591

/// <summary>
/// SerializeElements reads AcademyLevelPoints and AcademyLevelThreshold only from version 1,
/// AvailableHeroes from version 2 and UnavailableHeroes from version 3, so older saves leave those
/// fields at whatever value they held before reading.
/// </summary>
[SerializationVersion(3u)]
public class Academy : Cyrotor.Unity.Framework.IDumpable, Cyrotor.Serialization.ISerializable, IExplorableEntity
{
    /// <summary>
    /// Read in Load with a default of 3; it sets how many heroes PickHeroesForRecruitment returns
    /// per call, and stays 0 until Load has run.
    /// </summary>
    private static readonly string HeroChoiceCountKey = "Gameplay/Academy/HeroChoiceCount";

    /// <summary>
    /// RetrieveWorldAcademy takes the first star system node whose simulation object carries this
    /// tag as the World Academy.
    /// </summary>
    public static readonly StaticString WorldAcademyTag = new StaticString("WorldAcademy");
    public static readonly StaticString PlanetAnomalyAcademy = new StaticString("PlanetAnomalyAcademy");
    public static readonly StaticString PlanetAnomalyAcademyRestored = new StaticString("PlanetAnomalyAcademyRestored");
    public static readonly StaticString PlanetAnomalyAcademyDestroyed = new StaticString("PlanetAnomalyAcademyDestroyed");

    /// <summary>
    /// Static, so every Academy instance shares it; each formula evaluation locks it, clears it and
    /// registers its own variables before executing, so values from an earlier formula cannot leak
    /// into the next one.
    /// </summary>
    private static InterpreterContext interpreterContext = new InterpreterContext();
    /// <summary>
    /// Shared static context used by Initialize, under a lock, to test each hero definition's
    /// prerequisites.
    /// </summary>
    private static PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

    public IDatabase<HeroDefinition> HeroesDatabase;
    /// <summary>
    /// Reverse Polish token arrays built by TokenizeFormulasIFN; they stay null until that method
    /// has run successfully.
    /// </summary>
    private object[] heroPickFormulaTokens;
    private object[] levelThresholdFormulaTokens;
    private object[] levelGainFormulaTokens;
    /// <summary>
    /// Names kept out of the pool. Initialize fills it with heroes whose prerequisites fail;
    /// LoadHeroesList falls back to every hero that has prerequisites when a save did not provide
    /// the list.
    /// </summary>
    private List<StaticString> unavailableHeroes;
    /// <summary>
    /// Working recruitment pool. Picks remove from it, while MakeHeroAvailableAgain and
    /// RefillAvailableHeroesListWithClass add to it. It is null after construction until Initialize
    /// or LoadHeroesList sets it, and its order decides ties and fallbacks when picking.
    /// </summary>
    private List<HeroDefinition> availableHeroes;
    private int heroChoiceCount;
    /// <summary>
    /// Backing field for HasBeenDiscovered. SerializeElements writes it directly, so restoring a
    /// save does not run the setter's unlock notification.
    /// </summary>
    private bool privateHasBeenDiscovered;
    /// <summary>
    /// Obtained in LoadOwnership; GetWorldAcademyColonizedStarSystem and
    /// UpdateWorldAcademyColonizedStarSystems read its Target.
    /// </summary>
    private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepository;

    /// <summary>
    /// Filled by QueueEmpireForHeroUnlock, drained by ServerDistributeHeroes, and saved under
    /// "QueuedEmpires".
    /// </summary>
    private List<QueuedEmpire> queuedEmpires = new List<QueuedEmpire>();
    /// <summary>
    /// Name mirror of availableHeroes used for saving. SerializeElements refreshes it from the pool
    /// before writing, and LoadHeroesList resolves these names back into definitions when the pool
    /// is null.
    /// </summary>
    private List<StaticString> serializableAvailableHeroes = new List<StaticString>();
    /// <summary>
    /// Each hero added through AddActiveHero is subscribed to HeroLevelUp; OnHeroRemoved and
    /// Release unsubscribe it.
    /// </summary>
    private List<Hero> activeHeroes = new List<Hero>();

    // Caching
    public List<ColonizedStarSystem> WorldAcademyColonizedStarSystems = new List<ColonizedStarSystem>();

    /// <summary>
    /// Leaves all state unset; Initialize, or deserialization followed by Load, must run before
    /// use.
    /// </summary>
    public Academy()
    {
    }

    /// <summary>
    /// Raised after every hero level-up processed while the academy is discovered, whether or not
    /// Level changed.
    /// </summary>
    public event EventHandler<EventArgs> LevelUpdated;

    /// <summary>
    /// Gets the list hero definitions available for generation.
    /// </summary>
    public ReadOnlyCollection<HeroDefinition> AvailableHeroes
    {
        get
        {
            // Wraps the live list, so later picks and refills show through the returned view;
            // availableHeroes must already be set by Initialize or Load.
            return this.availableHeroes.AsReadOnly();
        }
    }

    /// <summary>
    /// Gets the list active heroes managed by this instance.
    /// </summary>
    public ReadOnlyCollection<Hero> ActiveHeroes
    {
        get
        {
            return this.activeHeroes.AsReadOnly();
        }
    }

    /// <summary>
    /// Gets the number of instances of the specified HeroDefinition.
    /// </summary>
    public int GetHeroInstanceNumber(HeroDefinition heroDefinition)
    {
        // Counts active heroes whose Definition is the same reference as the argument, scanning
        // the whole list each call; for example, two active heroes built from one definition give
        // 2.
        int instanceCount = 0;
        for (int i = 0; i < this.ActiveHeroes.Count; i++)
        {
            if (this.ActiveHeroes[i].Definition == heroDefinition)
            {
                instanceCount++;
            }
        }
        return instanceCount;
    }

    /// <summary>
    /// Uses a strict less-than, so on ties the earliest pool entry wins: instance counts of [2, 0,
    /// 0] return the second definition. It returns null when the pool is empty.
    /// </summary>
    public HeroDefinition GetAnyAvailableHeroWithLowestInstanceNumber()
    {
        int lowestInstanceNumber = int.MaxValue;
        HeroDefinition result = null;
        for (int i = 0; i < this.availableHeroes.Count; i++)
        {
            int heroInstanceNumber = this.GetHeroInstanceNumber(this.availableHeroes[i]);
            if (heroInstanceNumber < lowestInstanceNumber)
            {
                result = this.availableHeroes[i];
                lowestInstanceNumber = heroInstanceNumber;
            }
        }
        return result;
    }

    /// <summary>
    /// Picks the heroes for recruitment.
    /// </summary>
    /// <returns>The list of hero definition reference.</returns>
    public StaticString[] PickHeroesForRecruitment(Empire empire, int gaugeIndex)
    {
        // For each of heroChoiceCount slots, it draws a class by weighted roulette, refills the
        // pool if no hero of that class remains, and takes the highest formula-scored candidate of
        // that class not yet picked. That hero is then removed from the pool, so callers must use
        // MakeHeroAvailableAgain to return unused choices.
        this.TokenizeFormulasIFN();
        if (GameManager.Preferences.HeroRecruitmentCompleteLogs)
            Game.Log("[HeroRecruitment] Now picking heroes for {0}'s Gauge #{1}", empire, gaugeIndex);
        Dictionary<StaticString, float> classScores;
        Dictionary<StaticString, float> affinityScores;
        Dictionary<StaticString, float> politicsScores;
        // Class weights come from the empire's DepartmentOfEducation for the given gauge; affinity
        // and politics scores come from other agencies or are empty.
        this.CalculateHeroUnlockScores(empire, gaugeIndex, out classScores, out affinityScores, out politicsScores);

        List<StaticString> pickedHeroNames = new List<StaticString>(this.heroChoiceCount);

        if (GameManager.Preferences.HeroRecruitmentCompleteLogs)
            Game.Log("[HeroRecruitment] {0} heroes will be picked.", this.heroChoiceCount);

        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);

        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);
        // Seeded from the galaxy seed plus the turn number, so every call within the same turn
        // replays the same draw sequence, even for different empires or gauges.
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)game.Galaxy.Seed + game.Turn);
        // The sum of all class weights is the roulette range; the method returns null when that
        // sum is NaN or not positive.
        float totalClassScore = 0f;
        foreach (KeyValuePair<StaticString, float> classEntry in classScores)
            totalClassScore += classEntry.Value;

        // Never happens unless someone messed with the default configuration.
        if (float.IsNaN(totalClassScore) || totalClassScore <= 0f)
            return null;

        if (GameManager.Preferences.HeroRecruitmentCompleteLogs)
        {
            string log = string.Empty;
            foreach (KeyValuePair<StaticString, float> classEntry in classScores)
                log += classEntry.Key + " " + (int)classEntry.Value + "%; ";
            Game.Log("[HeroRecruitment] ClassScores: {0}", log);
            log = string.Empty;
            foreach (KeyValuePair<StaticString, float> affinityEntry in affinityScores)
                log += affinityEntry.Key + " " + (int)affinityEntry.Value + "%; ";
            Game.Log("[HeroRecruitment] AffinityScores: {0}", log);
            log = string.Empty;
            foreach (KeyValuePair<StaticString, float> politicsEntry in politicsScores)
                log += politicsEntry.Key + " " + (int)politicsEntry.Value + "%; ";
            Game.Log("[HeroRecruitment] PoliticsScores: {0}", log);
        }

        for (int i = 0; i < this.heroChoiceCount; i++)
        {
            StaticString classReference = (StaticString)string.Empty;
            // Roulette walk over the truncated total: with A=30 and B=70 (total 100), a draw of 45
            // fails 45<=30, drops to 15, then 15<=70 selects B. A draw of 30 selects A because the
            // test is less-than-or-equal.
            float randomIndex = random.Next((int)totalClassScore);
            foreach (KeyValuePair<StaticString, float> classEntry in classScores)
            {
                float classScore = classEntry.Value;
                if (randomIndex <= classScore)
                {
                    classReference = classEntry.Key;
                    break;
                }
                randomIndex -= classScore;
            }
            // Fires when the walk passes every class without selecting one, leaving classReference
            // empty.
            Game.Assert(!StaticString.IsNullOrEmpty(classReference), "Failed to select a valid class");

            if (GameManager.Preferences.HeroRecruitmentCompleteLogs)
                Game.Log("[HeroRecruitment] Class[{0}] = '{1}' (score = {2}%)", i, classReference, (int)classScores[classReference]);
            // Classes are compared by their string form, both here and in the candidate filter
            // below.
            bool classRepresented = false;
            for (int j = 0; j < this.availableHeroes.Count; j++)
            {
                HeroDefinition heroDefinition = this.availableHeroes[j];
                if (heroDefinition.ClassReference.ToString() == classReference.ToString())
                {
                    classRepresented = true;
                    break;
                }
            }
            if (!classRepresented)
            {
                if (GameManager.Preferences.HeroRecruitmentCompleteLogs)
                    Game.Log("[HeroRecruitment] Class is not represented. Refilling list.");
                // The refill adds back every eligible hero of the class, which can include heroes
                // already picked earlier in this call; the pickedHeroNames check below skips
                // those.
                this.RefillAvailableHeroesListWithClass(classReference);
            }
            // Starting at float.MinValue means the first candidate whose formula evaluates becomes
            // best, even with a very negative score.
            float bestScore = float.MinValue;
            HeroDefinition bestHero = null;
            int numMatches = 0;
            for (int k = 0; k < this.availableHeroes.Count; k++)
            {
                HeroDefinition candidate = this.availableHeroes[k];
                if (candidate.ClassReference.ToString() != classReference.ToString())
                    continue;
                if (pickedHeroNames.Contains(candidate.Name))
                    continue;

                numMatches++;
                float aff = 0f;
                // An affinity or politics missing from the empire's score tables counts as 0 for
                // the formula.
                if (affinityScores.ContainsKey(candidate.Affinity))
                    aff = affinityScores[candidate.Affinity];
                float pol = 0f;
                if (politicsScores.ContainsKey(candidate.Politics))
                    pol = politicsScores[candidate.Politics];
                float score;
                // The pick formula sees only AffinityScore and PoliticsScore. With the default
                // formula "1", every candidate scores 1 and the strict comparison keeps the
                // earliest matching pool entry.
                lock (interpreterContext)
                {
                    interpreterContext.Clear();
                    interpreterContext.Register("AffinityScore", aff);
                    interpreterContext.Register("PoliticsScore", pol);
                    try
                    {
                        score = (float)Interpreter.Execute(this.heroPickFormulaTokens, interpreterContext);
                        if (GameManager.Preferences.HeroRecruitmentCompleteLogs)
                            Game.Log("[HeroRecruitment] {0} scored {1} (P = {2}, A = {3}).", candidate.Name, score, pol, aff);
                        // Strict greater-than keeps the earlier candidate on equal scores, so pool
                        // order breaks ties.
                        if (score > bestScore)
                        {
                            bestHero = candidate;
                            bestScore = score;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A candidate whose formula throws is logged and skipped; the other
                        // candidates still compete.
                        Diagnostics.LogError("An exception has been raised while executing the HeroUnlockScore formula : {0}", ex.ToString());
                    }
                }
            }

            // When no candidate of the class qualified, the first pool entry is taken, whatever
            // its class.
            if (bestHero == null)
                bestHero = this.availableHeroes[0];
            if (GameManager.Preferences.HeroRecruitmentCompleteLogs)
            {
                Game.Log("[HeroRecruitment] {0} heroes were evaluated", numMatches);
                Game.Log("[HeroRecruitment] Hero[{0}] = '{1}' (score = {2})", i, bestHero.Name, bestScore);
            }
            pickedHeroNames.Add(bestHero.Name);
            // Removing the pick from the pool stops later slots and later calls from offering it
            // again until it is made available.
            this.availableHeroes.Remove(bestHero);
        }
        return pickedHeroNames.ToArray();
    }

    /// <summary>
    /// The ratio is the gauge fill ratio; ServerDistributeHeroes serves higher ratios first.
    /// </summary>
    public void QueueEmpireForHeroUnlock(Empire empire, int gaugeIndex, float ratio)
    {
        QueuedEmpire item = new QueuedEmpire(empire, gaugeIndex, ratio);
        this.queuedEmpires.Add(item);
    }

    public void OnHeroRecruited(Hero hero)
    {
        this.AddActiveHero(hero);
    }

    public void OnHeroRemoved(Hero hero)
    {
        this.activeHeroes.Remove(hero);
        hero.HeroLevelUp -= this.Hero_HeroLevelUp;
    }

    /// <summary>
    /// There is no duplicate check: adding the same hero twice lists it twice and subscribes twice,
    /// so each of its level-ups is counted twice.
    /// </summary>
    public void AddActiveHero(Hero hero)
    {
        this.activeHeroes.Add(hero);
        hero.HeroLevelUp += this.Hero_HeroLevelUp;
    }

    /// <summary>
    /// Makes the hero definition with the specified reference unavailable.
    /// </summary>
    public void MakeHeroUnavailable(StaticString heroDefinitionReference)
    {
        // Removes only the first pool entry with that name and does not add the name to
        // unavailableHeroes, so MakeHeroAvailableAgain can still restore it.
        for (int i = 0; i < this.AvailableHeroes.Count; i++)
        {
            if (this.AvailableHeroes[i].Name == heroDefinitionReference)
            {
                this.availableHeroes.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Makes the hero definition with the specified reference available again.
    /// </summary>
    public void MakeHeroAvailableAgain(StaticString heroDefinitionReference)
    {
        // Does nothing for names missing from the database, hidden definitions, names in
        // unavailableHeroes, or definitions already in the pool, so repeated calls add at most one
        // entry.
        HeroDefinition item;
        if (!this.HeroesDatabase.TryGetValue(heroDefinitionReference, out item))
        {
            return;
        }

        if (item.Hidden)
        {
            return;
        }

        if (this.unavailableHeroes.Contains(heroDefinitionReference))
        {
            return;
        }

        if (!this.availableHeroes.Contains(item))
        {
            this.availableHeroes.Add(item);
        }
    }

    /// <summary>
    /// Resets accumulated points to 0, then evaluates the threshold with PlayerCount and the
    /// current Level. If the formula throws, the threshold falls back to 10.
    /// </summary>
    public void UpdateLevelThreshold(int empireCount)
    {
        this.TokenizeFormulasIFN();

        this.AcademyLevelPoints = 0f;
        lock (interpreterContext)
        {
            interpreterContext.Clear();
            interpreterContext.Register("PlayerCount", empireCount);
            interpreterContext.Register("AcademyLevel", this.Level);
            try
            {
                this.AcademyLevelThreshold = (float)Interpreter.Execute(this.levelThresholdFormulaTokens, interpreterContext);
            }
            catch (Exception ex)
            {
                Diagnostics.LogError("An exception has been raised while executing the AcademyLevelThreshold formula : {0}", ex.ToString());
                this.AcademyLevelThreshold = 10f;
            }
        }
    }

    /// <summary>
    /// Sorts the queue by descending fill ratio, so ratios 0.4 and 0.9 post the 0.9 empire's
    /// OrderOfferHeroChoice first. It then posts one order per queued entry through the server
    /// controller and leaves the queue empty.
    /// </summary>
    public void ServerDistributeHeroes()
    {
        if (this.queuedEmpires.Count <= 0)
        {
            return;
        }
        this.queuedEmpires.Sort((QueuedEmpire a, QueuedEmpire b) => a.CompareTo_Points(b));
        while (this.queuedEmpires.Count > 0)
        {
            QueuedEmpire queuedEmpire = this.queuedEmpires[0];
            Empire empire = queuedEmpire.Empire;
            int gaugeIndex = queuedEmpire.GaugeIndex;
            Order order = new OrderOfferHeroChoice(empire.Index, gaugeIndex);
            empire.PlayerControllers.Server.PostOrder(order);
            this.queuedEmpires.RemoveAt(0);
        }
    }

    /// <summary>
    /// Builds a fresh pool from visible, DLC-included, prerequisite-passing definitions. Each one
    /// is inserted at an index drawn from the seeded random, so the same seed and database give the
    /// same pool order.
    /// </summary>
    private void BuildAvailableHeroesList(uint seed)
    {
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)seed);
        this.availableHeroes = new List<HeroDefinition>();
        Game.AssertNotNull(this.HeroesDatabase);
        HeroDefinition[] heroDefinitions = this.HeroesDatabase.GetValues();
        foreach (HeroDefinition item in heroDefinitions)
        {
            if (item.Hidden)
            {
                continue;
            }

            if (!TryCheckHeroDefinitionAgainstDownloadableContentRestrictions(item))
            {
                continue;
            }

            if (this.unavailableHeroes.Contains(item.Name))
            {
                continue;
            }

            int index = random.Next(0, this.availableHeroes.Count);
            this.availableHeroes.Insert(index, item);
        }
    }

    /// <summary>
    /// Adds every eligible definition of the class that is not already pooled. found becomes true
    /// even if they were all already present, so the error is logged only when the class has no
    /// eligible hero at all.
    /// </summary>
    private void RefillAvailableHeroesListWithClass(StaticString classReference)
    {
        Game.AssertNotNull(this.HeroesDatabase);
        bool found = false;
        foreach (HeroDefinition item in this.HeroesDatabase.GetValues())
        {
            if (item.Hidden)
            {
                continue;
            }

            if ((StaticString)item.ClassReference == classReference)
            {
                if (!TryCheckHeroDefinitionAgainstDownloadableContentRestrictions(item))
                {
                    continue;
                }
                if (this.unavailableHeroes.Contains(item.Name))
                {
                    continue;
                }
                found = true;
                if (!this.availableHeroes.Contains(item))
                {
                    this.availableHeroes.Add(item);
                }
            }
        }
        if (!found)
        {
            Game.LogError("Failed to refill AvailableHeroes list with class '{0}'", classReference);
        }
    }

    /// <summary>
    /// Runs from Load. unavailableHeroes is null here when the save predates version 3, so every
    /// hero with prerequisites is treated as unavailable. availableHeroes is null after
    /// deserialization into a fresh instance, so it is rebuilt from saved names, skipping unknown,
    /// hidden and unavailable ones.
    /// </summary>
    private void LoadHeroesList()
    {
        if (this.unavailableHeroes == null)
        {
            this.unavailableHeroes = new List<StaticString>();
            foreach (HeroDefinition item in this.HeroesDatabase)
            {
                if (item.Prerequisites != null && item.Prerequisites.Length > 0)
                {
                    this.unavailableHeroes.Add(item.Name);
                }
            }
        }

        if (this.availableHeroes == null)
        {
            this.availableHeroes = new List<HeroDefinition>();
            for (int i = 0; i < this.serializableAvailableHeroes.Count; i++)
            {
                StaticString heroDefinitionName = this.serializableAvailableHeroes[i];
                HeroDefinition item;
                if (!this.HeroesDatabase.TryGetValue(heroDefinitionName, out item))
                {
                    Game.LogError("Could not retrieve HeroDefinition '{0}'", heroDefinitionName);
                }
                else
                {
                    if (item.Hidden)
                    {
                        continue;
                    }

                    if (this.unavailableHeroes.Contains(item.Name))
                    {
                        continue;
                    }
                    this.availableHeroes.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Only DepartmentOfEducation is asserted; an empire lacking the interior or domestic agency
    /// gets empty affinity or politics tables, and every hero then scores with 0 for that input.
    /// </summary>
    private void CalculateHeroUnlockScores(Empire empire, int gaugeIndex, out Dictionary<StaticString, float> classScores, out Dictionary<StaticString, float> affinityScores, out Dictionary<StaticString, float> politicsScores)
    {
        DepartmentOfEducation departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
        Game.AssertNotNull(departmentOfEducation);
        classScores = departmentOfEducation.GetGaugeClassScores(gaugeIndex);
        DepartmentOfTheInterior interiorDepartment = empire.GetAgency<DepartmentOfTheInterior>();
        if (interiorDepartment != null)
        {
            affinityScores = interiorDepartment.GetAffinityScores();
        }
        else
        {
            affinityScores = new Dictionary<StaticString, float>();
        }
        DepartmentOfDomesticAffairs domesticAffairsDepartment = empire.GetAgency<DepartmentOfDomesticAffairs>();
        if (domesticAffairsDepartment != null)
            politicsScores = domesticAffairsDepartment.GetPoliticsScores();
        else
            politicsScores = new Dictionary<StaticString, float>();
    }

    private void OnLevelUpdated()
    {
        if (this.LevelUpdated != null)
        {
            this.LevelUpdated(this, new EventArgs());
        }
    }

    /// <summary>
    /// Converts a hero level-up into academy points through the level-gain formula, which sees
    /// PreviousLevel, NewLevel and the hero's simulation object. If the formula throws, the hero
    /// adds 0 points.
    /// </summary>
    private void Hero_HeroLevelUp(object sender, HeroLevelupEventArgs e)
    {
        // Level points are only accumulated once the Academy has been discovered.
        if (!this.HasBeenDiscovered)
            return;

        this.TokenizeFormulasIFN();
        float levelPoints = 0f;
        lock (interpreterContext)
        {
            interpreterContext.Clear();
            interpreterContext.Register("PreviousLevel", e.PreviousLevel);
            interpreterContext.Register("NewLevel", e.NewLevel);
            interpreterContext.Register("Hero", e.Hero.SimulationObject);
            try
            {
                levelPoints = (float)Interpreter.Execute(this.levelGainFormulaTokens, interpreterContext);
            }
            catch (Exception ex)
            {
                Diagnostics.LogError("An exception has been raised while executing the HeroUnlockScore formula : {0}", ex.ToString());
            }
        }
        this.AcademyLevelPoints += levelPoints;
        // Strictly greater: with a threshold of 10, reaching 10 does not level up, but 8 + 3 = 11
        // does. UpdateLevelThreshold then resets points to 0, so the excess 1 point is not carried
        // over.
        if (this.AcademyLevelPoints > this.AcademyLevelThreshold)
        {
            this.Level++;
            IGameService gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            Game.AssertNotNull(game);
            int majorEmpiresCount = game.MajorEmpiresCount;
            this.UpdateLevelThreshold(majorEmpiresCount);
            IEventService eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            eventService.Notify(new EventAcademyLevelup(this.Level));
        }
        this.OnLevelUpdated();
    }

    /// <summary>
    /// Only the pass/fail result is used; the failure details are discarded.
    /// </summary>
    private bool TryCheckHeroDefinitionAgainstDownloadableContentRestrictions(HeroDefinition heroDefinition)
    {
        FailureInfo failures;
        return heroDefinition.IsIncludedInDownloadableContent(out failures);
    }

    #region Ownership

    /// <summary>
    /// Notify of an ownership change.
    /// </summary>
    public event EventHandler<AcademyOwnerChangedEventArgs> OwnerChanged;
    /// <summary>
    /// Notify of an academy discovery.
    /// </summary>
    public event EventHandler<EventArgs> AcademyDiscovered;

    /// <summary>
    /// Set and cleared by UpdateOwnerEmpire from the colonized systems on the World Academy node.
    /// </summary>
    public Empire OwnerEmpire { get; private set; }

    /// <summary>
    /// The World Academy.
    /// </summary>
    public StarSystemNode WorldAcademy { get; private set; }

    /// <summary>
    /// The setter sends the gameplay-unlocked notification only on the false-to-true change, and
    /// only while no hero is active yet.
    /// </summary>
    public bool HasBeenDiscovered
    {
        get { return this.privateHasBeenDiscovered; }
        private set
        {
            if (!this.privateHasBeenDiscovered && value && ActiveHeroes.Count == 0)
                NotifyGameplayUnlocked();
            this.privateHasBeenDiscovered = value;
        }
    }

    /// <summary>
    /// Get the colonized star system associated with the World Academy.
    /// </summary>
    public ColonizedStarSystem GetWorldAcademyColonizedStarSystem()
    {
        // Returns null when there is no World Academy, no owner, or no colonized system of the
        // owner at that node position.
        if (this.WorldAcademy != null && this.OwnerEmpire != null)
        {
            ColonizedStarSystem colonizedStarSystem = null;
            if (this.colonizedStarSystemRepository.Target.TryGetValue(this.OwnerEmpire, this.WorldAcademy.NodePosition, out colonizedStarSystem))
            {
                return colonizedStarSystem;
            }
        }

        return null;
    }

    /// <summary>
    /// Order matters here: the repository reference must exist before the colonized-system list is
    /// built, and that list must be built before UpdateOwnerEmpire scans it. Passing false keeps a
    /// load from announcing a colonization event. Exploration state is loaded last.
    /// </summary>
    private void LoadOwnership()
    {
        this.colonizedStarSystemRepository = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
        if (this.colonizedStarSystemRepository == null || !this.colonizedStarSystemRepository.IsAlive)
        {
            Game.LogError("Error when loading Academy: ColonizedStarSystemRepositoryService isn't ready.");
        }

        this.RetrieveWorldAcademy();
        // If the World Academy was found.
        if (this.WorldAcademy != null)
        {
            this.WorldAcademy.Exploration.OnStateChanged += Exploration_OnStateChanged;
            this.WorldAcademy.OnColonizationChanged += WorldAcademy_OnColonizationChanged;
            this.UpdateWorldAcademyColonizedStarSystems();
            this.UpdateOwnerEmpire(false);
        }

        this.Exploration.Load(this);
    }

    /// <summary>
    /// Stops at the first tagged node; if none matches, it logs a warning and WorldAcademy stays
    /// null, so LoadOwnership skips its subscriptions.
    /// </summary>
    private void RetrieveWorldAcademy()
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);

        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);
        Game.AssertNotNull(game.Galaxy);

        foreach (StarSystemNode starSystemNode in game.Galaxy.StarSystemNodes)
        {
            if (starSystemNode.SimulationObject.Tags.Contains(Academy.WorldAcademyTag))
            {
                this.WorldAcademy = starSystemNode;
                return;
            }
        }
        Game.LogWarning("No star system node has the tag '{0}'", Academy.WorldAcademyTag);
    }

    /// <summary>
    /// Keeps the current owner while its system is still a colony. Otherwise it unsubscribes that
    /// system, clears the owner, and hands ownership to the first colony in
    /// WorldAcademyColonizedStarSystems. OwnerChanged fires only when a new owner is found;
    /// clearing the owner raises nothing.
    /// </summary>
    private void UpdateOwnerEmpire(bool notify = true)
    {
        // The owner empire has already been defined.
        if (this.OwnerEmpire != null)
        {
            // Do nothing if the World Academy is already colonized.
            ColonizedStarSystem colonizedStarSystem = this.GetWorldAcademyColonizedStarSystem();
            if (colonizedStarSystem != null)
            {
                if (colonizedStarSystem.State == StarSystemState.Colony)
                {
                    return;
                }

                colonizedStarSystem.OnStarSystemStateChanged -= this.WorldAcademy_OnStarSystemStateChanged;
            }
            this.OwnerEmpire = null;
        }

        for (int i = 0; i < this.WorldAcademyColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.WorldAcademyColonizedStarSystems[i];
            if (colonizedStarSystem.State == StarSystemState.Colony)
            {
                this.OwnerEmpire = colonizedStarSystem.Empire;
                if (notify)
                {
                    IEventService eventService = Services.GetService<IEventService>();
                    eventService.Notify(new EventAcademyColonized(this.OwnerEmpire, this.WorldAcademy));
                }
                if (this.OwnerChanged != null)
                {
                    this.OwnerChanged(this, new AcademyOwnerChangedEventArgs(this, this.OwnerEmpire));
                }
                break;
            }
        }
    }

    /// <summary>
    /// Unsubscribing the old entries before clearing prevents a system that is still present from
    /// receiving the state-change handler twice after the rebuild.
    /// </summary>
    private void UpdateWorldAcademyColonizedStarSystems()
    {
        // Unbind the old list, if any.
        for (int i = 0; i < this.WorldAcademyColonizedStarSystems.Count; i++)
        {
            if (this.WorldAcademyColonizedStarSystems[i] != null)
            {
                this.WorldAcademyColonizedStarSystems[i].OnStarSystemStateChanged -= this.WorldAcademy_OnStarSystemStateChanged;
            }
        }

        this.WorldAcademyColonizedStarSystems.Clear();

        // Exit function if WorldAcademy is null.
        if (this.WorldAcademy == null)
        {
            return;
        }

        // Retrieve all colonized star systems on the Academy's node.
        IEnumerable<ColonizedStarSystem> academyColonizedStarSystems = this.colonizedStarSystemRepository.Target.GetValues(this.WorldAcademy.NodePosition);
        if (academyColonizedStarSystems != null)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in academyColonizedStarSystems)
            {
                // Bind the star system state changed event.
                colonizedStarSystem.OnStarSystemStateChanged += this.WorldAcademy_OnStarSystemStateChanged;
                this.WorldAcademyColonizedStarSystems.Add(colonizedStarSystem);
            }
        }
    }

    /// <summary>
    /// Handles only major empires and only forward progress in their exploration state. Crossing
    /// BaseLocationDiscovered announces the discovery: to every major empire on the first
    /// discovery, otherwise only to the discovering empire. The stored state is then advanced.
    /// </summary>
    private void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        if (!(e.Empire is MajorEmpire))
        {
            return;
        }

        if (this.Exploration[e.Empire.Index] < e.State)
        {
            if (this.Exploration[e.Empire.Index] < EntityExploration.State.BaseLocationDiscovered && e.State >= EntityExploration.State.BaseLocationDiscovered)
            {
                IEventService eventService = Services.GetService<IEventService>();
                IGameService gameService = Services.GetService<IGameService>();
                Game.AssertNotNull(gameService);
                Game game = gameService.Game as Game;
                Game.AssertNotNull(game);
                // If never discovered, the academy discovery event is raised for all major empires.
                if (!this.HasBeenDiscovered)
                {
                    foreach (var majorEmpire in game.EnumerableMajorEmpires)
                        eventService.Notify(new EventAcademyDiscovered(majorEmpire, e.Empire, this.WorldAcademy));
                }
                // Otherwise only the discovering empire is notified.
                else
                {
                    eventService.Notify(new EventAcademyDiscovered(e.Empire, e.Empire, this.WorldAcademy));
                }
                if (this.AcademyDiscovered != null)
                {
                    this.AcademyDiscovered(this, new EventArgs());
                }
            }
            this.Exploration.SetState(e.Empire, e.State);
        }
    }

    private void WorldAcademy_OnColonizationChanged(object sender)
    {
        // Colonization changes can add or remove systems on the node, so the bound list is rebuilt
        // before ownership is re-evaluated.
        Game.Log("[Heroes] The colonization state of the World Academy has changed.");
        this.UpdateWorldAcademyColonizedStarSystems();
        this.UpdateOwnerEmpire();
    }

    private void WorldAcademy_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        // A state change on an already-bound system only needs ownership re-evaluated; the list
        // itself is unchanged.
        Game.Log("[Heroes] The star system state of the World Academy has changed.");
        this.UpdateOwnerEmpire();
    }

    /// <summary>
    /// Sends EventGameplayUnlockedHeroes to every entry in game.Empires, not only major empires.
    /// </summary>
    private void NotifyGameplayUnlocked()
    {
        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        for (int i = 0; i < game.Empires.Length; i++)
        {
            Empire empire = game.Empires[i];
            eventService.Notify(new EventGameplayUnlockedHeroes(empire));
        }
    }

#endregion

#region Properties and initialization

    /// <summary>
    /// Set to 1 by Initialize, raised by one per threshold crossing in Hero_HeroLevelUp, and saved
    /// as "Level".
    /// </summary>
    public int Level { get; private set; }

    public float AcademyLevelThreshold { get; private set; }

    public float AcademyLevelPoints { get; private set; }

    public EntityExploration Exploration { get; set; }

    private IDownloadableContentService DownloadableContentService { get; set; }

    /// <summary>
    /// New-game setup. UpdateLevelThreshold runs before Level is set to 1, so the first threshold
    /// formula sees AcademyLevel as 0. Prerequisites are checked once here, and the pool is then
    /// shuffled by galaxy seed.
    /// </summary>
    public void Initialize(Galaxy galaxy)
    {
        this.Exploration = new EntityExploration(galaxy.EmpireCount);
        this.UpdateLevelThreshold(galaxy.EmpireCount);
        this.Level = 1;
        this.DownloadableContentService = Services.GetService<IDownloadableContentService>();

        this.HeroesDatabase = (Databases.GetDatabase<HeroDefinition>(false));
        Game.AssertNotNull(this.HeroesDatabase);

        this.unavailableHeroes = new List<StaticString>();
        foreach (HeroDefinition item in this.HeroesDatabase)
        {
            lock (prerequisiteContext)
            {
                if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, item))
                {
                    this.unavailableHeroes.Add(item.Name);
                }
            }
        }
        this.BuildAvailableHeroesList(galaxy.Seed);
    }

    /// <summary>
    /// Runs after Initialize or deserialization. The event subscription stays until the first
    /// major-empire academy discovery. heroChoiceCount is read here, so a pick made before Load
    /// fills no slots.
    /// </summary>
    public void Load()
    {
        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);

        this.HeroesDatabase = Databases.GetDatabase<HeroDefinition>(false);
        Game.AssertNotNull(this.HeroesDatabase);

        this.DownloadableContentService = Services.GetService<IDownloadableContentService>();

        this.LoadHeroesList();
        this.LoadOwnership();

        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        eventService.EventRaised += this.EventService_EventRaised;

        this.heroChoiceCount = Runtime.Registry.GetValue(Academy.HeroChoiceCountKey, 3);
        this.TokenizeFormulasIFN();
    }

    /// <summary>
    /// Registers the heroes held by each empire's DepartmentOfEducation; calling this again for the
    /// same game registers them a second time.
    /// </summary>
    public void LoadGame(Game game)
    {
        for (int i = 0; i < game.Empires.Length; i++)
        {
            this.LoadEmpire(game.Empires[i]);
        }
    }

    /// <summary>
    /// Empires without a DepartmentOfEducation contribute no heroes.
    /// </summary>
    public void LoadEmpire(Empire empire)
    {
        DepartmentOfEducation departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
        if (departmentOfEducation == null)
        {
            return;
        }

        for (int i = 0; i < departmentOfEducation.ActiveHeroes.Count; i++)
        {
            this.AddActiveHero(departmentOfEducation.ActiveHeroes[i]);
        }
    }

    /// <summary>
    /// Undoes the subscriptions made by AddActiveHero, Load and LoadOwnership, and clears per-game
    /// state. interpreterContext is static, so clearing it affects every instance.
    /// </summary>
    public void Release()
    {
        for (int i = 0; i < this.activeHeroes.Count; i++)
            this.activeHeroes[i].HeroLevelUp -= this.Hero_HeroLevelUp;
        this.activeHeroes.Clear();
        this.unavailableHeroes.Clear();
        this.unavailableHeroes = null;
        this.HeroesDatabase = null;
        IEventService eventService = Services.GetService<IEventService>();
        if (eventService != null)
        {
            eventService.EventRaised -= this.EventService_EventRaised;
        }

        if (this.WorldAcademy != null && this.WorldAcademy.Exploration != null)
        {
            this.WorldAcademy.Exploration.OnStateChanged -= this.Exploration_OnStateChanged;
            this.WorldAcademy.OnColonizationChanged -= this.WorldAcademy_OnColonizationChanged;
        }

        this.Exploration = null;
        this.WorldAcademy = null;
        this.WorldAcademyColonizedStarSystems.Clear();
        this.queuedEmpires.Clear();

        if (interpreterContext != null)
        {
            interpreterContext.Clear();
        }
    }

    /// <summary>
    /// Returns as soon as any token array exists; defaults are "10", "1" and "$(HeroLevel)". If the
    /// first tokenization throws, all three stay null and a later call retries. If a later one
    /// throws, the earlier arrays stay set and no retry happens.
    /// </summary>
    private void TokenizeFormulasIFN()
    {
        if (this.levelThresholdFormulaTokens != null || this.heroPickFormulaTokens != null || this.levelGainFormulaTokens != null)
        {
            return;
        }
        string @value = Runtime.Registry.GetValue("Gameplay/Academy/AcademyLevelThresholdFormula", "10");
        string heroPickFormula = Runtime.Registry.GetValue("Gameplay/Academy/HeroPickScoreFormula", "1");
        string levelupPointsFormula = Runtime.Registry.GetValue("Gameplay/Academy/HeroLevelupPointsFormula", "$(HeroLevel)");

        try
        {
            this.levelThresholdFormulaTokens = Interpreter.TokenizeToReversePolishNotation(@value);
            this.heroPickFormulaTokens = Interpreter.TokenizeToReversePolishNotation(heroPickFormula);
            this.levelGainFormulaTokens = Interpreter.TokenizeToReversePolishNotation(levelupPointsFormula);
        }
        catch (Exception ex)
        {
            Game.LogException(ex);
        }
    }

    /// <summary>
    /// Flips HasBeenDiscovered on the first EventAcademyDiscovered whose Empire is a major empire,
    /// then unsubscribes, so later discoveries are not handled here.
    /// </summary>
    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        EventAcademyDiscovered eventAcademyDiscovered = e.RaisedEvent as EventAcademyDiscovered;
        if (eventAcademyDiscovered != null && eventAcademyDiscovered.Empire is MajorEmpire)
        {
            this.HasBeenDiscovered = true;
            IEventService eventService = Services.GetService<IEventService>();
            if (eventService != null)
            {
                eventService.EventRaised -= this.EventService_EventRaised;
            }
        }
    }

    /// <summary>
    /// A pending hero offer for one empire's gauge. The empire is saved by index and resolved back
    /// to an object on first access after loading.
    /// </summary>
    public class QueuedEmpire : Cyrotor.Serialization.ISerializable
    {
        public int GaugeIndex;
        public float GaugeFillRatio;

        private int serializedEmpireIndex;
        private Empire empire;

        public QueuedEmpire(Empire empire, int gaugeIndex, float gaugeFillRatio)
        {
            this.Empire = empire;
            this.GaugeIndex = gaugeIndex;
            this.GaugeFillRatio = gaugeFillRatio;
        }

        protected QueuedEmpire()
        {
        }

        public Empire Empire
        {
            get
            {
                // Lazily resolves the saved index against game.Empires, asserting that it lies
                // within the array.
                if (this.empire == null)
                {
                    IGameService gameService = Services.GetService<IGameService>();
                    Game game = (gameService.Game as Game);
                    Game.Assert((this.serializedEmpireIndex >= 0) && (this.serializedEmpireIndex < game.Empires.Length));
                    this.empire = game.Empires[this.serializedEmpireIndex];
                }
                return this.empire;
            }
            set
            {
                this.empire = value;
                // Keeps the saved index in step with the object; a null value fails when reading
                // Index.
                this.serializedEmpireIndex = this.empire.Index;
            }
        }

        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            // The same calls read or write depending on the serializer, under the attribute names
            // "GaugeId", "EmpireId" and "Fullness".
            this.GaugeIndex = serializer.SerializeAttribute<int>("GaugeId", this.GaugeIndex);
            this.serializedEmpireIndex = serializer.SerializeAttribute<int>("EmpireId", this.serializedEmpireIndex);
            this.GaugeFillRatio = serializer.SerializeAttribute<float>("Fullness", this.GaugeFillRatio);
        }

        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
        }

        public int CompareTo_Points(Academy.QueuedEmpire other)
        {
            // Negated so higher fill ratios sort first: 0.9 against 0.4 gives -(1) = -1, placing
            // 0.9 ahead.
            return -this.GaugeFillRatio.CompareTo(other.GaugeFillRatio);
        }
    }

#endregion

#region IDumpable implementation

    /// <summary>
    /// Heroes are sorted by GUID on a copy, so the text does not depend on registration order.
    /// Empire index is format argument {8} but prints right after the GUID.
    /// </summary>
    public void DumpAsText(System.Text.StringBuilder content, string indent = "")
    {
        content.AppendFormat("{0}Level = {1}\r\n", indent, Level);


        var activeHeroesSorted = new List<Hero>(activeHeroes);
        activeHeroesSorted.Sort((a, b) => a.GUID.CompareTo(b.GUID));
        content.AppendFormat("{0}[ActiveHeroes]\r\n", indent);
        for (int i = 0; i < activeHeroesSorted.Count; i++)
        {
            var hero = activeHeroesSorted[i];
            content.AppendFormat("{0}  [Hero#{1}] Empire#{8} Lvl:{2}, XP:{3}, SkP:{4}/{5}, SpP:{6}/{7}\r\n",
                indent, hero.GUID, hero.Level, hero.Experience, hero.SpentSkillPoints, hero.SkillPoints,
                hero.SpentSpecializationPoints, hero.SpecializationPoints, hero.Empire.Index);
        }
    }

    /// <summary>
    /// Writes Level, then eight fixed fields per hero in GUID order, with no hero count.
    /// MemoryStream.ToArray still works after the writer disposes the stream.
    /// </summary>
    public byte[] DumpAsBytes()
    {
        var activeHeroesSorted = new List<Hero>(activeHeroes);
        activeHeroesSorted.Sort((a, b) => a.GUID.CompareTo(b.GUID));

        MemoryStream stream = new MemoryStream();
        using(BinaryWriter writer = new BinaryWriter(stream))
        {
            writer.Write(this.Level);

            #region ActiveHeroes
            for (int i = 0; i < activeHeroesSorted.Count; i++)
            {
                var hero = activeHeroesSorted[i];
                writer.Write((ulong)hero.GUID);
                writer.Write(hero.Level);
                writer.Write(hero.Experience);
                writer.Write(hero.SpentSkillPoints);
                writer.Write(hero.SkillPoints);
                writer.Write(hero.SpentSpecializationPoints);
                writer.Write(hero.SpecializationPoints);
                writer.Write(hero.Empire.Index);
            }
            #endregion
        }
        byte[] bytes = stream.ToArray();
        stream.Close();

        return bytes;
    }

#endregion

#region ISerializable implementation

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    /// <summary>
    /// One method serves both directions: each SerializeElement call returns the stored value when
    /// reading and writes the current value when saving. The skipped element names are passed over
    /// without being read into any field.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.Level = serializer.SerializeElement<int>("Level", this.Level);

        serializer.Skip("CompletedQuests");
        // Assigned to the backing field so restoring a save does not run the HasBeenDiscovered
        // setter and its notification.
        this.privateHasBeenDiscovered = serializer.SerializeElement<bool>("HasBeenDiscovered", this.privateHasBeenDiscovered);
        this.queuedEmpires = serializer.SerializeElement<QueuedEmpire>("QueuedEmpires", this.queuedEmpires, "Empire");
        serializer.Skip("TempQueuedEmpires");
        serializer.Skip("HeroRecruitmentsInProgress");
        this.Exploration = serializer.SerializeElement<EntityExploration>("Exploration", this.Exploration);

        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
        {
            this.AcademyLevelPoints = serializer.SerializeElement<float>("AcademyLevelPoints", this.AcademyLevelPoints);
            this.AcademyLevelThreshold = serializer.SerializeElement<float>("AcademyLevelThreshold", this.AcademyLevelThreshold);
        }

        if (versionNumber >= 2u)
        {
            // When saving, the name list is refreshed from the live pool. When reading into a
            // fresh instance the pool is null, so the list keeps the saved names for
            // LoadHeroesList.
            if (this.availableHeroes != null)
            {
                this.serializableAvailableHeroes.Clear();
                for (int i = 0; i < this.availableHeroes.Count; i++)
                {
                    this.serializableAvailableHeroes.Add(this.availableHeroes[i].Name);
                }
            }
            serializer.SerializeElement<StaticString>("AvailableHeroes", this.serializableAvailableHeroes);
        }

        if (3u <= versionNumber)
        {
            // Saves older than version 3 leave unavailableHeroes as it was, null on a fresh
            // instance, which makes LoadHeroesList derive it from prerequisites.
            this.unavailableHeroes = serializer.SerializeElement<StaticString>("UnavailableHeroes", this.unavailableHeroes);
        }
    }

#endregion
}

#pragma warning restore 1591
