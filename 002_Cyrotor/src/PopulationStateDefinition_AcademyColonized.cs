/*
 * Raises a catch-up event for the population only when the given empire owns the academy, naming
 * that empire as both the current and the instigating empire.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class PopulationStateDefinition_AcademyColonized : PopulationStateDefinition
{
    public override void TryRaisePopulationEvent(Empire empire, IGameEntity context, Population population)
    {
        var eventDefinitionDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
        var eventService = Services.GetService<IEventService>();
        var gameService = Services.GetService<IGameService>();
        Game.Assert(eventService != null && gameService != null);

        var game = gameService.Game as Game;
        // Without a running game there is no academy to check, so nothing is raised.
        if (game == null)
        {
            return;
        }

        if (game.Academy.OwnerEmpire == empire)
        {
            PopulationEventDefinition eventDefinition;
            // Looks up the unformatted name in the database; a missing entry logs a warning and
            // raises nothing.
            if (eventDefinitionDatabase.TryGetValue(FormatEventName(), out eventDefinition))
            {
                eventService.Notify(new EventPopulationStateCatchup(empire, empire, population, eventDefinition));
            }
            else
            {
                Diagnostics.LogWarning("'{0}' not found in database.", FormatEventName());
            }
        }
    }
}
