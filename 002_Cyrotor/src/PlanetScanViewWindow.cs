/*
 * Shows the stats of the focused planet in the scan view. Load fetches the window's gui element
 * and the two stat databases. Each time the window begins to show, it reads the focused planet,
 * looks up base stats by planet type and a modifier for each planet tag, and seeds a random
 * generator from the planet's position. It then fills the left and right tables with one category
 * item per configured category. Each item is refreshed with this window, so it can read these
 * public properties, and Next and Previous input cycle to another planet.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlanetScanViewWindow : GuiScanViewWindow
{
	public PlanetScanViewWindow()
	{
	}

	public System.Random Random { get; private set; }

	public Planet Planet { get; private set; }

	public GuiPlanetTypeBaseStats GuiPlanetTypeBaseStats { get; private set; }

	public List<GuiPlanetStatsModifier> GuiPlanetStatsModifiers
	{
		get
		{
			return this.guiPlanetStatsModifiers;
		}
	}

	public override bool HandleInput(StaticString inputAction)
	{
		// Base handling of right-click and exit takes precedence.
		if (base.HandleInput(inputAction))
		{
			return true;
		}
		if (inputAction == InputAction.Next || inputAction == InputAction.Previous)
		{
			IViewService viewService = Services.GetService<IViewService>();
			// Next cycles forward and Previous cycles backward.
			PlanetScreen.CyclePlanetHelper(viewService, this.Planet, inputAction == InputAction.Next);
			return true;
		}
		return false;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.planetScanViewWindowGuiElement = (Gui.GetGuiElement(base.GetType().ToString()) as PlanetScanViewWindowGuiElement);
		// Asserted because OnBeginShow dereferences this element's category lists.
		Gui.AssertNotNull(this.planetScanViewWindowGuiElement);
		this.guiPlanetTypeBaseStatsDatabase = Databases.GetDatabase<GuiPlanetTypeBaseStats>(true);
		this.guiPlanetStatsModifierDatabase = Databases.GetDatabase<GuiPlanetStatsModifier>(true);
		yield break;
	}

	protected override void Unload()
	{
		this.guiPlanetTypeBaseStatsDatabase = null;
		this.guiPlanetStatsModifierDatabase = null;
		this.planetScanViewWindowGuiElement = null;
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.Planet = Gui.GuiGameWindowService.FocusedPlanet;
		// Runs on every show, so the window reflects whichever planet is focused at that moment.
		this.GuiPlanetTypeBaseStats = this.guiPlanetTypeBaseStatsDatabase.GetValue(this.Planet.Type, null);
		if (this.GuiPlanetTypeBaseStats == null)
		{
			Gui.LogError("Could not find GuiPlanetTypeBaseStats named '{0}'", new object[]
			{
				this.Planet.Type
			});
			// An unknown type is logged and falls back to the "PlanetTypeTerran" entry.
			this.GuiPlanetTypeBaseStats = this.guiPlanetTypeBaseStatsDatabase.GetValue("PlanetTypeTerran", null);
		}
		// Cleared first so modifiers from the previously shown planet don't remain. Tags with no
		// database entry are skipped.
		this.guiPlanetStatsModifiers.Clear();
		Tags tags = this.Planet.GetTags();
		int length = tags.Length;
		for (int i = 0; i < length; i++)
		{
			GuiPlanetStatsModifier value = this.guiPlanetStatsModifierDatabase.GetValue(tags[i], null);
			if (value != null)
			{
				this.guiPlanetStatsModifiers.Add(value);
			}
		}
		// The same node and orbit always give the same seed, so values drawn from Random repeat
		// across shows; for example, node 12 and orbit 3 give 12003. Seeds stay distinct per pair
		// while the orbit is between 0 and 999.
		this.Random = new System.Random(this.Planet.StarSystemNode.NodePosition.NodeIndex * 1000 + this.Planet.Orbit);
		// Each table reserves one child per category before RefreshCategoryItem binds them in
		// order.
		this.PlanetStatsCategoryItemsTableLeft.ReserveChildren(this.planetScanViewWindowGuiElement.CategoriesOnTheLeft.Count, this.PlanetStatsCategoryItemPrefab, "PlanetStatsCategoryItem");
		this.PlanetStatsCategoryItemsTableLeft.RefreshChildrenIList(this.planetScanViewWindowGuiElement.CategoriesOnTheLeft, new AgeTransform.RefreshTableItem<PlanetScanViewWindowGuiElement.PlanetStatsCategory>(this.RefreshCategoryItem));
		this.PlanetStatsCategoryItemsTableRight.ReserveChildren(this.planetScanViewWindowGuiElement.CategoriesOnTheRight.Count, this.PlanetStatsCategoryItemPrefab, "PlanetStatsCategoryItem");
		this.PlanetStatsCategoryItemsTableRight.RefreshChildrenIList(this.planetScanViewWindowGuiElement.CategoriesOnTheRight, new AgeTransform.RefreshTableItem<PlanetScanViewWindowGuiElement.PlanetStatsCategory>(this.RefreshCategoryItem));
	}

	private void RefreshCategoryItem(AgeTransform tableItem, PlanetScanViewWindowGuiElement.PlanetStatsCategory category, int index)
	{
		PlanetStatsCategoryItem component = tableItem.GetComponent<PlanetStatsCategoryItem>();
		if (component != null)
		{
			// The item receives the category and this window.
			component.Refresh(category, this);
		}
		this.PlanetStatsCategoryItemsTableLeft.ArrangeChildren(false);
	}

	public AgeTransform PlanetStatsCategoryItemsTableLeft;

	public AgeTransform PlanetStatsCategoryItemsTableRight;

	public Transform PlanetStatsCategoryItemPrefab;

	private PlanetScanViewWindowGuiElement planetScanViewWindowGuiElement;

	private IDatabase<GuiPlanetTypeBaseStats> guiPlanetTypeBaseStatsDatabase;

	private IDatabase<GuiPlanetStatsModifier> guiPlanetStatsModifierDatabase;

	private List<GuiPlanetStatsModifier> guiPlanetStatsModifiers = new List<GuiPlanetStatsModifier>();
}
