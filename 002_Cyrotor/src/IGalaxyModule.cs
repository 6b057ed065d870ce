/// <summary>
/// Module contract with a Loaded flag, arrive, leave and deactivate calls that each take a float
/// time, forced load and unload calls, and an initial status setter.
/// </summary>
public interface IGalaxyModule
{
    bool Loaded { get; }

    void ArriveIn(float time, GalaxyModuleStatusModifier modifier);
    void LeaveIn(float time);
    void DeactivateIn(float time);

    void ForceLoadIFN();
    void ForceUnloadIFN();

    void SetInitialStatus(bool arrived, GalaxyModuleStatusModifier modifier);
}
