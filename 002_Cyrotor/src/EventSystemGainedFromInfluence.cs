/*
 * Event for a system taken over by influence that feeds scoring, population reactions and war
 * points. The population definitions are one system-wide entry followed by a per-planet entry
 * repeated for each element of the inherited planetTypes collection. TryApplyWarPointsGain is
 * separate: it finds the war between the gaining empire and the other empire and prices the
 * capture from a reward definition. It then credits the gaining empire's side of that war. Each
 * step can end with a false return, so the caller learns whether points moved.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventSystemGainedFromInfluence : EventOnSystemInfluenceCapture, IScoreProviderEvent, IPopulationEventProvider, IWarPointsProvider, IPopulationEventDefinitionProvider
{
	/// <summary>
	/// Key of the definition yielded once per capture.
	/// </summary>
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventSystemGainedFromInfluence";

	/// <summary>
	/// Key of the definition repeated once per planetTypes element.
	/// </summary>
	private static readonly StaticString ReadOnlyPopulationEventPerPlanetDefinitionName = "PopulationPoliticalEventPlanetGainedFromInfluence";

	/// <summary>
	/// War points reward key for an ordinary system.
	/// </summary>
	private static readonly StaticString ReadOnlySystemCapturedByInfluenceWarPointsRewardDefinitionName = "SystemCapturedByInfluence";

	/// <summary>
	/// War points reward key used when the system is its current owner's home system.
	/// </summary>
	private static readonly StaticString ReadOnlyHomeSystemCapturedByInfluenceWarPointsRewardDefinitionName = "HomeSystemCapturedByInfluence";

	/// <summary>
	/// Opponent kept for the war lookup in TryApplyWarPointsGain.
	/// </summary>
	private readonly Empire otherEmpire;

	public PopulationEventRaisingContext PopulationEventRaisingContext
	{
		get;
		private set;
	}

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition = null;
			bool result = eventDatabase.TryGetValue(EventSystemGainedFromInfluence.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventSystemGainedFromInfluence.ReadOnlyPopulationEventDefinitionName
			});
			yield return eventDefinition;
			result = eventDatabase.TryGetValue(EventSystemGainedFromInfluence.ReadOnlyPopulationEventPerPlanetDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventSystemGainedFromInfluence.ReadOnlyPopulationEventPerPlanetDefinitionName
			});
			int i = 0;
			// With 2 planetTypes entries the sequence holds 3 items: the system definition, then
			// the per-planet definition twice.
			while (i < this.planetTypes.Count)
			{
				yield return eventDefinition;
				i++;
			}
			yield break;
		}
	}

	public Empire OtherEmpire
	{
		get
		{
			return this.otherEmpire;
		}
	}

    public StaticString ScoreProviderReferenceName
    {
        get
        {
            // Static reference name from ScoreProviderEvent that identifies this event to the
            // score system.
            return ScoreProviderEvent.SystemGainedFromInfluence;
        }
    }

    public EventSystemGainedFromInfluence(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire otherEmpire) : base(empire, colonizedStarSystem, otherEmpire)
	{
		this.otherEmpire = otherEmpire;
		// The other empire is both instigator of the raising context and the war opponent used
		// below.
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, otherEmpire, colonizedStarSystem);
	}

	/// <summary>
	/// Returns true only when a war exists between the two empires, the reward definition is found
	/// and the computed value is nonzero. Otherwise it returns false and transfers nothing.
	/// </summary>
	public bool TryApplyWarPointsGain()
	{
		Empire empire = (Empire)this.Empire;
		Empire opponent = this.otherEmpire;
		IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		WarInstance warInstance = null;
		// With no war between the two empires there is nothing to credit, so this exits quietly
		// without logging.
		if (!diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(empire, opponent, out warInstance))
		{
			return false;
		}
		// IsHomeSystemOfCurrentOwner is read when this runs, so the chosen reward depends on who
		// owns the system at that moment.
		StaticString key = base.ColonizedStarSystem.IsHomeSystemOfCurrentOwner ? EventSystemGainedFromInfluence.ReadOnlyHomeSystemCapturedByInfluenceWarPointsRewardDefinitionName : EventSystemGainedFromInfluence.ReadOnlySystemCapturedByInfluenceWarPointsRewardDefinitionName;
		IDatabase<WarPointsRewardDefinition> database = Databases.GetDatabase<WarPointsRewardDefinition>(false);
		WarPointsRewardDefinition warPointsRewardDefinition = null;
		if (!database.TryGetValue(key, out warPointsRewardDefinition))
		{
			Game.LogError("Could not retrieve '{0}' from database.", new object[]
			{
				key
			});
			return false;
		}
		// The reward formula receives the system's simulation object under the name
		// "ColonizedStarSystem".
		float value = warPointsRewardDefinition.ComputeValue(new object[]
		{
			"ColonizedStarSystem",
			base.ColonizedStarSystem.SimulationObject
		});
		// float.Epsilon is the smallest positive float. Only an exact zero,
		// including negative zero, passes this check, so tiny nonzero rewards are still
		// transferred.
		if (Math.Abs(value) < float.Epsilon)
		{
			return false;
		}
		// Both the war group and the war empire are found by the gaining empire's index. A
		// negative value is passed on as it is, since only an exact zero is rejected above.
		warInstance.GetWarGroup(empire.Index).GetWarEmpire(empire.Index).TransferWarPoints(value, WarEmpire.Sources.InfluenceConversion);
		return true;
	}

    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
    {
        get
        {
            return this.Empire;
        }
    }

    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
    {
        get
        {
            return this.Instigator;
        }
    }
}
