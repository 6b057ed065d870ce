/*
 * Lists population collection bonus thresholds, one row per item from the provider. Each row is
 * filled by PanelFeaturePopulationCollectionBonusThreshold.Refresh. The panel is visible only when
 * there is at least one item, and its height is fitted to the last visible row.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeaturePopulationCollectionBonus : GuiPanelFeature
{
  public Transform ThresholdItemPrefab;
  public AgeTransform ThresholdTable;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    IPopulationCollectionBonusProvider bonusProvider = target as IPopulationCollectionBonusProvider;
    if (bonusProvider == null)
    {
      // The message carries the target's type, or null when no target was given.
      FailAndHide("PanelFeaturePopulationCollectionBonus expects target of type IPopulationCollectionBonusProvider. Got {0}", new object[1] { target == null ? null : target.GetType() });
    }
    else
    {
      PopulationCollectionBonusTrait.Item[] thresholdItems = bonusProvider.ThresholdItems;
      this.ThresholdTable.ReserveChildren(thresholdItems.Length, this.ThresholdItemPrefab, "PanelFeaturePopulationCollectionBonusThreshold");
      // The table is arranged both before and after the rows are refreshed, so the second pass
      // works from the rows' state once they are filled.
      this.ThresholdTable.ArrangeChildren(false);
      this.ThresholdTable.RefreshChildrenArray<PopulationCollectionBonusTrait.Item>(thresholdItems, new AgeTransform.RefreshTableItem<PopulationCollectionBonusTrait.Item>(this.RefreshThresholdItem));
      this.ThresholdTable.ArrangeChildren(false);
      this.AgeTransform.Visible = thresholdItems.Length > 0;
      this.AgeTransform.FitToLastVisibleChildVertically();
    }
  }

  private void RefreshThresholdItem(AgeTransform child, PopulationCollectionBonusTrait.Item item, int index)
  {
    PanelFeaturePopulationCollectionBonusThreshold component = child.GetComponent<PanelFeaturePopulationCollectionBonusThreshold>();
    // Rows made from ThresholdItemPrefab must carry this component.
    Gui.AssertNotNull((object) component);
    component.Refresh(item);
  }
}
