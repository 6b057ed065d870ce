/*
 * A senate-screen card with three modes: bound to a law, an available empty slot, or a locked
 * slot. Each mode sets the same visuals, so a reused card carries nothing over from an earlier
 * mode. Toggle and double-click callbacks are sent to the stored client, each followed by a sound.
 * Tutorial highlighting is unregistered on every bind and re-specified by the client overload and
 * the slot modes.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class LawCard : GuiBehaviour
{
	/// <summary>
	/// These names are used as texture and description keys for the forced-law badge and the two
	/// slot images.
	/// </summary>
	public static readonly StaticString SubCategoryForcedLaw = "SubCategoryForcedLaw";
	public static readonly StaticString AvailableLawSlot = "AvailableLawSlot";
	public static readonly StaticString LockedLawSlot = "LockedLawSlot";
	public AgeControlToggle Toggle;
	public AgeControlButton DoubleClickButton;
	public AgeTransform IconGroup;
	public AgePrimitiveImage LawIcon;
	public AgeTransform TitleGroup;
	public AgePrimitiveLabel LawShortTitle;
	public AgeTransform UnsupportedForeground;
	public AgeTransform BannerGroup;
	public AgePrimitiveImage PoliticsIcon;
	public AgeTransform ForcedLawFrame;
	public AgePrimitiveImage ForcedLawIcon;
	public AgeTooltip Tooltip;
	public AgeTransform ActiveSymbol;
	public AgeTransform ContextualAlertIcon;
	public GuiHighlightBaseTarget HighlightTarget;
	private GameObject client;

	public GuiLaw GuiLaw { get; private set; }

	public void Bind(GuiLaw guiLaw, Senate senate, bool disabled, bool faded = false)
	{
		this.GuiLaw = guiLaw;
		// A bound law uses a bottom of 60 for the icon group; both slot modes set it back to 100.
		this.IconGroup.PercentBottom = 60f;
		this.LawIcon.Image = this.GuiLaw.GetImage(Gui.ImageSize.Small);
		this.TitleGroup.Visible = true;
		this.LawShortTitle.Text = this.GuiLaw.Title;
		this.BannerGroup.Visible = true;
		this.PoliticsIcon.Image = this.GuiLaw.GuiPolitics.GetImage(Gui.ImageSize.Small);
		this.PoliticsIcon.TintColor = this.GuiLaw.GuiPolitics.Color;
		this.UpdateForcedLawIcon();
		this.ActiveSymbol.Visible = this.GuiLaw.IsActive;
		// Double-click is wired only for enabled laws that are not active.
		this.DoubleClickButton.OnDoubleClickObject = ((disabled || this.GuiLaw.IsActive) ? null : base.gameObject);
		this.Tooltip.Class = (this.GuiLaw.IsActive ? "ActiveLaw" : "Law");
		this.Tooltip.Content = this.GuiLaw.LawDefinition.Name;
		this.Tooltip.Target = this.GuiLaw;
		this.Tooltip.Context = senate;
		this.Tooltip.Anchor = null;
		this.Tooltip.AnchorMode = AgeTooltipAnchorMode.SurroundingRight;
		// A disabled card is switched off and its alpha is left alone; an enabled card is faded
		// only when asked.
		base.AgeTransform.Enable = (!disabled ? true : false);
		if (!disabled)
		{
			base.AgeTransform.Alpha = (faded ? base.AgeTransform.FadeOnDisableFactor : 1f);
		}
		this.UnsupportedForeground.Visible = false;
		Gui.ForceRealTextureSize(this.LawIcon, true);
		// Unregistering here leaves the short overload with no highlight; the client overload
		// specifies one right after.
		this.HighlightTarget.Unregister();
		if (this.ContextualAlertIcon != null)
		{
			this.ContextualAlertIcon.Visible = false;
		}
	}

	/// <summary>
	/// The client is stored before the shared Bind, which never touches it, so the short overload
	/// keeps whatever client was set earlier, or none after Unbind.
	/// </summary>
	public void Bind(GuiLaw guiLaw, Senate senate, bool disabled, GameObject client, string containerName, bool faded = false)
	{
		this.client = client;
		this.Bind(guiLaw, senate, disabled, faded);
		this.HighlightTarget.Specify(containerName, string.Empty, "Card", this.GuiLaw.Name);
	}

	public void Unbind()
	{
		if (this.ContextualAlertIcon != null)
		{
			this.ContextualAlertIcon.Visible = false;
		}
		this.HighlightTarget.Unregister();
		this.Tooltip.ReleaseData();
		this.GuiLaw = null;
		this.client = null;
	}

	/// <summary>
	/// An available slot has no law. Double-click goes straight to the client object, and the alert
	/// icon shows only when newlyActive.
	/// </summary>
	public void BindAsAvailableSlot(GameObject client, int index, bool newlyActive = false)
	{
		this.GuiLaw = null;
		this.client = client;
		this.IconGroup.PercentBottom = 100f;
		this.LawIcon.Image = Gui.GetTexture(LawCard.AvailableLawSlot, Gui.ImageSize.Medium, null);
		this.TitleGroup.Visible = false;
		this.UnsupportedForeground.Visible = false;
		this.BannerGroup.Visible = false;
		this.ActiveSymbol.Visible = false;
		this.DoubleClickButton.OnDoubleClickObject = client;
		this.UpdateForcedLawIcon();
		this.Tooltip.ReleaseData();
		this.Tooltip.Class = "Simple";
		this.Tooltip.Content = "%VoteLawsButtonDescription";
		this.Tooltip.Anchor = base.AgeTransform;
		this.Tooltip.AnchorMode = AgeTooltipAnchorMode.AttachedBottom;
		base.AgeTransform.Enable = true;
		Gui.ForceRealTextureSize(this.LawIcon, true);
		this.HighlightTarget.Unregister();
		this.HighlightTarget.Specify("SenateScreen", "Available", "Slot", index.ToString());
		if (this.ContextualAlertIcon != null)
		{
			this.ContextualAlertIcon.Visible = newlyActive;
		}
	}

	/// <summary>
	/// A locked slot clears the client first, so its double-click target becomes null and the card
	/// is disabled.
	/// </summary>
	public void BindAsLockedSlot(int index)
	{
		this.GuiLaw = null;
		this.client = null;
		this.IconGroup.PercentBottom = 100f;
		this.LawIcon.Image = Gui.GetTexture(LawCard.LockedLawSlot, Gui.ImageSize.Medium, null);
		this.TitleGroup.Visible = false;
		this.UnsupportedForeground.Visible = false;
		this.BannerGroup.Visible = false;
		this.ActiveSymbol.Visible = false;
		this.DoubleClickButton.OnDoubleClickObject = this.client;
		this.UpdateForcedLawIcon();
		this.Tooltip.ReleaseData();
		this.Tooltip.Class = "Simple";
		this.Tooltip.Content = "%LockedLawSlotDescription";
		this.Tooltip.Anchor = base.AgeTransform;
		this.Tooltip.AnchorMode = AgeTooltipAnchorMode.AttachedBottom;
		base.AgeTransform.Enable = false;
		Gui.ForceRealTextureSize(this.LawIcon, true);
		this.HighlightTarget.Unregister();
		this.HighlightTarget.Specify("SenateScreen", "Locked", "Slot", index.ToString());
		if (this.ContextualAlertIcon != null)
		{
			this.ContextualAlertIcon.Visible = false;
		}
	}

	/// <summary>
	/// Nothing happens when ForcedLawIcon is unassigned. Otherwise the badge and its frame show
	/// only for a bound, forced law.
	/// </summary>
	private void UpdateForcedLawIcon()
	{
		if (this.ForcedLawIcon != null)
		{
			this.ForcedLawIcon.Visible = (this.GuiLaw != null && this.GuiLaw.IsForced);
			this.ForcedLawIcon.Image = Gui.GetTexture(LawCard.SubCategoryForcedLaw, Gui.ImageSize.Small, null);
			this.ForcedLawIcon.AgeTransform.AgeTooltip.Content = Gui.GetDescription(LawCard.SubCategoryForcedLaw);
			this.ForcedLawFrame.Visible = this.ForcedLawIcon.Visible;
		}
	}

	/// <summary>
	/// Without a client the callback does nothing, including the sound.
	/// </summary>
	private void OnSwitchCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnToggleLawCard", this);
			Gui.PlaySound(228105725U);
		}
	}

	private void OnDoubleClickCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnDoubleClickLawCard", this);
			Gui.PlaySound(3008919637U);
		}
	}
}
