/*
 * Shows one hero skill tree's progress as "rank/maximum" text, the tree's title and a bar split by
 * the completed fraction.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Gui;

#endregion

public class SkillTreeCompletionLine : GuiBehaviour
{
    #region Public Fields

    public AgePrimitiveLabel PointsLabel;
    public AgePrimitiveLabel NameLabel;
    public AgePrimitiveImage Stock;
    public AgeTransform Background;

    #endregion

    #region Public Methods and Operators

    public void Refresh(GuiHero guiHero, HeroSkillTreeDefinition skillTree)
    {
        // Without a hero the rank counts as 0.
        int currentRank = guiHero.Hero != null ? skillTree.GetHeroLevelInTree(guiHero.Hero) : 0;
        int totalRanks = skillTree.GetMaximumLevel();

        this.PointsLabel.Text = currentRank + "/" + totalRanks;
        this.NameLabel.Text = Gui.GetTitle(skillTree.Name);

        // Example: rank 2 of 5 gives 0.4, so Stock's PercentRight and Background's PercentLeft are
        // both 40; at 5 of 5 the factor is 1 and the background is hidden.
        float compeltionFactor = currentRank * (1f / totalRanks);
        this.Stock.AgeTransform.PercentRight = compeltionFactor * 100f;
        this.Stock.TintColor = Gui.GetColor(skillTree.Name);

        this.Background.PercentLeft = compeltionFactor * 100f;
        this.Background.Visible = compeltionFactor < 1f;
    }

    #endregion
}
