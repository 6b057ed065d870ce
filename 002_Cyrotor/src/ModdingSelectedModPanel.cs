/// <summary>
/// Shows the details of ModdingScreen.SelectedGuiMod and cross-fades between MainContent and
/// NoSelectionContent depending on whether a mod is selected. With a selection, Refresh starts the
/// fade to MainContent only when its alpha is not already 1. It then fills every label from the
/// mod, mostly as localized titles with the value highlighted, and loads the large portrait image.
/// Without a selection the fade reverses when MainContent's alpha is not 0, and the labels keep
/// their last text. ModdingScreen must be set before Refresh and is cleared on Unload.
/// </summary>
public class ModdingSelectedModPanel : GuiPanel, IModdingPanel
{
    public AgeTransform MainContent;

    public AgeTransform NoSelectionContent;

    public AgePrimitiveLabel ModTitleLabel;

    public AgePrimitiveLabel ModAuthorLabel;

    public AgePrimitiveLabel ModDescriptionLabel;

    public AgePrimitiveLabel ModTypeLabel;

    public AgePrimitiveLabel ModContentTagsLabel;

    public AgePrimitiveLabel ModFolderLabel;

    public AgePrimitiveLabel ModHomepageLabel;

    public AgePrimitiveLabel ModVersionLabel;

    public AgePrimitiveLabel ModReleaseNotesLabel;

    public AgePrimitiveTexture ModPortraitTexture;

    public ModdingScreen ModdingScreen { get; set; }

    public override void Unload()
    {
        base.Unload();
        this.ModdingScreen = null;
    }

    protected override void Refresh()
    {
        base.Refresh();
        if (this.ModdingScreen.SelectedGuiMod != null)
        {
            if (this.MainContent.Alpha != 1f)
            {
                this.MainContent.AgeFirstModifierSet.AnimateTo("AgeTransform", "Alpha", 1f);
                this.NoSelectionContent.AgeFirstModifierSet.AnimateTo("AgeTransform", "Alpha", 0f);
            }
            GuiMod selectedGuiMod = this.ModdingScreen.SelectedGuiMod;
            this.ModTitleLabel.Text = selectedGuiMod.Title;
            this.ModAuthorLabel.Text = Gui.Localize("%ModAuthorTitle", Gui.HighlightText(selectedGuiMod.Author));
            this.ModDescriptionLabel.Text = selectedGuiMod.Description;
            this.ModTypeLabel.Text = Gui.Localize("%ModTypeTitle", Gui.HighlightText(selectedGuiMod.LocalizedTypeTitle));
            this.ModContentTagsLabel.Text = Gui.Localize("%ModContentTagsTitle", Gui.HighlightText(selectedGuiMod.ContentTags));
            this.ModFolderLabel.Text = Gui.Localize("%ModFolderTitle", Gui.HighlightText(selectedGuiMod.FolderNameTitle));
            this.ModHomepageLabel.Text = Gui.Localize("%ModHomepageTitle", Gui.HighlightText(selectedGuiMod.Homepage));
            this.ModVersionLabel.Text = Gui.Localize("%ModVersionTitle", Gui.HighlightText(selectedGuiMod.Version));
            this.ModReleaseNotesLabel.Text = selectedGuiMod.ReleaseNotes;
            this.ModPortraitTexture.Texture = selectedGuiMod.GetImage(Gui.ImageSize.Large);
            return;
        }
        if (this.MainContent.Alpha != 0f)
        {
            this.MainContent.AgeFirstModifierSet.AnimateTo("AgeTransform", "Alpha", 0f);
            this.NoSelectionContent.AgeFirstModifierSet.AnimateTo("AgeTransform", "Alpha", 1f);
        }
    }
    AgeTransform IModdingPanel.AgeTransform { get { return this.AgeTransform; } }
}
