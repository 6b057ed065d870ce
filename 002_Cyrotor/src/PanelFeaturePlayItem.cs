/*
 * Fills one play card row with the title, a range label and indicator for each slot, the family
 * icon on both sides and the effects text. The row then sizes itself from the effects block.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeaturePlayItem : GuiPanelFeatureContainer
{
  public AgePrimitiveLabel PlayTitle;
  public BattlePlayCardRangeIndicator[] RangeIndicators;
  public AgePrimitiveLabel[] Ranges;
  public AgePrimitiveImage PlayTypeFamilyLeft;
  public AgePrimitiveImage PlayTypeFamilyRight;
  public AgePrimitiveLabel EffectsDescription;
  public AgeTransform EffectsTransform;

  public void Bind(GuiBattlePlayCard guiBattlePlayCard)
  {
    this.PlayTitle.Text = guiBattlePlayCard.Title;
    // Range names by index: 0 is Long, 1 is Medium, 2 is Short. A card whose optimal range index
    // for slot 0 is 2 shows the Short title in that slot.
    string[] strArray = new string[3]
    {
      GuiShip.ShipEfficiencyRange.Long.ToString(),
      GuiShip.ShipEfficiencyRange.Medium.ToString(),
      GuiShip.ShipEfficiencyRange.Short.ToString()
    };
    for (int index = 0; index < this.Ranges.Length; ++index)
      this.Ranges[index].Text = Gui.GetLocalizedTitle((StaticString) strArray[guiBattlePlayCard.GetFlotillaOptimalRangeIndex(index)]);
    for (int index = 0; index < this.RangeIndicators.Length; ++index)
      this.RangeIndicators[index].Refresh(guiBattlePlayCard.GetFlotillaOptimalRangeIndex(index), Gui.PlayerEmpire, null);
    this.PlayTypeFamilyLeft.Image = Gui.GetTexture((StaticString) ("Play" + (string) guiBattlePlayCard.EncounterPlayDefinition.FamilyName), Gui.ImageSize.Small, null);
    this.PlayTypeFamilyRight.Image = this.PlayTypeFamilyLeft.Image;
    this.EffectsDescription.Text = guiBattlePlayCard.Description;
    this.EffectsTransform.Height = this.EffectsDescription.AgeTransform.Height + this.EffectsDescription.AgeTransform.PixelMarginBottom;
    // The row's height ends at the bottom of the effects block, e.g. effects at Y 40 with height
    // 60 give a row height of 100.
    this.AgeTransform.Height = this.EffectsTransform.Y + this.EffectsTransform.Height;
  }
}
