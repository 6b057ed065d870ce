/*
 * Event payload that carries one Exception, fixed at construction because the setter is private.
 */
using System;

namespace Cyrotor
{
    public class CoroutineExceptionEventArgs : EventArgs
    {
        public CoroutineExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
