/// <summary>
/// Result of validating a recipe; Valid is zero, and the other values name a failure.
/// </summary>
public enum RecipeValidityState : int
{
	Valid,
	AlreadyExists,
	DuplicateIngredients,
	WrongNumberOfIngredients,
	IncompleteIngredients,
	RecipeSlotTaken,
	NoIngredientSlots,
	InvalidIngredients
}
