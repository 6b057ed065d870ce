#define ENABLE_DIAGNOSTICS

/// <summary>
/// An Id identifying a unique AgeAsset (AgeBitmap, AgeFont)
/// </summary>
public struct AgeAssetDataId
{
    /// <summary>
    /// Shared sentinel returned by Invalid; it uses the same -1 as InvalidIndex, so IsValid is
    /// false for it.
    /// </summary>
    private static AgeAssetDataId invalidAssetDataId = new AgeAssetDataId(AgeAssetData.AssetDataType.Invalid, -1);

    /// <summary>
    /// description of the assets data type
    /// </summary>
    public readonly AgeAssetData.AssetDataType AssetDataType;
    /// <summary>
    /// Kept private with a getter so the index cannot be reassigned from outside once the id is
    /// built.
    /// </summary>
    private int index;
    /// <summary>
    /// an index which contains the associated data in a vector
    /// </summary>
    public int Index { get { return index; } }

    /// <summary>
    /// returns the invalid asset data id
    /// </summary>
    public static AgeAssetDataId Invalid
    {
        get
        {
            return invalidAssetDataId;
        }
    }

    /// <summary>
    /// returns if this id is valid
    /// </summary>
    public bool IsValid { get { return Index != InvalidIndex && AssetDataType != AgeAssetData.AssetDataType.Invalid; } }

    /// <summary>
    /// constructor for a new asset data
    /// </summary>
    /// <param name="type">the assets data type</param>
    /// <param name="idx">the index to set</param>
    public AgeAssetDataId(AgeAssetData.AssetDataType type, int idx)
    {
        AssetDataType = type;
        index = idx;
    }

    /// <summary>
    /// invalid index
    /// </summary>
    public static readonly int InvalidIndex = -1;

    /// <summary>
    /// operator comparing two asset data ids
    /// </summary>
    /// <param name="a">left operand</param>
    /// <param name="b">right operand</param>
    /// <returns>true, if equal</returns>
    public static bool operator==(AgeAssetDataId a, AgeAssetDataId b)
    {
        // Two ids are equal only when both the type and the index match, so the same index under a
        // different asset type is a different asset.
        return a.AssetDataType == b.AssetDataType && a.index == b.index;
    }

    /// <summary>
    /// operator comparing two asset data ids
    /// </summary>
    /// <param name="a">left operand</param>
    /// <param name="b">right operand</param>
    /// <returns>true, if not equal</returns>
    public static bool operator!=(AgeAssetDataId a, AgeAssetDataId b)
    {
        return !(a == b);
    }
    public override string ToString()
    {
        return string.Format("AssetDataType {0}, Index {1}",AssetDataType, index);
    }

    /// <summary>
    /// Boxed comparisons use the == operator, so dictionary and collection lookups agree with it.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is AgeAssetDataId && this == (AgeAssetDataId)obj;
    }
    public override int GetHashCode()
    {
        // XOR of type and index; ids with swapped small values can collide, which only costs
        // lookup speed, never correctness.
        return AssetDataType.GetHashCode() ^ index.GetHashCode();
    }
}
