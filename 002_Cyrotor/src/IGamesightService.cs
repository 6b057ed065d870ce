using Cyrotor.Unity.Framework;

/// <summary>
/// The install-tracking service; registered only when tracking is set up.
/// </summary>
public interface IGamesightService : IService
{
}
