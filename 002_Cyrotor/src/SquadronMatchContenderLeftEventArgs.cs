/*
 * Carries the contender that left a match group and that group's role; SquadronMatchGroup raises
 * it and SquadronMatch relays it unchanged.
 */
using System;

public class SquadronMatchContenderLeftEventArgs : EventArgs
{
    public ISquadronMatchContender Contender { get; private set; }


    public SquadronMatchGroup.GroupRole GroupRole { get; private set; }

    //
    // Constructor
    //

    public SquadronMatchContenderLeftEventArgs(ISquadronMatchContender contender, SquadronMatchGroup.GroupRole groupRole)
    {
        this.Contender = contender;
        this.GroupRole = groupRole;
    }

}
