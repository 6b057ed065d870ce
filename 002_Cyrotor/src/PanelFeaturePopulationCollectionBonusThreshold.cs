/*
 * Fills one threshold row with a localized title carrying the threshold value and the effects
 * parsed from its descriptors. Refresh first makes the row visible, then hides it again when
 * parsing yields no effects.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using System.Collections.Generic;

public class PanelFeaturePopulationCollectionBonusThreshold : GuiBehaviour
{
  public AgePrimitiveLabel ThresholdLabel;
  public GuiEffectMapper EffectMapper;

  public void Refresh(PopulationCollectionBonusTrait.Item threshold)
  {
    this.AgeTransform.Visible = true;
    this.AgeTransform.ArrangeChildren(false);
    this.ThresholdLabel.Text = Gui.Localize("%PanelFeaturePopulationCollectionBonusThresholdTitle", threshold.Threshold);
    List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> output = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
    // Descriptors are parsed with the item's default class into a fresh list on each call.
    new SimulationEffectParser().ParseSimulationDescriptors(threshold.Descriptors, ref output, threshold.DefaultClass, null, null, true, false, 0, 1f);
    if (output.Count == 0)
    {
      this.AgeTransform.Visible = false;
    }
    else
    {
      this.EffectMapper.LoadEffects(output, true, false, true);
      this.AgeTransform.ArrangeChildren(false);
    }
  }
}
