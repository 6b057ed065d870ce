/*
 * Declares a service that exposes GUI wrapper objects for game data, from factions and
 * technologies to mods, DLCs and end-game summaries, as ReadOnlyCollection properties, so callers
 * can read them but not add or remove through these properties. Single wrappers are looked up by a
 * definition name, by a definition object, or, for empires, by Empire or by index. The Update and
 * Refresh methods take the game objects they work from, such as a DepartmentOfScience for
 * technologies or an optional Senate for laws. AddGuiEndGameSummary and RemoveGuiEndGameSummary
 * each take an EndGameSummary.
 */
using System;
using System.Collections.ObjectModel;

public interface IGuiWrapperProviderService : Cyrotor.Unity.Framework.IService
{
    /// <summary>
    /// OnGuiFactionsRefreshed is a plain Action, so handlers get no sender or arguments and must
    /// read GuiFactions themselves.
    /// </summary>
    event Action OnGuiFactionsRefreshed;

    ReadOnlyCollection<GuiFaction> GuiFactions { get; }

    ReadOnlyCollection<GuiFactionTrait> GuiFactionTraits { get; }

    ReadOnlyCollection<GuiElectionAction> GuiElectionActions { get; }

    ReadOnlyCollection<GuiTechnologyStage> GuiTechnologyStages { get; }

    ReadOnlyCollection<GuiTechnology2> GuiTechnologies2 { get; }

    ReadOnlyCollection<GuiTechnologyLink2> GuiTechnologyLinks { get; }

    ReadOnlyCollection<GuiLaw> GuiLaws { get; }

    ReadOnlyCollection<GuiPolitics> GuiPolitics { get; }

    ReadOnlyCollection<GuiGovernment> GuiGovernments { get; }

    ReadOnlyCollection<GuiHull> GuiHulls { get; }

    ReadOnlyCollection<GuiModule> GuiModules { get; }

    ReadOnlyCollection<GuiAnomaly> GuiAnomalies { get; }

    ReadOnlyCollection<GuiResource> GuiResources { get; }

    ReadOnlyCollection<GuiEmpire> GuiEmpires { get; }

    ReadOnlyCollection<GuiBattlePlayCard> GuiBattlePlayCards { get; }

    ReadOnlyCollection<GuiUnlock> GuiUnlocks { get; }

    ReadOnlyCollection<GuiMod> GuiMods { get; }

    ReadOnlyCollection<GuiDLC> GuiDLCs { get; }

    ReadOnlyCollection<GuiEndGameSummary> GuiEndGameSummaries { get; }

    GuiElectionAction GetGuiElectionAction(Cyrotor.StaticString electionActionDefinitionName);

    GuiEmpire GetGuiEmpire(Empire empire);

    GuiEmpire GetGuiEmpire(int empireIndex);

    GuiTechnologyStage GetGuiTechnologyStage(Cyrotor.StaticString technologyStageDefinitionName);

    /// <summary>
    /// GetGuiFaction and GetGuiTechnology2 each take an opt-in flag, allowUnknown and
    /// includeHiddenTechnologies respectively, and both default to false.
    /// </summary>
    GuiFaction GetGuiFaction(Cyrotor.StaticString factionName, bool allowUnknown = false);

    GuiFactionTrait GetGuiFactionTrait(Cyrotor.StaticString traitName);

    GuiLaw GetGuiLaw(Cyrotor.StaticString lawDefinitionName);

    GuiPolitics GetGuiPolitics(Cyrotor.StaticString politicsDefinitionName);

    GuiGovernment GetGuiGovernment(Cyrotor.StaticString governmentDefinitionName);

    GuiHull GetGuiHull(HullDefinition hull);

    GuiModule GetGuiModule(Cyrotor.StaticString moduleDefinitionName);

    GuiAnomaly GetGuiAnomaly(Cyrotor.StaticString anomalyDefinitionName);

    GuiResource GetGuiResource(Cyrotor.StaticString resourceName);

    GuiTechnology2 GetGuiTechnology2(Cyrotor.StaticString technologyDefinitionName, bool includeHiddenTechnologies = false);

    /// <summary>
    /// GetGuiIngredient, GetGuiMinigameTeam and GetGuiPopulationDefinition have no matching
    /// collection property here, so these wrappers are reached only by name.
    /// </summary>
    GuiIngredient GetGuiIngredient(Cyrotor.StaticString ingredientName);

    GuiBattlePlayCard GetGuiBattlePlayCard(EncounterPlayDefinition encounterPlayDefinition);

    GuiBattlePlayCard GetGuiBattlePlayCard(Cyrotor.StaticString encounterPlayDefinitionName);

    /// <summary>
    /// Returns the IGuiConstructible interface instead of a concrete wrapper type, unlike the
    /// getters around it.
    /// </summary>
    IGuiConstructible InstantiateIGuiConstructible(IConstructible constructible);

    GuiUnlock GetGuiUnlock(UnlockDatatableElement unlockDefinition);

    GuiMinigameTeam GetGuiMinigameTeam(Cyrotor.StaticString teamName);

    GuiMod GetGuiMod(Cyrotor.Unity.Runtime.RuntimeModule runtimeModule);

    GuiMod GetGuiMod(string modName);

    GuiDLC GetGuiDLC(string dlcName);

    GuiPopulationDefinition GetGuiPopulationDefinition(Cyrotor.StaticString populationName);

    void UpdateGuiTechnologies2(DepartmentOfScience departmentOfScience);

    /// <summary>
    /// senate defaults to null, so UpdateGuiLaws can be called without a Senate.
    /// </summary>
    void UpdateGuiLaws(Senate senate = null);

    void RefreshGuiFactions();

    void RefreshGuiPopulationDefinitions();

    void UpdateGuiMods();

    void AddGuiEndGameSummary(EndGameSummary endGameSummary);

    void RemoveGuiEndGameSummary(EndGameSummary endGameSummary);
}
