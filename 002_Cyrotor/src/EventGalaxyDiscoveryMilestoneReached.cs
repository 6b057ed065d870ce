/*
 * Empire event for reaching a galaxy discovery milestone, where Ratio is an integer formatted into
 * name templates. Both the score key and the population event name are built from Ratio, so each
 * milestone has its own key and definition. The population lookup runs on every enumeration and
 * asserts when no definition exists for that ratio.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;


public class EventGalaxyDiscoveryMilestoneReached : EmpireEvent, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	#region Static Fields
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventGalaxyDiscoveredAt{0}Percents";
	#endregion

	#region Constructors and Destructor

	public EventGalaxyDiscoveryMilestoneReached(Empire empire, int ratio)
		: base(empire)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
		this.Ratio = ratio;
	}
	#endregion

	#region Public Properties

	public int Ratio { get; private set; }
	#endregion

	#region IScoreProviderEvent Members

	public StaticString ScoreProviderReferenceName
	{
		get
		{
			// Formats the ScoreProviderEvent.GalaxyDiscoveryMilestoneReached template with Ratio
			// as its first argument, so each milestone gets a distinct key.
			return string.Format(ScoreProviderEvent.GalaxyDiscoveryMilestoneReached, this.Ratio);
		}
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
	#endregion

	#region IPopulationEventProvider Members

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	#endregion

	#region IPopulationEventDefinitionProvider Members

	public System.Collections.Generic.IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition = null;
			// With Ratio 25 the name becomes PopulationPoliticalEventGalaxyDiscoveredAt25Percents;
			// a ratio with no matching entry fails the assertion.
			string eventName = string.Format(EventGalaxyDiscoveryMilestoneReached.ReadOnlyPopulationEventDefinitionName, this.Ratio);
			bool result = eventDatabase.TryGetValue(eventName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { eventName });
			yield return eventDefinition;
		}
	}
	#endregion
}
