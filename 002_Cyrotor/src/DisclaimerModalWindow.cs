/*
 * Shows a chain of disclaimers that must each be accepted, or a single informative message. Show
 * takes three arrays read at the same index, currentDisclaimerIndex. Accepting records the current
 * entry's key in the registry when there is one, then moves to the next entry or hides after the
 * last, while declining quits the application. ShowInformative swaps in the more-info and next
 * buttons instead. HandleInput returns true for every action, so right click or exit never closes
 * the window and no input reaches anything behind it.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using System.Diagnostics;
using UnityEngine;

public class DisclaimerModalWindow : GuiModalWindow, IInputHandler
{
    public AgePrimitiveLabel Title;
    public AgeControlScrollView ContentSW;
    public AgePrimitiveLabel Content;
    public AgeControlButton AcceptButton;
    public AgeControlButton DeclineButton;
    public AgeControlButton MoreInfoButton;
    public AgeControlButton NextButton;

    private string[] titles;
    private string[] contents;
    private StaticString[] disclaimerAcknowledgeds;
    private int currentDisclaimerIndex;

    public DisclaimerModalWindow()
    {
    }

    /// <summary>
    /// Titles, contents and keys are read at the same index, so contents and keys need at least as
    /// many entries as titles; the first entry is shown at once.
    /// </summary>
    public void Show(string[] titles, string[] contents, StaticString[] disclaimerAcknowledgeds)
    {
        this.titles = titles;
        this.contents = contents;
        this.disclaimerAcknowledgeds = disclaimerAcknowledgeds;
        this.currentDisclaimerIndex = 0;
        this.Title.Text = titles[this.currentDisclaimerIndex];
        this.Content.Text = contents[this.currentDisclaimerIndex];
        // Scrolls the content back to the top before the first disclaimer is shown.
        this.ContentSW.ResetUp();
        this.AcceptButton.AgeTransform.Visible = true;
        this.DeclineButton.AgeTransform.Visible = true;
        this.MoreInfoButton.AgeTransform.Visible = false;
        this.NextButton.AgeTransform.Visible = false;
        Gui.GuiService.ShowWindow(this, false);
    }

    /// <summary>
    /// Informative mode reuses the same labels but only offers more info and next; the disclaimer
    /// arrays and index are left untouched.
    /// </summary>
    public void ShowInformative(string title, string description)
    {
        this.Title.Text = title;
        this.Content.Text = description;
        this.AcceptButton.AgeTransform.Visible = false;
        this.DeclineButton.AgeTransform.Visible = false;
        this.MoreInfoButton.AgeTransform.Visible = true;
        this.NextButton.AgeTransform.Visible = true;
        Gui.GuiService.ShowWindow(this, false);
    }
    public override bool HandleInput(StaticString inputAction)
    {
        return true;
    }

    public void OnAcceptCB(GameObject obj)
    {
        // A null key means the entry is shown without recording anything. With three titles,
        // accepting at index 2 finds no next entry and hides the window.
        if (this.disclaimerAcknowledgeds[this.currentDisclaimerIndex] != null)
        {
            Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(this.disclaimerAcknowledgeds[this.currentDisclaimerIndex], true);
        }
        if (this.currentDisclaimerIndex + 1 < this.titles.Length)
        {
            this.currentDisclaimerIndex++;
            this.Title.Text = this.titles[this.currentDisclaimerIndex];
            this.Content.Text = this.contents[this.currentDisclaimerIndex];
        }
        else
        {
            Gui.GuiService.HideWindow(this, false);
        }
    }

    private void OnDeclineCB(GameObject obj)
    {
        // Declining any one disclaimer ends the application rather than just closing the window.
        Cyrotor.Unity.Framework.Application.Quit();
    }

    private void OnMoreInfoCB(GameObject obj)
    {
        // Opens the information page through the operating system's default handler.
        Process.Start("http://www.community.example/endless-space-2");
    }

    private void OnNextCB(GameObject obj)
    {
        // Next only hides the window; nothing is recorded.
        Gui.GuiService.HideWindow(this, false);
    }
}
