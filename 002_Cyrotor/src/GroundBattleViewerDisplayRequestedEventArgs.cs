/*
 * An empty event payload; raising the event is the whole message.
 */
using System;

public class GroundBattleViewerDisplayRequestedEventArgs : EventArgs
{
}
