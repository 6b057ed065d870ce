/*
 * Fills one caption group with a localized title and one caption item per entry, then sizes the
 * group to fit its items table.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Xml;

public class ScanViewCaptionGroup : GuiBehaviour
{
	public void Bind(ScanViewCaptionGroupGuiElement captionGroupGuiElement)
	{
		this.Title.Text = Gui.Localize(captionGroupGuiElement.Title);
		this.ItemsTable.ReserveChildren(captionGroupGuiElement.ScanViewCaptionItemGuiElements.Length, this.ScanViewCaptionItemPrefab, "ScanViewCaptionItem");
		this.ItemsTable.RefreshChildrenIList(captionGroupGuiElement.ScanViewCaptionItemGuiElements, new AgeTransform.RefreshTableItem<ScanViewCaptionItemGuiElement>(this.BindCaptionItem));
		this.ItemsTable.ArrangeChildren(false);
		// Computed after the table is arranged, the height reaches the table's bottom edge. For
		// example, Y 20, Height 100, a bottom margin of 4 and a bottom offset of 2 give 126.
		base.AgeTransform.Height = (float)(this.ItemsTable.Y + this.ItemsTable.Height + this.ItemsTable.PixelMarginBottom) + this.ItemsTable.PixelOffsetBottom;
	}

	private void BindCaptionItem(AgeTransform tableItem, ScanViewCaptionItemGuiElement captionItemGuiElement, int index)
	{
		ScanViewCaptionItem component = tableItem.GetComponent<ScanViewCaptionItem>();
		if (component != null)
		{
			component.Bind(captionItemGuiElement);
		}
	}

	public Transform ScanViewCaptionItemPrefab;

	public AgePrimitiveLabel Title;

	public AgeTransform ItemsTable;
}
