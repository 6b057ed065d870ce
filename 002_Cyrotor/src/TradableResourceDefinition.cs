/*
 * Defines how a resource is priced and stocked on the market. The starting quantity and the base
 * value are both formulas, evaluated by the interpreter against the shared static context.
 * BindInterpreterContext fills that context with the marketplace, the resource's subcategory and
 * figures gathered from across the galaxy: matching deposits and those in colonized systems,
 * major-empire money totals and averages, and how many empires hold the resource. Each evaluation
 * runs under a lock on the context and turns a formula error into a logged zero.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Xml.Serialization;
using UnityEngine;

public class TradableResourceDefinition : TradableDefinition
{
	public TradableResourceDefinition()
	{
	}

	/// <summary>
	/// Setting the text also tokenizes it into reverse Polish notation, so evaluations reuse the
	/// parsed tokens; XML deserialization fills it through this setter.
	/// </summary>
	[XmlElement("StartingQuantity")]
	public string StartingQuantityFormula
	{
		get
		{
			return this.startingQuantityFormula;
		}
		set
		{
			this.startingQuantityFormula = value;
			this.startingQuantityFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	public static TradableResourceDefinition GetTradableDefinition(StaticString resourceName)
	{
		IDatabase<TradableDefinition> database = Databases.GetDatabase<TradableDefinition>(false);
		Game.AssertNotNull(database);
		// A resource named "X" gives the key "TradableResourceX"; a missing key or an entry of
		// another type yields null.
		string key = string.Format("TradableResource{0}", resourceName);
		TradableDefinition definition;
		if (!database.TryGetValue(key, out definition))
		{
			return null;
		}
		return definition as TradableResourceDefinition;
	}

	public int GetStartingQuantity(StaticString resourceName)
	{
		object interpreterContext = TradableDefinition.InterpreterContext;
		int result;
		lock (interpreterContext)
		{
			this.BindInterpreterContext(resourceName);
			try
			{
				// Mathf.RoundToInt sends halves to the even integer, so 12.5 gives 12 and 13.5
				// gives 14.
				result = Mathf.RoundToInt((float)Interpreter.Execute(this.startingQuantityFormulaTokens, TradableDefinition.InterpreterContext));
			}
			catch (Exception ex)
			{
				Game.LogException(ex);
				result = 0;
			}
		}
		return result;
	}

	public override float GetTradableBaseValue(object parameter)
	{
		// Whatever is passed is turned into a resource name through ToString.
		StaticString resourceName = parameter.ToString();
		return this.GetResourceBaseValue(resourceName);
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// A missing StartingQuantity is only logged as a data error; the definition still loads.
		if (string.IsNullOrEmpty(this.StartingQuantityFormula))
		{
			Data.LogError("{0} {1} has no StartingQuantity", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
	}

	private float GetResourceBaseValue(StaticString resourceName)
	{
		object interpreterContext = TradableDefinition.InterpreterContext;
		float result;
		lock (interpreterContext)
		{
			this.BindInterpreterContext(resourceName);
			try
			{
				result = (float)Interpreter.Execute(this.baseValueFormulaTokens, TradableDefinition.InterpreterContext);
			}
			catch (Exception ex)
			{
				Game.LogException(ex);
				result = 0f;
			}
		}
		return result;
	}

	private void BindInterpreterContext(StaticString resourceName)
	{
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		TradableDefinition tradableDefinition = TradableResourceDefinition.GetTradableDefinition(resourceName);
		Game.AssertNotNull(tradableDefinition);
		TradableSubCategory subCategory;
		// When the subcategory is missing, the method returns before clearing or filling the
		// context.
		if (!tradingManagementService.TryGetTradableSubCategory(tradableDefinition.SubCategory.Name, out subCategory))
		{
			Game.LogError("Could not retrieve Category {0}", new object[]
			{
				tradableDefinition.Category.Name
			});
			return;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		Galaxy galaxy = game.Galaxy;
		Game.AssertNotNull(galaxy);
		int discoveredDepositCount = 0;
		int exploitedDepositCount = 0;
		IColonizedStarSystemRepositoryService colonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemService);
		foreach (StarSystemNode starSystemNode in galaxy.StarSystemNodes)
		{
			for (int i = 0; i < starSystemNode.Planets.Count; i++)
			{
				Planet planet = starSystemNode.Planets[i];
				for (int j = 0; j < planet.ResourceDeposits.Count; j++)
				{
					ResourceDeposit resourceDeposit = planet.ResourceDeposits[j];
					// Every deposit of this resource in the galaxy adds to the discovered count.
					// It adds one to the exploited count if any colonized system at its node is a
					// Colony; the break keeps one deposit from adding more than one.
					if (resourceDeposit.Definition.RelatedResourceDefinition.Name == resourceName)
					{
						discoveredDepositCount++;
						foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemService.GetValues(starSystemNode.NodePosition))
						{
							if (colonizedStarSystem.State == StarSystemState.Colony)
							{
								exploitedDepositCount++;
								break;
							}
						}
					}
				}
			}
		}
		float totalBankAccount = 0f;
		float totalNetEmpireMoney = 0f;
		int empiresWithResourceCount = 0;
		foreach (MajorEmpire majorEmpire in game.EnumerableMajorEmpires)
		{
			totalBankAccount += majorEmpire.GetPropertyValue(SimulationProperties.Empire.BankAccount);
			totalNetEmpireMoney += majorEmpire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney);
		}
		// The totals are divided by MajorEmpiresCount, so bank accounts of 300 and 500 give a
		// total of 800 and an average of 400. With no major empires, the float division yields NaN
		// rather than throwing.
		float averageBankAccount = totalBankAccount / game.MajorEmpiresCount;
		float averageNetEmpireMoney = totalNetEmpireMoney / game.MajorEmpiresCount;
		// This loop covers every entry in Empires, not only major ones. An empire counts when it
		// has a treasury and a positive stock of the resource.
		for (int k = 0; k < game.Empires.Length; k++)
		{
			Empire empire = game.Empires[k];
			DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
			float stockValue;
			if (departmentOfTheTreasury != null && departmentOfTheTreasury.TryGetResourceStockValue(empire, resourceName, out stockValue, false) && stockValue > 0f)
			{
				empiresWithResourceCount++;
			}
		}
		TradableDefinition.InterpreterContext.Clear();
		TradableDefinition.InterpreterContext.Register("Marketplace", tradingManagementService.SimulationObject);
		TradableDefinition.InterpreterContext.Register("SubCategory", subCategory.SimulationObject);
		TradableDefinition.InterpreterContext.Register("DiscoveredDepositCount", discoveredDepositCount);
		TradableDefinition.InterpreterContext.Register("ExploitedDepositCount", exploitedDepositCount);
		TradableDefinition.InterpreterContext.Register("NumberOfMajorEmpires", game.MajorEmpiresCount);
		TradableDefinition.InterpreterContext.Register("TotalBankAccount", totalBankAccount);
		TradableDefinition.InterpreterContext.Register("AverageBankAccount", averageBankAccount);
		TradableDefinition.InterpreterContext.Register("TotalNetEmpireMoney", totalNetEmpireMoney);
		TradableDefinition.InterpreterContext.Register("AverageNetEmpireMoney", averageNetEmpireMoney);
		TradableDefinition.InterpreterContext.Register("EmpiresWithResourceNet", empiresWithResourceCount);
	}

	protected object[] startingQuantityFormulaTokens;

	private string startingQuantityFormula;
}
