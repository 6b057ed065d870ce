/// <summary>
/// Exposes one float, RealLabelHeightFactor, for a labels panel.
/// </summary>
public interface ILabelsPanel
{
    float RealLabelHeightFactor { get; }
}
