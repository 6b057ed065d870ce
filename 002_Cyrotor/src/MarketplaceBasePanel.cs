using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

/// <summary>
/// Abstract base for marketplace sub-panels. It keeps the owning marketplace screen and the
/// inspected empire between Bind and Unbind, and a weak reference to the trading service between
/// Load and Unload.
/// </summary>
public abstract class MarketplaceBasePanel : GuiPanel
{
	protected MarketplaceBasePanel()
	{
	}

	protected MarketplacePanel MarketplaceScreen { get; set; }

	protected GuiEmpire InspectedGuiEmpire { get; set; }

	protected Cyrotor.WeakReference<ITradingManagementService> TradingManagementService { get; set; }

	public override void Load()
	{
		base.Load();
		this.TradingManagementService = Services.GetServiceWeakRef<ITradingManagementService>();
	}

	public override void Unload()
	{
		base.Unload();
		this.TradingManagementService = null;
	}

	public virtual void Bind(MarketplacePanel marketplaceScreen, GuiEmpire inspectedGuiEmpire)
	{
		this.MarketplaceScreen = marketplaceScreen;
		this.InspectedGuiEmpire = inspectedGuiEmpire;
	}

	public virtual void Unbind()
	{
		this.InspectedGuiEmpire = null;
		this.MarketplaceScreen = null;
	}

	/// <summary>
	/// Empty hook that subclasses override to update their interaction state.
	/// </summary>
	public virtual void RefreshInteraction()
	{
	}
}
