/*
 * Event raised for an empire after it loses a battle, keeping the encounter it lost. It serves
 * score, population and war-point consumers at once. The score key is fixed. The population side
 * yields one definition, looked up by a constant name. TryApplyWarPointsGain walks the encounter
 * to find the empire's own group and its first non-spectator opponent. It then finds the war
 * between the empire and the opposing leader's empire, and credits the empire with points computed
 * from both groups' simulation objects.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventBattleLost : EmpireEvent, IScoreProviderEvent, IPopulationEventProvider, IWarPointsProvider, IPopulationEventDefinitionProvider
{
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventBattleLost";

	private static readonly StaticString ReadOnlyWarPointsRewardDefinitionName = "BattleLost";

	private readonly Encounter encounter;

	public StaticString ScoreProviderReferenceName => ScoreProviderEvent.BattleLost;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire => base.Empire;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator => base.Instigator;

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// The lookup runs anew each time the sequence is enumerated. If it fails, the assert
			// reports it; if execution goes on, the sequence still yields one element, which is
			// whatever the lookup left in eventDefinition.
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
			PopulationEventDefinition eventDefinition = null;
			bool result = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionName);
			yield return eventDefinition;
		}
	}

	public EventBattleLost(Empire empire, Encounter encounter)
		: base(empire)
	{
		this.encounter = encounter;
		// The empire is passed for every argument, whereas the construction events pass the base
		// instigator and an entity in the last two places.
		PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
	}

	public bool TryApplyWarPointsGain()
	{
		// If any attacking group's leader shows a different empire than the one it belongs to, no
		// points are awarded at all.
		EncounterGroup[] groupsByRole = System.Linq.Enumerable.ToArray(encounter.GetGroupsByRole(EncounterGroupRole.Attacker));
		foreach (EncounterGroup encounterGroup in groupsByRole)
		{
			if (encounterGroup.Leader.Empire != encounterGroup.Leader.DisplayedEmpire)
			{
				return false;
			}
		}
		Empire empire = (Empire)base.Empire;
		EncounterGroup empireGroup = encounter.GetGroupByEmpireIndex(base.Empire.Index);
		// The empire's own group must be led by the empire itself; if another empire leads that
		// group, this empire earns nothing here.
		if (empireGroup.Leader.Empire.Index != base.Empire.Index)
		{
			return false;
		}
		EncounterGroup enemyGroup = null;
		// Takes the first group that is neither a spectator nor the empire's own. Example: groups
		// [own, spectator, enemyA, enemyB] give enemyA, and enemyB is ignored.
		for (int index = 0; index < encounter.Groups.Length; index++)
		{
			if (encounter.Groups[index].Role != EncounterGroupRole.Spectator && empireGroup != encounter.Groups[index])
			{
				enemyGroup = encounter.Groups[index];
				break;
			}
		}
		if (enemyGroup == null)
		{
			Game.LogError("Could not find the encounter group opposed to Empire#{0} in Encounter#{1}.", empire.Index, encounter.GUID);
			return false;
		}
		Empire enemyEmpire = enemyGroup.Leader.Empire;
		IDiplomaticWarRepositoryService warRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		WarInstance warInstance = null;
		// Points move only when the two empires share a war instance; with none, the method
		// returns false without logging.
		if (!warRepositoryService.TryGetWarInstanceOpposingEmpires(empire, enemyEmpire, out warInstance))
		{
			return false;
		}
		IDatabase<WarPointsRewardDefinition> database = Databases.GetDatabase<WarPointsRewardDefinition>();
		WarPointsRewardDefinition warPointsRewardDefinition = null;
		if (!database.TryGetValue(ReadOnlyWarPointsRewardDefinitionName, out warPointsRewardDefinition))
		{
			Game.LogError("Could not retrieve '{0}' from database.", ReadOnlyWarPointsRewardDefinitionName);
			return false;
		}
		// The reward definition receives both groups' simulation objects under these two fixed
		// names.
		float warPoints = warPointsRewardDefinition.ComputeValue("EncounterGroup", empireGroup.SimulationObject, "EnemyEncounterGroup", enemyGroup.SimulationObject);
		// Credits this empire's own entry within its side of the war, tagged as coming from a
		// space battle.
		warInstance.GetWarGroup(empire.Index).GetWarEmpire(empire.Index).TransferWarPoints(warPoints, WarEmpire.Sources.SpaceBattle);
		if (GameManager.Preferences.DiplomacyCompleteLogs)
		{
			Game.Log("[IWarPointsProvider] Transfer {0:0.00} WP to {1} based on '{2}'.", warPoints, empire.Name, GetType());
		}
		return true;
	}
}
