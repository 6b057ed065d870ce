/*
 * Shows one trading structure location with its name, tint, icon and tooltip, and a click asks the
 * galaxy overview to show the location's game entity. Its icon and text depend on whether the
 * supporting entity is a colonized star system or a mothership, and on whether the structure is
 * lost.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TradeLocationItem : GuiBehaviour
{
	public IGameEntityWithGalaxyPosition LocationGameEntity { get; private set; }

	public void BindStructure(TradingCompanyStructure structure, bool active, string structureType)
	{
		// An inactive structure is drawn at half opacity.
		base.AgeTransform.Alpha = (active ? 1f : 0.5f);
		string localized;
		IGameEntityWithGalaxyPosition locationGameEntity;
		Color tintColor;
		global::GuiTradingCompany.GetStructureLocation(structure, out localized, out locationGameEntity, out tintColor);
		this.Title.Text = localized;
		this.LocationGameEntity = locationGameEntity;
		this.Title.TintColor = tintColor;
		// Only star systems and motherships are handled; for any other supporting entity the
		// tooltip and icon keep whatever an earlier bind set.
		IGameEntity supportingEntity = structure.GetSupportingEntity();
		if (supportingEntity is ColonizedStarSystem)
		{
			if (structure.IsLost)
			{
				// structureType fills the {0} in the key, and lost structures also show the turns
				// left before destruction.
				this.Tooltip.Content = Gui.Localize(string.Format("%EconomySide{0}LocationLostDescription", structureType), new object[]
				{
					structure.TurnsBeforeDestruction
				});
				this.Icon.Image = this.SystemIcon;
				return;
			}
			this.Tooltip.Content = string.Format("%EconomySide{0}LocationDescription", structureType);
			this.Icon.Image = this.SystemIcon;
		}
		else if (supportingEntity is Mothership)
		{
			if (structure.IsLost)
			{
				this.Tooltip.Content = Gui.Localize(string.Format("%EconomySide{0}LocationMothershipLostDescription", structureType), new object[]
				{
					structure.TurnsBeforeDestruction
				});
				// A lost mothership shows the wrecked icon, while a lost star system keeps the
				// normal system icon.
				this.Icon.Image = this.WreckedMothershipIcon;
				return;
			}
			this.Tooltip.Content = string.Format("%EconomySide{0}LocationMothershipDescription", structureType);
			this.Icon.Image = this.MothershipIcon;
		}
	}

	public void Unbind()
	{
		this.LocationGameEntity = null;
	}

	private void OnClickCb(GameObject obj = null)
	{
		// Uses the entity stored by BindStructure, which Unbind clears to null.
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.LocationGameEntity);
	}

	public AgeControlButton SelectButton;

	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Title;

	public AgeTooltip Tooltip;

	public Texture2D SystemIcon;

	public Texture2D MothershipIcon;

	public Texture2D WreckedMothershipIcon;
}
