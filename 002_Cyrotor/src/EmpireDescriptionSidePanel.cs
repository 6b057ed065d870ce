/*
 * Shows an empire's identity: leader and government, faction, affinity, major population, active
 * traits and a portrait. Bind wraps the empire in a new GuiEmpire. The portrait loads on Bind if
 * the panel is already visible, or on OnBeginShow otherwise, and it is released on Unbind or
 * OnEndHide. Refresh reads the empire without a null check, so Bind must run first.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class EmpireDescriptionSidePanel : SidePanel
{
	public AgePrimitiveImage PortraitImage;

	public AnimatedPortraitDisplay PortraitDisplay;

	public AgeTransform LeaderGroup;

	public AgePrimitiveLabel LeaderLabel;

	public AgePrimitiveLabel FactionLabel;

	public AgePrimitiveLabel AffinityLabel;

	public AgePrimitiveLabel MajorPopulationLabel;

	public Transform FactionTraitItemPrefab;

	public AgeControlScrollView TraitsScrollView;

	public AgeTransform TraitsList;

	/// <summary>
	/// Set only when a 3D model was bound to PortraitDisplay, so HidePortrait unbinds only what
	/// ShowPortrait actually bound.
	/// </summary>
	private bool portraitLoaded;

	public Empire InspectedEmpire
	{
		get;
		private set;
	}

	private GuiEmpire GuiEmpire
	{
		get;
		set;
	}

	/// <summary>
	/// A fresh wrapper is built on every Bind.
	/// </summary>
	public void Bind(Empire empire)
	{
		this.InspectedEmpire = empire;
		this.GuiEmpire = new GuiEmpire(this.InspectedEmpire);
		if (base.AgeTransform.Visible)
		{
			this.ShowPortrait();
		}
	}

	/// <summary>
	/// The portrait is released before the wrapper is cleared, while the empire is still available.
	/// </summary>
	public void Unbind()
	{
		if (base.AgeTransform.Visible)
		{
			this.HidePortrait();
		}
		this.GuiEmpire = null;
		this.InspectedEmpire = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.ShowPortrait();
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.HidePortrait();
	}

	/// <summary>
	/// Government, faction, affinity and population wrappers come from the wrapper provider by
	/// definition name.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		ActiveGovernment government = this.InspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>().Senate.Government;
		GuiGovernment guiGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(government.Definition.Name);
		this.LeaderLabel.Text = Gui.Localize(guiGovernment.LeaderFormat(government), new object[]
		{
			this.GuiEmpire.GetLeaderName(this.GuiEmpire.Empire, false, true, false, false, "%EmpireYouTitle")
		});
		// The group height is the label height plus a top margin on each side, for example 20 + 2
		// × 4 = 28.
		this.LeaderGroup.Height = this.LeaderLabel.AgeTransform.Height + 2f * this.LeaderLabel.AgeTransform.PixelMarginTop;
		AgeTooltip ageTooltip = this.LeaderGroup.AgeTooltip;
		ageTooltip.Class = guiGovernment.TooltipClass;
		ageTooltip.Content = guiGovernment.Name;
		ageTooltip.Target = guiGovernment;
		ageTooltip.Context = this.InspectedEmpire;
		this.FactionLabel.Text = this.GuiEmpire.GuiFaction.LocalizedName;
		this.FactionLabel.AgeTransform.AgeTooltip.Content = this.GuiEmpire.GuiFaction.Description;
		GuiFactionTrait guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(this.InspectedEmpire.Faction.Affinity.Name);
		this.AffinityLabel.Text = guiFactionTrait.Title;
		ageTooltip = this.AffinityLabel.AgeTransform.AgeTooltip;
		ageTooltip.Class = guiFactionTrait.TooltipClass;
		ageTooltip.Content = string.Empty;
		ageTooltip.Target = guiFactionTrait;
		GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(this.InspectedEmpire.Faction.FindMajorPopulation().Name);
		this.MajorPopulationLabel.Text = guiPopulationDefinition.GetFullTitle(false, true);
		this.MajorPopulationLabel.AgeTransform.AgeTooltip.Content = guiPopulationDefinition.Description;
		List<GuiFactionTrait> activeTraits = this.GuiEmpire.GetActiveTraits();
		// Child items are reserved first so each trait has an item for the per-item callback to
		// fill.
		this.TraitsList.ReserveChildren(activeTraits.Count, this.FactionTraitItemPrefab, "TraitItem");
		this.TraitsList.RefreshChildrenIList(activeTraits, new AgeTransform.RefreshTableItem<GuiFactionTrait>(this.RefreshFactionTraitItem));
		this.TraitsScrollView.ResetUp();
		// The scroll view is reset and the content arranged before the panel height is taken from
		// the content group.
		this.ContentGroup.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentGroup.Height;
	}

	private void RefreshFactionTraitItem(AgeTransform tableItem, GuiFactionTrait factionTrait, int index)
	{
		GuiFaction.CommonRefreshFactionTrait(tableItem, factionTrait, index, base.AgeTransform);
	}

	/// <summary>
	/// Uses the 3D model when PortraitDisplay exists and LoadModel returns an object; it then hides
	/// the flat image and returns. Otherwise it shows a leader-size texture looked up by the
	/// affinity name.
	/// </summary>
	private void ShowPortrait()
	{
		Gui.Assert(!(this.InspectedEmpire == null));
		Gui.Assert(!(this.GuiEmpire == null));
		Gui.Assert(!(this.GuiEmpire.GuiFaction == null));
		if (this.PortraitDisplay != null)
		{
			GameObject gameObject = this.GuiEmpire.GuiFaction.LoadModel(false);
			if (gameObject != null)
			{
				bool showCamera = true;
				bool autoResize = true;
				this.PortraitDisplay.Bind(gameObject, null, showCamera, autoResize, null, null, null);
				this.PortraitDisplay.AgeTransform.Visible = true;
				this.PortraitImage.AgeTransform.Visible = false;
				this.portraitLoaded = true;
				return;
			}
		}
		this.PortraitImage.AgeTransform.Visible = true;
		if (this.PortraitDisplay != null)
		{
			this.PortraitDisplay.AgeTransform.Visible = false;
		}
		this.PortraitImage.Image = Gui.GetTexture(this.InspectedEmpire.Faction.Affinity.Name, Gui.ImageSize.Leader, null);
	}

	/// <summary>
	/// Does nothing unless a model was loaded, and clears the flag so a second call is harmless.
	/// </summary>
	private void HidePortrait()
	{
		if (this.portraitLoaded)
		{
			if (this.PortraitDisplay != null)
			{
				this.PortraitDisplay.Unbind();
			}
			this.portraitLoaded = false;
		}
	}
}
