/*
 * Shows a hero update notification with the hero's animated portrait when its model loads, or the
 * plain notification image otherwise. The inspect button switches between assigning unspent skill
 * points and plain inspection. OnInspectCb opens the hero inspection window, going to the skill
 * tree when points remain, and OnAcademyCb opens the academy screen; both toggle this notification
 * off.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class HeroUpdateNotificationWindow : NotificationWindow
{
	public AnimatedPortraitDisplay PortraitDisplay;

	public AgeTooltip InspectButtonTooltip;

	public AgePrimitiveLabel InspectLabel;

	public AgeTransform UnspentSkillsGroup;

	public AgePrimitiveLabel UnspentSkillsValue;

	private NotificationHeroUpdate NotificationHeroUpdate
	{
		get;
		set;
	}

	public void OnAcademyCb()
	{
		Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
        Gui.GuiService.ShowWindow<AcademyScreen>(false);
	}

	public void OnInspectCb()
	{
		// The inspection window is bound to this hero, so its presence is asserted first.
		Gui.AssertNotNull(this.NotificationHeroUpdate.GuiHero.Hero);
		HeroInspectionModalWindow window = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
		window.Bind(this.NotificationHeroUpdate.GuiHero.Hero);
        Gui.GuiService.ShowWindow(window, false);
		// With unspent points the inspection opens on the skill tree, matching the label Refresh
		// chose.
		if (this.NotificationHeroUpdate.GuiHero.AvailableSkillPoints > 0)
		{
			window.SwitchHubMode(HeroInspectionModalWindow.HeroHubMode.SkillTree, true);
		}
		Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
	}

	protected override void OnEndHide()
	{
		// Unbinds only when a model was bound, since Refresh hides the portrait without binding it
		// when no model loads.
		if (this.PortraitDisplay != null && this.PortraitDisplay.IsBinded)
		{
			this.PortraitDisplay.Unbind();
		}
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		// Portrait and image visibility are decided here, before base.Refresh runs.
		this.NotificationHeroUpdate = (this.GuiNotification as NotificationHeroUpdate);
		Gui.Assert(this.NotificationHeroUpdate != null);
		GameObject gameObject = this.NotificationHeroUpdate.GuiHero.LoadModel();
		if (gameObject != null)
		{
            this.NotificationImage.AgeTransform.Visible = false;
			if (this.PortraitDisplay != null)
			{
				bool displayWounds = true;
				bool enable = true;
				this.PortraitDisplay.AgeTransform.Visible = true;
				this.PortraitDisplay.Bind(gameObject, this.NotificationHeroUpdate.GuiHero.Hero, displayWounds, enable, null, null, null);
			}
		}
		else
		{
            this.NotificationImage.AgeTransform.Visible = true;
			if (this.PortraitDisplay != null)
			{
				this.PortraitDisplay.AgeTransform.Visible = false;
			}
		}
		base.Refresh();
		// The skill point count sets the label, the tooltip and whether the counter shows; for
		// example, 3 points shows the group with the text 3.
		if (this.NotificationHeroUpdate.GuiHero.AvailableSkillPoints > 0)
		{
			this.InspectLabel.Text = "%NotificationHeroLevelupAssignSkillsTitle";
			this.InspectButtonTooltip.Content = "%NotificationHeroLevelupAssignSkillsDescription";
			this.UnspentSkillsGroup.Visible = true;
			this.UnspentSkillsValue.Text = this.NotificationHeroUpdate.GuiHero.AvailableSkillPoints.ToString();
		}
		else
		{
			this.InspectLabel.Text = "%AcademyScreenInspectButtonTitle";
			this.InspectButtonTooltip.Content = "%AcademyScreenInspectButtonDescription";
			this.UnspentSkillsGroup.Visible = false;
		}
	}
}
