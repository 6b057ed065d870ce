/*
 * Shows a notification for newly unlocked content. It works like the downloadable-content window,
 * but it can display a model instead of an image. Refresh loads the element's model. When a model
 * exists, the image is hidden and the portrait display is bound to the model. Otherwise the mood
 * texture is shown and the portrait is hidden. OnEndHide unbinds the portrait, so a model does not
 * stay bound between shows.
 */
using UnityEngine;

public class NewUnlockedContentNotificationWindow : NotificationWindow
{
	public AgePrimitiveLabel TitleLabel;

	public AgeControlScrollView LoreScrollView;

	public AgePrimitiveLabel LoreDescriptionLabel;

	/// <summary>
	/// Optional field; each use checks it for null first.
	/// </summary>
	public AnimatedPortraitDisplay PortraitDisplay;

	private AgeModifierTypewriter loreModifier;

	private NotificationNewUnlockedContent NotificationNewUnlockedContent { get; set; }

	private ContentGuiElement UnlockedContentGuiElement { get; set; }

	protected override void Awake()
	{
		base.Awake();
		this.loreModifier = this.LoreDescriptionLabel.GetComponent<AgeModifierTypewriter>();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.NotificationNewUnlockedContent = (this.GuiNotification as NotificationNewUnlockedContent);
		Gui.AssertNotNull(this.NotificationNewUnlockedContent);
		this.UnlockedContentGuiElement = (Gui.GetGuiElement(this.NotificationNewUnlockedContent.UnlockedContentName) as ContentGuiElement);
		Gui.AssertNotNull(this.UnlockedContentGuiElement);
		this.TitleLabel.Text = Gui.Localize(this.UnlockedContentGuiElement.Title);
		this.LoreDescriptionLabel.Text = Gui.Localize(this.UnlockedContentGuiElement.LoreDescription);
		if (base.FirstShow)
		{
			this.loreModifier.SetupModifier(this.LoreDescriptionLabel.Text, 0, 50f);
			return;
		}
		this.loreModifier.GetComponent<AgeModifierTypewriter>().ResetToEnd();
		this.LoreDescriptionLabel.CurrentLine = -1;
		this.LoreDescriptionLabel.CurrentCharInLine = -1;
		this.LoreDescriptionLabel.ComputeText();
	}

	protected override void OnEndHide()
	{
		if (this.PortraitDisplay != null && this.PortraitDisplay.IsBinded)
		{
			this.PortraitDisplay.Unbind();
		}
		base.OnEndHide();
	}

	/// <summary>
	/// Image visibility is set before base.Refresh, because the base updates the image only when it
	/// is visible.
	/// </summary>
	protected override void Refresh()
	{
		GameObject gameObject = this.UnlockedContentGuiElement.LoadModel();
		if (gameObject != null)
		{
			base.NotificationImage.AgeTransform.Visible = false;
			if (this.PortraitDisplay != null)
			{
				this.PortraitDisplay.AgeTransform.Visible = true;
				this.PortraitDisplay.Bind(gameObject, null, true, true, null, null, null);
			}
		}
		else
		{
			base.NotificationImage.Texture = Gui.GetTexture(this.UnlockedContentGuiElement, Gui.ImageSize.Mood, null);
			base.NotificationImage.AgeTransform.Visible = true;
			if (this.PortraitDisplay != null)
			{
				this.PortraitDisplay.AgeTransform.Visible = false;
			}
		}
		base.Refresh();
		// Set after the base refresh, so it replaces the notification's own description.
		base.NotificationDescription.Text = Gui.Localize(this.UnlockedContentGuiElement.ContentDescription);
	}
}
