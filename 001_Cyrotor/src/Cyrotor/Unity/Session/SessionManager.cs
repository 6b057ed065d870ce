/*
 * Registers itself as the ISessionService once the base services are bound and creates at most one
 * session at a time from SessionClass. It re-raises every change of that session with itself as
 * the sender, and calls the session's Update on each of its own updates while a session exists.
 * ReleaseSession disposes the session before unhooking it and clearing the reference.
 */
namespace Cyrotor.Unity.Session
{
    using System;
    using System.Collections;

    using Cyrotor.Unity.Framework;

    /// <summary>
    /// The session service: creates a session of SessionClass, passes on its changes, and runs it
    /// each frame.
    /// </summary>
    public class SessionManager : Manager, ISessionService
    {
        public SessionManager()
        {
            // Whatever type this is set to must derive from Session and have a public
            // parameterless constructor, or CreateSession throws.
            this.SessionClass = typeof(Session);
        }

        public event EventHandler<SessionChangeEventArgs> SessionChange;

        public Session Session { get; private set; }

        protected Type SessionClass { get; set; }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            Services.AddService<ISessionService>(this);
        }

        /// <summary>
        /// Listeners hear Created through the service, as the session is handed to them then.
        /// </summary>
        public void CreateSession()
        {
            if (this.Session != null)
            {
                throw new InvalidOperationException("The session has already been created; release it first.");
            }

            this.Session = (Session)Activator.CreateInstance(this.SessionClass);
            this.Session.SessionChange += this.Session_SessionChange;
            this.Session.OnSessionChange(SessionChangeAction.Created);
        }

        public void ReleaseSession()
        {
            if (this.Session == null)
            {
                return;
            }

            Session session = this.Session;
            // Dispose runs while the handler is still attached, so changes raised during disposal
            // still reach this service's listeners.
            session.Dispose();
            session.SessionChange -= this.Session_SessionChange;
            this.Session = null;
        }

        protected virtual void Update()
        {
            if (this.Session != null)
            {
                this.Session.Update();
            }
        }

        private void Session_SessionChange(object sender, SessionChangeEventArgs e)
        {
            if (this.SessionChange != null)
            {
                this.SessionChange(this, e);
            }
        }
    }
}
