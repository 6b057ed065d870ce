/*
 * Raises the catch-up event that matches a current happiness status, read from the empire or from
 * the context entity depending on the HappinessProviderLocation attribute.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class PopulationStateDefinition_HappinessStatus : PopulationStateDefinition
{
    public enum HappinessProviderLocation
    {
        Empire,
        Context,
    }

    [XmlAttribute("HappinessProviderLocation")]
    public HappinessProviderLocation HappinessProvider { get; set; }

    public override void TryRaisePopulationEvent(Empire empire, IGameEntity context, Population population)
    {
        IHappinessProvider happinessProvider = null;
        switch (this.HappinessProvider)
        {
            case HappinessProviderLocation.Empire:
                happinessProvider = empire as IHappinessProvider;
                break;

            case HappinessProviderLocation.Context:
                happinessProvider = context as IHappinessProvider;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        // Nothing is raised when the chosen object does not implement IHappinessProvider or has no
        // current status.
        if (happinessProvider == null)
        {
            return;
        }

        if (happinessProvider.CurrentHappinessStatus == null)
        {
            return;
        }

        var eventDefinitionDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
        
        PopulationEventDefinition eventDefinition;
        // EventName is formatted with the status name, so each happiness status maps to its own
        // event definition; a missing one logs a warning.
        var eventName = FormatEventName(happinessProvider.CurrentHappinessStatus.Name);
        if (eventDefinitionDatabase.TryGetValue(eventName, out eventDefinition) == false)
        {
            Diagnostics.LogWarning("Could not find element '{0}' in database.", eventName);
            return;
        }

        var eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        // The happiness provider is passed to the event along with the empire and the population.
        eventService.Notify(new EventPopulationStateCatchup(empire, happinessProvider, population, eventDefinition));
    }
}
