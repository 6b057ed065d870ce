/*
 * Supplies the GUI quest and collects its droppable items into a list supplied by the caller.
 */
using System.Collections.Generic;
using UnityEngine;
public interface IQuestRewardsProvider
{
  GuiQuest GetQuest();

  void FindDroppable(List<IDroppable> result);
}
