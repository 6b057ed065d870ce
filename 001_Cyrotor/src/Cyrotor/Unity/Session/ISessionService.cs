namespace Cyrotor.Unity.Session
{
    using System;

    using Cyrotor.Unity.Framework;

    /// <summary>
    /// Holds the one session: creates it, releases it, and passes on its changes.
    /// </summary>
    public interface ISessionService : IService
    {
        event EventHandler<SessionChangeEventArgs> SessionChange;

        Session Session { get; }

        void CreateSession();

        void ReleaseSession();
    }
}
