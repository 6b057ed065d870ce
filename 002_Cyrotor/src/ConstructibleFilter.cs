/*
 * Draws one filter toggle in the star-system construction panel, with icons for what it filters.
 * Bind fills the icon table with one icon for a single filter, or, for the "all" filter, one slot
 * per filter name of the parent, hiding the slot that is "all" itself. The toggle callback
 * forwards this component to the parent by SendMessage, and Unbind unregisters the highlight
 * target and drops the parent, after which clicks do nothing.
 */
#define ENABLE_DIAGNOSTICS

using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ConstructibleFilter : GuiBehaviour
{
	public Transform IconPrefab;
	public AgeControlToggle Toggle;
	public AgeTransform IconsTable;
	public AgeTooltip Tooltip;
	public GuiHighlightBaseTarget HighlightTarget;

	private StarSystemConstructiblePanel parent;

	public StaticString ConstructibleFilterName { get; private set; }

	public void Bind(StaticString constructibleFilterName, StarSystemConstructiblePanel parent)
	{
		this.ConstructibleFilterName = constructibleFilterName;
		this.parent = parent;

		if (constructibleFilterName == StarSystemConstructiblePanel.ConstructibleFilterAll)
		{
			// Reserves one child per filter name of the parent, including the "all" name, whose
			// slot RefreshIcon then hides.
			this.IconsTable.ReserveChildren(this.parent.ConstructibleFilterNames.Count, this.IconPrefab, "Item");
			this.IconsTable.RefreshChildrenIList<StaticString>(this.parent.ConstructibleFilterNames, this.RefreshIcon);
		}
		else
		{
			this.IconsTable.ReserveChildren(1, this.IconPrefab, "Item");
			this.IconsTable.RefreshChildrenArray<StaticString>(new StaticString[] { this.ConstructibleFilterName }, this.RefreshIcon);
		}

		this.IconsTable.ArrangeChildren(false);
		// Centring runs after ArrangeChildren so it uses the final table width.
		this.IconsTable.CenterOnParentHorizontally();

		this.Tooltip.Content = Gui.GetDescription(this.ConstructibleFilterName);

		if (this.HighlightTarget != null)
		{
			this.HighlightTarget.Specify(constructibleFilterName);
		}
	}
	
	public void Unbind()
	{
		if (this.HighlightTarget != null)
		{
			this.HighlightTarget.Unregister();
		}

		this.ConstructibleFilterName = null;
		this.parent = null;
	}

	private void RefreshIcon(AgeTransform tableItem, StaticString constructibleFilterName, int index)
	{
		if (constructibleFilterName == StarSystemConstructiblePanel.ConstructibleFilterAll)
		{
			// The "all" entry gets no image; its slot is hidden so only the concrete filters show.
			tableItem.Visible = false;
		}
		else
		{
			tableItem.GetComponent<AgePrimitiveImage>().Image = Gui.GetTexture(constructibleFilterName, Gui.ImageSize.Small, null);
		}
	}
	
	private void OnSwitchCb(GameObject obj)
	{
		if (this.parent != null)
		{
			// The parent's OnToggleConstructibleFilter receives this component and can read
			// ConstructibleFilterName from it.
			this.parent.SendMessage("OnToggleConstructibleFilter", this);
		}
	}
}
