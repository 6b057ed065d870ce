/// <summary>
/// Draws the item that follows the cursor while a population is dragged, reading the shared static
/// PopulationEnumerator.DragInfo. OnDragStarted shows the dragged affinity symbol and an "x N"
/// quantity. OnDragUpdated centers the item horizontally on the cursor, with its bottom at the
/// cursor's y. OnDragCancelled clears the display and resets every DragInfo field, so no stale drag
/// state remains.
/// </summary>
public class PopulationDraggedItem : GuiBehaviour, IDraggedItem
{
	public AgePrimitiveImage AffinitySymbol;

	public AgePrimitiveLabel QuantityField;

	public void OnDragStarted()
	{
		this.AffinitySymbol.Image = PopulationEnumerator.DragInfo.GuiPopulation.GetImage(Gui.ImageSize.Small);
		this.QuantityField.Text = string.Format("x {0}", PopulationEnumerator.DragInfo.Quantity.ToString());
	}

	public void OnDragCancelled()
	{
		this.AffinitySymbol.Image = null;
		this.QuantityField.Text = string.Empty;
		PopulationEnumerator.DragInfo.DragInProgress = false;
		PopulationEnumerator.DragInfo.SourcePopulationOwner = null;
		PopulationEnumerator.DragInfo.GuiPopulation = null;
		PopulationEnumerator.DragInfo.Quantity = 0;
		PopulationEnumerator.DragInfo.TransitingPopulation = null;
		PopulationEnumerator.DragInfo.ReplacedPopulationAffinity = Cyrotor.StaticString.Empty;
	}

	public void OnDragUpdated()
	{
		base.AgeTransform.X = AgeManager.Instance.Cursor.x - base.AgeTransform.Width * 0.5f;
		base.AgeTransform.Bottom = AgeManager.Instance.Cursor.y;
	}

	AgeTransform IDraggedItem.AgeTransform
	{
		get
		{
			return base.AgeTransform;
		}
	}
}
