/*
 * Fills a planet tooltip panel with one row per planet property and a colonization status line.
 * Bind checks the target and builds the row list from the provider. It then sizes the table to
 * that list, lets the table call RefreshPlanetGameplayTypeItem for each row, and lays out the
 * panel.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeaturePlanetProperties : GuiPanelFeature
{
  public AgePrimitiveLabel ColonizableStatusLabel;
  public Transform PlanetPropertyPrefab;
  public AgeTransform PlanetPropertiesTable;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IPlanetPropertiesProvider planetPropertiesProvider = this.target as IPlanetPropertiesProvider;
      if (planetPropertiesProvider == null)
      {
        FailAndHide("Target '{0}' is not a IPlanetPropertiesProvider.", new object[1] { this.target });
      }
      else
      {
        List<StaticString> planetGameplayTypes = planetPropertiesProvider.PlanetGameplayTypes;
        // The two inserts at index 0 put size before type: gameplay types [A, B] become [Size,
        // Type, A, B], so four rows are reserved.
        planetGameplayTypes.Insert(0, planetPropertiesProvider.PlanetType);
        planetGameplayTypes.Insert(0, planetPropertiesProvider.PlanetSize);
        this.PlanetPropertiesTable.ReserveChildren(planetGameplayTypes.Count, this.PlanetPropertyPrefab, "PlanetProperty");
        this.PlanetPropertiesTable.RefreshChildrenIList<StaticString>(planetGameplayTypes, new AgeTransform.RefreshTableItem<StaticString>(this.RefreshPlanetGameplayTypeItem));
        this.PlanetPropertiesTable.ArrangeChildren(false);
        this.ColonizableStatusLabel.Text = planetPropertiesProvider.GetColonizationStatus(Gui.PlayerEmpire);
        this.AgeTransform.ArrangeChildren(false);
        // Layout may leave the panel shorter than minimumHeight, so its height is raised to at
        // least that value.
        this.AgeTransform.Height = Mathf.Max(this.AgeTransform.Height, this.minimumHeight);
      }
    }
  }

  private void RefreshPlanetGameplayTypeItem(AgeTransform tableItem, StaticString planetGameplayTypeName, int index)
  {
    PlanetGameplayTypeItem component = tableItem.GetComponent<PlanetGameplayTypeItem>();
    // A row whose prefab has no PlanetGameplayTypeItem is left as it is.
    if (!(component != null))
      return;
    component.Bind((string) planetGameplayTypeName, null);
  }
}
