/*
 * Pairs a GUI tradable with an AgeControlToggle.
 */
using UnityEngine;
public interface ITradableItem
{
  IGuiTradable GuiTradable { get; }

  AgeControlToggle Toggle { get; }
}
