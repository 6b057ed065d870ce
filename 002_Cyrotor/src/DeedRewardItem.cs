/// <summary>
/// Shows a droppable's category icon, tints the border by its subcategory color, and fills this
/// element's tooltip for the player empire.
/// </summary>
public class DeedRewardItem : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveImage Border;

	public void Bind(IDroppable droppable)
	{
		this.Icon.Image = droppable.CategoryIcon;
		this.Border.TintColor = droppable.SubCategoryColor;
		droppable.ComputeToolTipContent(base.AgeTransform.AgeTooltip, Gui.PlayerEmpire);
	}
}
