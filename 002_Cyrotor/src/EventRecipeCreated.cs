/*
 * Empire event for a new recipe, carrying the recipe created.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventRecipeCreated : EmpireEvent
{
    public EventRecipeCreated(Cyrotor.Unity.Game.Empire empire, Recipe recipe)
        : base(empire)
    {
        this.Recipe = recipe;
    }

    public Recipe Recipe { get; private set; }
}
