/// <summary>
/// Extends ILabelsPanel with a dock-pole bottom offset factor and a maximum pole height.
/// </summary>
public interface ILabelsWithPolePanel : ILabelsPanel
{
    float RealDockPoleBottomOffsetFactor { get; }

    float RealMaximumPoleHeight { get; }
}
