/*
 * Empire event for a change in happiness status, which raises a population event named after that
 * status. Its context uses the empire twice, with the happiness provider as the third slot. The
 * definition is looked up on each enumeration. A status without a matching definition yields an
 * empty sequence instead of asserting.
 */
#region

using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

#endregion

public class EventHappinessStatusChanged : EmpireEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
    #region Constructors and Destructors

    public EventHappinessStatusChanged(Empire empire, IHappinessProvider happinessProvider, HappinessStatusDefinition happinessStatusDefinition)
        : base(empire)
    {
        this.HappinessStatusDefinition = happinessStatusDefinition;
        this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, happinessProvider);
    }

    #endregion

    #region Public Properties

    public HappinessStatusDefinition HappinessStatusDefinition { get; private set; }

    public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            // A status named Happy maps to PopulationPoliticalEventHappy.
            StaticString populationEventName = "PopulationPoliticalEvent" + this.HappinessStatusDefinition.Name;
            IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
            PopulationEventDefinition definition = null;
            if (!database.TryGetValue(populationEventName, out definition))
            {
                yield break;
            }

            yield return definition;
        }
    }
    #endregion
}
