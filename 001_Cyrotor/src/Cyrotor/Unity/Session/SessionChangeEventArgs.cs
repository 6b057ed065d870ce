#define ENABLE_DIAGNOSTICS
using System;
using Cyrotor.Unity.Session;
namespace Cyrotor.Unity.Session {
    /// <summary>Defines the session change event.</summary>
    /// <seealso cref="System.EventArgs" />
    public class SessionChangeEventArgs : EventArgs {
        /// <summary>Initializes a new instance of the <see cref="SessionChangeEventArgs"/> class.</summary>
        /// <param name="action">The action.</param>
        /// <param name="session">The session.</param>
        public SessionChangeEventArgs(SessionChangeAction action, Session session) {
            // Both values are set once here; the private setters keep them fixed for every
            // listener that receives this event.
            this.Action = action;
            this.Session = session;
        }
        /// <summary>Gets the action.</summary>
        public SessionChangeAction Action { get; private set; }

        /// <summary>Gets the session.</summary>
        public Session Session { get; private set; }
    }
}
