/*
 * Refresh fills a version panel with the application version string, the list of active mods and
 * one minimal item per add-on DLC. The DLC list is a reused field that is cleared and refilled on
 * each call before the nested tables are arranged.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class GameVersionInfoItem : GuiBehaviour
{
	public void Refresh()
	{
		this.VersionLabel.Text = Cyrotor.Unity.Framework.Application.Version.ToString("V{0}.{1}.{2} S{4} {5}");
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		// The mods label is hidden only when the runtime runs exactly one module and that module
		// is the vanilla one. Any other configuration, including zero modules, shows the active
		// mods joined by ", ".
		if (runtimeService.Runtime.Configuration.Length == 1 && runtimeService.Runtime.Configuration[0].ModuleName == runtimeService.VanillaModuleName)
		{
			this.ModsLabel.Visible = false;
		}
		else
		{
			this.ModsLabel.Visible = true;
			this.ModsLabel.Text = Gui.Localize("%MainMenuActiveModsTitle", new object[]
			{
				GuiMod.FormatActiveMods(", ", false)
			});
		}
		this.filteredGuiDLCs.Clear();
		foreach (GuiDLC guiDLC in Gui.GuiWrapperProviderService.GuiDLCs)
		{
			if (guiDLC.Type == DownloadableContentType.Addon)
			{
				this.filteredGuiDLCs.Add(guiDLC);
			}
		}
		// Arranged from the DLC table outward to its group and then the root, so each container is
		// arranged after the children it holds.
		this.DLCItemsTable.ReserveChildren(this.filteredGuiDLCs.Count, this.DLCItemPrefab, "DLCItemMinimal");
		this.DLCItemsTable.RefreshChildrenIList<GuiDLC>(this.filteredGuiDLCs, new AgeTransform.RefreshTableItem<GuiDLC>(this.RefreshDLCItem));
		this.DLCItemsTable.ArrangeChildren(false);
		this.VersionAndDLCGroup.ArrangeChildren(false);
		base.AgeTransform.ArrangeChildren(false);
	}

	private void RefreshDLCItem(AgeTransform tableItem, GuiDLC guiDLC, int index)
	{
		DLCItemMinimal component = tableItem.GetComponent<DLCItemMinimal>();
		if (component != null)
		{
			// Each DLC item's tooltip is anchored to the top-right inner corner of the whole panel
			// rather than to the item.
			guiDLC.HandleAccessibility = true;
			component.Refresh(guiDLC);
			component.Tooltip.Anchor = base.AgeTransform;
			component.Tooltip.AnchorMode = AgeTooltipAnchorMode.TopRightInside;
		}
	}

	public AgeTransform VersionAndDLCGroup;

	public AgePrimitiveLabel VersionLabel;

	public Transform DLCItemPrefab;

	public AgeTransform DLCItemsTable;

	public AgePrimitiveLabel ModsLabel;

	private List<GuiDLC> filteredGuiDLCs = new List<GuiDLC>();
}
