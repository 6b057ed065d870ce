/*
 * Shows one trading company as a row: title, icon, level, experience progress, headquarters
 * location, income, route counts and improvement buttons. Bind stores the company wrapper, the
 * inspected empire and its commerce agency, fills the interpreter context, binds the improvement
 * items and then calls Refresh. Refresh rebuilds the static info first and then the
 * state-dependent part, where a lost company or one without routes gets a warning instead of
 * income and routes. Buying an improvement and renaming both post orders through the active player
 * controller and then refresh the row. Unbind undoes each step of Bind.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class TradeCompanyLine : GuiBehaviour
{
	/// <summary>
	/// Created anew on every Bind and set to null by Unbind; every refresh path reads it, so
	/// Refresh and the click handlers only work while the row is bound.
	/// </summary>
	public GuiTradingCompany GuiTradingCompany { get; private set; }

	public Empire InspectedEmpire { get; private set; }

	/// <summary>
	/// Agency of the inspected empire; the rename check walks its TradingCompanies to find name
	/// clashes.
	/// </summary>
	public DepartmentOfCommerce DepartmentOfCommerce { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		// Fills ImprovementItems from this object's children, replacing whatever array was
		// assigned to the public field, so later binding and visibility loops act on the items
		// found here.
		this.ImprovementItems = base.GetComponentsInChildren<TradeCompanyImprovementItem>();
	}

	/// <summary>
	/// Improvement items are bound before the company fields are set, and Refresh runs last because
	/// it reads GuiTradingCompany, DepartmentOfCommerce and the improvement items set up here.
	/// </summary>
	public void Bind(TradingCompany tradingCompany, Empire empire)
	{
		this.ToggleImprovementBind(true);
		this.GuiTradingCompany = new GuiTradingCompany(tradingCompany);
		this.InspectedEmpire = empire;
		this.DepartmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
		// Clearing first keeps the entries of a previously bound company from staying in the
		// context when the row is reused.
		this.interpreterContext.Clear();
		this.interpreterContext.Register(InterpreterContext.ContextName, tradingCompany.SimulationObject);
		this.interpreterContext.Register("StockLocation", empire);
		this.HighlightTarget.Specify(tradingCompany.LocalizedName);
		this.Refresh();
	}

	/// <summary>
	/// Reverses Bind: unbinds the improvement items, removes the highlight registration, empties
	/// the interpreter context and drops the bound references.
	/// </summary>
	public void Unbind()
	{
		this.ToggleImprovementBind(false);
		this.HighlightTarget.Unregister();
		this.interpreterContext.Clear();
		this.GuiTradingCompany = null;
		this.InspectedEmpire = null;
		this.DepartmentOfCommerce = null;
	}

	private void ToggleImprovementBind(bool isBind)
	{
		if (isBind)
		{
			// Both definitions are fetched by fixed name and handed to items according to each
			// item's ResourceType, so every Dust item gets the same dust definition and every
			// Luxury item the luxury one.
			IDatabase<TradingCompanyImprovementDefinition> database = Databases.GetDatabase<TradingCompanyImprovementDefinition>(false);
			TradingCompanyImprovementDefinition dustImprovementDefinition = database.GetValue("TradingCompanyImprovementDust");
			TradingCompanyImprovementDefinition luxuryImprovementDefinition = database.GetValue("TradingCompanyImprovementLuxury");
			TradeCompanyImprovementItem[] improvementItems = this.ImprovementItems;
			for (int i = 0; i < improvementItems.Length; i++)
			{
				TradeCompanyImprovementItem tradeCompanyImprovementItem = improvementItems[i];
				switch (tradeCompanyImprovementItem.ResourceType)
				{
				case TradeCompanyImprovementItem.ImprovementResourceType.Dust:
					tradeCompanyImprovementItem.Bind(dustImprovementDefinition, base.gameObject);
					break;
				case TradeCompanyImprovementItem.ImprovementResourceType.Luxury:
					tradeCompanyImprovementItem.Bind(luxuryImprovementDefinition, base.gameObject);
					break;
				// An item with any other resource type only logs a warning and stays unbound.
				default:
					Gui.LogWarning("Improvement Resource Type not recognized");
					break;
				}
			}
		}
		else
		{
			// Unbinding ignores ResourceType, so items that were skipped during binding are still
			// asked to unbind.
			TradeCompanyImprovementItem[] improvementItems = this.ImprovementItems;
			for (int i = 0; i < improvementItems.Length; i++)
			{
				TradeCompanyImprovementItem tradeCompanyImprovementItem = improvementItems[i];
				tradeCompanyImprovementItem.Unbind();
			}
		}
	}

	/// <summary>
	/// Info is refreshed before state because the state part later re-arranges the line groups
	/// around the labels set by the info part.
	/// </summary>
	public void Refresh()
	{
		this.RefreshCompanyInfo();
		this.RefreshCompanyCurrentState();
	}

	private void RefreshCompanyInfo()
	{
		this.CompanyTitle.Text = this.GuiTradingCompany.Title;
		this.CompanyTitle.AgeTransform.AgeTooltip.Content = Gui.Localize("%TradingCompanyLabelRenameDescription", new object[]
		{
			this.GuiTradingCompany.Title
		});
		this.CompanyIcon.Image = this.GuiTradingCompany.GetImage(Gui.ImageSize.Small);
		this.CompanyLevel.Text = this.GuiTradingCompany.Level.ToString();
		// The gauge shows progress within the current level only. Example: experience 150,
		// threshold 200, previous threshold 100 gives 50 of 100, and the tooltip shows 50 and 100
		// after truncation to int.
		float experience = this.GuiTradingCompany.TradingCompany.Experience;
		float experienceThreshold = this.GuiTradingCompany.TradingCompany.ExperienceThreshold;
		float previousExperienceThreshold = this.GuiTradingCompany.TradingCompany.PreviousExperienceThreshold;
		experience -= previousExperienceThreshold;
		experienceThreshold -= previousExperienceThreshold;
		this.ExperienceProgressGauge.Refresh(experience, experienceThreshold);
		this.ExperienceProgressGauge.AgeTransform.AgeTooltip.Content = Gui.Localize("%EconomyTradingCompanyLevelDescription", new object[]
		{
			(int)experience,
			(int)experienceThreshold
		});
		string key;
		IGameEntityWithGalaxyPosition iGameEntityWithGalaxyPosition;
		Color tintColor;
		// Gives the location text and its tint for the headquarters; the game entity it also
		// returns is not used here.
		global::GuiTradingCompany.GetStructureLocation(this.GuiTradingCompany.TradingCompany.Headquarters, out key, out iGameEntityWithGalaxyPosition, out tintColor);
		this.HeadquarterLocation.Text = key;
		this.HeadquarterLocation.TintColor = tintColor;
	}

	private void RefreshCompanyCurrentState()
	{
		// Every optional group is hidden and the title margin reset first, so each branch below
		// only has to show what it needs and nothing from an earlier refresh stays visible.
		this.IncomeGroup.Visible = false;
		this.RoutesGroup.Visible = false;
		this.ToggleImprovementVisibility(false);
		this.WarningGroup.Visible = false;
		this.TitleGroup.PixelMarginRight = 0f;
		int tradingRoutesCount = this.GuiTradingCompany.TradingCompany.TradingRoutesCount;
		// A lost company takes priority: its warning with the turns left before destruction is
		// shown even when it still has routes, and the zero-routes warning only appears for
		// companies that are not lost.
		if (this.GuiTradingCompany.IsLost)
		{
			this.WarningGroup.Visible = true;
			this.WarningLabel.Text = Gui.Localize("%EconomyCompanyLostTitle", new object[]
			{
				this.GuiTradingCompany.TurnsBeforeDestruction
			});
			this.WarningLabel.AgeTransform.AgeTooltip.Content = "%EconomyCompanyLostDescription";
		}
		else if (tradingRoutesCount == 0)
		{
			this.WarningGroup.Visible = true;
			this.WarningLabel.Text = "%EconomyNoBranchesTitle";
			this.WarningLabel.AgeTransform.AgeTooltip.Content = "%EconomyNoBranchesDescription";
		}
		else
		{
			this.IncomeGroup.Visible = true;
			this.RoutesGroup.Visible = true;
			this.ToggleImprovementVisibility(true);
			// The income table is rebuilt with duplet prefabs; the no-income label shows when
			// ResourceIncome is null or empty.
			this.GuiTradingCompany.FormatResourceIncome(this.IncomeTable, this.DupletPrefab, this.IncomeTooltip);
			this.NoIncomeLabel.Visible = (this.GuiTradingCompany.TradingCompany.ResourceIncome == null || this.GuiTradingCompany.TradingCompany.ResourceIncome.Count == 0);
			// After the scroll view is reset, its layout depends on whether the table fits inside
			// it.
			this.IncomeTableSW.ResetUp();
			if (this.IncomeTable.Height <= this.IncomeTableSW.AgeTransform.Height)
			{
				// The table fits, so the scroll view shrinks to the table height and is centred
				// vertically. Example: a 40-pixel table gives a height of 40 and an offset of -20
				// from the 50% line.
				this.IncomeTableSW.AgeTransform.PercentTop = 50f;
				this.IncomeTableSW.AgeTransform.AttachBottom = false;
				this.IncomeTableSW.AgeTransform.Height = this.IncomeTable.Height;
				this.IncomeTableSW.AgeTransform.PixelMarginTop = 0f;
				this.IncomeTableSW.AgeTransform.PixelOffsetTop = -0.5f * this.IncomeTable.Height;
			}
			else
			{
				// The table is taller than the view, so the view is anchored at the top, stretched
				// to the bottom, and given a top margin equal to its bottom margin.
				this.IncomeTableSW.AgeTransform.PercentTop = 0f;
				this.IncomeTableSW.AgeTransform.AttachBottom = true;
				this.IncomeTableSW.AgeTransform.PixelOffsetTop = 0f;
				this.IncomeTableSW.AgeTransform.PixelMarginTop = this.IncomeTableSW.AgeTransform.PixelMarginBottom;
			}
			this.RefreshRoutesNb();
			// Re-arranged last so the children are laid out after labels, tables and improvement
			// items have changed size or visibility.
			this.FirstLineGroup.ArrangeChildren(false);
			this.SecondLineGroup.ArrangeChildren(false);
		}
	}

	private void RefreshRoutesNb()
	{
		int activeRoutes = 0;
		int blockadedRoutes = 0;
		int disabledRoutes = 0;
		this.ActiveRoutesNumber.Text = this.GuiTradingCompany.TradingCompany.TradingRoutesCount.ToString();
		this.CountRoutes(out activeRoutes, out blockadedRoutes, out disabledRoutes);
		this.ActiveRoutesNumber.Text = activeRoutes.ToString();
		this.BlockadedRoutesNumber.Text = blockadedRoutes.ToString();
		// The tooltip is reset to the base description on each refresh before anything is
		// appended, so repeated refreshes never stack the location lines.
		this.BlockadedRoutesTooltip.AgeTransform.AgeTooltip.Content = Gui.Localize("%EconomyBlockadedTradeRoutesDescription", new object[0]);
		if (blockadedRoutes > 0)
		{
			// The node list is appended only when at least one route is blockaded and the list is
			// not empty.
			string nodesWhereIncomeIsLeeched = this.GuiTradingCompany.GetNodesWhereIncomeIsLeeched();
			if (!string.IsNullOrEmpty(nodesWhereIncomeIsLeeched))
			{
				this.BlockadedRoutesTooltip.AgeTransform.AgeTooltip.Content += "\r \n" + Gui.Localize("%EconomyBlockadedTradeRoutesLocationDescription", new object[]
				{
					nodesWhereIncomeIsLeeched
				});
			}
		}
		this.DisabledRoutesNumber.Text = disabledRoutes.ToString();
		this.DisabledRoutesTooltip.AgeTransform.AgeTooltip.Content = Gui.Localize("%EconomyDisabledTradeRoutesDescription", new object[0]);
		if (disabledRoutes > 0)
		{
			string nodesWhereIncomeIsNegated = this.GuiTradingCompany.GetNodesWhereIncomeIsNegated();
			if (!string.IsNullOrEmpty(nodesWhereIncomeIsNegated))
			{
				this.DisabledRoutesTooltip.AgeTransform.AgeTooltip.Content += "\r \n" + Gui.Localize("%EconomyDisabledTradeRoutesLocationDescription", new object[]
				{
					nodesWhereIncomeIsNegated
				});
			}
		}
	}

	/// <summary>
	/// Puts each route in at most one bucket. The disabled flag is checked first; a blockaded route
	/// counts as disabled when it is hard-blockaded or soft-blockaded on the HQ or the subsidiary,
	/// and as blockaded when it is only soft-blockaded. A blockaded route matching none of these is
	/// left out. Example: one disabled, one hard-blockaded, one soft-blockaded and one free route
	/// give active 1, blockaded 1, disabled 2.
	/// </summary>
	private void CountRoutes(out int active, out int blockaded, out int disabled)
	{
		blockaded = 0;
		disabled = 0;
		active = 0;
		foreach (TradingRoute tradingRoute in this.GuiTradingCompany.TradingCompany.EnumerableTradingRoutes)
		{
			if (tradingRoute.IsDisabled)
			{
				disabled++;
			}
			else if (tradingRoute.IsBlockaded)
			{
				if (tradingRoute.Blockade.IsBeingHardBlockaded || tradingRoute.Blockade.IsBeingSoftBlockadedOnHQ || tradingRoute.Blockade.IsBeingSoftBlockadedOnSubsidiary)
				{
					disabled++;
				}
				else if (tradingRoute.Blockade.IsBeingSoftBlockaded)
				{
					blockaded++;
				}
			}
			else
			{
				active++;
			}
		}
	}

	private void OnClickImprovement(TradingCompanyImprovementDefinition improvement)
	{
		// The order is built for the inspected empire's index and the company GUID, and the row is
		// refreshed right after posting, without waiting for the order to finish.
		Order order = new OrderBuyoutTradingCompanyImprovement(this.InspectedEmpire.Index, this.GuiTradingCompany.TradingCompany.GUID, improvement.Name);
		Gui.GetActivePlayerController().PostOrder(order);
		this.Refresh();
	}

	private void ToggleImprovementVisibility(bool isVisible)
	{
		if (isVisible)
		{
			TradeCompanyImprovementItem[] improvementItems = this.ImprovementItems;
			for (int i = 0; i < improvementItems.Length; i++)
			{
				TradeCompanyImprovementItem tradeCompanyImprovementItem = improvementItems[i];
				tradeCompanyImprovementItem.AgeTransform.Visible = true;
				tradeCompanyImprovementItem.Refresh(this.GuiTradingCompany.TradingCompany);
			}
		}
		else
		{
			TradeCompanyImprovementItem[] improvementItems = this.ImprovementItems;
			for (int i = 0; i < improvementItems.Length; i++)
			{
				TradeCompanyImprovementItem tradeCompanyImprovementItem = improvementItems[i];
				tradeCompanyImprovementItem.AgeTransform.Visible = false;
			}
		}
	}

	private void OnRenameTradingCompany()
	{
		// Opens the rename prompt with the current name as default and a 50-character limit; every
		// edit runs the change check and a confirmed name goes to the validated callback.
		Gui.GuiService.RequestNewName(Gui.Localize("%TradingCompanyRenameInputDescription", new object[]
		{
			this.GuiTradingCompany.TradingCompany.LocalizedName
		}), this.GuiTradingCompany.TradingCompany.LocalizedName, 50, new RenameModalWindow.RenameInputChanged(this.OnTradingCompanyRenameInputChanged), new RenameModalWindow.RenameInputValidated(this.OnTradingCompanyRenameInputValidated));
	}

	/// <summary>
	/// Rejects an empty name with "RenameEmpty" and a clash with "RenameAlreadyUsed"; otherwise the
	/// name is accepted.
	/// </summary>
	private bool OnTradingCompanyRenameInputChanged(string previousName, string newName, ref string failureDescription)
	{
		if (string.IsNullOrEmpty(newName))
		{
			failureDescription = "RenameEmpty";
			return false;
		}
		foreach (TradingCompany tradingCompany in this.DepartmentOfCommerce.TradingCompanies)
		{
			// The comparison ignores case through ToUpper and checks both the localized and the
			// user-given name of every other company. Null entries and this company itself are
			// skipped, so keeping the current name passes.
			if (!(null == tradingCompany) && !(tradingCompany == this.GuiTradingCompany.TradingCompany) && (newName.ToUpper() == tradingCompany.LocalizedName.ToUpper() || newName.ToUpper() == tradingCompany.UserLocalizedName.ToUpper()))
			{
				failureDescription = "RenameAlreadyUsed";
				return false;
			}
		}
		return true;
	}

	private void OnTradingCompanyRenameInputValidated(string newName)
	{
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		// The rename order uses the active player's empire index, unlike the improvement order,
		// which uses the inspected empire; the row refreshes only when the order's ticket is
		// raised.
		Order order = new OrderChangeTradingCompanyName(activePlayerController.Empire.Index, this.GuiTradingCompany.TradingCompany.GUID, newName);
		Ticket ticket;
		activePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
	}

	private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
	{
		this.Refresh();
	}

	public AgePrimitiveImage CompanyIcon;

	public AgePrimitiveLabel CompanyTitle;

	public AgePrimitiveLabel HeadquarterLocation;

	public AgePrimitiveLabel CompanyLevel;

	public AgeTransform TitleGroup;

	public AgeTransform FirstLineGroup;

	public AgeTransform SecondLineGroup;

	public TradeCompanyImprovementItem[] ImprovementItems;

	public AgeTransform IncomeGroup;

	public AgeTooltip IncomeTooltip;

	public AgeControlScrollView IncomeTableSW;

	public AgeTransform IncomeTable;

	public AgeTransform NoIncomeLabel;

	public Transform DupletPrefab;

	public AgeTransform RoutesGroup;

	public AgePrimitiveLabel ActiveRoutesNumber;

	public AgePrimitiveLabel BlockadedRoutesNumber;

	public AgePrimitiveLabel DisabledRoutesNumber;

	public AgeTransform WarningGroup;

	public AgePrimitiveLabel WarningLabel;

	public ProgressCircularGauge ExperienceProgressGauge;

	public AgeTooltip BlockadedRoutesTooltip;

	public AgeTooltip DisabledRoutesTooltip;

	public GuiHighlightBaseTarget HighlightTarget;

	public const int TradingCompanyMaxChars = 50;

	/// <summary>
	/// Refilled on each Bind with the company's simulation object and, under "StockLocation", the
	/// inspected empire.
	/// </summary>
	private InterpreterContext interpreterContext = new InterpreterContext();
}
