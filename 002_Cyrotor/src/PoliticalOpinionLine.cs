/// <summary>
/// A single label for an opinion value, with no behaviour of its own.
/// </summary>
public class PoliticalOpinionLine : GuiBehaviour
{
    public AgePrimitiveLabel Value;
}
