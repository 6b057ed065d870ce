/*
 * Shows the lore and effects texts of a finished metaplot, localized from the notification on each
 * show. The lore label plays a typewriter effect on the first show. Later shows jump the effect to
 * its end and recompute the full text.
 */
using UnityEngine;
public class MetaplotFinishedNotificationWindow : NotificationWindow
{
	public AgeControlScrollView LoreScrollView;

	public AgePrimitiveLabel LoreDescriptionLabel;

	public AgeControlScrollView EffectsScrollView;

	public AgePrimitiveLabel EffectsDescriptionLabel;

	private AgeModifierTypewriter loreModifier;

	private NotificationMetaplotFinished NotificationMetaplotFinished
	{
		get;
		set;
	}

	protected override void Awake()
	{
		base.Awake();
		// The typewriter component is looked up once here and reused on every show.
		this.loreModifier = this.LoreDescriptionLabel.GetComponent<AgeModifierTypewriter>();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.NotificationMetaplotFinished = (this.GuiNotification as NotificationMetaplotFinished);
		// Without a metaplot notification, the assert reports it and the labels keep their
		// previous texts.
		if (this.NotificationMetaplotFinished == null)
		{
			Gui.AssertNotNull(this.NotificationMetaplotFinished);
			return;
		}
		this.LoreDescriptionLabel.Text = Gui.Localize(this.NotificationMetaplotFinished.GetLoreDescription());
		this.EffectsDescriptionLabel.Text = Gui.Localize(this.NotificationMetaplotFinished.GetEffectsDescription());
		if (base.FirstShow)
		{
			this.loreModifier.SetupModifier(this.LoreDescriptionLabel.Text, 0, 50f);
			return;
		}
		this.loreModifier.GetComponent<AgeModifierTypewriter>().ResetToEnd();
		// Resets the label's line and character positions to -1 before recomputing its text.
		this.LoreDescriptionLabel.CurrentLine = -1;
		this.LoreDescriptionLabel.CurrentCharInLine = -1;
		this.LoreDescriptionLabel.ComputeText();
	}
}
