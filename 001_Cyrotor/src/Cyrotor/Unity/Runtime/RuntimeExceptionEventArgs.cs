/*
 * Event data carrying an exception; unlike RuntimeChangeEventArgs, its Exception property has a
 * public setter, so it can be replaced after construction.
 */
using System;

namespace Cyrotor.Unity.Runtime
{
    public class RuntimeExceptionEventArgs : EventArgs
    {
        #region Constructors

        public RuntimeExceptionEventArgs(System.Exception exception)
        {
            this.Exception = exception;
        }

        #endregion Constructors

        #region Properties

        public System.Exception Exception { get; set; }

        #endregion Properties
    }
} // namespace Cyrotor.Unity.Runtime
