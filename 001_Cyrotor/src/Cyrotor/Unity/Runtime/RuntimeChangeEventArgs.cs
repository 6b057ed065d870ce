/*
 * Event data pairing a RuntimeChangeAction with the Runtime it concerns; both are set once in the
 * constructor and have private setters.
 */
using System;

namespace Cyrotor.Unity.Runtime
{
    public class RuntimeChangeEventArgs : EventArgs
    {
        #region Constructors

        public RuntimeChangeEventArgs(RuntimeChangeAction action, Runtime runtime)
        {
            this.Action = action;
            this.Runtime = runtime;
        }

        #endregion Constructors

        #region Properties

        public RuntimeChangeAction Action { get; private set; }

        public Runtime Runtime { get; private set; }

        #endregion Properties
    }
} // namespace Cyrotor.Unity.Runtime
