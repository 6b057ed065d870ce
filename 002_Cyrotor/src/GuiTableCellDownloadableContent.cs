/*
 * Lists the addon DLCs flagged in a bitmask property as DLCItemMinimal children. FilterGuiDLCList
 * decodes the mask into filteredGuiDLCs. Bind then reserves one child per entry, fills each
 * through RefreshDLCItem and arranges them. SetComparable reruns the filter and sorts rows by how
 * many addons matched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuiTableCellDownloadableContent : GuiTableCell
{
	public GuiTableCellDownloadableContent()
	{
	}

	public Transform DLCItemPrefab;

	public AgeTransform DLCItemsTable;

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);

		this.FilterGuiDLCList();

		this.DLCItemsTable.ReserveChildren(this.filteredGuiDLCs.Count, this.DLCItemPrefab, "DLC Item");
		
		this.DLCItemsTable.RefreshChildrenIList<GuiDLC>(this.filteredGuiDLCs, this.RefreshDLCItem);

		this.DLCItemsTable.ArrangeChildren(false);
	}

	public override void Unbind()
	{
		this.filteredGuiDLCs.Clear();

		base.Unbind();
	}

	public override void SetComparable(object data)
	{
		this.FilterGuiDLCList();

		this.Comparable = this.filteredGuiDLCs.Count;
	}

	private void FilterGuiDLCList()
	{
		this.filteredGuiDLCs.Clear();

		if (this.property != null)
		{
			// The property value must be a boxed uint, or this cast throws; a zero mask leaves the
			// list empty.
			uint dlcMask = (uint)this.property.GetValue(this.data, null);

			if (dlcMask != 0u)
			{
				foreach (GuiDLC guiDLC in Gui.GuiWrapperProviderService.GuiDLCs)
				{
					// Each DLC owns bit Number of the mask; for example, Number 3 tests 1u << 3 =
					// 8.
					uint dlcBit = 1u << (int)guiDLC.DownloadableContent.Number;
					
					if ((dlcMask & dlcBit) != 0)
					{
						if (guiDLC.DownloadableContent.Type == DownloadableContentType.Addon)
						{
							this.filteredGuiDLCs.Add(guiDLC);
						}
						// Each matched bit is cleared whether or not the DLC is an addon, so the
						// loop ends once every set bit has been seen. Bits with no matching DLC
						// keep it running to the end of the list.
						dlcMask &= ~dlcBit;
						if (dlcMask == 0u)
						{
							break;
						}
					}
				}
			}
		}
	}

	private void RefreshDLCItem(AgeTransform tableItem, GuiDLC guiDLC, int index)
	{
		DLCItemMinimal component = tableItem.GetComponent<DLCItemMinimal>();
		if (component != null)
		{
			// Accessibility handling is switched off on the GuiDLC object itself before the item
			// refreshes from it.
			guiDLC.HandleAccessibility = false;
			component.Refresh(guiDLC);
		}
	}

	private List<GuiDLC> filteredGuiDLCs = new List<GuiDLC>();
}
