/*
 * Wraps a hero property, such as an affinity or a class, for tooltips; the caller chooses the
 * category. Description is the localized base text followed by AdditionalDescription. AffectedBy
 * forwards the GUI element's text when that element provides it.
 */
using UnityEngine;
using Cyrotor;

public class GuiHeroProperty : GuiWrapper, IHeroClassAffectingOddsProvider
{
    public const string CategoryHeroAffinity = "CategoryHeroAffinity";

    public const string CategoryHeroClass = "CategoryHeroClass";

    public const string CategoryHeroPolitics = "CategoryHeroPolitics";

    private string propertyCategory;

    public GuiHeroProperty(StaticString propertyName, StaticString propertyCategory) : base(propertyName)
    {
        this.propertyCategory = propertyCategory;
        // Starts empty, so Description is just the localized base text until a caller sets an
        // addition.
        this.AdditionalDescription = string.Empty;
    }

    public override string Category
    {
        get { return this.propertyCategory; }
    }

    public override string Description
    {
        get { return Gui.Localize(base.Description) + this.AdditionalDescription; }
    }

    public override string TooltipClass
    {
        get { return "HeroProperty"; }
    }

    public string AdditionalDescription { get; set; }

    public string AffectedBy
    {
        get 
        {
            // Returns an empty string when the GUI element does not implement
            // IHeroClassAffectingOddsProvider.
            if (base.guiElement is IHeroClassAffectingOddsProvider)
            {
                return Gui.Localize((base.guiElement as IHeroClassAffectingOddsProvider).AffectedBy);
            }
            return string.Empty;
        }
    }
}
