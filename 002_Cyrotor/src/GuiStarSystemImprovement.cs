/*
 * Wraps a star system improvement for the GUI. Ignored context tags and destructibility are read
 * from the improvement, and the category is the definition type's read-only category.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiStarSystemImprovement : GuiImprovement
{
    public GuiStarSystemImprovement(StarSystemImprovement improvement)
        : base(improvement, improvement.StarSystemImprovementDefinition.Name)
    {
        StarSystemImprovement = improvement;
    }

    public StarSystemImprovement StarSystemImprovement { get; private set; }

    public override Tags IgnoreContextTags
    {
        get
        {
            return StarSystemImprovement.StarSystemImprovementDefinition.IgnoreContextTags;
        }
    }

    public override string Category
    {
        get
        {
            // The category is a static value on StarSystemImprovementDefinition, so it is the same
            // for every improvement.
            return StarSystemImprovementDefinition.ReadOnlyCategory;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "StarSystemImprovement";
        }
    }

    public override bool IsDestructible
    {
        get
        {
            // Asked on each read, so a change in destructibility shows without rebuilding the
            // wrapper.
            return StarSystemImprovement.IsDestructible();
        }
    }
}
