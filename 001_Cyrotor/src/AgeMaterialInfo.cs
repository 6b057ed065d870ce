/// <summary>
/// What the asset data keeps about a registered material; DontCopy draws with the material itself
/// rather than a copy.
/// </summary>
public struct AgeMaterialInfo
{
    public bool DontCopy;
}
