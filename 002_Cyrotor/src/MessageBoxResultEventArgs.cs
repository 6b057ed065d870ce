/*
 * Carries the chosen MessageBoxResult to a message box's handler; the constructor sets it once.
 */
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class MessageBoxResultEventArgs : EventArgs
{
    public delegate void EventHandler(object sender, MessageBoxResultEventArgs e);

    public MessageBoxResultEventArgs(MessageBoxResult result)
    {
        this.Result = result;
    }

    public MessageBoxResult Result
    {
        get;
        private set;
    }
}
