/// <summary>
/// Pairs a progress gauge with the icon image of a politics.
/// </summary>
public class PoliticsCumulativeSupportGauge : GuiBehaviour
{
    public ProgressGauge Gauge;

    public AgePrimitiveImage PoliticsIconImage;
}
