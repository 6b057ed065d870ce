/*
 * Builds a hull tooltip from groups instantiated as children from GroupPrefab. A headerless
 * general group lists role, size, command points, and a slot multiplier when it is above 1. A
 * weapon group headed by the weapon-availability title lists each available weapon and is hidden
 * when there are none. Children are destroyed only in Unbind; Bind adds groups without clearing.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHullInfo : GuiPanelFeature
{
  /// <summary>
  /// Keys looked up through Gui.GetGuiElement for the group header and row labels.
  /// </summary>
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
      IHullInfoProvider hullInfoProvider = target as IHullInfoProvider;
      if (hullInfoProvider == null)
      {
        this.FailAndHide("Target is not a IHullInfoProvider");
      }
      else
      {
        this.BuildTooltip(hullInfoProvider);
        // Arranged after every group is built, so the stacking includes all of them.
        this.AgeTransform.ArrangeChildren(true);
      }
    }
  }

  public override void Unbind()
  {
    // Child groups are destroyed before the base unbind.
    this.AgeTransform.DestroyAllChildren();
    base.Unbind();
  }

  private void BuildTooltip(IHullInfoProvider hull)
  {
    PanelFeatureHullInfoGroup generalGroup = this.CreateGroup();
    generalGroup.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.ShipRoleName), Gui.GetGuiElement(hull.Role));
    generalGroup.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.ShipSizeName), Gui.GetGuiElement(hull.Size));
    generalGroup.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.HullCommandPointsName), hull.CommandPoints.ToString());
    float slotMultiplier = hull.SlotMultiplier;
    // Only multipliers above 1 are listed: 1.0 is left out and 1.5 is shown.
    if ((double) slotMultiplier > 1.0)
      generalGroup.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.SlotMultiplierName), slotMultiplier.ToString());
    PanelFeatureHullInfoGroup weaponGroup = this.CreateGroup(PanelFeatureHullInfo.WeaponAvailability);
    // hasNoWeapon stays true while no weapon has been added. An empty weapon list hides the whole headed
    // group.
    bool hasNoWeapon = true;
    foreach (StaticString weaponName in hull.AvailableWeapons)
    {
      weaponGroup.AddWeaponAvailability(Gui.GetGuiElement(weaponName));
      hasNoWeapon = false;
    }
    if (!hasNoWeapon)
      return;
    weaponGroup.AgeTransform.Visible = false;
  }

  /// <summary>
  /// Instantiates a group, asserts that it has its component, then binds it with the named element
  /// as header. Without a name it binds null, which hides the header.
  /// </summary>
  private PanelFeatureHullInfoGroup CreateGroup(StaticString groupName = null)
  {
    AgeTransform component = this.AgeTransform.InstantiateChild(this.GroupPrefab, "Child");
    PanelFeatureHullInfoGroup robustComponent = component.GetComponent<PanelFeatureHullInfoGroup>();
    Game.AssertNotNull(robustComponent);
    if (null != groupName)
    {
      GuiElement guiElement = Gui.GetGuiElement(groupName);
      robustComponent.Bind(guiElement);
    }
    else
      robustComponent.Bind(null);
    return robustComponent;
  }
}
