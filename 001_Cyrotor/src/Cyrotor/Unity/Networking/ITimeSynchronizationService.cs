namespace Cyrotor.Unity.Networking
{
    using Cyrotor.Unity.Framework;

    /// <summary>
    /// The network time shared by the members of a session: the lobby owner's clock as seen here.
    /// </summary>
    public interface ITimeSynchronizationService : IService
    {
        double DeltaTime { get; }

        bool FullySynchronized { get; }

        bool PartiallySynchronized { get; }

        double SystemTime { get; }

        double Time { get; }
    }
}
