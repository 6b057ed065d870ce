/*
 * Carries which transition step happened and the state it applies to.
 */
using System;

namespace Cyrotor.Unity.Framework
{
    public class FiniteStateChangeEventArgs : EventArgs
    {
        public FiniteStateChangeEventArgs(FiniteStateChangeAction action, FiniteState state)
        {
            this.Action = action;
            this.State = state;
        }

        public FiniteStateChangeAction Action { get; private set; }

        public FiniteState State { get; private set; }
    }
}
