using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Builds the hull tooltip from prefab groups created on each bind, and Unbind destroys them.
/// </summary>
public class PanelFeatureHullInfo : GuiPanelFeature
{
  private static readonly StaticString WeaponAvailability = (StaticString) "HullInfoWeaponAvailabilityCategory";
  private static readonly StaticString ShipRoleName = (StaticString) "HullInfoShipRole";
  private static readonly StaticString ShipSizeName = (StaticString) "HullInfoShipSize";
  private static readonly StaticString HullCommandPointsName = (StaticString) "HullInfoHullCommandPoints";
  private static readonly StaticString SlotMultiplierName = (StaticString) "HullInfoSlotMultiplier";
  public GameObject GroupPrefab;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      this.FailAndHide("Target is null");
    }
    else
    {
      IHullInfoProvider target1 = target as IHullInfoProvider;
      if (target1 == null)
      {
        this.FailAndHide("Target is not a IHullInfoProvider");
      }
      else
      {
        this.BuildTooltip(target1);
        this.AgeTransform.ArrangeChildren(true);
      }
    }
  }

  public override void Unbind()
  {
    // Children are destroyed before the base unbind, so a rebind starts empty rather than stacking
    // groups.
    this.AgeTransform.DestroyAllChildren();
    base.Unbind();
  }

  private void BuildTooltip(IHullInfoProvider hull)
  {
    PanelFeatureHullInfoGroup group1 = this.CreateGroup();
    group1.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.ShipRoleName), Gui.GetGuiElement(hull.Role));
    group1.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.ShipSizeName), Gui.GetGuiElement(hull.Size));
    group1.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.HullCommandPointsName), hull.CommandPoints.ToString());
    float slotMultiplier = hull.SlotMultiplier;
    // The slot multiplier row appears only above 1.
    if ((double) slotMultiplier > 1.0)
      group1.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.SlotMultiplierName), slotMultiplier.ToString());
    PanelFeatureHullInfoGroup group2 = this.CreateGroup(PanelFeatureHullInfo.WeaponAvailability);
    // flag stays true while no weapon has been added. An empty weapon list hides the whole headed
    // group.
    bool flag = true;
    foreach (StaticString current in hull.AvailableWeapons)
    {
      group2.AddWeaponAvailability(Gui.GetGuiElement(current));
      flag = false;
    }
    if (!flag)
      return;
    group2.AgeTransform.Visible = false;
  }

  /// <summary>
  /// A null groupName gives a group with its header hidden.
  /// </summary>
  private PanelFeatureHullInfoGroup CreateGroup(StaticString groupName = null)
  {
    AgeTransform component = this.AgeTransform.InstantiateChild((Object) this.GroupPrefab, "Child");
    PanelFeatureHullInfoGroup robustComponent = component.GetComponent<PanelFeatureHullInfoGroup>();
    Game.AssertNotNull(robustComponent);
    if ((StaticString) null != groupName)
    {
      GuiElement guiElement = Gui.GetGuiElement(groupName);
      robustComponent.Bind(guiElement);
    }
    else
      robustComponent.Bind((GuiElement) null);
    return robustComponent;
  }
}
