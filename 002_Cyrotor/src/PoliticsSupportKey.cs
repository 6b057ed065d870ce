/// <summary>
/// Holds tooltip, politics icon and support line references, with no behaviour of its own.
/// </summary>
public class PoliticsSupportKey : GuiBehaviour
{
	public AgeTooltip Tooltip;

	public AgePrimitiveImage PoliticsIcon;

	public AgePrimitiveImage SupportLine;
}
