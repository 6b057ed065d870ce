/*
 * Shows the technology just researched beside the next one queued. It sets an image, title,
 * description and unlock slots for each. When the queue is empty it falls back to suggested
 * technologies or an empty-state group. OnBeginShow sets DepartmentOfScience, which subscribes to
 * queue changes, then refreshes immediately. Any queue change marks the window dirty so the
 * next-technology section rebuilds. The completed description types in, and buttons open the
 * technology screen or the card deck.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public class TechnologyUnlockedNotificationWindow : NotificationWindow
{
    public AgeTransform TechnologyScreenButton;

    public AgeTransform DeckPanelButton;

    public AgeTooltip CompletedTooltip;

    public AgePrimitiveImage CompletedImage;

    public AgePrimitiveLabel CompletedTitle;

    public AgeControlScrollView CompletedDescriptionSW;

    public AgePrimitiveLabel CompletedDescription;

    public AgeTransform CompletedUnlocksTable;

    public PanelFeatureHeaderEmbedded[] CompletedUnlocks;

    public AgeTransform NextTechnologyGroup;

    public AgeTooltip NextTooltip;

    public AgePrimitiveImage NextImage;

    public AgePrimitiveLabel NextTitle;

    public AgeTransform NextUnlocksTable;

    public PanelFeatureHeaderEmbedded[] NextUnlocks;

    public AgeTransform EmptyNextTechnologyGroup;

    public SuggestedTechnologiesPanel SuggestedTechnologiesPanel;

    #region Constants and Readonly

    /// <summary>
    /// Start delay for the next typewriter that ConfigureModifier sets up. It grows by increment on
    /// each call and is not reset in this class.
    /// </summary>
    private float delay;
    private float increment = 0.2f;

    #endregion

    #region Properties

    public DepartmentOfScience DepartmentOfScience
    {
        get
        {
            return this.privateDepartmentOfScience;
        }

        private set
        {
            // The handler moves from the old department to the new one, and the suggestion panel
            // gets the same department.
            if (this.privateDepartmentOfScience != null)
            {
                this.privateDepartmentOfScience.ResearchQueueChanged -= this.DepartmentOfScience_ResearchQueueChanged;
            }

            this.privateDepartmentOfScience = value;
            this.SuggestedTechnologiesPanel.DepartmentOfScience = value;

            if (this.privateDepartmentOfScience != null)
            {
                this.privateDepartmentOfScience.ResearchQueueChanged += this.DepartmentOfScience_ResearchQueueChanged;
            }
        }
    }

    private NotificationTechnologyUnlocked NotificationTechnologyUnlocked { get; set; }
    #endregion

    #region Fields

    private DepartmentOfScience privateDepartmentOfScience;

    #endregion

    #region Methods

    protected override IEnumerator Load()
    {
        yield return base.Load();

        this.SuggestedTechnologiesPanel.Load();
    }

    protected override void Unload()
    {
        this.SuggestedTechnologiesPanel.Unload();

        for (int index = 0; index < this.CompletedUnlocks.Length; index++)
        {
            this.CompletedUnlocks[index].Unbind();
            this.CompletedUnlocks[index].AgeTransform.AgeTooltip.ReleaseData();
        }

        for (int index = 0; index < this.NextUnlocks.Length; index++)
        {
            this.NextUnlocks[index].Unbind();
            this.NextUnlocks[index].AgeTransform.AgeTooltip.ReleaseData();
        }

        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.DepartmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
        // Runs before the typewriter check, because Refresh sets the description text and, on
        // first show, configures the typewriter.
        this.RefreshNow();

        AgeModifierTypewriter typewriter = this.CompletedDescription.GetComponent<AgeModifierTypewriter>();

        // A typewriter that already finished on an earlier show is not replayed.
        if (this.FirstShow || !typewriter.Completed)
        {
            typewriter.StartAnimation();
        }
    }

    protected override void OnEndHide()
    {
        this.SuggestedTechnologiesPanel.Hide(true);

        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.NotificationTechnologyUnlocked = this.GuiNotification as NotificationTechnologyUnlocked;
        Gui.AssertNotNull(this.NotificationTechnologyUnlocked);

        // The completed technology fills the Completed widgets.
        this.RefreshTechnologyImageAndTitle(this.NotificationTechnologyUnlocked.TechnologyUnlockedName, this.CompletedTooltip, this.CompletedImage, this.CompletedTitle, this.CompletedUnlocksTable, this.CompletedUnlocks);

        GuiTechnology2 guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(this.NotificationTechnologyUnlocked.TechnologyUnlockedName);
        this.CompletedDescription.Text = guiTechnology.Description;
        // The scroll view is reset whenever the description text is replaced.
        this.CompletedDescriptionSW.ResetUp();

        // Configure typewriter
        if (this.FirstShow)
        {
            // Configured only on first show. Later refreshes keep the existing timing.
            this.ConfigureModifier(this.CompletedDescription);
        }

        DepartmentOfScience departmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
        // The next technology is the head of the research queue (Peek). An empty queue hides the
        // Next group and unbinds its slots.
        if (departmentOfScience.ResearchQueue.Length > 0)
        {
            this.NextTechnologyGroup.Visible = true;
            this.EmptyNextTechnologyGroup.Visible = false;
            this.SuggestedTechnologiesPanel.Hide(true);
            this.RefreshTechnologyImageAndTitle(departmentOfScience.ResearchQueue.Peek().ConstructibleElement.Name, this.NextTooltip, this.NextImage, this.NextTitle, this.NextUnlocksTable, this.NextUnlocks);
        }
        else
        {
            this.NextTechnologyGroup.Visible = false;
            for (int index = 0; index < this.NextUnlocks.Length; index++)
            {
                this.NextUnlocks[index].Unbind();
                this.NextUnlocks[index].AgeTransform.AgeTooltip.ReleaseData();
            }

            this.SuggestedTechnologiesPanel.FirstShow = this.FirstShow;
            this.SuggestedTechnologiesPanel.Show(true);
            this.SuggestedTechnologiesPanel.RefreshNow();
            // With no visible suggestions, the empty-state group shows instead of the panel.
            if (this.SuggestedTechnologiesPanel.SuggestedTechnologiesTable.GetVisibleChildrenCount() == 0)
            {
                this.SuggestedTechnologiesPanel.Hide(true);
                this.EmptyNextTechnologyGroup.Visible = true;
            }
            else
            {
                this.EmptyNextTechnologyGroup.Visible = false;
            }
        }

        // The deck button appears when any unlock of this technology is in the battle-play card
        // category.
        bool playCardsUnlocked = false;
        for (int index = 0; index < guiTechnology.TechnologyUnlocks.Count; index++)
        {
            if (guiTechnology.TechnologyUnlocks[index].Category == GuiBattlePlayCard.CategoryBattlePlay)
            {
                playCardsUnlocked = true;
                break;
            }
        }

        this.DeckPanelButton.Visible = playCardsUnlocked;
        // The technology screen button sits at 33% from the left when the deck button shares the
        // row, and at 50% when it is alone.
        this.TechnologyScreenButton.PercentLeft = this.DeckPanelButton.Visible ? 33f : 50;
    }

    private void RefreshTechnologyImageAndTitle(string technologyName, AgeTooltip tooltip, AgePrimitiveImage imagePrimitive, AgePrimitiveLabel titlePrimitive, AgeTransform unlocksTable, PanelFeatureHeaderEmbedded[] unlockItems)
    {
        // An empty name returns before any widget is touched, so the previous image, title and
        // slots stay as they were.
        if (string.IsNullOrEmpty(technologyName))
        {
            return;
        }

        GuiTechnology2 guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(technologyName);
        imagePrimitive.Image = guiTechnology.GetImage(Gui.ImageSize.Small);
        Gui.ForceRealTextureSize(imagePrimitive);
        titlePrimitive.Text = guiTechnology.Title;
        if (tooltip != null)
        {
            tooltip.Class = string.Empty;
            tooltip.Content = guiTechnology.Description;
        }

        // Unlocks
        List<GuiUnlock> unlocks = guiTechnology.TechnologyUnlocks;
        // Unlocks fill slots in order, without prerequisite filtering. Unfilled slots are hidden,
        // unbound and their tooltips released. Unlocks beyond the slot count are not shown.
        for (int index = 0; index < unlockItems.Length; index++)
        {
            AgeTooltip unlockTooltip = unlockItems[index].AgeTransform.AgeTooltip;
            if (unlocks != null && index < unlocks.Count)
            {
                unlockItems[index].AgeTransform.Visible = true;
                unlockItems[index].Bind(unlocks[index].Name, unlocks[index], Gui.PlayerEmpire);

                unlockTooltip.Class = unlocks[index].TooltipClass;
                unlockTooltip.Content = unlocks[index].Name;
                unlockTooltip.Target = unlocks[index];
                unlockTooltip.Context = Gui.PlayerEmpire;
            }
            else
            {
                unlockItems[index].AgeTransform.Visible = false;
                unlockItems[index].Unbind();
                unlockTooltip.ReleaseData();
            }
        }

        // Strict visibility is on only while arranging, so the hidden slots are laid out under it.
        unlocksTable.StrictVisibility = true;
        unlocksTable.ArrangeChildren();
        unlocksTable.StrictVisibility = false;
    }

    private void ConfigureModifier(AgePrimitiveLabel label)
    {
        AgeModifierTypewriter modifier = label.GetComponent<AgeModifierTypewriter>();

        // The label's current text is used, so this must run after the text is assigned in
        // Refresh.
        modifier.SetupModifier(label.Text, 0, 50f);
        modifier.StartDelay = this.delay;
        // Example: the first configured label starts at 0 s, the next at 0.2 s, then 0.4 s.
        this.delay += this.increment;
    }

    private void OnTechnologyCompletedCb()
    {
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification);

        TechnologyScreen technologyScreen = Gui.GuiService.GetWindow<TechnologyScreen>(true);
        // GetWindow with true returns the screen so it can be focused on the completed technology
        // before it is shown.
        technologyScreen.FocusTechnology(Gui.GuiWrapperProviderService.GetGuiTechnology2(this.NotificationTechnologyUnlocked.TechnologyUnlockedName));
        Gui.GuiService.ShowWindow(technologyScreen);
    }

    private void OnTechnologyNextCb()
    {
        DepartmentOfScience researchServer = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
        // Does nothing when the queue is empty, since there is no next technology to focus.
        if (researchServer.ResearchQueue.Length > 0)
        {
            Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification);

            TechnologyScreen technologyScreen = Gui.GuiService.GetWindow<TechnologyScreen>(true);
            this.NextTechnologyGroup.Visible = true;
            this.EmptyNextTechnologyGroup.Visible = false;
            technologyScreen.FocusTechnology(Gui.GuiWrapperProviderService.GetGuiTechnology2(researchServer.ResearchQueue.Peek().ConstructibleElement.Name));
            Gui.GuiService.ShowWindow(technologyScreen);
        }
    }

    private void OnTechnologyScreenCb()
    {
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification);
        Gui.GuiService.ShowWindow<TechnologyScreen>();
    }

    private void OnOpenDeckPanelCb(GameObject obj = null)
    {
        // Opens the deck modal without toggling the notification, unlike the technology screen
        // callbacks.
        Gui.GuiService.ShowWindow<PlayCardDeckModalWindow>();
    }

    private void DepartmentOfScience_ResearchQueueChanged(object sender, ConstructionChangeEventArgs e)
    {
        // Only marks the window dirty. The next-technology section is rebuilt on the following
        // Refresh.
        this.Dirty = true;
    }

    #endregion
}
