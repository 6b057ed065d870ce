/*
 * Runs one active state at a time from a set of registered states, each stored under one Type key.
 * State changes are queued by PostStateChange and applied only inside Update, which ends the
 * current state, begins the new one and raises Ending, Ended and Begun events. Events go to the
 * affected state's subscribers first and then to the machine's. Update also calls the current
 * state's Run once per call.
 */
using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Framework
{
    public class FiniteStateMachine
    {
        /// <summary>
        /// Holds one instance per type key; the key can differ from the instance's actual type when
        /// registered through the Type overloads.
        /// </summary>
        private Dictionary<Type, FiniteState> states;
        /// <summary>
        /// Holds the single queued change; null means no change is pending.
        /// </summary>
        private Type pendingStateType;
        private object[] pendingStateParameters;

        public event EventHandler<FiniteStateChangeEventArgs> StateChange;

        public FiniteStateMachine()
        {
            this.states = new Dictionary<Type, FiniteState>();
        }

        public FiniteState CurrentState { get; private set; }

        public Type InitialStateType { get; private set; }

        /// <summary>
        /// Ends the current state with abort set, without raising any change events and without
        /// clearing a queued change.
        /// </summary>
        public void Abort()
        {
            if (CurrentState != null)
            {
                CurrentState.End(true);
                CurrentState = null;
            }
        }

        public void Clear()
        {
            Abort();
            this.states.Clear();
        }

        public FiniteState FindState(Type stateType)
        {
            FiniteState state;
            if (this.states.TryGetValue(stateType, out state))
            {
                return state;
            }
            return null;
        }

        /// <summary>
        /// Searches linearly and returns the first state assignable to T, so with several matching
        /// subclasses, dictionary order decides which one is returned.
        /// </summary>
        public T GetState<T>() where T : FiniteState
        {
            foreach (FiniteState state in this.states.Values)
            {
                if (state is T)
                {
                    return (T)(object)state;
                }
            }
            return default(T);
        }

        public void RegisterState(FiniteState state)
        {
            this.RegisterState(state.GetType(), state);
        }

        public void RegisterInitialState(FiniteState state)
        {
            this.RegisterInitialState(state.GetType(), state);
        }

        /// <summary>
        /// Passing a null state removes the type's entry. Registering a type that is already
        /// present logs an error and keeps the existing state.
        /// </summary>
        public void RegisterState(Type type, FiniteState state)
        {
            if (state == null)
            {
                this.states.Remove(type);
            }
            else if (!this.states.ContainsKey(type))
            {
                this.states.Add(type, state);
            }
            else
            {
                Diagnostics.LogError("The finite state machine already has a record for state of type '{0}'.", type);
            }
        }

        /// <summary>
        /// Marks the type as initial only when it is newly added; a type that is already registered
        /// is ignored without a log. The shown code only stores InitialStateType and never enters
        /// it itself.
        /// </summary>
        public void RegisterInitialState(Type type, FiniteState state)
        {
            if (state == null)
            {
                this.RegisterState(type, state);
            }
            else if (!this.states.ContainsKey(type))
            {
                this.RegisterState(type, state);
                this.InitialStateType = type;
            }
        }

        /// <summary>
        /// Only queues the change; a second call before the next Update replaces the first one's
        /// type and parameters.
        /// </summary>
        public void PostStateChange(Type type, params object[] parameters)
        {
            this.pendingStateType = type;
            this.pendingStateParameters = parameters;
        }

        /// <summary>
        /// Applying queued changes both before and after Run lets a change posted inside Run take
        /// effect in the same Update instead of one call later.
        /// </summary>
        public void Update()
        {
            // check if we have a pending state change
            this.RefreshState();

            // update the current state
            if (this.CurrentState != null)
            {
                this.CurrentState.Run();
            }

            // check if we have a pending state change
            this.RefreshState();
        }

        /// <summary>
        /// Loops so that a change posted during Begin or during the events is applied at once. If
        /// the target type is not registered, the old state has already ended, so the machine is
        /// left with no current state.
        /// </summary>
        private void RefreshState()
        {
            // check if we have a pending state change
            while (this.pendingStateType != null)
            {
                // end the current state if any.
                if (CurrentState != null)
                {
                    OnStateChange(new FiniteStateChangeEventArgs(FiniteStateChangeAction.Ending, this.CurrentState));
                    this.CurrentState.End(false);
                    OnStateChange(new FiniteStateChangeEventArgs(FiniteStateChangeAction.Ended, this.CurrentState));
                    this.CurrentState = null;
                }

                // start the next state's execution
                Type pendingStateType = this.pendingStateType;
                // The queue is cleared before Begin runs, so Begin can post a new change without
                // having it erased.
                this.pendingStateType = null;
                object[] pendingStateParameters = this.pendingStateParameters;
                this.pendingStateParameters = null;
                FiniteState newState = null;
                if (this.states.TryGetValue(pendingStateType, out newState))
                {
                    this.CurrentState = newState;
                    this.CurrentState.Begin(pendingStateParameters);
                    OnStateChange(new FiniteStateChangeEventArgs(FiniteStateChangeAction.Begun, this.CurrentState));
                }
                else
                {
                    Diagnostics.LogError("Trying to change to unregistered state of type '{0}'", pendingStateType);
                }
            }
        }

        private void OnStateChange(FiniteStateChangeEventArgs e)
        {
            e.State.OnStateChange(e);
            if (this.StateChange != null)
            {
                this.StateChange(this, e);
            }
        }
    }
}
