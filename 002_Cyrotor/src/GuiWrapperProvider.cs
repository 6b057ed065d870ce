/*
 * Builds GUI wrapper objects around game definitions (factions, technologies, laws, hulls,
 * modules, cards, resources, empires, mods, DLCs and more), keeps them, and hands them to the
 * interface by name, instance or index. BindServices registers the provider and subscribes to
 * runtime and game change events. A runtime model change runs Load, which fills the
 * definition-based lists from the databases, and a runtime reload runs Unload. Game creation and
 * release add or clear the wrappers that need a live Game. Each list is exposed through a lazily
 * created read-only view, most Get methods scan their list linearly and log a warning before
 * returning null on a miss, and the Update methods refresh wrapper state in place instead of
 * rebuilding.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// The backing lists are private and reach callers only through ReadOnlyCollection views or
/// single-item lookups, so every change to their membership goes through the build, update and
/// event methods below.
/// </summary>
public class GuiWrapperProvider : Manager, IGuiWrapperProviderService, IService
{
    /// <summary>
    /// Set by the BindService callback in BindServices; used only to subscribe to RuntimeChange.
    /// </summary>
    private Cyrotor.Unity.Runtime.IRuntimeService runtimeService;
    /// <summary>
    /// Set by the BindService callback in BindServices; used only to subscribe to GameChange.
    /// </summary>
    private IGameService gameService;
    /// <summary>
    /// Cached read-only views, each created on first property access. AsReadOnly wraps the live
    /// list rather than copying it, so later Clear and Add calls show through a view already handed
    /// out. Some builders and updaters still reset their cache field to null, so the next access
    /// creates a new wrapper.
    /// </summary>
    private ReadOnlyCollection<GuiFaction> guiFactionsReadOnly;
    private ReadOnlyCollection<GuiFactionTrait> guiFactionTraitsReadOnly;
    private ReadOnlyCollection<GuiElectionAction> guiElectionActionsReadOnly;
    private ReadOnlyCollection<GuiTechnology2> guiTechnologiesReadOnly2;
    private ReadOnlyCollection<GuiTechnologyStage> guiTechnologyStagesReadOnly;
    private ReadOnlyCollection<GuiTechnologyLink2> guiTechnologyLinksReadOnly;
    private ReadOnlyCollection<GuiLaw> guiLawsReadOnly;
    private ReadOnlyCollection<GuiPlayDeck> guiPlayDecksReadOnly;
    private ReadOnlyCollection<GuiPolitics> guiPoliticsReadOnly;
    private ReadOnlyCollection<GuiGovernment> guiGovernmentsReadOnly;
    private ReadOnlyCollection<GuiHull> guiHullsReadOnly;
    private ReadOnlyCollection<GuiModule> guiModulesReadOnly;
    private ReadOnlyCollection<GuiAnomaly> guiAnomaliesReadOnly;
    private ReadOnlyCollection<GuiResource> guiResourcesReadOnly;
    private ReadOnlyCollection<GuiIngredient> guiIngredientsReadOnly;
    private ReadOnlyCollection<GuiEmpire> guiEmpiresReadOnly;
    private ReadOnlyCollection<GuiBattlePlayCard> guiBattlePlayCardsReadOnly;
    private ReadOnlyCollection<GuiUnlock> guiUnlocksReadOnly;
    private ReadOnlyCollection<GuiMod> guiModsReadOnly;
    private ReadOnlyCollection<GuiDLC> guiDLCsReadOnly;
    private ReadOnlyCollection<GuiEndGameSummary> guiEndGameSummariesReadOnly;
    /// <summary>
    /// Every backing list is created empty at construction, so lookups and views work before Load
    /// runs and return nothing rather than throwing.
    /// </summary>
    private List<GuiFaction> guiFactions = new List<GuiFaction>();
    private List<GuiFactionTrait> guiFactionTraits = new List<GuiFactionTrait>();
    private List<GuiElectionAction> guiElectionActions = new List<GuiElectionAction>();
    private List<GuiTechnology2> guiTechnologies2 = new List<GuiTechnology2>();
    /// <summary>
    /// Technologies whose definition visibility is Hidden, kept apart from guiTechnologies2. They
    /// get no stage, UpdateGuiTechnologies2 and link building skip them, and only GetGuiTechnology2
    /// with includeHiddenTechnologies set can reach them.
    /// </summary>
    private List<GuiTechnology2> hiddenGuiTechnologies2 = new List<GuiTechnology2>();
    private List<GuiTechnologyStage> guiTechnologyStages = new List<GuiTechnologyStage>();
    private List<GuiTechnologyLink2> guiTechnologyLinks = new List<GuiTechnologyLink2>();
    private List<GuiLaw> guiLaws = new List<GuiLaw>();
    private List<GuiPlayDeck> guiPlayDecks = new List<GuiPlayDeck>();
    private List<GuiPolitics> guiPolitics = new List<GuiPolitics>();
    private List<GuiGovernment> guiGovernments = new List<GuiGovernment>();
    private List<GuiHull> guiHulls = new List<GuiHull>();
    private List<GuiModule> guiModules = new List<GuiModule>();
    private List<GuiAnomaly> guiAnomalies = new List<GuiAnomaly>();
    private List<GuiResource> guiResources = new List<GuiResource>();
    private List<GuiIngredient> guiIngredients = new List<GuiIngredient>();
    private List<GuiEmpire> guiEmpires = new List<GuiEmpire>();
    private List<GuiBattlePlayCard> guiBattlePlayCards = new List<GuiBattlePlayCard>();
    private List<GuiUnlock> guiUnlocks = new List<GuiUnlock>();
    private List<GuiMod> guiMods = new List<GuiMod>();
    private List<GuiDLC> guiDLCs = new List<GuiDLC>();
    private List<GuiEndGameSummary> guiEndGameSummaries = new List<GuiEndGameSummary>();
    /// <summary>
    /// Filled by BuildMinigameRelatedGuiWrappers. It has no read-only view; GetGuiMinigameTeam is
    /// the only way to read it.
    /// </summary>
    private List<GuiMinigameTeam> guiMinigameTeams = new List<GuiMinigameTeam>();
    /// <summary>
    /// Keyed by population definition name and rebuilt by RefreshGuiPopulationDefinitions. This
    /// gives a direct keyed lookup, unlike the list-scanning getters.
    /// </summary>
    private Dictionary<StaticString, GuiPopulationDefinition> guiPopulationDefinitions = new Dictionary<StaticString, GuiPopulationDefinition>();

    /// <summary>
    /// Raised only by RefreshGuiFactions, after the faction list has been rebuilt. Load and game
    /// creation change the faction list without raising it.
    /// </summary>
    public event Action OnGuiFactionsRefreshed;

    /// <summary>
    /// Every collection property follows this pattern. The first call wraps the backing list and
    /// stores the wrapper, and later calls return the stored one until a builder or updater resets
    /// the cache field to null.
    /// </summary>
    public ReadOnlyCollection<GuiEmpire> GuiEmpires
    {
        get
        {
            return guiEmpiresReadOnly ?? (guiEmpiresReadOnly = this.guiEmpires.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiElectionAction> GuiElectionActions
    {
        get
        {
            return guiElectionActionsReadOnly ?? (guiElectionActionsReadOnly = this.guiElectionActions.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiTechnologyStage> GuiTechnologyStages
    {
        get
        {
            return guiTechnologyStagesReadOnly ?? (guiTechnologyStagesReadOnly = this.guiTechnologyStages.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiFaction> GuiFactions
    {
        get
        {
            return guiFactionsReadOnly ?? (guiFactionsReadOnly = this.guiFactions.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiFactionTrait> GuiFactionTraits
    {
        get
        {
            return guiFactionTraitsReadOnly ?? (guiFactionTraitsReadOnly = this.guiFactionTraits.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiAnomaly> GuiAnomalies
    {
        get
        {
            return guiAnomaliesReadOnly ?? (guiAnomaliesReadOnly = this.guiAnomalies.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiIngredient> GuiIngredients
    {
        get
        {
            return guiIngredientsReadOnly ?? (guiIngredientsReadOnly = this.guiIngredients.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiLaw> GuiLaws
    {
        get
        {
            return guiLawsReadOnly ?? (guiLawsReadOnly = this.guiLaws.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiPlayDeck> GuiPlayDecks
    {
        get
        {
            return guiPlayDecksReadOnly ?? (guiPlayDecksReadOnly = this.guiPlayDecks.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiPolitics> GuiPolitics
    {
        get
        {
            return guiPoliticsReadOnly ?? (guiPoliticsReadOnly = this.guiPolitics.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiGovernment> GuiGovernments
    {
        get
        {
            return guiGovernmentsReadOnly ?? (guiGovernmentsReadOnly = this.guiGovernments.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiHull> GuiHulls
    {
        get
        {
            return guiHullsReadOnly ?? (guiHullsReadOnly = this.guiHulls.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiModule> GuiModules
    {
        get
        {
            return guiModulesReadOnly ?? (guiModulesReadOnly = this.guiModules.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiResource> GuiResources
    {
        get
        {
            return guiResourcesReadOnly ?? (guiResourcesReadOnly = this.guiResources.AsReadOnly());
        }
    }

    /// <summary>
    /// Exposes only visible technologies; hidden ones never appear in this view.
    /// </summary>
    public ReadOnlyCollection<GuiTechnology2> GuiTechnologies2
    {
        get
        {
            return guiTechnologiesReadOnly2 ?? (guiTechnologiesReadOnly2 = this.guiTechnologies2.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiTechnologyLink2> GuiTechnologyLinks
    {
        get
        {
            return guiTechnologyLinksReadOnly ?? (guiTechnologyLinksReadOnly = this.guiTechnologyLinks.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiBattlePlayCard> GuiBattlePlayCards
    {
        get
        {
            return guiBattlePlayCardsReadOnly ?? (guiBattlePlayCardsReadOnly = this.guiBattlePlayCards.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiUnlock> GuiUnlocks
    {
        get
        {
            return guiUnlocksReadOnly ?? (guiUnlocksReadOnly = this.guiUnlocks.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiMod> GuiMods
    {
        get
        {
            return guiModsReadOnly ?? (guiModsReadOnly = this.guiMods.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiDLC> GuiDLCs
    {
        get
        {
            return guiDLCsReadOnly ?? (guiDLCsReadOnly = this.guiDLCs.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiEndGameSummary> GuiEndGameSummaries
    {
        get
        {
            return guiEndGameSummariesReadOnly ?? (guiEndGameSummariesReadOnly = this.guiEndGameSummaries.AsReadOnly());
        }
    }

    /// <summary>
    /// Runs as a coroutine. The base bindings complete first, then the provider registers itself so
    /// other code can resolve the service, then each dependency is bound in turn.
    /// </summary>
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        Services.AddService<IGuiWrapperProviderService>(this);
        yield return this.BindService<Cyrotor.Unity.Runtime.IRuntimeService>(delegate(Cyrotor.Unity.Runtime.IRuntimeService service)
        {
            this.runtimeService = service;
        });
        // The subscription follows the BindService step because runtimeService stays null until
        // that step has run its callback, and the += on a null reference would throw.
        this.runtimeService.RuntimeChange += RuntimeService_RuntimeChange;
        yield return this.BindService<IGameService>(delegate(IGameService service)
        {
            this.gameService = service;
        });
        // Game events reach OnGameCreated and OnGameReleasing through GameService_GameChange.
        this.gameService.GameChange += GameService_GameChange;
    }

    /// <summary>
    /// Scans linearly by definition name and returns the first match, so of two wrappers sharing a
    /// name only the earlier one is ever returned. A miss logs a warning and returns null, and
    /// callers must handle that null.
    /// </summary>
    public GuiElectionAction GetGuiElectionAction(StaticString electionActionDefinitionName)
    {
        for (int guiElectionActionIndex = 0; guiElectionActionIndex < this.guiElectionActions.Count; guiElectionActionIndex++)
        {
            if (this.guiElectionActions[guiElectionActionIndex].ElectionActionDefinition.Name == electionActionDefinitionName)
            {
                return this.guiElectionActions[guiElectionActionIndex];
            }
        }
        Gui.LogWarning("Could not find GuiElectionAction named '{0}'", new object[] { electionActionDefinitionName });
        return null;
    }

    /// <summary>
    /// Besides serving callers, this is used inside BuildTechnologyRelatedGuiWrappers to attach
    /// each visible technology to its stage. The stage list must therefore be filled before
    /// technologies are wrapped.
    /// </summary>
    public GuiTechnologyStage GetGuiTechnologyStage(StaticString technologyStageDefinitionName)
    {
        for (int guiTechnologyStageIndex = 0; guiTechnologyStageIndex < this.guiTechnologyStages.Count; guiTechnologyStageIndex++)
        {
            if (this.guiTechnologyStages[guiTechnologyStageIndex].TechnologyStageDefinition.Name == technologyStageDefinitionName)
            {
                return this.guiTechnologyStages[guiTechnologyStageIndex];
            }
        }
        Gui.LogWarning("Could not find GuiTechnologyStage named '{0}'", new object[] { technologyStageDefinitionName });
        return null;
    }

    /// <summary>
    /// Compares Empire objects with ==, which is reference equality unless Empire overloads it. The
    /// warning reads empire.Name, so the argument is expected to be non-null.
    /// </summary>
    public GuiEmpire GetGuiEmpire(Empire empire)
    {
        for (int guiEmpireIndex = 0; guiEmpireIndex < this.guiEmpires.Count; guiEmpireIndex++)
        {
            if (this.guiEmpires[guiEmpireIndex].Empire == empire)
            {
                return this.guiEmpires[guiEmpireIndex];
            }
        }
        Gui.LogWarning("Could not find GuiEmpire '{0}'", new object[] { empire.Name });
        return null;
    }

    /// <summary>
    /// Index lookup is valid because BuildEmpireRelatedGuiWrappers adds one wrapper per
    /// game.Empires entry in array order, so index n here is game.Empires[n]. With three empires,
    /// indices 0 to 2 return a wrapper, while -1 or 3 log a warning and return null.
    /// </summary>
    public GuiEmpire GetGuiEmpire(int empireIndex)
    {
        if (0 <= empireIndex && empireIndex < this.guiEmpires.Count)
        {
            return this.guiEmpires[empireIndex];
        }
        Gui.LogWarning("Could not find GuiEmpire for index '{0}'", new object[] { empireIndex });
        return null;
    }

    /// <summary>
    /// Scans major and minor factions from Load plus any lesser or pirate factions appended at game
    /// creation. allowUnknown only silences the warning; a miss still returns null.
    /// </summary>
    public GuiFaction GetGuiFaction(StaticString factionName, bool allowUnknown = false)
    {
        for (int guiFactionIndex = 0; guiFactionIndex < this.guiFactions.Count; guiFactionIndex++)
        {
            if (this.guiFactions[guiFactionIndex].Faction.Name == factionName)
            {
                return this.guiFactions[guiFactionIndex];
            }
        }
        if (!allowUnknown)
        {
            Gui.LogWarning("Could not find GuiFaction named '{0}'", new object[] { factionName });
        }
        return null;
    }

    /// <summary>
    /// Matches against the trait definition's Name held by each wrapper.
    /// </summary>
    public GuiFactionTrait GetGuiFactionTrait(StaticString factionTraitName)
    {
        for (int guiFactionTraitIndex = 0; guiFactionTraitIndex < this.guiFactionTraits.Count; guiFactionTraitIndex++)
        {
            if (this.guiFactionTraits[guiFactionTraitIndex].FactionTrait.Name == factionTraitName)
            {
                return this.guiFactionTraits[guiFactionTraitIndex];
            }
        }
        Gui.LogWarning("Could not find GuiFactionTrait named '{0}'", new object[] { factionTraitName });
        return null;
    }

    /// <summary>
    /// Compares the wrapper's own Name rather than a definition's Name, as the ingredient, play
    /// deck and resource lookups also do.
    /// </summary>
    public GuiAnomaly GetGuiAnomaly(StaticString anomalyName)
    {
        for (int guiAnomalyIndex = 0; guiAnomalyIndex < this.guiAnomalies.Count; guiAnomalyIndex++)
        {
            if (this.guiAnomalies[guiAnomalyIndex].Name == anomalyName)
            {
                return this.guiAnomalies[guiAnomalyIndex];
            }
        }
        Gui.LogWarning("Could not find GuiAnomaly '{0}'", new object[] { anomalyName });
        return null;
    }

    public GuiIngredient GetGuiIngredient(StaticString ingredientName)
    {
        for (int guiIngredientIndex = 0; guiIngredientIndex < this.guiIngredients.Count; guiIngredientIndex++)
        {
            if (this.guiIngredients[guiIngredientIndex].Name == ingredientName)
            {
                return this.guiIngredients[guiIngredientIndex];
            }
        }
        Gui.LogWarning("Could not find GuiIngredient '{0}'", new object[] { ingredientName });
        return null;
    }

    /// <summary>
    /// Matches on LawDefinition.Name. GetGuiUnlock routes LawDefinition unlocks here by name.
    /// </summary>
    public GuiLaw GetGuiLaw(StaticString lawDefinitionName)
    {
        for (int guiLawIndex = 0; guiLawIndex < this.guiLaws.Count; guiLawIndex++)
        {
            if (this.guiLaws[guiLawIndex].LawDefinition.Name == lawDefinitionName)
            {
                return this.guiLaws[guiLawIndex];
            }
        }
        Gui.LogWarning("Could not find GuiLaw named '{0}'", new object[] { lawDefinitionName });
        return null;
    }

    /// <summary>
    /// Play deck wrappers exist only for empire improvements in the battle play deck category, so
    /// names of other improvements miss here.
    /// </summary>
    public GuiPlayDeck GetGuiPlayDeck(StaticString playDeckDefinitionName)
    {
        for (int playDeckIndex = 0; playDeckIndex < this.guiPlayDecks.Count; playDeckIndex++)
        {
            if (this.guiPlayDecks[playDeckIndex].Name == playDeckDefinitionName)
            {
                return this.guiPlayDecks[playDeckIndex];
            }
        }
        Gui.LogWarning("Could not find GuiPlayDeck named '{0}'", new object[] { playDeckDefinitionName });
        return null;
    }

    public GuiPolitics GetGuiPolitics(StaticString politicsDefinitionName)
    {
        for (int guiPoliticsIndex = 0; guiPoliticsIndex < this.guiPolitics.Count; guiPoliticsIndex++)
        {
            if (this.guiPolitics[guiPoliticsIndex].PoliticsDefinition.Name == politicsDefinitionName)
            {
                return this.guiPolitics[guiPoliticsIndex];
            }
        }
        Gui.LogWarning("Could not find GuiPolitics named '{0}'", new object[] { politicsDefinitionName });
        return null;
    }

    public GuiGovernment GetGuiGovernment(StaticString governmentDefinitionName)
    {
        for (int guiGovernmentIndex = 0; guiGovernmentIndex < this.guiGovernments.Count; guiGovernmentIndex++)
        {
            if (this.guiGovernments[guiGovernmentIndex].Definition.Name == governmentDefinitionName)
            {
                return this.guiGovernments[guiGovernmentIndex];
            }
        }
        Gui.LogWarning("Could not find GuiGovernment named '{0}'", new object[] { governmentDefinitionName });
        return null;
    }

    /// <summary>
    /// Module wrappers are built from the UnlockDatatableElement database in
    /// BuildUnlocksRelatedGuiWrappers, so a module not present there is never found.
    /// </summary>
    public GuiModule GetGuiModule(StaticString moduleDefinitionName)
    {
        for (int guiModuleIndex = 0; guiModuleIndex < this.guiModules.Count; guiModuleIndex++)
        {
            if (this.guiModules[guiModuleIndex].ModuleDefinition.Name == moduleDefinitionName)
            {
                return this.guiModules[guiModuleIndex];
            }
        }
        Gui.LogWarning("Could not find GuiModule named '{0}'", new object[] { moduleDefinitionName });
        return null;
    }

    /// <summary>
    /// Resource wrappers exist only between OnGameCreated and OnGameReleasing, so outside a game
    /// every call misses and returns null.
    /// </summary>
    public GuiResource GetGuiResource(StaticString resourceName)
    {
        for (int guiResourceIndex = 0; guiResourceIndex < this.guiResources.Count; guiResourceIndex++)
        {
            if (this.guiResources[guiResourceIndex].Name == resourceName)
            {
                return this.guiResources[guiResourceIndex];
            }
        }
        Gui.LogWarning("Could not find GuiTechnology named '{0}'", new object[] { resourceName });
        return null;
    }

    /// <summary>
    /// Searches visible technologies first, then hidden ones only when includeHiddenTechnologies is
    /// true. The warning is logged whenever the searches made all fail, so a hidden name with the
    /// flag off logs and returns null.
    /// </summary>
    public GuiTechnology2 GetGuiTechnology2(StaticString technologyDefinitionName, bool includeHiddenTechnologies = false)
    {
        for (int guiTechnologyIndex = 0; guiTechnologyIndex < this.guiTechnologies2.Count; guiTechnologyIndex++)
        {
            if (this.guiTechnologies2[guiTechnologyIndex].TechnologyDefinition.Name == technologyDefinitionName)
            {
                return this.guiTechnologies2[guiTechnologyIndex];
            }
        }
        if (includeHiddenTechnologies)
        {
            for (int hiddenGuiTechnologyIndex = 0; hiddenGuiTechnologyIndex < this.hiddenGuiTechnologies2.Count; hiddenGuiTechnologyIndex++)
            {
                if (this.hiddenGuiTechnologies2[hiddenGuiTechnologyIndex].TechnologyDefinition.Name == technologyDefinitionName)
                {
                    return this.hiddenGuiTechnologies2[hiddenGuiTechnologyIndex];
                }
            }
        }
        Gui.LogWarning("Could not find GuiTechnology2 named '{0}'", new object[] { technologyDefinitionName });
        return null;
    }

    /// <summary>
    /// Matches by definition name; the overload below matches by definition instance.
    /// </summary>
    public GuiBattlePlayCard GetGuiBattlePlayCard(StaticString encounterPlayDefinitionName)
    {
        for (int guiEncounterPlayCardIndex = 0; guiEncounterPlayCardIndex < this.guiBattlePlayCards.Count; guiEncounterPlayCardIndex++)
        {
            if (this.guiBattlePlayCards[guiEncounterPlayCardIndex].EncounterPlayDefinition.Name == encounterPlayDefinitionName)
            {
                return this.guiBattlePlayCards[guiEncounterPlayCardIndex];
            }
        }
        Gui.LogWarning("Could not find GuiBattlePlayCard named '{0}'", new object[] { encounterPlayDefinitionName });
        return null;
    }

    /// <summary>
    /// Compares definition instances, not names. The explicit null check returns null after the
    /// assertion whatever the assertion does at runtime, so a null argument never reaches the loop
    /// or the Name access in the warning.
    /// </summary>
    public GuiBattlePlayCard GetGuiBattlePlayCard(EncounterPlayDefinition encounterPlayDefinition)
    {
        Gui.AssertNotNull(encounterPlayDefinition);
        if (encounterPlayDefinition == null)
        {
            return null;
        }
        for (int guiEncounterPlayCardIndex = 0; guiEncounterPlayCardIndex < this.guiBattlePlayCards.Count; guiEncounterPlayCardIndex++)
        {
            if (this.guiBattlePlayCards[guiEncounterPlayCardIndex].EncounterPlayDefinition == encounterPlayDefinition)
            {
                return this.guiBattlePlayCards[guiEncounterPlayCardIndex];
            }
        }
        Gui.LogWarning("Could not find GuiBattlePlayCard named '{0}'", new object[] { encounterPlayDefinition.Name });
        return null;
    }

    /// <summary>
    /// Matches by Name and, unlike most lookups here, returns null silently on a miss. GetGuiUnlock
    /// relies on this for HullDefinition unlocks.
    /// </summary>
    public GuiHull GetGuiHull(HullDefinition hull)
    {
        Gui.AssertNotNull(hull);
        if (hull == null)
        {
            return null;
        }
        var guiHulls = this.guiHulls;
        for (int guiHullIndex = 0; guiHullIndex < guiHulls.Count; guiHullIndex++)
        {
            GuiHull guiHull = guiHulls[guiHullIndex];
            if (hull.Name == guiHull.Name)
            {
                return guiHull;
            }
        }
        return null;
    }

    /// <summary>
    /// Null or empty names return null before scanning, and a miss is silent too. Only the two
    /// fixed teams added by BuildMinigameRelatedGuiWrappers can be found.
    /// </summary>
    public GuiMinigameTeam GetGuiMinigameTeam(StaticString teamName)
    {
        if (string.IsNullOrEmpty(teamName))
        {
            return null;
        }
        var guiMinigameTeams = this.guiMinigameTeams;
        for (int i = 0; i < guiMinigameTeams.Count; i++)
        {
            GuiMinigameTeam guiMinigameTeam = guiMinigameTeams[i];
            if (guiMinigameTeam.Name == teamName)
            {
                return guiMinigameTeam;
            }
        }
        return null;
    }

    /// <summary>
    /// Picks a wrapper class by runtime type, testing specific types before the general
    /// ConstructibleElement, so any earlier type that also derives from ConstructibleElement still
    /// gets its dedicated wrapper. Each call builds a new wrapper rather than returning a cached
    /// one. A null argument fails every is test and returns null, as does an unmatched type.
    /// </summary>
    public IGuiConstructible InstantiateIGuiConstructible(IConstructible constructible)
    {
        if (constructible is Recipe)
        {
            return new GuiRecipe(constructible as Recipe, true);
        }
        if (constructible is ShipDesign)
        {
            return new GuiShipDesign(constructible as ShipDesign);
        }
        if (constructible is PlanetTerraformationDefinition)
        {
            return new GuiTerraformationConstructible(constructible as PlanetTerraformationDefinition);
        }
        if (constructible is StarSystemResourceImprovementDefinition)
        {
            return new GuiStarSystemResourceImprovement(constructible as StarSystemResourceImprovementDefinition);
        }
        if (constructible is StarSystemDecolonizeImprovementDefinition)
        {
            return new GuiStarSystemDecolonizeImprovement(constructible as StarSystemDecolonizeImprovementDefinition);
        }
        if (constructible is ConstructibleElement)
        {
            return new GuiConstructibleElement(constructible as ConstructibleElement);
        }
        return null;
    }

    /// <summary>
    /// Resolves an unlock to its existing wrapper. Hulls, modules, battle cards, laws and battle
    /// play decks are looked up in their dedicated lists, whose elements are all GuiUnlock
    /// subtypes, and anything else is searched by name in guiUnlocks. The first test that matches
    /// decides, so the order matters for any definition that fits more than one test.
    /// </summary>
    public GuiUnlock GetGuiUnlock(UnlockDatatableElement unlockDefinition)
    {
        if (unlockDefinition != null)
        {
            HullDefinition hullDefinition = unlockDefinition as HullDefinition;
            if (hullDefinition != null)
            {
                return this.GetGuiHull(hullDefinition);
            }
            ModuleDefinition moduleDefinition = unlockDefinition as ModuleDefinition;
            if (moduleDefinition != null)
            {
                return this.GetGuiModule(moduleDefinition.Name);
            }
            EncounterPlayDefinition encounterPlayDefinition = unlockDefinition as EncounterPlayDefinition;
            if (encounterPlayDefinition != null)
            {
                return this.GetGuiBattlePlayCard(encounterPlayDefinition);
            }
            LawDefinition lawDefinition = unlockDefinition as LawDefinition;
            if (lawDefinition != null)
            {
                return this.GetGuiLaw(lawDefinition.Name);
            }
            // Only battle play deck improvements have wrappers in guiPlayDecks. Other empire
            // improvements fall through to guiUnlocks, where BuildUnlocksRelatedGuiWrappers placed
            // their wrapper if it made one.
            if (unlockDefinition is EmpireImprovementDefinition && (unlockDefinition as EmpireImprovementDefinition).Category == EmpireImprovementDefinition.ReadOnlyCategoryBattlePlayDeck)
            {
                return this.GetGuiPlayDeck(unlockDefinition.Name);
            }
            // Technology stages, technologies and entity actions are never added to guiUnlocks, so
            // when they reach this loop they end at the warning below.
            for (int guiUnlockIndex = 0; guiUnlockIndex < this.guiUnlocks.Count; guiUnlockIndex++)
            {
                GuiUnlock guiUnlock = this.guiUnlocks[guiUnlockIndex];
                if (guiUnlock.Unlock.Name == unlockDefinition.Name)
                {
                    return guiUnlock;
                }
            }
            Gui.LogWarning("[GuiUnlock] Could not find any GuiUnlock instance for {0} ({1})", new object[]
            {
                unlockDefinition.Name,
                unlockDefinition.GetType()
            });
        }
        // A null argument returns null without any warning.
        return null;
    }

    /// <summary>
    /// The string is converted to StaticString for each comparison. Null or empty input returns
    /// null at once, and misses log nothing.
    /// </summary>
    public GuiMod GetGuiMod(string modName)
    {
        if (!string.IsNullOrEmpty(modName))
        {
            for (int guiModIndex = 0; guiModIndex < this.guiMods.Count; guiModIndex++)
            {
                if (this.guiMods[guiModIndex].Name == (StaticString)modName)
                {
                    return this.guiMods[guiModIndex];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Mods are matched by module name, the same key UpdateGuiMods uses to reconcile the list.
    /// </summary>
    public GuiMod GetGuiMod(Cyrotor.Unity.Runtime.RuntimeModule runtimeModule)
    {
        return this.GetGuiMod(runtimeModule.Name);
    }

    /// <summary>
    /// Same rules as GetGuiMod: empty input or a miss returns null without a warning.
    /// </summary>
    public GuiDLC GetGuiDLC(string dlcName)
    {
        if (!string.IsNullOrEmpty(dlcName))
        {
            for (int guiDLCIndex = 0; guiDLCIndex < this.guiDLCs.Count; guiDLCIndex++)
            {
                if (this.guiDLCs[guiDLCIndex].Name == (StaticString)dlcName)
                {
                    return this.guiDLCs[guiDLCIndex];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// TryGetValue leaves the out value null on a miss, so the method returns null after the
    /// warning.
    /// </summary>
    public GuiPopulationDefinition GetGuiPopulationDefinition(StaticString populationName)
    {
        GuiPopulationDefinition guiPopulationDefinition = null;
        if (!this.guiPopulationDefinitions.TryGetValue(populationName, out guiPopulationDefinition))
        {
            Gui.LogWarning("Could not find GuiPopulationDefinition for {0}", new object[] { populationName });
        }
        return guiPopulationDefinition;
    }

    /// <summary>
    /// Rebinds each visible technology to its current research. Construction is first reset, then
    /// set from the in-progress list, then from the pending queue. Because the queue search runs
    /// second, a technology named in both ends up pointing at the queued entry. With no department
    /// every visible technology is simply cleared, and hidden technologies are never touched.
    /// </summary>
    public void UpdateGuiTechnologies2(DepartmentOfScience departmentOfScience = null)
    {
        for (int guiTechnologyIndex = 0; guiTechnologyIndex < this.guiTechnologies2.Count; guiTechnologyIndex++)
        {
            GuiTechnology2 guiTechnology = this.guiTechnologies2[guiTechnologyIndex];
            guiTechnology.Construction = null;
            if (departmentOfScience != null)
            {
                for (int researchInProgressIndex = 0; researchInProgressIndex < departmentOfScience.ResearchesInProgress.Count; researchInProgressIndex++)
                {
                    if (departmentOfScience.ResearchesInProgress[researchInProgressIndex].ConstructibleElement.Name == guiTechnology.Name)
                    {
                        guiTechnology.Construction = departmentOfScience.ResearchesInProgress[researchInProgressIndex];
                        break;
                    }
                }
                for (int researchQueueIndex = 0; researchQueueIndex < departmentOfScience.ResearchQueue.PendingConstructions.Count; researchQueueIndex++)
                {
                    if (departmentOfScience.ResearchQueue.PendingConstructions[researchQueueIndex].ConstructibleElement.Name == guiTechnology.Name)
                    {
                        guiTechnology.Construction = departmentOfScience.ResearchQueue.PendingConstructions[researchQueueIndex];
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears ActiveLaw on each law wrapper. When a senate is given, it links the active law with
    /// the same definition name and recomputes why the law cannot be activated. The flags are
    /// cleared before CanActivateLaw fills them through the ref parameter, so results from an
    /// earlier call do not carry over. With a null senate only ActiveLaw is reset and the flags
    /// keep their last values.
    /// </summary>
    public void UpdateGuiLaws(Senate senate = null)
    {
        for (int guiLawIndex = 0; guiLawIndex < this.guiLaws.Count; guiLawIndex++)
        {
            GuiLaw guiLaw = this.guiLaws[guiLawIndex];
            guiLaw.ActiveLaw = null;
            if (senate != null)
            {
                for (int lawIndex = 0; lawIndex < senate.ActiveLaws.Count; lawIndex++)
                {
                    if (senate.ActiveLaws[lawIndex].LawDefinition.Name == guiLaw.Name)
                    {
                        guiLaw.ActiveLaw = senate.ActiveLaws[lawIndex];
                        break;
                    }
                }
                guiLaw.ActivationFailureFlags.Clear();
                Senate.CanActivateLaw(senate, guiLaw.LawDefinition, ref guiLaw.ActivationFailureFlags);
            }
        }
    }

    /// <summary>
    /// Rebuilding reads only the major and minor faction databases. Lesser and pirate factions
    /// appended at game creation are therefore dropped until OnGameCreated runs again. Subscribers
    /// are notified only after the rebuild has finished.
    /// </summary>
    public void RefreshGuiFactions()
    {
        this.BuildFactionRelatedGuiWrappers();
        if (this.OnGuiFactionsRefreshed != null)
        {
            this.OnGuiFactionsRefreshed();
        }
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException when two definitions share a Name, so names in this
    /// database are expected to be unique.
    /// </summary>
    public void RefreshGuiPopulationDefinitions()
    {
        this.guiPopulationDefinitions.Clear();
        IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
        foreach (PopulationDefinition definition in database)
        {
            this.guiPopulationDefinitions.Add(definition.Name, new GuiPopulationDefinition(definition, -1));
        }
    }

    /// <summary>
    /// Reconciles the mod list with the runtime module database while keeping surviving wrappers.
    /// Entries with no module are removed first, then modules with no entry are appended. For a
    /// list {A, B} and a database {B, C}, A is removed, B stays as the same object and a wrapper
    /// for C is added, giving {B, C}.
    /// </summary>
    public void UpdateGuiMods()
    {
        this.guiModsReadOnly = null;
        IDatabase<Cyrotor.Unity.Runtime.RuntimeModule> database = Databases.GetDatabase<Cyrotor.Unity.Runtime.RuntimeModule>(true);
        for (int guiModIndex = 0; guiModIndex < this.guiMods.Count; guiModIndex++)
        {
            GuiMod guiMod = this.guiMods[guiModIndex];
            Cyrotor.Unity.Runtime.RuntimeModule value;
            if (!database.TryGetValue(this.guiMods[guiModIndex].Name, out value))
            {
                this.guiMods.Remove(guiMod);
                // Steps back after the removal so that the element shifted into this index is
                // examined on the next pass instead of being skipped.
                guiModIndex--;
            }
        }
        // Each module is compared by name against every remaining wrapper, and a new wrapper is
        // added only when none matches.
        foreach (Cyrotor.Unity.Runtime.RuntimeModule module in database)
        {
            bool found = false;
            for (int guiModIndex = 0; guiModIndex < this.guiMods.Count; guiModIndex++)
            {
                if (this.guiMods[guiModIndex].Name == module.Name)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                this.guiMods.Add(new GuiMod(module));
            }
        }
    }

    /// <summary>
    /// Appends without checking for an existing entry, so adding the same summary twice gives two
    /// wrappers.
    /// </summary>
    public void AddGuiEndGameSummary(EndGameSummary endGameSummary)
    {
        this.guiEndGameSummariesReadOnly = null;
        this.guiEndGameSummaries.Add(new GuiEndGameSummary(endGameSummary));
    }

    /// <summary>
    /// Removes only the first wrapper whose EndGameSummary equals the argument. A summary with no
    /// wrapper leaves the list unchanged.
    /// </summary>
    public void RemoveGuiEndGameSummary(EndGameSummary endGameSummary)
    {
        this.guiEndGameSummariesReadOnly = null;
        for (int guiEndGameSummaryIndex = 0; guiEndGameSummaryIndex < this.guiEndGameSummaries.Count; guiEndGameSummaryIndex++)
        {
            if (this.guiEndGameSummaries[guiEndGameSummaryIndex].EndGameSummary == endGameSummary)
            {
                this.guiEndGameSummaries.RemoveAt(guiEndGameSummaryIndex);
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds everything that depends only on databases and services, not on a running game. The
    /// calls are largely independent, but the technology builder needs its own stage pass to finish
    /// before it wraps technologies. The whole body runs in one step before the coroutine ends.
    /// </summary>
    protected IEnumerator Load()
    {
        this.RefreshGuiPopulationDefinitions();
        this.BuildFactionRelatedGuiWrappers();
        this.BuildFactionTraitRelatedGuiWrappers();
        this.BuildUnlocksRelatedGuiWrappers();
        this.BuildSenateRelatedGuiWrappers();
        this.BuildBattleRelatedGuiWrappers();
        this.BuildTechnologyRelatedGuiWrappers();
        this.BuildAnomalyRelatedGuiWrappers();
        this.BuildMinigameRelatedGuiWrappers();
        this.BuildModdingRelatedGuiWrappers();
        this.BuildDLCRelatedGuiWrappers();
        this.BuildEndGameSummaryRelatedGuiWrappers();
        // Initializes the static constructible references after the wrappers exist; Unload
        // releases them again.
        IndustryConstructibleElement.InitializeConstructibleReferences();
        yield break;
    }

    /// <summary>
    /// Clears factions, technology stages and links, and laws, and releases the static technology
    /// and constructible references set up during Load. Other lists keep their contents until the
    /// next Load, which is enough because every builder clears its list before filling it.
    /// </summary>
    protected void Unload()
    {
        this.guiFactions.Clear();
        this.guiTechnologyStages.Clear();
        this.guiTechnologyLinks.Clear();
        TechnologyLinkDefinition.UninitializeTechnologyReferences();
        ScienceConstructibleElement.UninitializeUnlocksByTechnology();
        IndustryConstructibleElement.UninitializeConstructibleReferences();
        this.guiLaws.Clear();
    }

    /// <summary>
    /// Lesser and pirate factions are appended to the faction list that Load built, then resources,
    /// ingredients and empires are rebuilt for this game.
    /// </summary>
    protected void OnGameCreated(Game game)
    {
        this.BuildLesserFactionRelatedGuiWrappers(game);
        this.BuildPirateFactionRelatedGuiWrappers(game);
        this.BuildResourceRelatedGuiWrappers(game);
        this.BuildEmpireRelatedGuiWrappers(game);
    }

    /// <summary>
    /// Clears the wrappers tied to the released game. Lesser and pirate factions added on creation
    /// remain in guiFactions.
    /// </summary>
    protected void OnGameReleasing()
    {
        this.guiResources.Clear();
        this.guiIngredients.Clear();
        this.guiEmpires.Clear();
    }

    /// <summary>
    /// Major factions go in before minor ones, so GetGuiFaction returns the major faction when both
    /// share a name.
    /// </summary>
    private void BuildFactionRelatedGuiWrappers()
    {
        this.guiFactions.Clear();
        this.guiFactionsReadOnly = null;
        foreach (MajorFaction majorFaction in Databases.GetDatabase<MajorFaction>(true))
        {
            this.guiFactions.Add(new GuiFaction(majorFaction));
        }
        foreach (MinorFaction minorFaction in Databases.GetDatabase<MinorFaction>(true))
        {
            this.guiFactions.Add(new GuiFaction(minorFaction));
        }
    }

    private void BuildFactionTraitRelatedGuiWrappers()
    {
        this.guiFactionTraits.Clear();
        foreach (FactionTrait fTrait in Databases.GetDatabase<FactionTrait>(true))
        {
            this.guiFactionTraits.Add(new GuiFactionTrait(fTrait));
        }
    }

    /// <summary>
    /// Makes three passes: stages first, then technologies split into visible and hidden, then
    /// links between visible technologies. The static reference initializers run ahead of all three
    /// passes.
    /// </summary>
    private void BuildTechnologyRelatedGuiWrappers()
    {
        ScienceConstructibleElement.InitializeTechnologyReferences();
        TechnologyLinkDefinition.InitializeTechnologyReferences();
        this.guiTechnologyStages.Clear();
        foreach (ScienceConstructibleElement scienceConstructibleElement in Databases.GetDatabase<ScienceConstructibleElement>(true))
        {
            TechnologyStageDefinition technologyStageDefinition = scienceConstructibleElement as TechnologyStageDefinition;
            if (technologyStageDefinition != null)
            {
                this.guiTechnologyStages.Add(new GuiTechnologyStage(technologyStageDefinition));
            }
        }
        this.guiTechnologies2.Clear();
        this.hiddenGuiTechnologies2.Clear();
        // A second pass over the same database, made after every stage exists, so each visible
        // technology can be attached to its stage by name.
        foreach (ScienceConstructibleElement scienceConstructibleElement in Databases.GetDatabase<ScienceConstructibleElement>(true))
        {
            TechnologyDefinition technologyDefinition = scienceConstructibleElement as TechnologyDefinition;
            if (technologyDefinition != null)
            {
                GuiTechnology2 guiTechnology = new GuiTechnology2(technologyDefinition);
                // Hidden technologies still get a wrapper, but no stage and no place in the
                // visible list.
                if (technologyDefinition.Visibility != TechnologyDefinitionVisibility.Hidden)
                {
                    this.guiTechnologies2.Add(guiTechnology);
                    if (StaticString.IsNullOrEmpty(technologyDefinition.TechnologyStageReference) == false)
                    {
                        GuiTechnologyStage guiTechnologyStage = this.GetGuiTechnologyStage(technologyDefinition.TechnologyStageReference);
                        if (guiTechnologyStage != null)
                        {
                            guiTechnology.GuiTechnologyStage = guiTechnologyStage;
                            guiTechnologyStage.GuiTechnologies.Add(guiTechnology);
                        }
                    }
                    else if (!guiTechnology.TechnologyDefinition.Hidden)
                    {
                        // A visible technology without a stage reference warns only when its
                        // definition's Hidden flag is false. Either way it stays in the visible
                        // list with no stage.
                        Gui.LogWarning("Missing TechnologyStageReference in the '{0}' TechnologyGuiElement2", new object[] { guiTechnology.Name });
                    }
                }
                else
                {
                    this.hiddenGuiTechnologies2.Add(guiTechnology);
                }
            }
        }
        // A link is built only when both ends resolve to visible technologies. A link touching a
        // hidden or unknown technology is skipped with a warning.
        this.guiTechnologyLinks.Clear();
        foreach (TechnologyLinkDefinition technologyLinkDefinition in Databases.GetDatabase<TechnologyLinkDefinition>(true))
        {
            GuiTechnology2 guiSource;
            GuiTechnology2 guiTarget;
            this.GetExtremitiesOfLink(technologyLinkDefinition, out guiSource, out guiTarget);
            if (guiSource != null && guiTarget != null)
            {
                GuiTechnologyLink2 guiTechnologyLink = new GuiTechnologyLink2(technologyLinkDefinition, guiSource, guiTarget);
                this.guiTechnologyLinks.Add(guiTechnologyLink);
                // A link whose two ends share a name is still kept, but it is flagged with a
                // warning.
                if (guiSource.Name == guiTarget.Name)
                {
                    Gui.LogWarning("Link '{0}' connects identical technologies names : {1}", new object[]
                    {
                        technologyLinkDefinition.Name,
                        guiSource.Name
                    });
                }
            }
            else
            {
                Gui.LogWarning("Not enough extremities to show technology link '{0}'", new object[] { technologyLinkDefinition.Name });
            }
        }
    }

    private void BuildSenateRelatedGuiWrappers()
    {
        this.guiPolitics.Clear();
        foreach (PoliticsDefinition politicsDefinition in Databases.GetDatabase<PoliticsDefinition>(true))
        {
            this.guiPolitics.Add(new GuiPolitics(politicsDefinition));
        }
        this.guiLaws.Clear();
        foreach (LawDefinition lawDefinition in Databases.GetDatabase<LawDefinition>(true))
        {
            this.guiLaws.Add(new GuiLaw(lawDefinition));
        }
        this.guiGovernments.Clear();
        foreach (GovernmentDefinition governmentDefinition in Databases.GetDatabase<GovernmentDefinition>(true))
        {
            this.guiGovernments.Add(new GuiGovernment(governmentDefinition));
        }
        this.guiElectionActions.Clear();
        foreach (ElectionActionDefinition electionActionDefinition in Databases.GetDatabase<ElectionActionDefinition>(true))
        {
            this.guiElectionActions.Add(new GuiElectionAction(electionActionDefinition));
        }
    }

    private void BuildAnomalyRelatedGuiWrappers()
    {
        this.guiAnomalies.Clear();
        foreach (AnomalyDefinition anomalyDefinition in Databases.GetDatabase<AnomalyDefinition>(true))
        {
            this.guiAnomalies.Add(new GuiAnomaly(anomalyDefinition));
        }
    }

    /// <summary>
    /// Chooses two technologies for a link, consuming sources first and then targets. The first two
    /// references that resolve to visible wrappers become guiSource and guiTarget in that order.
    /// Sources [A] with targets [C] give A to C. Sources [A, B] with targets [C] take both ends
    /// from the sources, and the targets are never read. An unresolved reference leaves its slot
    /// for the next one, so sources [X, A] with X unknown and targets [C] also give A to C.
    /// </summary>
    private void GetExtremitiesOfLink(TechnologyLinkDefinition linkDefinition, out GuiTechnology2 guiSource, out GuiTechnology2 guiTarget)
    {
        guiSource = null;
        guiTarget = null;
        List<ScienceConstructibleElement> sourceTechnologyReferences = linkDefinition.SourceTechnologyReferences;
        List<ScienceConstructibleElement> targetTechnologyReferences = linkDefinition.TargetTechnologyReferences;
        // These size checks only log. The method carries on, and the loops below simply leave an
        // end null when there is nothing to fill it.
        int totalSize = sourceTechnologyReferences.Count + targetTechnologyReferences.Count;
        if (totalSize < 2)
        {
            if (sourceTechnologyReferences.Count == 1)
            {
                Gui.LogWarning("The technology link '{0}' only has one source '{1}' and no target", new object[]
                {
                    linkDefinition.Name,
                    sourceTechnologyReferences[0].Name
                });
            }
            else if (targetTechnologyReferences.Count == 1)
            {
                Gui.LogWarning("The technology link '{0}' only has one target '{1}' and no source", new object[]
                {
                    linkDefinition.Name,
                    targetTechnologyReferences[0].Name
                });
            }
            else if (targetTechnologyReferences.Count == 0)
            {
                // Reached only when both lists are empty, because a total below two with no single
                // source and no single target leaves zero of each.
                Gui.LogWarning("The technology link '{0}' has no source and no target", new object[] { linkDefinition.Name });
            }
        }
        for (int sourceIndex = 0; sourceIndex < sourceTechnologyReferences.Count; sourceIndex++)
        {
            if (guiSource == null)
            {
                guiSource = this.GetGuiTechnology2(sourceTechnologyReferences[sourceIndex].Name, false);
            }
            else if (guiTarget == null)
            {
                guiTarget = this.GetGuiTechnology2(sourceTechnologyReferences[sourceIndex].Name, false);
            }
            else
            {
                Gui.LogWarning("We already have the 2 extremities of link '{0}', so the extra source {1} will be ignored", new object[]
                {
                    linkDefinition.Name,
                    sourceTechnologyReferences[sourceIndex].Name
                });
            }
        }
        // Targets are read only when the sources did not already fill both ends.
        if (guiSource == null || guiTarget == null)
        {
            for (int targetIndex = 0; targetIndex < targetTechnologyReferences.Count; targetIndex++)
            {
                if (guiSource == null)
                {
                    guiSource = this.GetGuiTechnology2(targetTechnologyReferences[targetIndex].Name, false);
                }
                else if (guiTarget == null)
                {
                    guiTarget = this.GetGuiTechnology2(targetTechnologyReferences[targetIndex].Name, false);
                }
                else
                {
                    Gui.LogWarning("We already have the 2 extremities of technology link '{0}', so the extra target {1} will be ignored", new object[]
                    {
                        linkDefinition,
                        targetTechnologyReferences[targetIndex].Name
                    });
                }
            }
        }
    }

    /// <summary>
    /// Resources and ingredients are read from the databases but built only at game creation and
    /// cleared at release, so both lists are empty outside a game.
    /// </summary>
    private void BuildResourceRelatedGuiWrappers(Game game)
    {
        this.guiResources.Clear();
        foreach (ResourceDefinition resourceDefinition in Databases.GetDatabase<ResourceDefinition>(true))
        {
            this.guiResources.Add(new GuiResource(resourceDefinition));
        }
        this.guiIngredients.Clear();
        foreach (RecipeIngredientDefinition ingredientDefinition in Databases.GetDatabase<RecipeIngredientDefinition>(true))
        {
            this.guiIngredients.Add(new GuiIngredient(ingredientDefinition));
        }
    }

    /// <summary>
    /// Wraps the faction of each lesser empire. Contains uses GuiFaction's equality, so whether a
    /// faction already in the list is recognized depends on how that type compares instances.
    /// </summary>
    private void BuildLesserFactionRelatedGuiWrappers(Game game)
    {
        foreach (LesserEmpire lesserEmpire in game.EnumerableLesserEmpires)
        {
            GuiFaction guiLesserEmpireFaction = new GuiFaction(lesserEmpire.Faction);
            if (!this.guiFactions.Contains(guiLesserEmpireFaction))
            {
                this.guiFactions.Add(guiLesserEmpireFaction);
            }
        }
    }

    /// <summary>
    /// Same as the lesser-faction pass, for pirate empires, whose wrappers are appended after the
    /// lesser ones.
    /// </summary>
    private void BuildPirateFactionRelatedGuiWrappers(Game game)
    {
        foreach (PirateEmpire pirateEmpire in game.EnumerablePirateEmpires)
        {
            GuiFaction guiPirateEmpireFaction = new GuiFaction(pirateEmpire.Faction);
            if (!this.guiFactions.Contains(guiPirateEmpireFaction))
            {
                this.guiFactions.Add(guiPirateEmpireFaction);
            }
        }
    }

    /// <summary>
    /// Adds one wrapper per entry of game.Empires, in the same order, which keeps GetGuiEmpire(int)
    /// aligned with the game's empire array.
    /// </summary>
    private void BuildEmpireRelatedGuiWrappers(Game game)
    {
        this.guiEmpires.Clear();
        for (int empireIndex = 0; empireIndex < game.Empires.Length; empireIndex++)
        {
            this.guiEmpires.Add(new GuiEmpire(game.Empires[empireIndex]));
        }
    }

    /// <summary>
    /// Play decks take only empire improvements in the battle play deck category, the same test
    /// GetGuiUnlock uses to route to GetGuiPlayDeck.
    /// </summary>
    private void BuildBattleRelatedGuiWrappers()
    {
        this.guiBattlePlayCards.Clear();
        foreach (EncounterPlayDefinition encounterPlayDefinition in Databases.GetDatabase<EncounterPlayDefinition>(true))
        {
            this.guiBattlePlayCards.Add(new GuiBattlePlayCard(encounterPlayDefinition));
        }
        this.guiPlayDecks.Clear();
        foreach (EmpireImprovementDefinition empireImprovementDefinition in Databases.GetDatabase<EmpireImprovementDefinition>(true))
        {
            if (empireImprovementDefinition.Category == EmpireImprovementDefinition.ReadOnlyCategoryBattlePlayDeck)
            {
                this.guiPlayDecks.Add(new GuiPlayDeck(empireImprovementDefinition));
            }
        }
    }

    /// <summary>
    /// Sorts each unlock into one list by its runtime type. The tests run in this order: hull,
    /// module, resource improvement, terraformation, then technology stages, technologies and
    /// entity actions (which are skipped), then any other ConstructibleElement, then empire
    /// improvements, and finally a plain GuiUnlock. The first matching test decides.
    /// </summary>
    private void BuildUnlocksRelatedGuiWrappers()
    {
        this.guiHulls.Clear();
        this.guiModules.Clear();
        this.guiUnlocks.Clear();
        IDatabase<UnlockDatatableElement> database = Databases.GetDatabase<UnlockDatatableElement>(true);
        foreach (UnlockDatatableElement unlockDatatableElement in database)
        {
            HullDefinition hullDefinition = unlockDatatableElement as HullDefinition;
            if (hullDefinition != null)
            {
                this.guiHulls.Add(new GuiHull(hullDefinition));
            }
            else
            {
                ModuleDefinition moduleDefinition = unlockDatatableElement as ModuleDefinition;
                if (moduleDefinition != null)
                {
                    // A module wrapper is created through GuiModule.Create from a new Module
                    // instance built around the definition, not from the definition directly.
                    Module module = new Module(moduleDefinition, -1, null);
                    this.guiModules.Add(GuiModule.Create(module, true));
                }
                else
                {
                    StarSystemResourceImprovementDefinition starSystemResourceImprovementDefinition = unlockDatatableElement as StarSystemResourceImprovementDefinition;
                    if (starSystemResourceImprovementDefinition != null)
                    {
                        GuiUnlock guiUnlock = new GuiStarSystemResourceImprovement(starSystemResourceImprovementDefinition);
                        this.guiUnlocks.Add(guiUnlock);
                    }
                    else
                    {
                        PlanetTerraformationDefinition planetTerraformationDefinition = unlockDatatableElement as PlanetTerraformationDefinition;
                        if (planetTerraformationDefinition != null)
                        {
                            GuiUnlock guiUnlock = new GuiTerraformationConstructible(planetTerraformationDefinition);
                            this.guiUnlocks.Add(guiUnlock);
                        }
                        else
                        {
                            TechnologyStageDefinition technologyStageDefinition = unlockDatatableElement as TechnologyStageDefinition;
                            // Technology stages, technologies and entity actions fall through
                            // every branch and get no wrapper here; technologies are wrapped in
                            // BuildTechnologyRelatedGuiWrappers instead.
                            if (technologyStageDefinition == null)
                            {
                                TechnologyDefinition technologyDefinition = unlockDatatableElement as TechnologyDefinition;
                                if (technologyDefinition == null)
                                {
                                    EntityActionDefinition entityActionDefinition = unlockDatatableElement as EntityActionDefinition;
                                    if (entityActionDefinition == null)
                                    {
                                        ConstructibleElement constructibleElement = unlockDatatableElement as ConstructibleElement;
                                        if (constructibleElement != null)
                                        {
                                            this.guiUnlocks.Add(new GuiConstructibleElement(constructibleElement));
                                        }
                                        else
                                        {
                                            EmpireImprovementDefinition empireImprovementDefinition = unlockDatatableElement as EmpireImprovementDefinition;
                                            if (empireImprovementDefinition != null)
                                            {
                                                this.guiUnlocks.Add(new GuiEmpireImprovement(empireImprovementDefinition));
                                            }
                                            else
                                            {
                                                this.guiUnlocks.Add(new GuiUnlock(unlockDatatableElement));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The two team names are fixed literals, and GetGuiMinigameTeam can only find these two.
    /// </summary>
    private void BuildMinigameRelatedGuiWrappers()
    {
        this.guiMinigameTeams.Clear();
        this.guiMinigameTeams.Add(new GuiMinigameTeam("MetaplotTeamA"));
        this.guiMinigameTeams.Add(new GuiMinigameTeam("MetaplotTeamB"));
    }

    /// <summary>
    /// A full rebuild; UpdateGuiMods is the incremental variant that keeps existing wrappers.
    /// </summary>
    private void BuildModdingRelatedGuiWrappers()
    {
        this.guiMods.Clear();
        foreach (Cyrotor.Unity.Runtime.RuntimeModule module in Databases.GetDatabase<Cyrotor.Unity.Runtime.RuntimeModule>(true))
        {
            this.guiMods.Add(new GuiMod(module));
        }
    }

    /// <summary>
    /// Looks up the DLC service at call time, so that service must already be registered when Load
    /// runs.
    /// </summary>
    private void BuildDLCRelatedGuiWrappers()
    {
        this.guiDLCs.Clear();
        IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
        foreach (DownloadableContent dlc in service.EnumerableDownloadableContents)
        {
            this.guiDLCs.Add(new GuiDLC(dlc));
        }
    }

    /// <summary>
    /// Rebuilds from the statistics service. After that, AddGuiEndGameSummary and
    /// RemoveGuiEndGameSummary keep the list in step without another rebuild.
    /// </summary>
    private void BuildEndGameSummaryRelatedGuiWrappers()
    {
        this.guiEndGameSummaries.Clear();
        this.guiEndGameSummariesReadOnly = null;
        IGameStatisticsManagementService gameStatisticsManagementService = Services.GetService<IGameStatisticsManagementService>();
        foreach (EndGameSummary endGameSummary in gameStatisticsManagementService.GetEndGameSummaries())
        {
            this.guiEndGameSummaries.Add(new GuiEndGameSummary(endGameSummary));
        }
    }
    /// <summary>
    /// ModelChanged starts Load as a coroutine, with its exceptions routed to
    /// Gui.CoroutineExceptionCb, and Reload runs Unload at once. Any other action is ignored.
    /// </summary>
    private void RuntimeService_RuntimeChange(object sender, Cyrotor.Unity.Runtime.RuntimeChangeEventArgs e)
    {
        if (e.Action == Cyrotor.Unity.Runtime.RuntimeChangeAction.ModelChanged)
        {
            UnityCoroutine.StartCoroutine(this, this.Load(), Gui.CoroutineExceptionCb);
        }
        else if (e.Action == Cyrotor.Unity.Runtime.RuntimeChangeAction.Reload)
        {
            this.Unload();
        }
    }

    /// <summary>
    /// Casts the event's game to Game. GameCreated builds the game-dependent wrappers,
    /// GameReleasing clears them, and any other action is ignored.
    /// </summary>
    private void GameService_GameChange(object sender, GameChangeEventArgs e)
    {
        if (e.Action == GameChangeAction.GameCreated)
        {
            this.OnGameCreated(e.Game as Game);
        }
        else if (e.Action == GameChangeAction.GameReleasing)
        {
            this.OnGameReleasing();
        }
    }
}
