/*
 * Empire event carrying the name of the resource chosen as a recipe ingredient.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventTutorial_IngredientSelectedForRecipe : EmpireEvent
{
	public EventTutorial_IngredientSelectedForRecipe(Empire empire, StaticString resourceName) : base(empire)
	{
		ResourceName = resourceName;
	}

	public StaticString ResourceName { get; private set; }
}
