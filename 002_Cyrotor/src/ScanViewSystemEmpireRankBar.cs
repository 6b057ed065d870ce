/// <summary>
/// Draws one bar of the system rank graph. Bind sets the icon and tint from a caption element.
/// Refresh animates the bar to the rank's share of maxValue and shows the ribbon, circle and rank
/// title for the top ranks. Reset hides those markers.
/// </summary>
public class ScanViewSystemEmpireRankBar : GuiBehaviour
{
    public ScanViewCaptionItemGuiElement GuiElement { get; private set; }

    public void Bind(ScanViewCaptionItemGuiElement guiElement)
    {
        this.GuiElement = guiElement;
        this.Icon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
        this.Icon.TintColor = guiElement.Color;
    }

    public void Refresh(int rank, int maxValue)
    {
        Gui.Log("[SystemDebug] Refresh ({0}/{1})", new object[]
        {
            rank,
            maxValue
        });
        // A maxValue of 0 or less counts as a full bar. Rank 2 of 4 gives 0.5, so the animation
        // targets 50.
        float rankFraction = (maxValue <= 0) ? 1f : (rank / (float)maxValue);
        // PercentTop is reset to 100 before it is read as the start value, so every animation runs
        // from 100 toward 100 times the fraction.
        this.RankAnimation.AgeTransform.PercentTop = 100f;
        AgeModifierItem ageModifierItem = this.RankAnimation.ModifierItems[0];
        ageModifierItem.SetValue(0, this.RankAnimation.AgeTransform.PercentTop);
        ageModifierItem.SetValue(1, 100f * rankFraction);
        ageModifierItem.StartAnimation();
        // The bar image is hidden when the fraction reaches 1, meaning the rank equals maxValue or
        // there are no other systems.
        this.BarImage.Visible = (rankFraction < 1f);
        // Ranks are zero-based. The ribbon marks ranks 0 and 1, the circle marks ranks 0 and 2,
        // and labels show for ranks 0 to 3.
        this.RibbonImage.Visible = (rank < 2);
        this.CircleImage.AgeTransform.Visible = (rank < 3 && rank != 1);
        // The localization key is built from the rank number, so rank 0 looks up the key ending in
        // 0Title.
        this.Rank.Text = Gui.Localize(string.Format("%EmpireVictoryRank{0}Title", rank));
        this.Rank.Visible = (rank < 4);
    }

    public void Reset()
    {
        this.RibbonImage.Visible = false;
        this.CircleImage.AgeTransform.Visible = false;
        this.Rank.Visible = false;
    }

    public AgeModifierSet RankAnimation;

    public AgePrimitiveImage BarImage;

    public AgePrimitiveImage RibbonImage;

    public AgePrimitiveArc CircleImage;

    public AgePrimitiveLabel Rank;

    public AgePrimitiveImage Icon;
}
