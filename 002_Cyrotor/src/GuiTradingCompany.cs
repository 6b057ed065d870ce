/*
 * Adapts a trading company for the GUI, exposing its level, headquarters, loss state and income,
 * plus static helpers that fill income widgets and place a structure on the map.
 * FormatResourceIncome fills a table with one child per income item, refreshes each child through
 * the shared CommonRefreshResourceIncome, and picks tooltip text by whether any income exists. The
 * node-list getters turn the company's leeched or negated route nodes into a single readable
 * string.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTradingCompany : GuiWrapper
{
	public GuiTradingCompany(TradingCompany tradingCompany) : base(tradingCompany.TradingCompanyDefinition.GuiElementReference.Name)
	{
		this.TradingCompany = tradingCompany;
	}

	public TradingCompany TradingCompany { get; private set; }
		
	public override string TooltipClass
	{
		get
		{
			return "TradingCompany";
		}
	}

	public override string Title
	{
		get
		{
			return this.TradingCompany.LocalizedName;
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryTradingCompany";
		}
	}

	public int Level
	{
		get
		{
			// Shows the level one-based, so an internal level of 0 displays as 1.
			return 1 + this.TradingCompany.Level;
		}
	}

	public ColonizedStarSystem HeadquarterLocation
	{
		get
		{
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			IGameService gameService = Services.GetService<IGameService>();
			ColonizedStarSystem result;
			// Scans every empire for the owner index, then looks the headquarters position up
			// among that empire's colonized systems. The result is null if the owner isn't found
			// or has no colonized system there.
			foreach (Empire empire in (gameService.Game as Game).Empires)
			{
				if (empire.Index == this.TradingCompany.OwnedByEmpireIndex && colonizedStarSystemRepositoryService.TryGetValue(empire, this.TradingCompany.HeadquartersNodePosition, out result))
				{
					return result;
				}
			}
			return null;
		}
	}

	public bool IsLost
	{
		get
		{
			return this.TradingCompany.IsLost;
		}
	}

	public int TurnsBeforeDestruction
	{
		get
		{
			return this.TradingCompany.TurnsBeforeDestruction;
		}
	}

	public static void CommonRefreshResourceIncome(AgeTransform item, ResourceIncomeItem resourceIncome)
	{
		// Incomes below 0.05 hide the row instead of showing a near-zero value.
		if (resourceIncome.Amount < 0.05f)
		{
			item.Visible = false;
		}
		else
		{
			item.Visible = true;
			ValueDuplet component = item.GetComponent<ValueDuplet>();
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(resourceIncome.ResourceDefinitionName);
			component.Symbol.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
			component.Symbol.TintColor = extendedGuiElement.Color;
			// Amounts above 5 are formatted with 0 as the first ToString argument and smaller ones
			// with 1, giving small incomes finer detail.
			if (resourceIncome.Amount > 5f)
			{
				component.Value.Text = resourceIncome.Amount.ToString(0, false, false);
			}
			else
			{
				component.Value.Text = resourceIncome.Amount.ToString(1, false, false);
			}
		}
	}

	/// <summary>
	/// Resolves a display name, a map entity and an owner color from the structure's supporting
	/// entity. A colonized star system and a mothership are handled; any other entity type throws
	/// NotImplementedException.
	/// </summary>
	public static void GetStructureLocation(TradingCompanyStructure structure, out string localizedName, out IGameEntityWithGalaxyPosition location, out Color ownerColor)
	{
		IGameEntity supportingEntity = structure.GetSupportingEntity();
		if (supportingEntity is ColonizedStarSystem)
		{
			ColonizedStarSystem colonizedStarSystem = (ColonizedStarSystem)supportingEntity;
			location = colonizedStarSystem;
			localizedName = colonizedStarSystem.Node.LocalizedName;
			ownerColor = colonizedStarSystem.Empire.Color;
			return;
		}
		if (supportingEntity is Mothership)
		{
			Mothership mothership = (Mothership)supportingEntity;
			GuiShip guiShip = new GuiShip(mothership);
			localizedName = Gui.Localize(guiShip.Title);
			// A mothership garrisoned in a Fleet is located by that fleet and colored by the
			// fleet's displayed empire.
			Fleet fleet = mothership.Garrison as Fleet;
			if (fleet != null)
			{
				location = fleet;
				ownerColor = fleet.DisplayedEmpire.Color;
				return;
			}
			// Otherwise the mothership is placed at its wreckage node and shown in grey.
			IPositioningService positioningService = Services.GetService<IPositioningService>();
			Gui.AssertNotNull(positioningService);
			GameNode gameNode = positioningService.GetGameNode(mothership.WreckageNodePosition);
			Gui.AssertNotNull(gameNode);
			location = gameNode;
			ownerColor = Color.grey;
			return;
		}
		throw new NotImplementedException("StructureSupportingEntity");
	}

	public void FormatResourceIncome(AgeTransform incomeTable, Transform prefab, AgeTooltip tooltip)
	{
		if (this.TradingCompany.ResourceIncome.Count > 0)
		{
			incomeTable.Visible = true;
			// Children are reserved before the list refresh so each income item has a child to
			// fill, and ArrangeChildren then lays them out.
			incomeTable.ReserveChildren(this.TradingCompany.ResourceIncome.Count, prefab, "TradeIncome");
			incomeTable.RefreshChildrenIList(this.TradingCompany.ResourceIncome.Items, new AgeTransform.RefreshTableItem<ResourceIncomeItem>(this.RefreshResourceIncome));
			incomeTable.ArrangeChildren(false);
			tooltip.Content = "%EconomyTradeIncomeDescription";
			return;
		}
		incomeTable.Visible = false;
		tooltip.Content = "%EconomyTradeNoIncomeDescription";
	}

	public string GetNodesWhereIncomeIsLeeched()
	{
		List<GameNode> gameNodesWhereRoutesIncomeIsLeeched = this.TradingCompany.GetGameNodesWhereRoutesIncomeIsLeeched();
		return this.FormatListOfNodes(gameNodesWhereRoutesIncomeIsLeeched);
	}

	public string GetNodesWhereIncomeIsNegated()
	{
		List<GameNode> gameNodesWhereRoutesIncomeIsNegated = this.TradingCompany.GetGameNodesWhereRoutesIncomeIsNegated();
		return this.FormatListOfNodes(gameNodesWhereRoutesIncomeIsNegated);
	}

	/// <summary>
	/// Adapter that matches the RefreshTableItem signature; the index is ignored.
	/// </summary>
	private void RefreshResourceIncome(AgeTransform item, ResourceIncomeItem incomeItem, int index)
	{
		GuiTradingCompany.CommonRefreshResourceIncome(item, incomeItem);
	}

	private string FormatListOfNodes(List<GameNode> gameNodes)
	{
		// Joins names with commas and an ampersand before the last: three nodes A, B, C give "A, B
		// & C", two give "A & B", one gives "A" and none give an empty string.
		if (gameNodes.Count > 1)
		{
			string text = gameNodes[0].LocalizedName;
			for (int i = 1; i < gameNodes.Count - 1; i++)
			{
				text = text + ", " + gameNodes[i].LocalizedName;
			}
			text = text + " & " + gameNodes[gameNodes.Count - 1].LocalizedName;
			return text;
		}
		if (gameNodes.Count == 1)
		{
			return gameNodes[0].LocalizedName;
		}
		return string.Empty;
	}
}
