/*
 * Presents a senator through its politics definition: title and image are keyed by the politics
 * name, while support and support status are read live from the senator.
 */
using Cyrotor;
using UnityEngine;

public class GuiSenator : GuiWrapper
{
    public GuiSenator(Senator senator) : base((string)senator.Name)
    {
        this.Senator = senator;
    }

    public Senator Senator { get; private set; }

    public PoliticsDefinition PoliticsDefinition
    {
        get
        {
            return this.Senator.Politics;
        }
    }

    public float Support
    {
        get
        {
            // Read from the senator's Support property on each access, so the value is never
            // cached.
            return this.Senator.GetPropertyValue(SimulationProperties.Senator.Support);
        }
    }

    public PoliticsSupportStatusDefinition SupportStatus
    {
        get
        {
            return this.Senator.CurrentPoliticsSupportStatusDefinition;
        }
    }

    public override string Title
    {
        get
        {
            return Gui.GetTitle(this.PoliticsDefinition.Name);
        }
    }

    public override Texture2D GetImage(StaticString size)
    {
        return Gui.GetTexture(this.Senator.Politics.Name, size);
    }
}
