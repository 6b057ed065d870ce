/// <summary>
/// A line made of horizontal and vertical segments across the transform's rectangle.
/// </summary>
public class AgePrimitiveLineRectilinear : AgePrimitiveLine
{
}
