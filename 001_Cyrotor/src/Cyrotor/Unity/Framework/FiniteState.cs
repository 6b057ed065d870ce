/*
 * Defines the base class for states run by FiniteStateMachine, with overridable Begin, Run and End
 * hooks and a per-state change event.
 */
using System;

namespace Cyrotor.Unity.Framework
{
    public abstract class FiniteState
    {
        public FiniteState()
        { }

        ~FiniteState()
        { }

        public event EventHandler<FiniteStateChangeEventArgs> StateChange;

        public virtual void Begin(params object[] parameters)
        { }

        public virtual void End(bool abort)
        { }

        public virtual void Run()
        { }

        /// <summary>
        /// Called by the machine to pass on its change notices to this state's own subscribers.
        /// </summary>
        internal void OnStateChange(FiniteStateChangeEventArgs e)
        {
            if (this.StateChange != null)
            {
                this.StateChange(this, e);
            }
        }
    }
}
