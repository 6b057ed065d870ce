/*
 * Event raised for an empire after it wins a battle, keeping the encounter it won. It serves
 * score, population and war-point consumers. The score key and the population definition name are
 * both fixed. TryApplyWarPointsGain locates the empire's group and the first opposing
 * non-spectator group, and finds the war between the two leading empires. It then credits the
 * empire with points that the reward definition computes from both groups' simulation objects.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventBattleWon : EmpireEvent, IScoreProviderEvent, IPopulationEventProvider, IWarPointsProvider, IPopulationEventDefinitionProvider
{
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventBattleWon";

	private static readonly StaticString ReadOnlyWarPointsRewardDefinitionName = "BattleWon";

	private readonly Encounter encounter;

	public StaticString ScoreProviderReferenceName => ScoreProviderEvent.BattleWon;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire => base.Empire;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator => base.Instigator;

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// The lookup is repeated on every enumeration. A failed lookup is asserted rather than
			// skipped; if execution continues, one element is still yielded from eventDefinition.
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
			PopulationEventDefinition eventDefinition = null;
			bool result = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionName);
			yield return eventDefinition;
		}
	}

	public EventBattleWon(Empire empire, Encounter encounter)
		: base(empire)
	{
		this.encounter = encounter;
		// The winning empire fills all three context arguments.
		PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
	}

	public bool TryApplyWarPointsGain()
	{
		// A single attacking group whose leader belongs to a different empire than the one it
		// displays cancels the whole award.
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
		// No points are given if the empire's group is led by some other empire.
		if (empireGroup.Leader.Empire.Index != base.Empire.Index)
		{
			return false;
		}
		EncounterGroup enemyGroup = null;
		// Scans groups in index order and keeps only the first one that is not a spectator and not
		// the empire's own. Later opponents contribute nothing.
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
		// Without a war instance opposing the two empires, the method returns false and logs
		// nothing.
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
		// Both groups' simulation objects reach the reward formula under the names EncounterGroup
		// and EnemyEncounterGroup.
		float warPoints = warPointsRewardDefinition.ComputeValue("EncounterGroup", empireGroup.SimulationObject, "EnemyEncounterGroup", enemyGroup.SimulationObject);
		// Points are credited to this empire inside its own war group and marked as space-battle
		// points.
		warInstance.GetWarGroup(empire.Index).GetWarEmpire(empire.Index).TransferWarPoints(warPoints, WarEmpire.Sources.SpaceBattle);
		if (GameManager.Preferences.DiplomacyCompleteLogs)
		{
			Game.Log("[IWarPointsProvider] Transfer {0:0.00} WP to {1} based on '{2}'.", warPoints, empire.Name, GetType());
		}
		return true;
	}
}
