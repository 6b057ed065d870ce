/*
 * Event arguments that carry the empire whose visibility was refreshed.
 */
using System;

public class VisibilityRefreshedEventArgs : EventArgs
{
    public VisibilityRefreshedEventArgs(Empire empire)
    {
        this.Empire = empire;
    }

    public Empire Empire { get; private set; }
}
