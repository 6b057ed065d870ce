/// <summary>
/// Identifies a material property by type and index. Invalid uses Unknown and -1, and IsValid
/// requires neither.
/// </summary>
public struct AgeMaterialPropertyId
{
	public static readonly AgeMaterialPropertyId Invalid = new AgeMaterialPropertyId() { Type = AgeMaterialPropertyBlock.PropertyType.Unknown, Index = -1 };
	public bool IsValid { get { return Index != -1 && Type != AgeMaterialPropertyBlock.PropertyType.Unknown; } }
	public AgeMaterialPropertyBlock.PropertyType Type;
	public int Index;
}
