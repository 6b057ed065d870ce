/*
 * Shows a notification for new downloadable content. The content is looked up by name as a GUI
 * element, which supplies the title, lore, description and mood image. The lore typewriter is set
 * up only on the first show. Later shows reset it to its end and reset the label's current line
 * and character to -1 before recomputing the text.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NewDownloadableContentNotificationWindow : NotificationWindow
{
	public AgePrimitiveLabel TitleLabel;

	public AgeControlScrollView LoreScrollView;

	public AgePrimitiveLabel LoreDescriptionLabel;

	private AgeModifierTypewriter loreModifier;

	private NotificationNewDownloadableContent NotificationNewDownloadableContent { get; set; }

	private DownloadableContentGuiElement DownloadableContentGuiElement { get; set; }

	protected override void Awake()
	{
		base.Awake();
		// Cached once in Awake, because OnBeginShow needs the typewriter on every show.
		this.loreModifier = this.LoreDescriptionLabel.GetComponent<AgeModifierTypewriter>();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.NotificationNewDownloadableContent = (this.GuiNotification as NotificationNewDownloadableContent);
		Gui.AssertNotNull(this.NotificationNewDownloadableContent);
		this.DownloadableContentGuiElement = (Gui.GetGuiElement(this.NotificationNewDownloadableContent.DownloadableContentName) as DownloadableContentGuiElement);
		Gui.AssertNotNull(this.DownloadableContentGuiElement);
		this.TitleLabel.Text = Gui.Localize(this.DownloadableContentGuiElement.Title);
		this.LoreDescriptionLabel.Text = Gui.Localize(this.DownloadableContentGuiElement.LoreDescription);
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

	/// <summary>
	/// Runs after the base refresh, so its description replaces the one the base writes.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		base.NotificationDescription.Text = Gui.Localize(this.DownloadableContentGuiElement.ContentDescription);
		base.NotificationImage.Texture = Gui.GetTexture(this.DownloadableContentGuiElement, Gui.ImageSize.Mood, null);
	}
}
