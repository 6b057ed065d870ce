/*
 * One section of the hull tooltip: an optional header and an items table. Each Add method
 * instantiates a prefab row into ItemsTable under a fixed name and fills it. Rows are never
 * removed here.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHullInfoGroup : GuiBehaviour
{
  public AgeTransform HeaderGroup;
  public ImagedLabel HeaderDesc;
  public GameObject ItemPrefab;
  public GameObject WeaponAvailablePrefab;
  public GameObject HullBonusPrefab;
  public AgeTransform ItemsTable;

  /// <summary>
  /// A null element hides the header group; otherwise the header is bound and shown.
  /// </summary>
  public void Bind(GuiElement guiElmt = null)
  {
    if (guiElmt != null)
    {
      this.HeaderDesc.Bind(guiElmt);
      this.HeaderGroup.Visible = true;
    }
    else
      this.HeaderGroup.Visible = false;
  }

  public void AddItem(GuiElement desc, GuiElement variable)
  {
    PanelFeatureHullInfoItem component = this.CreateItem<PanelFeatureHullInfoItem>(this.ItemPrefab, "Infos");
    component.Description.Bind(desc);
    component.Variable.Bind(variable);
  }

  /// <summary>
  /// String overload for values that are not GUI elements, such as command points or the slot
  /// multiplier.
  /// </summary>
  public void AddItem(GuiElement desc, string variable)
  {
    PanelFeatureHullInfoItem component = this.CreateItem<PanelFeatureHullInfoItem>(this.ItemPrefab, "Infos");
    component.Description.Bind(desc);
    component.Variable.Bind(variable);
  }

  public void AddWeaponAvailability(GuiElement weaponElmt)
  {
    this.CreateItem<ImagedLabel>(this.WeaponAvailablePrefab, "WeaponAvailability").Bind(weaponElmt);
  }

  public void AddBonus(string bonus)
  {
    this.CreateItem<AgePrimitiveLabel>(this.HullBonusPrefab, "HullBonuses").Text = bonus;
  }

  /// <summary>
  /// Shared by all row types: instantiates the prefab under ItemsTable and asserts that the
  /// expected component exists before returning it.
  /// </summary>
  private T CreateItem<T>(GameObject prefab, string name)
  {
    AgeTransform component = this.ItemsTable.InstantiateChild(prefab, name);
    T typedComponent = component.GetComponent<T>();
    Game.AssertNotNull(typedComponent);
    return typedComponent;
  }
}
