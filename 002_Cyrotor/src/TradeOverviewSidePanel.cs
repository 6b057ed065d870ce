/*
 * Side panel that summarizes an empire's trading network. It counts trading companies, their
 * subsidiaries and the available external subsidiaries, splitting each into active and inactive,
 * where inactive means lost or disabled. Each count goes into a localized label, and three tables
 * are filled with one TradeLocationItem row per entry. BindInspectedEmpire subscribes to the
 * empire's Refreshed event and the commerce department's collection change event, and both
 * handlers only set Dirty. UnbindInspectedEmpire removes those subscriptions and unbinds every
 * row. The panel height follows the content table, capped at MaxHeight times the current upscale
 * factor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class TradeOverviewSidePanel : SidePanel
{
	public AgePrimitiveLabel NumberOfTradingCompaniesValue;
	public AgePrimitiveLabel NumberOfTradingCompanySubsidiariesValue;
	public AgePrimitiveLabel NumberOfExternalTradingCompanySubsidiariesValue;

	public AgeTransform ContentTable;
	public AgeTransform HeadquarterLocationsTable;
	public AgeTransform BranchLocationsTable;
	public AgeTransform ExternalBranchLocationsTable;
	public Transform TradeLocationPrefab;

	public Empire InspectedEmpire { get; private set; }

	public DepartmentOfCommerce DepartmentOfCommerce
	{
		get { return this.privateDepartmentOfCommerce; }
		// Moves the collection-change subscription from the old department to the new one.
		// Assigning null just detaches it.
		private set
		{
			if (this.privateDepartmentOfCommerce != null)
			{
				this.privateDepartmentOfCommerce.TradingCompanyCollectionChange -= this.DepartmentOfCommerce_TradingCompanyCollectionChange;
			}
			this.privateDepartmentOfCommerce = value;
			if (this.privateDepartmentOfCommerce != null)
			{
				this.privateDepartmentOfCommerce.TradingCompanyCollectionChange += this.DepartmentOfCommerce_TradingCompanyCollectionChange;
			}
		}
	}

	/// <summary>
	/// Expects a non-null empire that has a DepartmentOfCommerce. It does not detach from a
	/// previously bound empire, so pair it with UnbindInspectedEmpire before binding another.
	/// </summary>
	public void BindInspectedEmpire(Empire empire)
	{
		this.InspectedEmpire = empire;
		this.InspectedEmpire.Refreshed += this.InspectedEmpire_Refreshed;
		
		this.DepartmentOfCommerce = this.InspectedEmpire.GetAgency<DepartmentOfCommerce>();
		Gui.AssertNotNull(this.DepartmentOfCommerce);

		this.Dirty = true;
	}

	public void UnbindInspectedEmpire()
	{
		if (this.InspectedEmpire != null)
		{
			this.InspectedEmpire.Refreshed -= this.InspectedEmpire_Refreshed;
		}

		// Rows in all three tables are unbound before the department and the empire are cleared.
		foreach (var tradeLocationItem in this.HeadquarterLocationsTable.GetChildren<TradeLocationItem>(true))
		{
			tradeLocationItem.Unbind();
		}

		foreach (var tradeLocationItem in this.BranchLocationsTable.GetChildren<TradeLocationItem>(true))
		{
			tradeLocationItem.Unbind();
		}

		foreach (var tradeLocationItem in this.ExternalBranchLocationsTable.GetChildren<TradeLocationItem>(true))
		{
			tradeLocationItem.Unbind();
		}

		// Going through the setter also removes the collection-change handler.
		this.DepartmentOfCommerce = null;
		this.InspectedEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();

		// Counters are reset on each refresh. A lost or disabled company counts as inactive.
		this.activeCompanies = 0;
		this.inactiveCompanies = 0;
		ReadOnlyCollection<TradingCompany> tradingCompanies = this.DepartmentOfCommerce.TradingCompanies;
		for (int t = 0; t < tradingCompanies.Count; t++)
		{
			var tradingCompany = tradingCompanies[t];
			if (tradingCompany.IsLost || tradingCompany.IsDisabled)
			{
				this.inactiveCompanies++;
			}
			else
			{
				this.activeCompanies++;
			}
		}

		string activeCompaniesText = this.activeCompanies.ToString();
		// The inactive count is appended in parentheses inside color markup that Gui.RevertString
		// closes. For example, 3 active and 1 inactive gives "3" followed by the marked-up " (1)".
		if (this.inactiveCompanies > 0)
		{
			activeCompaniesText = activeCompaniesText + "#E73C3C# (" + this.inactiveCompanies.ToString() + ")" + Gui.RevertString;
		}
		// The plural key is used only when the total count, active and inactive together, is above
		// one, so zero uses the singular key. The second argument is the empire's available
		// headquarters property.
		this.NumberOfTradingCompaniesValue.Text = Gui.Localize(tradingCompanies.Count > 1 ? "%EconomySideTradeCompaniesTitlePlural" : "%EconomySideTradeCompaniesTitleSingle", activeCompaniesText, this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters).ToString(0, false, false));

		// The table is hidden when it is empty. Otherwise rows are reserved from the prefab, one
		// row is bound per company through RefreshTradeHeadquarter, and the rows are arranged.
		this.HeadquarterLocationsTable.Visible = tradingCompanies.Count > 0;
		if (this.HeadquarterLocationsTable.Visible)
		{
			this.HeadquarterLocationsTable.ReserveChildren(tradingCompanies.Count, this.TradeLocationPrefab, "TradeHeadquarter");
			this.HeadquarterLocationsTable.RefreshChildrenIList(tradingCompanies, this.RefreshTradeHeadquarter);
			this.HeadquarterLocationsTable.ArrangeChildren();
		}

		this.activeBranches = 0;
		this.inactiveBranches = 0;
		// Copied into a list so that the subsidiaries can be counted and indexed, and so the table
		// can refresh from an IList.
		var subsidiaries = new List<TradingCompanyStructure>(this.DepartmentOfCommerce.EnumerableTradingCompanySubsidiaries);
		for (int s = 0; s < subsidiaries.Count; s++)
		{
			var tradingCompanyStructure = subsidiaries[s];
			if (tradingCompanyStructure.IsLost || tradingCompanyStructure.IsDisabled)
			{
				this.inactiveBranches++;
			}
			else
			{
				this.activeBranches++;
			}
		}
		activeCompaniesText = this.activeBranches.ToString();
		if (this.inactiveBranches > 0)
		{
			activeCompaniesText = activeCompaniesText + "#E73C3C# (" + this.inactiveBranches.ToString() + ")" + Gui.RevertString;
		}
		// The second argument here is the empire's maximum subsidiaries property.
		this.NumberOfTradingCompanySubsidiariesValue.Text = Gui.Localize(subsidiaries.Count > 1 ? "%EconomySideTradeSubsidiariesTitlePlural" : "%EconomySideTradeSubsidiariesTitleSingle", activeCompaniesText, this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanySubsidiaries).ToString(0, false, false));

		this.BranchLocationsTable.Visible = subsidiaries.Count > 0;
		if (this.BranchLocationsTable.Visible)
		{
			this.BranchLocationsTable.ReserveChildren(subsidiaries.Count, this.TradeLocationPrefab, "TradeBranch");
			this.BranchLocationsTable.RefreshChildrenIList(subsidiaries, this.RefreshTradeBranch);
			this.BranchLocationsTable.ArrangeChildren();
		}

		this.activeExternalBranches = 0;
		this.inactiveExternalBranches = 0;
		var availableExternalSubsidiaries = this.DepartmentOfCommerce.GetAvailableExternalSubsidiaries();
		for (int i = 0; i < availableExternalSubsidiaries.Count; i++)
		{
			var tradingCompanyStructure = availableExternalSubsidiaries[i];
			if (tradingCompanyStructure.IsLost || tradingCompanyStructure.IsDisabled)
			{
				this.inactiveExternalBranches++;
			}
			else
			{
				this.activeExternalBranches++;
			}
		}
		activeCompaniesText = this.activeExternalBranches.ToString();
		if (this.inactiveExternalBranches > 0)
		{
			activeCompaniesText = activeCompaniesText + "#E73C3C# (" + this.inactiveExternalBranches.ToString() + ")" + Gui.RevertString;
		}
		// Unlike the other two labels, this one is given no limit value.
		this.NumberOfExternalTradingCompanySubsidiariesValue.Text = Gui.Localize(availableExternalSubsidiaries.Count > 1 ? "%EconomySideTradeExternalSubsidiariesTitlePlural" : "%EconomySideTradeExternalSubsidiariesTitleSingle", activeCompaniesText);

		this.ExternalBranchLocationsTable.Visible = availableExternalSubsidiaries.Count > 0;
		if (this.ExternalBranchLocationsTable.Visible)
		{
			// External rows are reserved under the same "TradeBranch" name as own branches but are
			// bound through RefreshExternalTradeBranch.
			this.ExternalBranchLocationsTable.ReserveChildren(availableExternalSubsidiaries.Count, this.TradeLocationPrefab, "TradeBranch");
			this.ExternalBranchLocationsTable.RefreshChildrenIList(availableExternalSubsidiaries, this.RefreshExternalTradeBranch);
			this.ExternalBranchLocationsTable.ArrangeChildren();
		}

		// The content table is arranged after the three sub-tables so its height includes them.
		// With MaxHeight 552 and an upscale factor of 1.5, the panel is capped at 828.
		this.ContentTable.ArrangeChildren();
		this.AgeTransform.Height = Mathf.Min(this.ContentTable.Height, this.MaxHeight * AgeUtils.CurrentUpscaleFactor());
	}

	void RefreshTradeHeadquarter(AgeTransform tableItem, TradingCompany tradingCompany, int index)
	{
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Gui.AssertNotNull(gameEntityRepositoryService);

		var tradeLocationItem = tableItem.GetComponent<TradeLocationItem>();
		// Binds the company's headquarters structure, flagged active unless the company is lost or
		// disabled.
		tradeLocationItem.BindStructure(tradingCompany.Headquarters, tradingCompany.IsDisabled == false && tradingCompany.IsLost == false, "Headquarter");
	}

	void RefreshTradeBranch(AgeTransform tableItem, TradingCompanyStructure subsidiary, int index)
	{
		var tradeLocationItem = tableItem.GetComponent<TradeLocationItem>();
		// Flagged active unless the subsidiary is lost or disabled.
		tradeLocationItem.BindStructure(subsidiary, subsidiary.IsDisabled == false && subsidiary.IsLost == false, "Branch");
	}

	void RefreshExternalTradeBranch(AgeTransform tableItem, TradingCompanyStructure subsidiary, int index)
	{
		var tradeLocationItem = tableItem.GetComponent<TradeLocationItem>();
		// Same rule as for own branches, with the "ExternalBranch" label.
		tradeLocationItem.BindStructure(subsidiary, subsidiary.IsDisabled == false && subsidiary.IsLost == false, "ExternalBranch");
	}

	void InspectedEmpire_Refreshed(object sender)
	{
		// Only marks the panel dirty.
		this.Dirty = true;
	}

	void DepartmentOfCommerce_TradingCompanyCollectionChange(object sender, TradingCompanyCollectionChangeEventArgs e)
	{
		// Any change to the company collection only marks the panel dirty.
		this.Dirty = true;
	}

	/// <summary>
	/// Unscaled height cap. Refresh multiplies it by the current upscale factor.
	/// </summary>
	public float MaxHeight = 552f;

	private int activeCompanies;
	private int inactiveCompanies;

	private int activeBranches;
	private int inactiveBranches;

	private int activeExternalBranches;
	private int inactiveExternalBranches;

	private DepartmentOfCommerce privateDepartmentOfCommerce;
}
