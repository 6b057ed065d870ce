/*
 * Lists a battle deck's unlocked play cards in a table, one PanelFeaturePlayItem per card. Bind
 * needs both a target and a context, and hides the panel when there are no cards. Otherwise it
 * reserves one row per card, binds each row through RefreshPlayCard, and fits the panel height to
 * the last visible row.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeaturePlayDeck : GuiPanelFeature
{
  public Transform PlayItemPrefab;
  public AgeTransform PlayItemsTable;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      if (context == null)
      {
        FailAndHide("Context is null.", new object[0]);
      }
      else
      {
        IGuiPlayArrayProvider playArrayProvider = target as IGuiPlayArrayProvider;
        if (playArrayProvider == null)
        {
          FailAndHide("Target '{0}' is not a IGuiPlayArrayProvider.", new object[1] { this.target });
        }
        else
        {
          GuiBattlePlayCard[] unlockedPlays = playArrayProvider.UnlockedPlays;
          // A null array and an empty one are treated alike: the panel is hidden and the table is
          // left untouched.
          if (unlockedPlays == null || unlockedPlays != null && unlockedPlays.Length == 0)
          {
            this.AgeTransform.Visible = false;
          }
          else
          {
            this.PlayItemsTable.ReserveChildren(unlockedPlays.Length, this.PlayItemPrefab, "PlayItem");
            this.PlayItemsTable.RefreshChildrenArray<GuiBattlePlayCard>(unlockedPlays, new AgeTransform.RefreshTableItem<GuiBattlePlayCard>(this.RefreshPlayCard));
            this.PlayItemsTable.ArrangeChildren(false);
            this.AgeTransform.FitToLastVisibleChildVertically();
          }
        }
      }
    }
  }

  private void RefreshPlayCard(AgeTransform item, GuiBattlePlayCard guiBattlePlayCard, int index)
  {
    // Every row made from PlayItemPrefab is expected to carry a PanelFeaturePlayItem; the result
    // is used without a null check.
    PanelFeaturePlayItem component = item.GetComponent<PanelFeaturePlayItem>();
    component.Bind(guiBattlePlayCard);
  }
}
