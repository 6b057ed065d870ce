/*
 * Warns that the research queue is empty and offers suggested technologies. The notification
 * dismisses itself once the queue gains an entry: at show time through ResearchQueue.Length, and
 * later through the ResearchQueueChanged event. The DepartmentOfScience setter keeps the event
 * subscription and the suggestion panel in step with the current department. OnEndHide and
 * OnGameReleasing clear it to null, which detaches the handler.
 */
#region

using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

#endregion

public class TechnologyNeededNotificationWindow : SimpleDescriptionNotificationWindow
{
    public SuggestedTechnologiesPanel SuggestedTechnologiesPanel;

    #region Fields

    private DepartmentOfScience privateDepartmentOfScience;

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
            // The handler moves from the old department to the new one, so at most one department
            // notifies this window.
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

        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.DepartmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();

        // The queue already holds research, so the warning no longer applies and is dismissed
        // without building the panel.
        if (this.DepartmentOfScience.ResearchQueue.Length != 0)
        {
            Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification, false);
        }
        else
        {
            this.SuggestedTechnologiesPanel.FirstShow = this.FirstShow;
            this.SuggestedTechnologiesPanel.Show(true);
            this.SuggestedTechnologiesPanel.RefreshNow();
            // With no visible suggestions the panel is hidden and the plain description text takes
            // its place. Otherwise the description is hidden.
            if (this.SuggestedTechnologiesPanel.SuggestedTechnologiesTable.GetVisibleChildrenCount() == 0)
            {
                this.SuggestedTechnologiesPanel.Hide(true);
                this.DescriptionGroup.Visible = true;
            }
            else
            {
                this.DescriptionGroup.Visible = false;
            }
        }
    }

    protected override void OnEndHide()
    {
        this.SuggestedTechnologiesPanel.Hide(true);
        this.DepartmentOfScience = null;

        base.OnEndHide();
    }

    protected override void OnGameReleasing()
    {
        this.DepartmentOfScience = null;

        base.OnGameReleasing();
    }

    private void OnTechnologyScreenCb()
    {
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification);
        Gui.GuiService.ShowWindow<TechnologyScreen>();
    }

    private void DepartmentOfScience_ResearchQueueChanged(object sender, ConstructionChangeEventArgs e)
    {
        // This handler checks PendingConstructions.Count, while the show-time check uses
        // ResearchQueue.Length.
        if (this.DepartmentOfScience.ResearchQueue.PendingConstructions.Count > 0)
        {
            Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification, false);
        }
    }

    #endregion
}
