/*
 * Announces a faction switch. When the player's current faction differs from its initial one, it
 * reveals a new-population group whose animation waits until the description's first animation
 * item has finished.
 */
using System.Collections;

public class FactionSwitchedNotificationWindow : NotificationWindow
{

    public AgeTransform NewPopulationGroup;

    public AgeModifierSet NewPopulationGroupModifierSet;

    public AgePrimitiveLabel PopulationLabel;

    private NotificationFactionSwitched NotificationFactionSwitched
    {
        get;
        set;
    }
    private float itemDelay;

    #region Methods

    protected override IEnumerator Load()
    {
        yield return base.Load();
        AgeModifierSet modifierSet = this.NotificationDescription.AgeTransform.AgeFirstModifierSet;
        // The delay is the first description modifier's duration plus its own start delay; for
        // example, 0.5 and 0.2 give 0.7.
        itemDelay = modifierSet.ModifierItems[0].Duration + modifierSet.ModifierItems[0].StartDelay;
    }

    protected override void Refresh()
    {
        base.Refresh();
        this.NotificationFactionSwitched = this.GuiNotification as NotificationFactionSwitched;
        Gui.AssertNotNull(this.NotificationFactionSwitched);

        // The group is shown only when the current faction name differs from the initial faction
        // name.
        if (Gui.PlayerEmpire.Faction.Name != Gui.PlayerEmpire.InitialFactionName)
        {
            this.NewPopulationGroup.Visible = true;
            // Every item in the group's modifier set gets the delay computed in Load, so Load must
            // have run before this.
            for (int i = 0; i < this.NewPopulationGroupModifierSet.ModifierItems.Length; i++)
            {
                this.NewPopulationGroupModifierSet.ModifierItems[i].StartDelay = itemDelay;
            }
            this.PopulationLabel.Text = this.NotificationFactionSwitched.MajorGuiPopulation.GetFullTitle(true, true);
            this.PopulationLabel.AgeTransform.AgeTooltip.Target = this.NotificationFactionSwitched.MajorGuiPopulation;
        }
        else
        {
            this.NewPopulationGroup.Visible = false;
        }
    }

    #endregion
}
