/// <summary>
/// Exposes a skill level and whether any levels are pending.
/// </summary>
public interface ISkillLevelProvider
{
    int Level { get; }

    bool HasPendingLevels { get; }
}
