/*
 * Shows the newly unlocked technology stage. It sets the stage's title, its description tooltip
 * and its unlocks, filtered to those available to the player empire. It also shows the deed that
 * goes with the stage, if there is one. All work happens in Refresh, which fills a fixed array of
 * unlock slots from a reused filtered list. Unload unbinds every slot, and OnEndHide releases the
 * deed tooltip.
 */
#region

using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

#endregion

public class TechnologyStageUnlockedNotificationWindow : NotificationWindow
{
    public AgeTooltip StageTooltip;

    public AgePrimitiveLabel StageTitle;

    public PanelFeatureHeaderEmbedded[] StageUnlocks;

    public AgeTransform DeedGroup;

    public AgePrimitiveImage DeedImage;

    public AgeTooltip DeedTooltip;

    public AgePrimitiveLabel DeedName;

    #region Constants and Readonly

    /// <summary>
    /// Reused and cleared on each refresh, so building the filter allocates no new list.
    /// </summary>
    private readonly List<GuiUnlock> filteredGuiUnlocks = new List<GuiUnlock>();

    #endregion

    #region Properties

    private NotificationTechnologyStageUnlocked NotificationTechnologyStageUnlocked { get; set; }

    #endregion

    #region Methods

    protected override void Unload()
    {
        for (int index = 0; index < this.StageUnlocks.Length; index++)
        {
            this.StageUnlocks[index].Unbind();
            this.StageUnlocks[index].AgeTransform.AgeTooltip.ReleaseData();
        }

        base.Unload();
    }

    protected override void OnEndHide()
    {
        this.DeedTooltip.ReleaseData();

        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.NotificationTechnologyStageUnlocked = this.GuiNotification as NotificationTechnologyStageUnlocked;
        Gui.AssertNotNull(this.NotificationTechnologyStageUnlocked);

        // With an empty stage name, Refresh leaves every widget as the last refresh left it.
        if (!string.IsNullOrEmpty(this.NotificationTechnologyStageUnlocked.TechnologyStageUnlockedName))
        {
            GuiTechnologyStage guiTechnologyStage = Gui.GuiWrapperProviderService.GetGuiTechnologyStage(this.NotificationTechnologyStageUnlocked.TechnologyStageUnlockedName);

            this.StageTitle.Text = guiTechnologyStage.GetFullTitle(this.StageTitle);
            if (this.StageTooltip != null)
            {
                // The class is cleared, so the tooltip shows only the description text.
                this.StageTooltip.Class = string.Empty;
                this.StageTooltip.Content = guiTechnologyStage.Description;
            }

            // Keep only the unlocks whose prerequisites the player empire meets
            this.filteredGuiUnlocks.Clear();
            for (int index = 0; index < guiTechnologyStage.TechnologyUnlocks.Count; index++)
            {
                GuiUnlock guiUnlock = guiTechnologyStage.TechnologyUnlocks[index];
                if (guiUnlock == null)
                {
                    continue;
                }

                IPrerequisiteProvider prerequisiteProvider = guiUnlock.Unlock as IPrerequisiteProvider;
                // Only unlocks that are prerequisite providers are tested, with the
                // UnlockAvailability flag. With no player empire, nothing is filtered out.
                if (prerequisiteProvider != null && Gui.PlayerEmpire != null && !Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(Gui.PlayerEmpire.SimulationObject, prerequisiteProvider, ConstructionFlags.UnlockAvailability))
                {
                    continue;
                }

                this.filteredGuiUnlocks.Add(guiUnlock);
            }

            // Example: 5 slots and 3 kept unlocks bind slots 0 to 2 and hide slots 3 and 4. Kept
            // unlocks beyond the slot count are not shown.
            for (int index = 0; index < StageUnlocks.Length; index++)
            {
                AgeTooltip tooltip = this.StageUnlocks[index].AgeTransform.AgeTooltip;
                if (index < this.filteredGuiUnlocks.Count)
                {
                    GuiUnlock guiUnlock = this.filteredGuiUnlocks[index];
                    this.StageUnlocks[index].AgeTransform.Visible = true;
                    this.StageUnlocks[index].Bind(guiUnlock.Name, guiUnlock, Gui.PlayerEmpire);

                    tooltip.Class = guiUnlock.TooltipClass;
                    tooltip.Content = guiUnlock.Name;
                    tooltip.Target = guiUnlock;
                    tooltip.Context = Gui.PlayerEmpire;
                }
                else
                {
                    this.StageUnlocks[index].AgeTransform.Visible = false;
                    this.StageUnlocks[index].Unbind();
                    // Hidden slots also drop their binding and tooltip data, so nothing from an
                    // earlier stage lingers.
                    tooltip.ReleaseData();
                }
            }

            // The deed group is shown only when the stage has a deed for the player empire.
            Quest deed = guiTechnologyStage.GetDeed(Gui.PlayerEmpire);
            if (deed != null)
            {
                this.DeedGroup.Visible = true;
                GuiDeed guiDeed = new GuiDeed(deed, guiTechnologyStage);
                this.DeedImage.Image = guiDeed.GetImage(Gui.ImageSize.Medium);
                this.DeedTooltip.Class = guiDeed.TooltipClass;
                this.DeedTooltip.Content = guiDeed.Name;
                this.DeedTooltip.Target = guiDeed;
                this.DeedTooltip.Context = Gui.PlayerEmpire;

                this.DeedName.Text = guiDeed.Title;
            }
            else
            {
                this.DeedGroup.Visible = false;
            }
        }
    }

    private void OnTechnologyScreenCb()
    {
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification);
        Gui.GuiService.ShowWindow<TechnologyScreen>();
    }

    #endregion
}
