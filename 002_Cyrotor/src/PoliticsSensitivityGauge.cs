/// <summary>
/// Holds clipper, gauge and icon references, with no behaviour of its own.
/// </summary>
public class PoliticsSensitivityGauge : GuiBehaviour
{
	public AgeTransform Clipper;

	public AgePrimitiveImage Gauge;

	public AgePrimitiveImage Icon;
}
