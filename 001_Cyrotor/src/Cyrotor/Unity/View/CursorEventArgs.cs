/*
 * Event argument types for cursor events. One carries the cursor now in effect and the one before
 * it, and the other carries whether the cursor was activated or deactivated. Both are set only
 * through their constructors.
 */
using System;

namespace Cyrotor.Unity.View
{
    public class CursorChangeEventArgs : EventArgs
    {
        // Constructors
        public CursorChangeEventArgs(Cursor currentCursor, Cursor lastCursor)
        {
            CurrentCursor = currentCursor;
            LastCursor = lastCursor;
        }

        // Properties
        public Cursor CurrentCursor { get; private set; }

        public Cursor LastCursor { get; private set; }
    }

    public class CursorActivateEventArgs : EventArgs
    {
        // Constructors
        public CursorActivateEventArgs(bool active)
        {
            Active = active;
        }

        // Properties
        public bool Active { get; private set; }
    }
}
