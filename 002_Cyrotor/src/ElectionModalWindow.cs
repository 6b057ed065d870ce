/*
 * Hosts the interactive election screen, where one panel is shown at a time under a row of step
 * toggles. ShowElectionPanel sets Step and shows the panel of the requested type while hiding the
 * others. Step's setter keeps the toggles, the next button text and the skip button in line with
 * the step. OnBeginShow resets the step, subscribes to the inspected empire's election-complete
 * event through the DepartmentOfDomesticAffairs property, and starts the election music; on
 * completion the final panel is shown at the last step. Skipping asks for confirmation, raises
 * OnClose, switches an interactive election to headless and hides, while OnEndHide stops the
 * music, hides every panel and drops the subscription.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using System;
using System.Collections;
using UnityEngine;

public class ElectionModalWindow : GuiModalWindow, IInputHandler
{
    public delegate void ElectionGuiReadyHandler(params object[] args);

    public delegate void CloseEventHandler();

    public event ElectionModalWindow.CloseEventHandler OnClose;

    public AgePrimitiveLabel GovernmentTitle;
    public AgeControlToggle[] StepToggles;
    public ElectionPanel[] ElectionPanels;
    public AgeControlButton NextStepButton;
    public AgeControlButton SkipElectionButton;

    /// <summary>
    /// -1 means no step is selected, so no toggle is on; OnBeginShow sets it back to this value.
    /// </summary>
    private int privateStep = -1;

    /// <summary>
    /// Static, so shared by every instance; the stop event is sent only when a start has been
    /// recorded.
    /// </summary>
    public static bool ElectionMusicPlaying = false;

    private DepartmentOfDomesticAffairs privateDepartmentOfDomesticAffairs;

    public int Step
    {
        get
        {
            return this.privateStep;
        }
        private set
        {
            // Only a real change updates the controls. The last step, StepToggles.Length - 1,
            // shows the finish text and hides skip; with 3 toggles, steps 0 and 1 show next and
            // step 2 shows finish.
            if (privateStep != value)
            {
                this.privateStep = value;
                this.RefreshStepToggles();
                AgePrimitiveLabel componentInChildren = NextStepButton.GetComponentInChildren<AgePrimitiveLabel>();
                if (Step < StepToggles.Length - 1)
                {
                    componentInChildren.Text = "%ElectionNextStepTitle";
                    this.SkipElectionButton.AgeTransform.Visible = true;
                    this.NextStepButton.AgeTransform.AgeTooltip.Content = "%ElectionNextStepDescription";
                }
                else
                {
                    componentInChildren.Text = "%ElectionFinishTitle";
                    this.SkipElectionButton.AgeTransform.Visible = false;
                    this.NextStepButton.AgeTransform.AgeTooltip.Content = "%ElectionFinishDescription";
                }
                this.NextStepButton.GetComponent<GuiButtonAligner>().Align();
                // Hover and focus are cleared and the button's interaction is reset, then hover is
                // cleared again if the reset put it back on this button.
                AgeManager.Instance.OverrolledTransform = null;
                AgeManager.Instance.FocusedControl = null;
                this.NextStepButton.OnResetInteraction();
                if (AgeManager.Instance.OverrolledTransform == this.NextStepButton.AgeTransform)
                {
                    AgeManager.Instance.OverrolledTransform = null;
                }
            }
        }
    }

    public Empire InspectedEmpire { get; private set; }

    public DepartmentOfDomesticAffairs DepartmentOfDomesticAffairs
    {
        get
        {
            return this.privateDepartmentOfDomesticAffairs;
        }
        set
        {
            // The setter moves the OnElectionComplete subscription from the old department to the
            // new one, so setting null in OnEndHide unsubscribes.
            if (this.privateDepartmentOfDomesticAffairs != null)
            {
                this.privateDepartmentOfDomesticAffairs.OnElectionComplete -= new EventHandler<ElectionCompletedEventArgs>(this.DepartmentOfDomesticAffairs_OnElectionComplete);
            }
            this.privateDepartmentOfDomesticAffairs = value;
            if (this.privateDepartmentOfDomesticAffairs != null)
            {
                this.privateDepartmentOfDomesticAffairs.OnElectionComplete += new EventHandler<ElectionCompletedEventArgs>(this.DepartmentOfDomesticAffairs_OnElectionComplete);
            }
        }
    }

    public void ShowElectionPanel(Type electionPanelType, int step, ElectionModalWindow.ElectionGuiReadyHandler onGuiReady, params object[] args)
    {
        // Does nothing until OnPlayerEmpireChanged has set an inspected empire.
        if (this.InspectedEmpire == null)
        {
            return;
        }
        this.Step = step;
        // Panels are matched by exact runtime type. A matching panel is shown and becomes the next
        // button's activation target, and any other panel that is shown or showing is hidden.
        for (int i = 0; i < this.ElectionPanels.Length; i++)
        {
            if (this.ElectionPanels[i].GetType() == electionPanelType)
            {
                this.ElectionPanels[i].Show(onGuiReady, args);
                this.NextStepButton.OnActivateObject = this.ElectionPanels[i].gameObject;
            }
            else if (this.ElectionPanels[i].Shown || this.ElectionPanels[i].Showing)
            {
                this.ElectionPanels[i].Hide();
            }
        }
    }

    public override bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
        {
            // Before the last step, exit asks to skip the election; at the last step it sends
            // OnNextStepCb to the panel whose array index equals Step.
            if (Step < StepToggles.Length - 1)
            {
                Gui.GuiService.ShowMessage("%SkipInteractiveElectionTitle", MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.MessageBox_Validation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
            }
            else
            {
                this.ElectionPanels[Step].SendMessage("OnNextStepCb", base.gameObject);
            }
            return true;
        }
        return false;
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();
        for (int i = 0; i < this.ElectionPanels.Length; i++)
        {
            this.ElectionPanels[i].Load();
        }
    }

    protected override void Unload()
    {
        base.Unload();
        for (int i = 0; i < this.ElectionPanels.Length; i++)
        {
            this.ElectionPanels[i].Unload();
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Resetting to -1 also makes sure the next ShowElectionPanel call changes the value, so
        // the setter refreshes the controls.
        this.Step = -1;
        for (int i = 0; i < this.ElectionPanels.Length; i++)
        {
            if (this.ElectionPanels[i].Shown || this.ElectionPanels[i].Showing)
            {
                this.ElectionPanels[i].Hide(instant);
            }
        }
        // Reads the inspected empire without a null check, so it must have been set before the
        // window is shown; assigning the property subscribes to the election-complete event.
        this.DepartmentOfDomesticAffairs = this.InspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>();
        IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
        audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.ElectionStart);
        ElectionModalWindow.ElectionMusicPlaying = true;
        // The government title and its tooltip appear only when a GUI wrapper exists for the
        // senate's government; otherwise the title is hidden.
        GuiGovernment guiGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(this.DepartmentOfDomesticAffairs.Senate.Government.Definition.Name);
        if (guiGovernment != null)
        {
            this.GovernmentTitle.Visible = true;
            this.GovernmentTitle.Text = guiGovernment.Title;
            AgeTooltip ageTooltip = this.GovernmentTitle.AgeTransform.AgeTooltip;
            if (ageTooltip != null)
            {
                ageTooltip.Content = guiGovernment.Name;
                ageTooltip.Class = guiGovernment.TooltipClass;
                ageTooltip.Target = guiGovernment;
                ageTooltip.Context = Gui.PlayerEmpire;
                return;
            }
        }
        else
        {
            this.GovernmentTitle.Visible = false;
        }
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        // The music is stopped only if this screen or another instance recorded it as playing.
        if (ElectionModalWindow.ElectionMusicPlaying)
        {
            IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
            audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.ElectionStop);
            ElectionModalWindow.ElectionMusicPlaying = false;
        }
        for (int i = 0; i < this.ElectionPanels.Length; i++)
        {
            this.ElectionPanels[i].Hide(true);
        }
        this.DepartmentOfDomesticAffairs = null;
        // Points the next button back at this window's own object rather than at a panel.
        this.NextStepButton.OnActivateObject = base.gameObject;
    }

    private void RefreshStepToggles()
    {
        for (int i = 0; i < this.StepToggles.Length; i++)
        {
            this.StepToggles[i].State = (i == this.Step);
        }
    }

    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        // InspectedEmpire is updated even when hidden; if the window is visible it is hidden
        // instantly.
        if (this.InspectedEmpire != playerEmpire)
        {
            this.InspectedEmpire = playerEmpire;
            if (base.Visible)
            {
                Gui.GuiService.HideWindow(this, true);
                return;
            }
        }
    }

    private void OnNextStepCb(GameObject obj = null)
    {
        // Steps below 2 are ignored; from step 2 on the window hides instantly.
        if (this.Step < 2)
        {
            return;
        }
        Gui.GuiService.HideWindow(this, true);
    }

    private void DepartmentOfDomesticAffairs_OnElectionComplete(object sender, ElectionCompletedEventArgs e)
    {
        // Completion jumps to the last step with the final panel, passing the senate result as the
        // single argument and no ready handler.
        this.ShowElectionPanel(typeof(ElectionFinalPanel), this.StepToggles.Length - 1, null, new object[]
        {
            e.SenateElectionResult
        });
    }

    private void DummyGuiReadyHandler(params object[] args)
    {
        Gui.Log("DummyGuiReadyHandler");
    }

    private void OnCloseScreenCb(GameObject o = null)
    {
        Gui.GuiService.ShowMessage("%SkipInteractiveElectionTitle", MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.MessageBox_Validation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
    }

    private void MessageBox_Validation(object sender, MessageBoxResultEventArgs e)
    {
        // On Ok, OnClose is raised first, then the player empire's interactive election is
        // switched to headless, then the window hides.
        if (e.Result == MessageBoxResult.Ok)
        {
            if (this.OnClose != null)
            {
                this.OnClose();
            }
            Election election = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().Election;
            if (election != null && election.Mode == Election.ElectionMode.Interactive)
            {
                election.ChangeMode(Election.ElectionMode.Headless);
            }
            Gui.GuiService.HideWindow(this, false);
        }
    }
}
