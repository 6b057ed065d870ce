/*
 * Shows an error message with its call stack and lets the player continue, quit, or copy a report
 * to the clipboard. The Message and StackTrace setters store each string and push it into its
 * label. The copy builds a report of message, stack trace and application version separated by
 * 80-dash lines, converts its line breaks to CR LF, and copies it through a Unity TextEditor that
 * is created once and reused.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Text;
using UnityEngine;

public class ErrorModalWindow : GuiModalWindow
{
    public AgePrimitiveLabel ErrorMessage;
    public AgeControlScrollView CallStackSW;
    public AgePrimitiveLabel CallStack;
    public AgeControlButton ContinueButton;
    public AgeControlButton ExitButton;

    private string stackTrace;

    private string message;

    private TextEditor textEditor;

    public ErrorModalWindow()
    {
    }

    /// <summary>
    /// The setter both stores the text and shows it in the label; the getter returns the stored
    /// string.
    /// </summary>
    public string Message
    {
        get
        {
            return this.message;
        }
        set
        {
            this.message = value;
            this.ErrorMessage.Text = value;
        }
    }

    public string StackTrace
    {
        get
        {
            return this.stackTrace;
        }
        set
        {
            this.stackTrace = value;
            this.CallStack.Text = value;
            // A new stack trace scrolls its view back to the top.
            this.CallStackSW.ResetUp();
        }
    }

    /// <summary>
    /// Created on first copy and kept for later copies.
    /// </summary>
    private TextEditor TextEditor
    {
        get
        {
            if (this.textEditor == null)
            {
                this.textEditor = new TextEditor();
                this.textEditor.text = string.Empty;
            }
            return this.textEditor;
        }
    }

    public void OnContinuePlayingCb(GameObject obj)
    {
        Gui.GuiService.HideWindow(this, false);
    }

    public void OnCopyToClipBoardCB(GameObject obj)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(this.Message);
        stringBuilder.Append("\n");
        stringBuilder.Append(new string('-', 80));
        stringBuilder.Append("\n");
        stringBuilder.Append(this.StackTrace);
        stringBuilder.Append("\n");
        stringBuilder.Append(new string('-', 80));
        stringBuilder.Append("\n");
        stringBuilder.Append(Cyrotor.Unity.Framework.Application.Version.ToString());
        // Every line feed becomes carriage return plus line feed, including those inside the
        // message and trace; "a\nb" becomes "a\r\nb".
        stringBuilder.Replace("\n", "\r\n");
        this.TextEditor.text = stringBuilder.ToString();
        // Selecting all of the editor's text and copying it puts the report on the system
        // clipboard.
        this.TextEditor.SelectAll();
        this.TextEditor.Copy();
    }

    public void OnQuitCB(GameObject obj)
    {
        Cyrotor.Unity.Framework.Application.Quit();
    }
}
