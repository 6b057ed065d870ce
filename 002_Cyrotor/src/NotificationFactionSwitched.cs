/*
 * Announces a faction switch to the player, using a gui element and a population that depend on
 * the player's faction. The GuiElement override replaces the base element with one whose name adds
 * an underscore and the faction's affinity mapping name. Title, description, icon and image all
 * read from that element. Bind computes the player's major population wrapper. The property getter
 * also computes it whenever it is null, because it is not serialized.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationFactionSwitched : GuiNotification
{
    /// <summary>
    /// Not serialized; the property rebuilds it on demand, for example after loading.
    /// </summary>
    private GuiPopulation majorGuiPopulation;

    /// <summary>
    /// Faction-specific element, built once from the base guiElement name.
    /// </summary>
    private ExtendedGuiElement specialGuiElement;

    public NotificationFactionSwitched()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<FactionSwitchedNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public override ExtendedGuiElement GuiElement
    {
        get
        {
            // Cached on first access and never reset, so it keeps the faction it was built for;
            // for example base name "N" and mapping name "M" give "N_M".
            if (this.specialGuiElement == null)
            {
                this.specialGuiElement = Gui.GetExtendedGuiElement(this.guiElement.Name + "_" + Gui.PlayerEmpire.Faction.AffinityMapping.Name);
            }
            return this.specialGuiElement;
        }
    }

    public GuiPopulation MajorGuiPopulation
    {
        get
        {
            if (this.majorGuiPopulation == null)
            {
                this.majorGuiPopulation = this.GetMajorGuiPopulation();
            }
            return this.majorGuiPopulation;
        }
        private set
        {
            this.majorGuiPopulation = value;
        }
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventFactionSwitched eventFactionSwitched = gameEvent as EventFactionSwitched;
        if (eventFactionSwitched == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }

        // Built from the player's current populations rather than from any event data.
        this.MajorGuiPopulation = this.GetMajorGuiPopulation();
        return true;
    }

    public override string GetTitle()
    {
        return Gui.GetTitle(this.GuiElement.Name);
    }

    public override string GetDescription()
    {
        return Gui.GetDescription(this.GuiElement.Name);
    }

    public override Texture2D GetIcon(StaticString imageSize)
    {
        return Gui.GetTexture(this.GuiElement, imageSize);
    }

    public override Texture2D GetImage()
    {
        return Gui.GetTexture(this.GuiElement, Gui.ImageSize.Large);
    }

    private GuiPopulation GetMajorGuiPopulation()
    {
        DepartmentOfTheInterior departmentOfTheInterior = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
        // Returns the first major population in the dictionary's enumeration order, or null if
        // none is marked major.
        foreach (System.Collections.Generic.KeyValuePair<StaticString, Population> affinityPopulation in departmentOfTheInterior.PopulationsByAffinity)
        {
            // Every value has to be a PopulationEmpire, because the next line reads
            // IsMajorPopulation from the cast result without a null check.
            PopulationEmpire populationEmpire = affinityPopulation.Value as PopulationEmpire;
            if (populationEmpire.IsMajorPopulation)
            {
                return new GuiPopulation(populationEmpire, populationEmpire, Gui.PlayerEmpire);
            }
        }
        return null;
    }

}
