using Cyrotor.Unity.Framework;

/// <summary>
/// The diplomacy service; the turn hooks are reached through IDiplomacyControl on the same object.
/// </summary>
public interface IDiplomacyService : IService
{
}
