/*
 * Displays one auction instruction from a bailiff report: its location, the affected element, the
 * action, and the saved upkeep and immediate gain as resource text. Bind stores the instruction
 * and the client. RefreshContent then builds the labels and must run after Bind, because it
 * asserts the instruction is set. The element is resolved to a GUI wrapper by auction type to
 * supply its icon and tooltip, with the raw element name as the fallback.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class BailiffReportNotificationLine : GuiBehaviour
{
	public AuctionInstruction AuctionInstruction { get; private set; }

	private GameObject Client { get; set; }

	public void Bind(AuctionInstruction auctionInstruction, GameObject client)
	{
		this.Client = client;
		this.AuctionInstruction = auctionInstruction;
	}

	public void Unbind()
	{
		// Only the client is released; AuctionInstruction stays set.
		this.Client = null;
	}

	public void RefreshContent()
	{
		Gui.AssertNotNull(this.AuctionInstruction);
		this.LocationIcon.Image = Gui.GetTexture(this.AuctionInstruction.LocationTypeName, Gui.ImageSize.Small, null);
		this.LocationIcon.AgeTransform.AgeTooltip.Content = Gui.GetTitle(this.AuctionInstruction.LocationTypeName);
		GuiElement guiElement = Gui.GetGuiElement(this.AuctionInstruction.LocationName);
		if (guiElement != null)
		{
			this.LocationLabel.Text = guiElement.Title;
		}
		else
		{
			this.LocationLabel.Text = this.AuctionInstruction.LocationName;
		}
		GuiWrapper elementGuiWrapper = this.GetElementGuiWrapper();
		if (elementGuiWrapper != null)
		{
			this.ElementIcon.Visible = true;
			this.ElementIcon.Image = elementGuiWrapper.GetImage(Gui.ImageSize.Large);
			this.ElementLabel.Text = elementGuiWrapper.Title;
			this.ElementTooltip.Class = elementGuiWrapper.TooltipClass;
			this.ElementTooltip.Content = elementGuiWrapper.Title;
			this.ElementTooltip.Target = elementGuiWrapper;
			this.ElementTooltip.Context = Gui.PlayerEmpire;
		}
		else
		{
			// Without a wrapper, the icon is hidden and the tooltip data is released, so no
			// tooltip from an earlier binding remains.
			this.ElementIcon.Visible = false;
			this.ElementLabel.Text = this.AuctionInstruction.ElementName;
			this.ElementTooltip.ReleaseData();
		}
		this.ActionLabel.Text = Gui.GetTitle(this.AuctionInstruction.ActionName);
		this.ActionLabel.AgeTransform.AgeTooltip.Content = Gui.GetDescription(this.AuctionInstruction.ActionName);
		this.UpkeepLabel.Text = this.FormatResourceAmounts(this.AuctionInstruction.SavedUpkeep);
		this.GainLabel.Text = this.FormatResourceAmounts(this.AuctionInstruction.ImmediateGain);
	}

	/// <summary>
	/// Adds a leading space before each entry; for example, amounts 5 and 2 give " 5 X 2 Y", where
	/// X and Y are the resource symbols. A null array, entries without a resource name, and zero
	/// amounts add nothing.
	/// </summary>
	private string FormatResourceAmounts(AuctionInstruction.ResourceAmount[] amounts)
	{
		string text = string.Empty;
		if (amounts == null)
		{
			return text;
		}
		for (int i = 0; i < amounts.Length; i++)
		{
			if (!string.IsNullOrEmpty(amounts[i].ResourceName))
			{
				if (amounts[i].Amount != 0f)
				{
					string str = text;
					text = str + " " + amounts[i].Amount.ToString(0, false, false) + " " + Gui.GetSymbolString(amounts[i].ResourceName, true, false);
				}
			}
		}
		return text;
	}

	private GuiWrapper GetElementGuiWrapper()
	{
		// Stays null for any other auction type, or when the improvement or ship design lookup
		// fails, and then RefreshContent falls back to the plain element name.
		GuiWrapper result = null;
		switch (this.AuctionInstruction.Type)
		{
		case global::AuctionInstruction.AuctionType.Hero:
			// Heroes are wrapped straight from the element name, with no lookup.
			result = new GuiHero(this.AuctionInstruction.ElementName);
			break;
		case global::AuctionInstruction.AuctionType.Improvement:
		{
			IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
			ConstructibleElement constructibleElement = null;
			if (database.TryGetValue(this.AuctionInstruction.ElementName, out constructibleElement))
			{
				// The constructible wrapper is cast with 'as'; if the cast fails, the result stays
				// null.
				result = (Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(constructibleElement) as GuiWrapper);
			}
			break;
		}
		case global::AuctionInstruction.AuctionType.Law:
			result = Gui.GuiWrapperProviderService.GetGuiLaw(this.AuctionInstruction.ElementName);
			break;
		case global::AuctionInstruction.AuctionType.Resource:
			result = Gui.GuiWrapperProviderService.GetGuiResource(this.AuctionInstruction.ElementName);
			break;
		case global::AuctionInstruction.AuctionType.Ship:
		{
			// Ship element names are resolved as ship design names through the repository service.
			IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
			ShipDesign design = null;
			if (shipDesignRepositoryService.TryGetValue(this.AuctionInstruction.ElementName, out design))
			{
				result = new GuiShipDesign(design);
			}
			break;
		}
		}
		return result;
	}

	public AgePrimitiveImage LocationIcon;

	public AgePrimitiveLabel LocationLabel;

	public AgePrimitiveImage ElementIcon;

	public AgePrimitiveLabel ElementLabel;

	public AgeTooltip ElementTooltip;

	public AgePrimitiveLabel ActionLabel;

	public AgePrimitiveLabel UpkeepLabel;

	public AgePrimitiveLabel GainLabel;
}
