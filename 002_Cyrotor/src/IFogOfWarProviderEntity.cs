/// <summary>
/// Entity that provides an empire and carries a fog-of-war radius, a pending FogOfWarDiff, and
/// active and dirty flags. The two SetFogOfWarDirty overloads take either a diff or a new radius
/// with a new GalaxyPosition.
/// </summary>
public interface IFogOfWarProviderEntity : IEmpireProvider
{
    float FogOfWarRadius { get; }

    VisibilityController.FogOfWarDiff FogOfWarDiffData { get; }

    bool FogOfWarActive { get; set; }

    bool FogOfWarDirty { get; set; }

    void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff);

    void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition);
}
