/*
 * Fills a role drop-down from a ship advertisement definition and reports the chosen item name
 * through RoleSelected. Bind must run first. It keeps the definition and builds label and tooltip
 * arrays that line up index for index with definition.Items, so a drop-down index maps straight
 * back to an item.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class AdCreationShipPanel : GuiBehaviour
{
	public event Action<global::Cyrotor.StaticString> RoleSelected;

	public void Bind(MarketplaceAdvertisementDefinition definition)
	{
		this.shipAdDefinition = definition;
		this.roleLabels = new string[definition.Items.Length];
		this.roleTooltip = new string[definition.Items.Length];
		for (int i = 0; i < definition.Items.Length; i++)
		{
			global::Cyrotor.StaticString staticString = definition.Items[i];
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(staticString);
			// An item with no extended GUI element keeps an empty label and tooltip rather than
			// being skipped. This keeps drop-down indexes aligned with Items.
			this.roleLabels[i] = string.Empty;
			this.roleTooltip[i] = string.Empty;
			if (extendedGuiElement != null)
			{
				this.roleLabels[i] = Gui.ColorizeText(extendedGuiElement.SymbolString + " " + Gui.Localize(extendedGuiElement.Title), extendedGuiElement.Color);
				this.roleTooltip[i] = Gui.Localize(extendedGuiElement.Description);
			}
		}
		this.RoleDroplist.SetLabels(this.roleLabels);
		this.RoleDroplist.SetTooltips(this.roleTooltip);
	}

	private void OnRoleSelected(GameObject sender = null)
	{
		if (this.RoleSelected != null)
		{
			int selectedItem = this.RoleDroplist.SelectedItem;
			global::Cyrotor.StaticString obj = null;
			// With no bound definition, or a selected index outside Items (for example -1),
			// subscribers receive null instead of the call throwing.
			if (this.shipAdDefinition != null && this.shipAdDefinition.Items != null && selectedItem >= 0 && selectedItem < this.shipAdDefinition.Items.Length)
			{
				obj = this.shipAdDefinition.Items[this.RoleDroplist.SelectedItem];
			}
			this.RoleSelected(obj);
		}
	}

	public AgeControlDropList RoleDroplist;

	private MarketplaceAdvertisementDefinition shipAdDefinition;

	private string[] roleLabels;

	private string[] roleTooltip;
}
