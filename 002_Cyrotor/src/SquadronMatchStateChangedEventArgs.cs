/*
 * Carries the match whose state changed and its new state; SquadronMatch raises it only when the
 * state actually changes.
 */
using System;

public class SquadronMatchStateChangedEventArgs : EventArgs
{
    //
    // Properties
    //

    public SquadronMatch Match { get; private set; }

    public SquadronMatch.State State { get; private set; }



    //
    // Constructor
    //

    public SquadronMatchStateChangedEventArgs(SquadronMatch match, SquadronMatch.State state)
    {
        this.Match = match;
        this.State = state;
    }
}
