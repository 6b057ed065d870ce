/*
 * Shows one marketplace advertisement as a single label that names the advertiser (or an anonymous
 * placeholder) and the wanted item. It remembers the empire and item so callers can test which ad
 * a reused item currently shows.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class AdItem : GuiBehaviour
{
	public float ActualWidth
	{
		get
		{
			return base.AgeTransform.Width;
		}
	}

	public void Bind(GuiEmpire empire, StaticString itemName, bool anonymous)
	{
		this.empire = empire;
		this.itemName = itemName;
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(itemName);
		this.Label.AgeTransform.ComputeExtents(0f, 0f);
		string empireName = anonymous ? Gui.Localize(AdItem.AnonymousEmpireLoc) : empire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
		// When the item has an extended GUI element, its symbol and title are colorized with that
		// element's color; otherwise the plain localized item name is used.
		string advertisementText = "#REVERT# " + Gui.Localize(AdItem.AdvertisementDescLoc, new object[]
		{
			(extendedGuiElement != null) ? Gui.ColorizeText(extendedGuiElement.SymbolString + " " + Gui.Localize(extendedGuiElement.Title), extendedGuiElement.Color) : Gui.Localize(itemName)
		});
		string truncatedText = string.Empty;
		// The advertiser name and the localized request are truncated together to fit the label,
		// with '.' as the suffix character.
		AgeUtils.TruncateStringWithSuffix(empireName, advertisementText, this.Label, out truncatedText, '.');
		this.Label.Text = truncatedText;
	}

	public void Bind(MarketplaceAdvertisement advertisement, bool widthFitContent = false)
	{
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(advertisement.EmpireIndex);
		this.Bind(guiEmpire, advertisement.ItemName, advertisement.IsAnonymous);
	}

	public void Unbind()
	{
		this.Label.Text = string.Empty;
		this.empire = null;
		this.itemName = null;
	}

	public bool IsBoundTo(MarketplaceAdvertisement ad)
	{
		return this.IsBoundTo(ad.EmpireIndex, ad.ItemName);
	}

	public bool IsBoundTo(int empireIndex, StaticString itemName)
	{
		// This matches only while the item is bound; after Unbind both fields are null and the
		// check returns false.
		return this.empire != null && this.empire.Index == empireIndex && this.itemName != null && this.itemName == itemName;
	}

	public AgePrimitiveLabel Label;

	public static readonly StaticString AdvertisementDescLoc = new StaticString("%AdCreationModalWindowResourceNeed");

	public static readonly StaticString AnonymousEmpireLoc = new StaticString("%AdCreationModalWindowAnonymousEmpire");

	private GuiEmpire empire;

	private StaticString itemName;
}
