/*
 * Presents a recipe improvement with the recipe category and default class, a title keyed by
 * colony level, and a star-system improvement tooltip class.
 */
using Cyrotor;

public class GuiRecipeImprovement : GuiImprovement
{
    public GuiRecipeImprovement(RecipeImprovement improvement) : base(improvement, improvement.RecipeName)
    {
        this.RecipeImprovement = improvement;
    }

    public RecipeImprovement RecipeImprovement { get; private set; }

    public override StaticString DefaultClass
    {
        get
        {
            return Recipe.ReadOnlyDefaultClass;
        }
    }

    public override string Category
    {
        get
        {
            return (string)Recipe.ReadOnlyCategory;
        }
    }

    public override string Title
    {
        get
        {
            // The key is "ColonyLevel" plus Level + 1, so an improvement at Level 0 gives
            // "ColonyLevel1".
            return Gui.GetTitle((StaticString)string.Concat(new object[]
            {
                "ColonyLevel",
                this.RecipeImprovement.Level + 1
            }));
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "StarSystemImprovement";
        }
    }
}
