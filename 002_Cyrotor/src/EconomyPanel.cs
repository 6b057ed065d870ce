/*
 * Hosts an economy view made of four sub-panels, for luxuries, strategics, recipes and trade
 * companies, which it loads, shows, hides, refreshes and binds as a group. OnGameCreated builds
 * the resource header rows once per game, and OnGameReleasing destroys them. When the player
 * empire changes, the new empire's treasury, science and commerce departments are subscribed and
 * passed to the sub-panels. Each department event only sets Dirty, and Refresh then refreshes
 * every sub-panel. The strategic group is visible only while the treasury reports that strategic
 * resources can be used for recipes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EconomyPanel : GuiPanel
{
	/// <summary>
	/// Cap on luxury header entries. OnGameCreated applies the same 8 as a literal, so the two
	/// values must change together.
	/// </summary>
	public const int LuxuriesResourcesFamiliesNumber = 8;

	/// <summary>
	/// Cap on strategic header entries. OnGameCreated applies the same 6 as a literal, so the two
	/// values must change together.
	/// </summary>
	public const int StrategicResourcesFamiliesNumber = 6;

	public TradeCompaniesPanel TradeCompaniesPanel;

	public Transform ResourceHeaderPrefab;

	public AgeTransform StrategicsGroup;

	public AgeTransform LuxuryResourcesHeaderTable;

	public AgeTransform StrategicResourcesHeaderTable;

	public ResourcesPanel LuxuriesPanel;

	public ResourcesPanel StrategicsPanel;

	public RecipesPanel RecipesPanel;

	public AgeTransform MarketUpdateGroup;

	private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

	private DepartmentOfScience privateDepartmentOfScience;

	private DepartmentOfCommerce privateDepartmentOfCommerce;

	public Empire InspectedEmpire
	{
		get;
		private set;
	}

	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return this.privateDepartmentOfTheTreasury;
		}
		set
		{
			if (this.privateDepartmentOfTheTreasury != null)
			{
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange -= new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
				this.privateDepartmentOfTheTreasury.RecipeCollectionChange -= new CollectionChangeEventHandler(this.DepartmentOfTheTreasury_RecipeCollectionChange);
				this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= new EventHandler(this.DepartmentOfTheTreasury_ResourceCollectionPassEnded);
			}
			this.privateDepartmentOfTheTreasury = value;
			if (this.privateDepartmentOfTheTreasury != null)
			{
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
				this.privateDepartmentOfTheTreasury.RecipeCollectionChange += new CollectionChangeEventHandler(this.DepartmentOfTheTreasury_RecipeCollectionChange);
				this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += new EventHandler(this.DepartmentOfTheTreasury_ResourceCollectionPassEnded);
			}
		}
	}

	private DepartmentOfScience DepartmentOfScience
	{
		get
		{
			return this.privateDepartmentOfScience;
		}
		set
		{
			if (this.privateDepartmentOfScience != null)
			{
				this.privateDepartmentOfScience.TechnologyUnlocked -= new DepartmentOfScience.TechnologyUnlockedEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
			}
			this.privateDepartmentOfScience = value;
			if (this.privateDepartmentOfScience != null)
			{
				this.privateDepartmentOfScience.TechnologyUnlocked += new DepartmentOfScience.TechnologyUnlockedEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
			}
		}
	}

	private DepartmentOfCommerce DepartmentOfCommerce
	{
		get
		{
			return this.privateDepartmentOfCommerce;
		}
		set
		{
			if (this.privateDepartmentOfCommerce != null)
			{
				this.privateDepartmentOfCommerce.TradingCompanyCreated -= new EventHandler<TradingCompanyCreatedEventArgs>(this.DepartmentOfCommerce_TradingCompanyCreated);
			}
			this.privateDepartmentOfCommerce = value;
			if (this.privateDepartmentOfCommerce != null)
			{
				this.privateDepartmentOfCommerce.TradingCompanyCreated += new EventHandler<TradingCompanyCreatedEventArgs>(this.DepartmentOfCommerce_TradingCompanyCreated);
			}
		}
	}

	public override void Load()
	{
		base.Load();
		this.TradeCompaniesPanel.Load();
		this.LuxuriesPanel.Load();
		this.StrategicsPanel.Load();
		this.RecipesPanel.Load();
	}

	public override void Unload()
	{
		this.TradeCompaniesPanel.Unload();
		this.LuxuriesPanel.Unload();
		this.StrategicsPanel.Unload();
		this.RecipesPanel.Unload();
		base.Unload();
	}

	public void OnGameCreated()
	{
		// Resources are taken in the order the provider lists them. With 10 luxury resources, only
		// the first 8 get a header and the last 2 get none.
		List<GuiResource> luxuryResources = new List<GuiResource>();
		List<GuiResource> strategicResources = new List<GuiResource>();
		foreach (GuiResource guiResource in Gui.GuiWrapperProviderService.GuiResources)
		{
			if (guiResource.ResourceType == ResourceDefinition.Type.Luxury && luxuryResources.Count < 8)
			{
				luxuryResources.Add(guiResource);
			}
			if (guiResource.ResourceType == ResourceDefinition.Type.Strategic && strategicResources.Count < 6)
			{
				strategicResources.Add(guiResource);
			}
		}
		// ReserveChildren creates one header per kept resource. RefreshChildrenIList then fills
		// each header through RefreshResourceHeader, passing the resource and its index.
		this.LuxuryResourcesHeaderTable.ReserveChildren(luxuryResources.Count, this.ResourceHeaderPrefab, "LuxuryHeader");
		this.LuxuryResourcesHeaderTable.RefreshChildrenIList<GuiResource>(luxuryResources, new AgeTransform.RefreshTableItem<GuiResource>(this.RefreshResourceHeader));
		this.StrategicResourcesHeaderTable.ReserveChildren(strategicResources.Count, this.ResourceHeaderPrefab, "StrategicHeader");
		this.StrategicResourcesHeaderTable.RefreshChildrenIList<GuiResource>(strategicResources, new AgeTransform.RefreshTableItem<GuiResource>(this.RefreshResourceHeader));
	}

	public void OnGameReleasing()
	{
		// Headers are built per game, so releasing the game destroys them and OnGameCreated builds
		// them again.
		this.LuxuryResourcesHeaderTable.DestroyAllChildren();
		this.StrategicResourcesHeaderTable.DestroyAllChildren();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.LuxuriesPanel.Show();
		// Reads through the treasury, so an empire must be bound before the panel is shown.
		this.StrategicsGroup.Visible = this.DepartmentOfTheTreasury.CanUseStrategicForRecipe;
		if (this.StrategicsGroup.Visible)
		{
			this.StrategicsPanel.Show();
		}
		this.RecipesPanel.Show();
		this.TradeCompaniesPanel.Show();
		ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(tutorialManagementService);
		// The tutorial key is the panel's full type name, and OnEndHide removes the same key.
		tutorialManagementService.AddKey(base.GetType().ToString());
		this.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		this.RecipesPanel.Hide();
		this.LuxuriesPanel.Hide();
		// The strategic panel is hidden only if it was shown, because OnBeginShow skips it when
		// strategic recipes are unavailable.
		if (this.StrategicsPanel.Shown)
		{
			this.StrategicsPanel.Hide();
		}
		this.TradeCompaniesPanel.Hide();
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(tutorialManagementService);
		tutorialManagementService.RemoveKey(base.GetType().ToString());
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.TradeCompaniesPanel.RefreshNow();
		this.LuxuriesPanel.RefreshNow();
		// Checked again on each refresh, so the strategic panel is shown the first time the
		// capability appears while the view is open.
		this.StrategicsGroup.Visible = this.DepartmentOfTheTreasury.CanUseStrategicForRecipe;
		if (this.StrategicsGroup.Visible)
		{
			if (!this.StrategicsPanel.Shown)
			{
				this.StrategicsPanel.Show();
			}
			this.StrategicsPanel.RefreshNow();
		}
		this.RecipesPanel.RefreshNow();
	}

	private void RefreshResourceHeader(AgeTransform item, GuiResource guiResource, int index)
	{
		AgePrimitiveImage component = item.GetComponent<AgePrimitiveImage>();
		// The image, tint and tooltip text come from the extended element for the resource's
		// TargetEffect. The tooltip is anchored to the header item.
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(guiResource.TargetEffect);
		component.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
		component.TintColor = extendedGuiElement.Color;
		component.AgeTransform.AgeTooltip.Content = extendedGuiElement.Description;
		component.AgeTransform.AgeTooltip.Anchor = item;
	}

	private void BindInspectedEmpire()
	{
		// Departments are assigned first: their setters attach the handlers, and the luxury and
		// strategic panels receive the treasury read back from the property.
		this.DepartmentOfTheTreasury = this.InspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
		this.DepartmentOfScience = this.InspectedEmpire.GetAgency<DepartmentOfScience>();
		this.DepartmentOfCommerce = this.InspectedEmpire.GetAgency<DepartmentOfCommerce>();
		this.TradeCompaniesPanel.BindInspectedEmpire(this.InspectedEmpire);
		this.LuxuriesPanel.Bind(this.InspectedEmpire, this.DepartmentOfTheTreasury);
		this.StrategicsPanel.Bind(this.InspectedEmpire, this.DepartmentOfTheTreasury);
		this.RecipesPanel.BindInspectedEmpire(this.InspectedEmpire);
	}

	private void UnbindInspectedEmpire()
	{
		// Sub-panels are released before the department properties are set to null, which detaches
		// the department handlers.
		this.LuxuriesPanel.Unbind();
		this.StrategicsPanel.Unbind();
		this.RecipesPanel.UnbindInspectedEmpire();
		this.TradeCompaniesPanel.UnbindInspectedEmpire();
		this.DepartmentOfCommerce = null;
		this.DepartmentOfTheTreasury = null;
		this.DepartmentOfScience = null;
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		// The old empire is unbound before the reference is replaced. A null new empire leaves the
		// panel unbound and does not set Dirty.
		if (this.InspectedEmpire != null)
		{
			this.UnbindInspectedEmpire();
		}
		this.InspectedEmpire = playerEmpire;
		if (this.InspectedEmpire != null)
		{
			this.BindInspectedEmpire();
			this.Dirty = true;
		}
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfTheTreasury_RecipeCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement scienceConstructibleElement)
	{
		this.Dirty = true;
	}

	private void DepartmentOfCommerce_TradingCompanyCreated(object sender, TradingCompanyCreatedEventArgs e)
	{
		this.Dirty = true;
	}
}
