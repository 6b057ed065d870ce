/// <summary>
/// Access contract for a screen: a bool accessibility flag and a FailureInfo for the inaccessible
/// case.
/// </summary>
public interface IGameplayLockedScreen
{
    bool IsAccessible { get; }

    FailureInfo InaccessibilityFailureInfo { get; }
}
