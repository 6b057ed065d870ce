/*
 * For every other empire that the given empire has a diplomatic relation with, raises one catch-up
 * event per diplomatic ability on that relation, building the event definition name from the
 * ability name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class PopulationStateDefinition_DiplomaticAbility : PopulationStateDefinition
{
    public override void TryRaisePopulationEvent(Empire empire, IGameEntity context, Population population)
    {
        var eventDefinitionDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
        var eventService = Services.GetService<IEventService>();
        var gameService = Services.GetService<IGameService>();
        Game.Assert(eventService != null && gameService != null);

        var game = gameService.Game as Game;
        if (game == null)
        {
            return;
        }

        var departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
        // Returns early until the foreign affairs department has loaded, because the relations are
        // read from it.
        if (departmentOfForeignAffairs == null || departmentOfForeignAffairs.HasBeenLoaded == false)
        {
            return;
        }
        for (var i = 0; i < game.Empires.Length; i++)
        {
            var otherEmpire = game.Empires[i];
            if (otherEmpire == empire)
            {
                continue;
            }

            var diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
            // Relations with no state are skipped.
            if (diplomaticRelation == null || diplomaticRelation.State == null)
            {
                continue;
            }

            for (var j = 0; j < diplomaticRelation.DiplomaticAbilities.Count; j++)
            {
                PopulationEventDefinition eventDefinition;
                // EventName is formatted with the ability name as {0}, and abilities with no
                // matching definition are skipped without a message. The event names the
                // relation's other empire and passes the empire itself as context.
                if (eventDefinitionDatabase.TryGetValue(FormatEventName(diplomaticRelation.DiplomaticAbilities[j].Name), out eventDefinition))
                {
                    eventService.Notify(new EventPopulationStateCatchup(empire, diplomaticRelation.GetOtherEmpire(), empire, population, eventDefinition));
                }
            }
        }
    }
}
