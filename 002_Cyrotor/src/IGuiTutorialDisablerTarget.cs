/// <summary>
/// Marks a GUI target, keyed by TargetKey, that can refresh, apply its process to an AgeTransform
/// button and AgeTooltip, and handle a disabler manager reset.
/// </summary>
public interface IGuiTutorialDisablerTarget
{
    Cyrotor.StaticString TargetKey { get; }

    void Refresh();

    void ApplyTargetProcess(AgeTransform button, AgeTooltip tooltip);

    void OnDisablerManagerReset();
}
