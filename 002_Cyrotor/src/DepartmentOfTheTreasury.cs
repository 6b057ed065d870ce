#region Usings
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Test;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

using UnityEngine;
#endregion

[OrderProcessor(typeof(OrderBailiffReport), "BailiffReport")]
[OrderProcessor(typeof(OrderCreateRecipe), "CreateRecipe")]
[OrderProcessor(typeof(OrderTransferResource), "TransferResource")]
[OrderProcessor(typeof(OrderUpdateRecipe), "UpdateRecipe")]
public class DepartmentOfTheTreasury : Agency
{
	public static readonly StaticString MoneyGainOnConstructionConverterName = "MoneyGainOnConstructionComplete";

	public static readonly StaticString EmpirePointGainOnConstructionConverterName = "EmpirePointGainOnConstructionComplete";

	#region Const

	/// <summary>
	/// Registry keys of the formulas that the static helpers below read and tokenize on first use.
	/// </summary>
	private static readonly string RepairCostFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfDefense/RepairCostFormula";
	private static readonly string RetrofitCostFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfDefense/RetrofitCostFormula";
	private static readonly string OutpostBuyoutCostFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/OutpostBuyoutCostFormula";
	private static readonly string OutpostBuyoutRefoundFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/OutpostBuyoutRefoundFormula";
	private static readonly string ForceTruceRefusalFormaluKey = "Gameplay/Diplomacy/WarInstance/ForcedTruce/RefusalCost";

	/// <summary>
	/// Target names passed as the "to" argument of TryConvertCostTo; each source resource's
	/// converter definition decides the rate for that target.
	/// </summary>
	private static readonly StaticString BuyoutConverterName = "Buyout";
	private static readonly StaticString RetrofitConverterName = "Retrofit";
	private static readonly StaticString RefundConverterName = "Refund";

	/// <summary>
	/// Variable name under which cost formulas see the stock location object. TryConvertCostTo
	/// registers the same name as a literal string.
	/// </summary>
	private static readonly StaticString StockLocation = "StockLocation";
	private static readonly StaticString ShipVarName = "Ship";
	private static readonly StaticString EmpireVarName = "Empire";

	public static readonly StaticString UnlockLuxuryPropertyName = "LuxuryUnlockLevel";
	#endregion

	#region Attributes
	/// <summary>
	/// Formula text kept beside its tokens. A null token array means the formula has not been
	/// loaded yet. Being static, the tokens are loaded once and shared by every empire.
	/// </summary>
	private static string repairCostFormula = null;
	private static string retrofitCostFormula = null;
	private static string outpostBuyoutCostFormula = null;
	private static string outpostBuyoutRefoundFormula = null;
	private static string forceTruceRefusalCostFormula = null;
	private static object[] repairCostFormulaTokens = null;
	private static object[] retrofitCostFormulaTokens = null;
	private static object[] outpostBuyoutCostFormulaTokens = null;
	private static object[] outpostBuyoutRefoundFormulaTokens = null;
	private static object[] forceTruceRefusalCostFormulaTokens = null;
	/// <summary>
	/// One entry per unlocked recipe slot, serialized with the agency. OnLoad resets each slot's
	/// Index to its position, and the slot-index lookups below use that position directly.
	/// </summary>
	private List<RecipeSlot> availableRecipeSlots = new List<RecipeSlot>();
	/// <summary>
	/// Ingredient definitions keyed by their resource name. Built in OnInitialize and set to null
	/// in OnRelease, so recipe building only works between those two calls.
	/// </summary>
	private Dictionary<StaticString, RecipeIngredientDefinition> availableIngredients;
	public event CollectionChangeEventHandler RecipeCollectionChange;

	/// <summary>
	/// Created on first read of AvailableRecipeSlots and kept afterwards.
	/// </summary>
	private ReadOnlyCollection<RecipeSlot> availableRecipeSlotsReadOnly;

	/// <summary>
	/// Scratch totals for ComputeCostWithReduction, one entry per reduction priority. It starts
	/// with one entry, grows through Array.Resize when a higher priority shows up, and is shared by
	/// every caller.
	/// </summary>
	private static float[] costReductionValueByPriority = new float[1];
	/// <summary>
	/// Single context shared by all static cost helpers. Each helper registers its variables inside
	/// a lock on this object before evaluating. Registrations are only wiped by
	/// CalculateInfluenceConversionCost and OnRelease, which both call Clear.
	/// </summary>
	private static InterpreterContext interpreterContext = new InterpreterContext();
	private IDatabase<RecipeIngredientDefinition> recipeIngredientDatabase;
	private IDatabase<RecipeSpecialEffectDefinition> recipeSpecialEffectDatabase;
	private IDatabase<RecipeSlotDefinition> recipeSlotDatabase;
	private IDatabase<ResourceDefinition> resourceDatabase;
	public event EventHandler<ResourcePropertyChangeEventArgs> ResourcePropertyChange;
	public event EventHandler<ResourcePropertyChangeEventArgs> ResourceCollected;
	public event EventHandler ResourceCollectionPassEnded;
	/// <summary>
	/// Service references taken in OnInitialize and set to null in OnRelease; Target is read
	/// without a liveness check in the order handlers.
	/// </summary>
	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;
	private Cyrotor.WeakReference<IConstructibleRepositoryService> constructibleRepository;
	private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;
	private Cyrotor.WeakReference<IEndTurnService> endTurnService;
	private Cyrotor.WeakReference<IEventService> eventService;
	private DepartmentOfScience departmentOfScience;
	/// <summary>
	/// Serialized flag recording that the buyout unlock notification was already sent, so
	/// DepartmentOfScience_TechnologyUnlocked sends it once.
	/// </summary>
	private bool privateIsBuyoutUnlocked;
	/// <summary>
	/// Ticket of the bailiff sale order in flight. PostOrder sets it and BailiffSaleDone clears it;
	/// the bailiff coroutine yields each frame while it is non-null.
	/// </summary>
	private Ticket currentTicket;
	/// <summary>
	/// Sales completed in the current auction. It is reset before each auction and increased by
	/// BailiffSaleDone.
	/// </summary>
	private int bailiffSaleCount;
	/// <summary>
	/// Snapshot of all resource definitions taken in OnInitialize. While it is null the turn passes
	/// do nothing.
	/// </summary>
	private ResourceDefinition[] resourceDefinitions;
	/// <summary>
	/// Tokens of the influence conversion cost formula, loaded per instance by
	/// RetrieveInfluenceConversionFormulasTokensIFN.
	/// </summary>
	private object[] influenceConversionCostFormulaTokens;
	/// <summary>
	/// Reused scratch list of validated locations, cleared before each fill by the clamp and
	/// collection passes.
	/// </summary>
	private List<SimulationObject> clampResourceLocationWorkingList = new List<SimulationObject>();

	#endregion

	#region Properties
	/// <summary>
	/// The property value is rounded before comparing: 0.6 or 1.4 both round to 1 and count as
	/// unlocked, while 0 or 2 do not.
	/// </summary>
	public bool IsBuyoutUnlocked
	{
		get
		{
			return Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.BuyoutActivated)) == 1;
		}
	}

	public bool IsEmpirePointBuyoutUnlocked
	{
		get
		{
			return Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.EmpirePointBuyoutActivated)) == 1;
		}
	}

	/// <summary>
	/// Any positive value of the property allows strategic ingredients; BuildRecipe makes the same
	/// check on its own.
	/// </summary>
	public bool CanUseStrategicForRecipe
	{
		get
		{
			return base.Empire.GetPropertyValue(SimulationProperties.Empire.CanUseStrategicForRecipe) > 0f;
		}
	}
	#endregion

	#region Constructors
	public DepartmentOfTheTreasury(Empire empire) : base(empire)
	{
	}
	#endregion

	#region Methods
	/// <summary>
	/// Returns false when the empire has no treasury agency. For a positive amount the check caps
	/// amount at the free space, so the caller sees the amount that would really fit.
	/// </summary>
	public static bool CanTransferResources(Empire empire, StaticString resourceName, ref float amount)
	{
		var doTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		if (doTreasury != null)
		{
			return doTreasury.IsTransferOfResourcePossible(empire.SimulationObject, resourceName, ref amount);
		}

		return false;
	}

	#region Affordability

	/// <summary>
	/// A provider with no cost array is free. Each cost is checked alone against the current stock,
	/// so two costs of the same resource are not added together before the check. The loop stops at
	/// the first cost that cannot be paid.
	/// </summary>
	public static bool CanAffordCosts(ICostResolutionContext context, ICostProvider costProvider, InterpreterContext interpreterContext)
	{
		if (costProvider.Costs == null)
		{
			return true;
		}

		for (int i = 0; i < costProvider.Costs.Length; i++)
		{
			if (!CanAffordCost(context, costProvider, costProvider.Costs[i], interpreterContext))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// The discounted cost is negated into a withdrawal. For example, a cost of 30 with stock 50
	/// and minimum 0 gives 50 - 30 = 20, which is at least 0, so the cost is affordable.
	/// </summary>
	public static bool CanAffordCost(ICostResolutionContext context, ICostProvider costProvider, ICost initialCost, KeyValuePair<StaticString, object>[] interpreterContextVariables = null)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (initialCost == null)
		{
			return true;
		}

		float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, initialCost, interpreterContextVariables);

		Game.AssertNotNull(context.Empire);
		DepartmentOfTheTreasury departmentOfTheTreasury = context.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		float amount = -productionCost;
		return departmentOfTheTreasury.IsTransferOfResourcePossible(context.StockLocationSimulationObject, initialCost.ResourceName, ref amount);
	}

	/// <summary>
	/// Same check with the caller's context. Nothing is registered on it here, so the caller must
	/// register what the cost formula needs and do any locking itself.
	/// </summary>
	public static bool CanAffordCost(ICostResolutionContext context, ICostProvider costProvider, ICost initialCost, InterpreterContext interpreterContext)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (initialCost == null)
		{
			return true;
		}

		float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, initialCost, interpreterContext);

		Game.AssertNotNull(context.Empire);
		DepartmentOfTheTreasury departmentOfTheTreasury = context.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		float amount = -productionCost;
		return departmentOfTheTreasury.IsTransferOfResourcePossible(context.StockLocationSimulationObject, initialCost.ResourceName, ref amount);
	}

	#endregion

	#region Cost

	/// <summary>
	/// Evaluates the cost formula in the shared context with the construction's context object, the
	/// stock location and any extra variables, then applies production or research reductions
	/// outside the lock.
	/// </summary>
	// A bare null for the last argument means no extra variables: this overload, not the one over a context.
	[System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
	public static float GetProductionCostWithBonus(ICostResolutionContext context, ICostProvider costProvider, ICost initialCost, KeyValuePair<StaticString, object>[] interpreterContextVariables = null)
	{
		// A null context throws, while a null cost counts as free and returns 0.
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (initialCost == null)
		{
			return 0f;
		}

		float cost = 0f;
		// The static context is shared by every helper, so the registrations and the evaluation
		// must happen under one lock, or another thread could replace StockLocation between them.
		lock (interpreterContext)
		{
			// The construction's own object is exposed under the interpreter's context name, next
			// to its stock location.
			interpreterContext.Register(InterpreterContext.ContextName, context.SimulationObject);
			interpreterContext.Register(StockLocation, context.StockLocationSimulationObject);
			if (interpreterContextVariables != null)
			{
				for (int i = 0; i < interpreterContextVariables.Length; i++)
				{
					interpreterContext.Register(interpreterContextVariables[i].Key, interpreterContextVariables[i].Value);
				}
			}

			cost = initialCost.GetValue(interpreterContext);
		}

		// Reductions are applied after the lock is released; ComputeCostWithReduction takes its
		// own lock on the reduction scratch array.
		cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, initialCost, cost);

		return cost;
	}

	/// <summary>
	/// Evaluates in the caller's context without registering anything, then applies the same
	/// production or research reductions.
	/// </summary>
	public static float GetProductionCostWithBonus(ICostResolutionContext context, ICostProvider costProvider, ICost initialCost, Cyrotor.Unity.Framework.InterpreterContext interpreterContext)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (initialCost == null)
		{
			return 0f;
		}

		float cost = initialCost.GetValue(interpreterContext);
		cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, initialCost, cost);

		return cost;
	}

	/// <summary>
	/// Gives the raw formula value with no reductions. Unlike GetProductionCostWithBonus, it
	/// registers only StockLocation and the extra variables, not the context object.
	/// </summary>
	public static float GetProductionCost(ICostResolutionContext context, ICost initialCost, KeyValuePair<StaticString, object>[] interpreterContextVariables = null)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (initialCost == null)
		{
			return 0f;
		}

		float cost = 0f;
		lock (interpreterContext)
		{
			interpreterContext.Register(StockLocation, context.StockLocationSimulationObject);
			if (interpreterContextVariables != null)
			{
				for (int i = 0; i < interpreterContextVariables.Length; i++)
				{
					interpreterContext.Register(interpreterContextVariables[i].Key, interpreterContextVariables[i].Value);
				}
			}

			cost = initialCost.GetValue(interpreterContext);
		}

		return cost;
	}

	/// <summary>
	/// Raw formula value in the caller's context, with no reductions and no registrations.
	/// </summary>
	public static float GetProductionCost(ICostResolutionContext context, ICost initialCost, Cyrotor.Unity.Framework.InterpreterContext interpreterContext)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (initialCost == null)
		{
			return 0f;
		}

		float cost = initialCost.GetValue(interpreterContext);

		return cost;
	}
	#endregion

	#region Buyout

	/// <summary>
	/// Sums the still-missing part of each non-instant cost, converts it into "Buyout" units,
	/// applies the provider's modifier, converts to the paying resource and applies buyout
	/// reductions. For example, production cost 100 with 40 stocked leaves 60; a rate of 2 gives
	/// 120; a modifier of 0.1 gives 132; the final conversion and reductions then act on 132.
	/// </summary>
	public static float GetBuyoutCostWithBonus(ICostResolutionContext context, ICostProvider costProvider, StaticString resourceName)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (costProvider == null)
		{
			throw new ArgumentNullException("costProvider");
		}

		if (resourceName == null)
		{
			throw new ArgumentNullException("resourceName");
		}

		float cost = 0f;
		if (costProvider.Costs != null)
		{
			for (int i = 0; i < costProvider.Costs.Length; i++)
			{
				// Instant and on-completion costs are paid separately and are never part of a
				// buyout.
				if (costProvider.Costs[i].Instant || costProvider.Costs[i].InstantOnCompletion)
				{
					continue;
				}

				float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, costProvider.Costs[i]);
				if (costProvider.CurrentStocks != null)
				{
					// CurrentStocks is indexed in step with Costs, so entry i is the progress made
					// on cost i.
					productionCost -= costProvider.CurrentStocks[i].Stock;
				}

				// A cost that is already fully stocked adds nothing; a negative remainder is never
				// subtracted from the total.
				if (productionCost > 0f)
				{
					float buyoutCost = DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.BuyoutConverterName, costProvider.Costs[i].ResourceName, productionCost, context);
					cost += buyoutCost;
				}
			}
		}

		// BuyoutCostModifier is a fraction: 0.25 raises the sum by a quarter and -0.5 halves it.
		cost *= 1f + costProvider.BuyoutCostModifier; // We apply the percentage bonus/malus of BuyoutCost

		float convertedCost = 0f;
		// If there is no converter from "Buyout" to the paying resource, convertedCost stays 0.
		// Only an error is logged, and CanBuyout then treats a 0 price as already bought out.
		if (!DepartmentOfTheTreasury.TryConvertCostTo(resourceName, DepartmentOfTheTreasury.BuyoutConverterName, cost, context, out convertedCost))
		{
			Game.LogError("[Buyout] Cannot convert buyout to {0} : no resource converter from \"Buyout\" to \"{0}\" is defined", resourceName);
		}

		convertedCost = DepartmentOfTheTreasury.ComputeCostWithReduction(context, costProvider, convertedCost, CostReduction.ReductionType.Buyout);

		return convertedCost;
	}
	#endregion

	#region Damage

	/// <summary>
	/// Total repair cost of the fleet: the per-ship formula summed over the list, 0 for an empty
	/// list.
	/// </summary>
	public static float GetRepairCost(Empire empire, List<Ship> ships)
	{
		float cost = 0f;
		for (int i = 0; i < ships.Count; i++)
		{
			cost += DepartmentOfTheTreasury.GetRepairCost(empire, ships[i]);
		}

		return cost;
	}

	public static float GetRepairCost(Empire empire, Ship ship)
	{
		// The tokens are loaded outside the lock, the first time they are needed.
		if (repairCostFormulaTokens == null)
		{
			repairCostFormula = Runtime.Registry.GetValue(RepairCostFormulaKey);
			repairCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(repairCostFormula);
			Game.AssertNotNull(repairCostFormulaTokens);
		}

		// The formula sees the ship and the empire under the names Ship and Empire. An exception
		// is logged and the method returns 0.
		lock (interpreterContext)
		{
			interpreterContext.Register(ShipVarName, ship.SimulationObject);
			interpreterContext.Register(EmpireVarName, empire.SimulationObject);
			try
			{
				float repairCost = (float)Interpreter.Execute(repairCostFormulaTokens, interpreterContext);
				return repairCost;
			}
			catch (Exception e)
			{
				Game.LogError("Exception raised when executing RepairCostFormula: '{0}'", e);
			}
		}

		return 0f;
	}
	#endregion

	#region Retrofit

	/// <summary>
	/// Only ships whose design differs from the latest design of their model are priced.
	/// RetrofitCost.Combine merges each ship's cost list into the running list.
	/// </summary>
	public static List<RetrofitCost> GetRetrofitCosts(Empire empire, List<Ship> ships)
	{
		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		List<RetrofitCost> retrofitCostList = new List<RetrofitCost>();
		for (int i = 0; i < ships.Count; i++)
		{
			Ship ship = ships[i];
			// GetLatestShipDesignOfModel gives the design to upgrade to; the designs are compared
			// by reference.
			ShipDesign shipDesign = departmentOfDefense.GetLatestShipDesignOfModel(ship.ShipDesign.Model);
			if (shipDesign != ship.ShipDesign)
			{
				List<RetrofitCost> costsForUpgradingSrcShipToDstShip = DepartmentOfTheTreasury.GetRetrofitCosts(empire, ship, shipDesign);
				RetrofitCost.Combine(ref retrofitCostList, costsForUpgradingSrcShipToDstShip);
			}
		}

		return retrofitCostList;
	}

	/// <summary>
	/// Steps: per-resource cost difference between the designs, then conversion through the
	/// "Retrofit" converter, then the formula result and repair cost added to EmpireMoney, then
	/// everything times RetrofitCostMultiplier. For example, a production difference of 30
	/// converted to 60 money, plus 10 from the formula and 5 of repair, gives 75; a multiplier of
	/// 0.5 gives 37.5.
	/// </summary>
	public static List<RetrofitCost> GetRetrofitCosts(Empire empire, Ship ship, ShipDesign newShipDesign)
	{
		if (retrofitCostFormulaTokens == null)
		{
			retrofitCostFormula = Runtime.Registry.GetValue(RetrofitCostFormulaKey);
			retrofitCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(retrofitCostFormula);
			Game.AssertNotNull(retrofitCostFormulaTokens);
		}

		Dictionary<StaticString, float> shipDesignUpgradeCost = new Dictionary<StaticString, float>();
		// Only resources that the new design costs more of end up in shipDesignUpgradeCost.
		DepartmentOfTheTreasury.ComputeShipDesignUpgradeCost(empire, ship.ShipDesign, newShipDesign, ref shipDesignUpgradeCost);

		Dictionary<StaticString, float> convertedCosts = new Dictionary<StaticString, float>();
		DepartmentOfTheTreasury.ConvertShipDesignUpgradeCostsToRetrofitCosts(empire, ref shipDesignUpgradeCost, ref convertedCosts);

		lock (interpreterContext)
		{
			interpreterContext.Register(ShipVarName, ship.SimulationObject);
			interpreterContext.Register(EmpireVarName, empire.SimulationObject);
			try
			{
				float result = (float)Interpreter.Execute(retrofitCostFormulaTokens, interpreterContext);
				// The EmpireMoney key is always present here, because
				// ConvertShipDesignUpgradeCostsToRetrofitCosts adds it with 0 when nothing was
				// converted, so += cannot fail on a missing key.
				convertedCosts[DepartmentOfTheTreasury.Resources.EmpireMoney] += result;
			}
			catch (Exception e)
			{
				Game.LogError("Exception raised when executing RetrofitCostFormula: '{0}'", e);
			}
		}

		// Repair cost is added on top, so a retrofit also heals the ship's damage as priced by
		// GetRepairCost.
		convertedCosts[DepartmentOfTheTreasury.Resources.EmpireMoney] += DepartmentOfTheTreasury.GetRepairCost(empire, ship);

		// Read once and applied to every resource in the result, money and unconverted ones alike.
		float retrofitCostMultiplier = empire.GetPropertyValue(SimulationProperties.Empire.RetrofitCostMultiplier);

		List<RetrofitCost> retrofitCosts = new List<RetrofitCost>();
		foreach (KeyValuePair<StaticString, float> kvp in convertedCosts)
		{
			retrofitCosts.Add(new RetrofitCost(kvp.Key, kvp.Value * retrofitCostMultiplier));
		}

		return retrofitCosts;
	}
	#endregion

	/// <summary>
	/// Scrap value of a ship, priced through the "ScrapShip" converter over its design's costs.
	/// </summary>
	public static float GetScrapValue(ICostResolutionContext context, Ship ship)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (ship == null)
		{
			throw new ArgumentNullException(ShipVarName);
		}

		ShipDesign shipDesign = ship.ShipDesign;
		Game.AssertNotNull(shipDesign);
		return DepartmentOfTheTreasury.GetScrapValue(context, shipDesign, ship.SimulationObject, "ScrapShip");
	}

	/// <summary>
	/// Scrap value of an improvement, priced through the "ScrapImprovement" converter over its
	/// definition's costs.
	/// </summary>
	public static float GetScrapValue(ICostResolutionContext context, StarSystemImprovement improvement)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (improvement == null)
		{
			throw new ArgumentNullException("improvement");
		}

		StarSystemImprovementDefinition starSystemImprovementDefinition = improvement.StarSystemImprovementDefinition;
		Game.AssertNotNull(starSystemImprovementDefinition);
		return DepartmentOfTheTreasury.GetScrapValue(context, starSystemImprovementDefinition, improvement.SimulationObject, "ScrapImprovement");
	}


	/// <summary>
	/// Refunds only industry elements marked refundable. It converts what has already been stocked,
	/// not the full cost, through the "Refund" converter. Resources without such a converter add 0,
	/// and any other element type returns 0.
	/// </summary>
	public static float GetRefundValue(ICostResolutionContext context, Construction construction)
	{
		float cost = 0f;
		IndustryConstructibleElement industryConstructibleElement = construction.ConstructibleElement as IndustryConstructibleElement;
		if (industryConstructibleElement != null && industryConstructibleElement.IsRefundable)
		{
			for (int i = 0; i < construction.CurrentStocks.Length; i++)
			{
				IStock stock = construction.CurrentStocks[i];
				cost += DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.RefundConverterName, stock.ResourceName, stock.Stock, context);
			}
		}

		return cost;
	}

	#region Outpost

	/// <summary>
	/// Outpost buyout price from the registry formula. Planet is registered only when a planet is
	/// given. An exception is logged twice and the method returns 0.
	/// </summary>
	public static float GetOutpostBuyoutCost(Planet planet, global::Cyrotor.Unity.Game.Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException(EmpireVarName);
		}

		if (outpostBuyoutCostFormulaTokens == null)
		{
			outpostBuyoutCostFormula = Runtime.Registry.GetValue(OutpostBuyoutCostFormulaKey);
			outpostBuyoutCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(outpostBuyoutCostFormula);
			Game.AssertNotNull(outpostBuyoutCostFormulaTokens);
		}

		float cost = 0f;
		lock (interpreterContext)
		{
			interpreterContext.Register(EmpireVarName, empire.SimulationObject);
			if (planet != null)
			{
				interpreterContext.Register("Planet", planet.SimulationObject);
			}

			try
			{
				cost = (float)Interpreter.Execute(outpostBuyoutCostFormulaTokens, interpreterContext);
			}
			catch (Exception e)
			{
				Game.LogError("Exception raised when executing OutpostBuyoutCostFormula: '{0}'", e);
				Game.LogException(e);
			}
		}

		return cost;
	}

	/// <summary>
	/// Refund for an outpost buyout, computed like GetOutpostBuyoutCost from its own registry
	/// formula.
	/// </summary>
	public static float GetOutpostBuyoutRefound(Planet planet, global::Cyrotor.Unity.Game.Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException(EmpireVarName);
		}

		if (outpostBuyoutRefoundFormulaTokens == null)
		{
			outpostBuyoutRefoundFormula = Runtime.Registry.GetValue(OutpostBuyoutRefoundFormulaKey);
			outpostBuyoutRefoundFormulaTokens = Interpreter.TokenizeToReversePolishNotation(outpostBuyoutRefoundFormula);
			Game.AssertNotNull(outpostBuyoutRefoundFormulaTokens);
		}

		float refound = 0f;
		lock (interpreterContext)
		{
			interpreterContext.Register(EmpireVarName, empire.SimulationObject);
			if (planet != null)
			{
				interpreterContext.Register("Planet", planet.SimulationObject);
			}

			try
			{
				refound = (float)Interpreter.Execute(outpostBuyoutRefoundFormulaTokens, interpreterContext);
			}
			catch (Exception e)
			{
				Game.LogError("Exception raised when executing OutpostBuyoutRefoundFormula: '{0}'", e);
				Game.LogException(e);
			}
		}

		return refound;
	}
	#endregion

	/// <summary>
	/// Unlike the other formula helpers, this one loads the tokens inside the lock, so only one
	/// thread tokenizes. An exception is logged and the method returns 0.
	/// </summary>
	public static float GetForceTruceRefusalCost(Empire empire)
	{
		lock (interpreterContext)
		{
			if (forceTruceRefusalCostFormulaTokens == null)
			{
				forceTruceRefusalCostFormula = Runtime.Registry.GetValue(ForceTruceRefusalFormaluKey);
				forceTruceRefusalCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(forceTruceRefusalCostFormula);
				Game.AssertNotNull(forceTruceRefusalCostFormulaTokens);
			}

			try
			{
				interpreterContext.Register(EmpireVarName, empire.SimulationObject);
				return (float)Interpreter.Execute(forceTruceRefusalCostFormulaTokens, interpreterContext);
			}
			catch (Exception e)
			{
				Game.LogError("Exception raised when executing GetForceTruceRefusalCost: '{0}'", e);
			}
		}

		return 0f;
	}

	/// <summary>
	/// Affordable when the empire-point stock minus the cost stays at or above its minimum; the
	/// withdrawal amount is left unchanged by the check.
	/// </summary>
	public static bool CanAffordForceTruceRefusalCost(Empire empire)
	{
		float cost = DepartmentOfTheTreasury.GetForceTruceRefusalCost(empire);
		float withdrawal = -cost;
		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		return departmentOfTheTreasury.IsTransferOfResourcePossible(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref withdrawal);
	}

	/// <summary>
	/// Returns the input array itself when the context or the array is null. Otherwise it returns a
	/// new array with one ConstructionCost per entry, holding the reduced value of that entry.
	/// </summary>
	public static ICost[] GetFinalCosts(ICostResolutionContext context, ICostProvider costProvider, ICost[] initialCosts, KeyValuePair<StaticString, object>[] interpreterContextVariables = null)
	{
		if (context == null || initialCosts == null)
		{
			return initialCosts;
		}

		ICost[] finalCosts = new ICost[initialCosts.Length];
		for (int i = 0; i < initialCosts.Length; i++)
		{
			ICost cost = initialCosts[i];
			finalCosts[i] = new ConstructionCost(cost.ResourceName, DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, cost, interpreterContextVariables), true, false);
		}

		return finalCosts;
	}

	/// <summary>
	/// Reductions add up within one priority, capped at 1, and multiply across priorities. For
	/// example, priority 0 totalling 0.2 and priority 1 totalling 0.5 turn 100 into 100 × 0.8 × 0.5
	/// = 40. With no provider or no reductions the amount comes back unchanged.
	/// </summary>
	private static float ComputeCostWithReduction(
		ICostResolutionContext context,
		ICostProvider costProvider,
		float amount,
		CostReduction.ReductionType type)
	{
		// The scratch array is static and shared, so filling and reading it must not interleave
		// between threads.
		lock (DepartmentOfTheTreasury.costReductionValueByPriority)
		{
			float result = amount;
			if (costProvider != null && costProvider.CostReductions != null)
			{
				// Totals from the previous call are cleared before new ones are added.
				for (int i = 0; i < DepartmentOfTheTreasury.costReductionValueByPriority.Length; i++)
				{
					DepartmentOfTheTreasury.costReductionValueByPriority[i] = 0;
				}

				for (int i = 0; i < costProvider.CostReductions.Length; i++)
				{
					CostReduction costReduction = costProvider.CostReductions[i];
					if (costReduction == null)
					{
						continue;
					}

					DepartmentOfTheTreasury.AddReductionValuePerPriority(costReduction, type, context, ref DepartmentOfTheTreasury.costReductionValueByPriority);
				}

				for (int i = 0; i < DepartmentOfTheTreasury.costReductionValueByPriority.Length; i++)
				{
					result *= 1f - DepartmentOfTheTreasury.costReductionValueByPriority[i];
				}
			}

			return result;
		}
	}

	/// <summary>
	/// Only entries of the requested type count. Each adds the stock location's property value into
	/// its priority's slot, and the sum is capped at 1. The array is passed by ref, so growing it
	/// here replaces the static scratch array.
	/// </summary>
	private static void AddReductionValuePerPriority(CostReduction costReduction, CostReduction.ReductionType type, ICostResolutionContext context, ref float[] reductionPerPriority)
	{
		if (costReduction.PropertyByType != null)
		{
			for (int i = 0; i < costReduction.PropertyByType.Length; i++)
			{
				if (costReduction.PropertyByType[i].Type == type)
				{
					// A priority of 3 needs 4 entries. The array grows to priority + 1, and the
					// new entries start at 0.
					if (reductionPerPriority.Length < costReduction.PropertyByType[i].Priority + 1)
					{
						Array.Resize<float>(ref reductionPerPriority, costReduction.PropertyByType[i].Priority + 1);
					}

					float value = context.StockLocationSimulationObject.GetPropertyValue(costReduction.PropertyByType[i].PropertyName);
					reductionPerPriority[costReduction.PropertyByType[i].Priority] = Mathf.Min(1, reductionPerPriority[costReduction.PropertyByType[i].Priority] + value);
				}
			}
		}
	}


	/// <summary>
	/// Reductions apply only to SystemProduction and EmpireResearch costs that are not instant. Any
	/// other resource, or an instant one, is returned unchanged. A reduced cost is floored at 0.
	/// </summary>
	private static float GetProductionCostWithBonus(ICostResolutionContext context, ICostProvider costProvider, ICost initialCost, float cost)
	{
		Game.AssertNotNull(context);
		Game.AssertNotNull(costProvider);
		Game.AssertNotNull(initialCost);

		if (initialCost.ResourceName != DepartmentOfTheTreasury.Resources.SystemProduction &&
			initialCost.ResourceName != DepartmentOfTheTreasury.Resources.EmpireResearch)
		{
			return cost;
		}

		if (!initialCost.Instant)
		{
			// Compute costs with resources reducers.
			cost = DepartmentOfTheTreasury.ComputeCostWithReduction(context, costProvider, cost, CostReduction.ReductionType.Production);
			cost = Mathf.Max(cost, 0f);
		}

		return cost;
	}

	/// <summary>
	/// Each cost is evaluated raw, with no reductions, while the scrapped object is registered as
	/// ScrappedElement, then converted through the named converter. Resources without a converter
	/// add nothing, and a negative total becomes 0.
	/// </summary>
	private static float GetScrapValue(ICostResolutionContext context, IConstructible constructible, SimulationObject element, StaticString converterName)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (constructible == null)
		{
			throw new ArgumentNullException("constructible");
		}

		if (element == null)
		{
			throw new ArgumentNullException("element");
		}

		float scrapValue = 0f;

		// TryConvertCostTo may lock this same object again inside this block. Monitor locks are
		// reentrant on one thread, so this does not deadlock.
		lock (DepartmentOfTheTreasury.interpreterContext)
		{
			interpreterContext.Register(InterpreterContext.ContextName, context.SimulationObject);
			interpreterContext.Register(StockLocation, context.StockLocationSimulationObject);
			interpreterContext.Register("ScrappedElement", element);
			if (constructible.Costs != null)
			{
				for (int i = 0; i < constructible.Costs.Length; i++)
				{
					ICost cost = constructible.Costs[i];
					float productionCost = cost.GetValue(interpreterContext);

					float convertedCost = 0f;

					if (DepartmentOfTheTreasury.TryConvertCostTo(converterName, cost.ResourceName, productionCost, context, out convertedCost))
					{
						scrapValue += convertedCost;
					}
				}
			}
		}

		scrapValue = Mathf.Max(scrapValue, 0f);
		return scrapValue;
	}

	/// <summary>
	/// Stores, per resource, new design cost minus old design cost, keeping only increases. For
	/// example, old costs of 50 production and 20 money with new costs of 80 production and 10
	/// money give production +30; the -10 money is dropped. The same design gives an empty result.
	/// </summary>
	private static void ComputeShipDesignUpgradeCost(Empire empire, ShipDesign oldShipDesign, ShipDesign newShipDesign, ref Dictionary<StaticString, float> costs)
	{
		Dictionary<StaticString, float> productionCosts = new Dictionary<StaticString, float>();
		lock (DepartmentOfTheTreasury.interpreterContext)
		{
			// Costs are evaluated with the empire as StockLocation, not a particular system.
			DepartmentOfTheTreasury.interpreterContext.Register(DepartmentOfTheTreasury.StockLocation, empire.SimulationObject);
			if (newShipDesign != oldShipDesign)
			{
				for (int i = 0; i < oldShipDesign.Costs.Length; i++)
				{
					ICost cost = oldShipDesign.Costs[i];
					float productionCost = cost.GetValue(interpreterContext);
					if (productionCosts.ContainsKey(cost.ResourceName))
					{
						productionCosts[cost.ResourceName] -= productionCost;
					}
					else
					{
						productionCosts.Add(cost.ResourceName, -productionCost);
					}
				}

				for (int i = 0; i < newShipDesign.Costs.Length; i++)
				{
					ICost cost = newShipDesign.Costs[i];
					float productionCost = cost.GetValue(interpreterContext);
					if (productionCosts.ContainsKey(cost.ResourceName))
					{
						productionCosts[cost.ResourceName] += productionCost;
					}
					else
					{
						productionCosts.Add(cost.ResourceName, productionCost);
					}
				}
			}

			foreach (KeyValuePair<StaticString, float> productionCostEntry in productionCosts)
			{
				if (productionCostEntry.Value > 0f)
				{
					// Add throws on a key that is already there, so costs must not already contain
					// these resources; GetRetrofitCosts passes a new dictionary.
					costs.Add(productionCostEntry.Key, productionCostEntry.Value);
				}
			}
		}
	}

	/// <summary>
	/// A resource with a "Retrofit" converter is turned into money. Without one, it is kept as
	/// itself if its stock lives on the empire object. Otherwise it is dropped. EmpireMoney is
	/// always present afterwards, even at 0.
	/// </summary>
	private static void ConvertShipDesignUpgradeCostsToRetrofitCosts(Empire empire, ref Dictionary<StaticString, float> shipDesignUpgradeCosts, ref Dictionary<StaticString, float> convertedCosts)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		foreach (KeyValuePair<StaticString, float> kvp in shipDesignUpgradeCosts)
		{
			float convertedCost = 0f;
			if (DepartmentOfTheTreasury.TryConvertCostTo(RetrofitConverterName, kvp.Key, kvp.Value, empire, out convertedCost))
			{
				if (convertedCosts.ContainsKey(DepartmentOfTheTreasury.Resources.EmpireMoney))
				{
					convertedCosts[DepartmentOfTheTreasury.Resources.EmpireMoney] += convertedCost;
				}
				else
				{
					convertedCosts.Add(DepartmentOfTheTreasury.Resources.EmpireMoney, convertedCost);
				}
			}
			else if (departmentOfTheTreasury.HasResource(empire.SimulationObject, kvp.Key))
			{
				if (convertedCosts.ContainsKey(kvp.Key))
				{
					convertedCosts[kvp.Key] += kvp.Value;
				}
				else
				{
					convertedCosts.Add(kvp.Key, kvp.Value);
				}
			}
		}

		if (!convertedCosts.ContainsKey(DepartmentOfTheTreasury.Resources.EmpireMoney))
		{
			convertedCosts[DepartmentOfTheTreasury.Resources.EmpireMoney] = 0f;
		}
	}

	/// <summary>
	/// Reports the slowest non-instant cost as worst turns, stock and cost, all -1 when nothing was
	/// measured. Failed prerequisites give int.MaxValue with checkPrerequisites false.
	/// previousConstructionSurplus carries leftover resources from one construction to the next and
	/// is updated in place.
	/// </summary>
	public static void GetRemainingTurns(Empire empire, ICostResolutionContext context, IPrerequisiteProvider prerequisiteProvider, IMetaPrerequisiteProvider metaPrerequisiteProvider, ICostProvider costProvider, List<IStock> previousConstructionSurplus, out int worstNumberOfTurn, out float worstStock, out float worstCost, out bool checkPrerequisites, params string[] prerequisiteTags)
	{
		worstNumberOfTurn = -1;
		worstStock = -1f;
		worstCost = -1f;
		Cyrotor.Unity.Framework.PrerequisiteContext prerequisiteContext = new PrerequisiteContext(context.SimulationObject);
		prerequisiteContext.Register(InterpreterContext.ContextName, context.SimulationObject);
		checkPrerequisites = PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, prerequisiteProvider, metaPrerequisiteProvider, prerequisiteTags);
		if (!checkPrerequisites)
		{
			worstNumberOfTurn = int.MaxValue;
			return;
		}

		if (costProvider.Costs == null)
		{
			// If this doesn't have a cost, it's instant.
			return;
		}

		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		for (int i = 0; i < costProvider.Costs.Length; i++)
		{
			ICost cost = costProvider.Costs[i];
			if (cost.Instant || cost.InstantOnCompletion)
			{
				continue;
			}

			// Costs of a resource that was already handled earlier are skipped; the first
			// occurrence sums all later costs of the same resource.
			if (i > 0)
			{
				bool foundPreviousCost = false;
				for (int j = i - 1; j >= 0; j--)
				{
					if (costProvider.Costs[j].Instant || costProvider.Costs[j].InstantOnCompletion)
					{
						continue;
					}

					if (costProvider.Costs[j].ResourceName == cost.ResourceName)
					{
						foundPreviousCost = true;
						break;
					}
				}

				if (foundPreviousCost)
				{
					continue;
				}
			}

			float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, cost);
			// CurrentStocks is indexed in step with Costs, so entry i is the progress on cost i.
			float stock = (costProvider.CurrentStocks != null) ? costProvider.CurrentStocks[i].Stock : 0f;
			for (int j = i + 1; j < costProvider.Costs.Length; j++)
			{
				if (costProvider.Costs[j].Instant || costProvider.Costs[j].InstantOnCompletion)
				{
					continue;
				}

				if (costProvider.Costs[j].ResourceName == cost.ResourceName)
				{
					productionCost += DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, costProvider.Costs[j]);
					if (costProvider.CurrentStocks != null)
					{
						stock += costProvider.CurrentStocks[j].Stock;
					}
				}
			}

			float previousSurplus = 0f;
			IStock previousSurplusItem = null;

			// Count previous surplus.
			if (previousConstructionSurplus != null)
			{
				// A turn-based cost cannot use leftover resources: if anything is carried over,
				// one turn is added and the carry list is emptied.
				if (cost.ResourceName == DepartmentOfTheTreasury.Resources.SystemTurnBased)
				{
					if (previousConstructionSurplus.Count > 0)
					{
						worstNumberOfTurn++;
						previousConstructionSurplus.Clear();
					}
				}
				else
				{
					// The first construction to need a resource seeds the carry with the current
					// stock at the stock location, through a new entry starting at 0 that is
					// filled below.
					previousSurplusItem = previousConstructionSurplus.Find(match => match.ResourceName == cost.ResourceName);
					if (previousSurplusItem != null)
					{
						previousSurplus = previousSurplusItem.Stock;
					}
					else
					{
						if (!departmentOfTheTreasury.TryGetResourceStockValue(context.StockLocationSimulationObject, cost.ResourceName, out previousSurplus))
						{
							Diagnostics.LogError("Can't get resource stock value (resource name: '{0}') on simulation object (name: '{1}').", cost.ResourceName, context);
						}

						previousSurplusItem = new ResourceStock(cost.ResourceName, 0);
						previousConstructionSurplus.Add(previousSurplusItem);
					}
				}
			}

			int numberOfTurn = 0;
			// For example, cost 100 with 10 stocked and 5 carried gives a deficit of 85. With
			// income 20, that is ceil(4.25) = 5 turns, and floor(5 × 20 − 85) = 15 is carried to
			// the next construction.
			float deficitToCompletion = productionCost - stock - previousSurplus;
			if (deficitToCompletion <= 0f)
			{
				numberOfTurn = 0;
				if (previousSurplusItem != null)
				{
					// Already covered: what is left after this construction is passed on as carry.
					previousSurplusItem.Stock = -deficitToCompletion;
				}
			}
			else
			{
				float income;
				departmentOfTheTreasury.TryGetNetResourceValue(context.StockLocationSimulationObject, cost.ResourceName, out income);
				// Zero or negative net income never finishes, and nothing is carried over.
				if (income <= 0f)
				{
					numberOfTurn = int.MaxValue;
					if (previousSurplusItem != null)
					{
						previousSurplusItem.Stock = 0f;
					}
				}
				else
				{
					// An infinite deficit maps straight to int.MaxValue instead of going through
					// the division and rounding.
					numberOfTurn = (float.IsPositiveInfinity(deficitToCompletion)) ? int.MaxValue : Mathf.CeilToInt(deficitToCompletion / income);
					if (previousSurplusItem != null)
					{
						float expectedIncomeAtEnd = numberOfTurn * income;
						int surplus = (int)Math.Floor(expectedIncomeAtEnd - deficitToCompletion);

						previousSurplusItem.Stock = Mathf.Max(0, surplus);
					}
				}
			}

			// Only a strictly slower cost replaces the worst, so a tie keeps the stock and cost of
			// the earlier resource.
			if (worstNumberOfTurn < numberOfTurn)
			{
				worstNumberOfTurn = numberOfTurn;
				worstStock = stock;
				worstCost = productionCost;
			}
		}

		// Costs paid on completion are checked only when the construction would finish now. This
		// includes -1, when every cost is instant.
		if (worstNumberOfTurn <= 0)
		{
			for (int i = 0; i < costProvider.Costs.Length; i++)
			{
				ICost cost = costProvider.Costs[i];
				if (cost.InstantOnCompletion)
				{
					// The cost is negated into a withdrawal, so the check compares stock minus
					// cost with the minimum.
					float amount = -DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, cost);
					if (!departmentOfTheTreasury.IsTransferOfResourcePossible(context.StockLocationSimulationObject, cost.ResourceName, ref amount))
					{
						// Cannot afford one of the cost on completion.
						worstNumberOfTurn = int.MaxValue;
						return;
					}
				}
			}
		}

		// A provider that consumes surplus always takes at least one turn, and nothing is carried
		// past it.
		IResourceSurplusConsumer resourceSurplusConsumer = costProvider as IResourceSurplusConsumer;
		if (resourceSurplusConsumer != null && resourceSurplusConsumer.ConsumeResourceSurplus)
		{
			worstNumberOfTurn = Math.Max(1, worstNumberOfTurn); // We need at least one turn to spend resource surplus.
			if (previousConstructionSurplus != null)
			{
				previousConstructionSurplus.Clear();
			}
		}
	}
	/// <summary>
	/// Lighter form of the estimate: no prerequisites, no carried surplus and no on-completion
	/// checks. The result is -1 when there are no costs or all costs are instant.
	/// </summary>
	public static void GetRemainingTurns(Empire empire, ICostResolutionContext context, ICostProvider costProvider, out int worstNumberOfTurn)
	{
		worstNumberOfTurn = -1;

		if (costProvider.Costs == null)
		{
			// If this doesn't have a cost, it's instant.
			return;
		}

		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		for (int i = 0; i < costProvider.Costs.Length; i++)
		{
			ICost cost = costProvider.Costs[i];
			if (cost.Instant || cost.InstantOnCompletion)
			{
				continue;
			}

			if (i > 0)
			{
				bool foundPreviousCost = false;
				for (int j = i - 1; j >= 0; j--)
				{
					if (costProvider.Costs[j].Instant || costProvider.Costs[j].InstantOnCompletion)
					{
						continue;
					}

					if (costProvider.Costs[j].ResourceName == cost.ResourceName)
					{
						foundPreviousCost = true;
						break;
					}
				}

				if (foundPreviousCost)
				{
					continue;
				}
			}

			float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, cost);
			float stock = (costProvider.CurrentStocks != null) ? costProvider.CurrentStocks[i].Stock : 0f;
			for (int j = i + 1; j < costProvider.Costs.Length; j++)
			{
				if (costProvider.Costs[j].Instant || costProvider.Costs[j].InstantOnCompletion)
				{
					continue;
				}

				if (costProvider.Costs[j].ResourceName == cost.ResourceName)
				{
					productionCost += DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, costProvider.Costs[j]);
					if (costProvider.CurrentStocks != null)
					{
						stock += costProvider.CurrentStocks[j].Stock;
					}
				}
			}

			float previousSurplus = 0f;

			int numberOfTurn = 0;
			float deficitToCompletion = productionCost - stock - previousSurplus;

			if (deficitToCompletion <= 0f)
			{
				numberOfTurn = 0;
			}
			else
			{
				float income;
				departmentOfTheTreasury.TryGetNetResourceValue(context.StockLocationSimulationObject, cost.ResourceName, out income);
				if (income <= 0f)
				{
					numberOfTurn = int.MaxValue;
				}
				else
				{
					numberOfTurn = (float.IsPositiveInfinity(deficitToCompletion)) ? int.MaxValue : Mathf.CeilToInt(deficitToCompletion / income);
				}
			}

			if (worstNumberOfTurn < numberOfTurn)
			{
				worstNumberOfTurn = numberOfTurn;
			}
		}
	}

	/// <summary>
	/// Returns false on failed prerequisites, with remainingTurns left at -1. Costs are evaluated
	/// in the prerequisite context's interpreter context, so the caller must have registered the
	/// variables the cost formulas use.
	/// </summary>
	public static bool GetRemainingTurns(Empire empire, ICostResolutionContext context, IPrerequisiteProvider prerequisiteProvider, IMetaPrerequisiteProvider metaPrerequisiteProvider, ICostProvider costProvider, PrerequisiteContext prerequisiteContext, out int remainingTurns, string[] prerequisiteTags)
	{
		remainingTurns = -1;

		bool checkPrerequisites = PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, prerequisiteProvider, metaPrerequisiteProvider, prerequisiteTags);

		if (!checkPrerequisites)
		{
			return false;
		}

		if (costProvider.Costs == null)
		{
			// If this doesn't have a cost, it's instant.
			return true;
		}

		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		for (int i = 0; i < costProvider.Costs.Length; i++)
		{
			ICost cost = costProvider.Costs[i];
			if (cost.Instant || cost.InstantOnCompletion)
			{
				continue;
			}

			bool skipCost = false;
			// For i = 0 this loop does not run, so no separate guard is needed.
			for (int j = i - 1; j >= 0; j--)
			{
				if (costProvider.Costs[j].Instant || costProvider.Costs[j].InstantOnCompletion)
				{
					continue;
				}

				if (costProvider.Costs[j].ResourceName == cost.ResourceName)
				{
					skipCost = true;
					break;
				}
			}

			if (skipCost)
			{
				continue;
			}

			float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, cost, prerequisiteContext.InterpreterContext);
			float stock = (costProvider.CurrentStocks != null) ? costProvider.CurrentStocks[i].Stock : 0f;
			for (int j = i + 1; j < costProvider.Costs.Length; j++)
			{
				if (costProvider.Costs[j].Instant || costProvider.Costs[j].InstantOnCompletion)
				{
					continue;
				}

				if (costProvider.Costs[j].ResourceName == cost.ResourceName)
				{
					productionCost += DepartmentOfTheTreasury.GetProductionCostWithBonus(context, costProvider, costProvider.Costs[j], prerequisiteContext.InterpreterContext);
					if (costProvider.CurrentStocks != null)
					{
						stock += costProvider.CurrentStocks[j].Stock;
					}
				}
			}

			float previousSurplus = 0f;

			int numberOfTurn = 0;
			float deficitToCompletion = productionCost - stock - previousSurplus;

			if (deficitToCompletion <= 0f)
			{
				numberOfTurn = 0;
			}
			else
			{
				float income;
				departmentOfTheTreasury.TryGetNetResourceValue(context.StockLocationSimulationObject, cost.ResourceName, out income);
				if (income <= 0f)
				{
					numberOfTurn = int.MaxValue;
				}
				else
				{
					numberOfTurn = (float.IsPositiveInfinity(deficitToCompletion)) ? int.MaxValue : Mathf.CeilToInt(deficitToCompletion / income);
				}
			}

			if (remainingTurns < numberOfTurn)
			{
				remainingTurns = numberOfTurn;
			}
		}

		return true;
	}

	/// <summary>
	/// The deposit can be exploited when the empire's property "Allow" + name is above
	/// float.Epsilon. Otherwise a MustHaveTechnology failure naming "Technology" + name is added.
	/// </summary>
	public static bool CanExploitResourceDeposit(StaticString depositName, ResourceDepositDefinition.ResourceRarity depositRarity, Empire empire, List<FailureInfo> failureInfos)
	{
		string propertyAsString = string.Format("Allow{0}", depositName);
		if (empire.GetPropertyValue(propertyAsString) > float.Epsilon)
		{
			return true;
		}

		string neededTechnology = string.Format("Technology{0}", depositName);
		FailureInfo.Add(FailureFlags.MustHaveTechnology, neededTechnology, failureInfos);
		return false;
	}

	/// <summary>
	/// Refuses exploited systems, and systems influenced by another empire whose relation has the
	/// BlockOutpostBuyout ability. Without a foreign affairs agency, a foreign system is allowed.
	/// </summary>
	public static bool CanBuyoutOutpostInStarSystem(StarSystemNode starSystem, Empire empire)
	{
		if (starSystem.SimulationObject != null && starSystem.SimulationObject.GetDescriptorNameFromType(StarSystemNode.StarSystemStateDescriptorType) == StarSystemNode.StarSystemStateExploitedDescriptorName)
		{
			return false;
		}

		ColonizedStarSystem colonizedStarSystem = starSystem.SystemWhichInfluences;
		if (colonizedStarSystem != null)
		{
			Empire colonizedStarSystemEmpire = colonizedStarSystem.Empire;
			if (colonizedStarSystemEmpire.Index != empire.Index)
			{
				DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
				if (departmentOfForeignAffairs != null)
				{
					DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(colonizedStarSystemEmpire);
					if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.BlockOutpostBuyout))
					{
						return false;
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// The agency writes no attributes; all its state goes through SerializeElements.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Only the slots and the buyout flag are saved. Slot indexes are rebuilt and recipes
		// registered again in OnLoad.
		this.availableRecipeSlots = serializer.SerializeElement("RecipeSlots", this.availableRecipeSlots);
		this.privateIsBuyoutUnlocked = serializer.SerializeElement("BuyoutUnlocked", this.privateIsBuyoutUnlocked);
	}

	private bool BailiffReportPreprocessor(OrderBailiffReport order)
	{
		Game.AssertNotNull(order);

		// A report without instructions is rejected before processing.
		if (order.Instructions == null || order.Instructions.Count == 0)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid instructions", base.empire, order.GetType());
			return false;
		}

		return true;
	}

	private IEnumerator BailiffReportProcessor(OrderBailiffReport order)
	{
		Game.AssertNotNull(order);
		order.Log();

		// Processing only broadcasts the report as an event and finishes at once.
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		eventService.Notify(new EventBailiffReport(base.empire, order.Instructions));

		yield break;
	}

	private bool CreateRecipePreprocessor(OrderCreateRecipe order)
	{
		// The GUID is stored on the order, so the processor registers the recipe under the same
		// GUID.
		order.RecipeGUID = this.gameEntityRepository.Target.GenerateGUID();
		if (!order.RecipeGUID.IsValid)
		{
			Game.LogError("The Recipe GUID generation failed!");
			return false;
		}
		// This build only checks validity; the recipe is thrown away and built again by the
		// processor.
		Recipe recipe = this.BuildRecipe(order.RecipeGUID, order.Resources, order.SlotIndex);
		if (recipe == null || recipe.Validity != RecipeValidityState.Valid)
		{
			Game.LogWarning("The Recipe creation failed: the recipe is not valid!");
			return false;
		}

		return true;

	}

	private IEnumerator CreateRecipeProcessor(OrderCreateRecipe order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}

		order.Log();

		// The processor checks again everything it relies on, since the agency's state can change
		// between preprocessing and processing.
		if (!order.RecipeGUID.IsValid)
		{
			Game.LogWarning("The Recipe GUID is not valid!");
			yield break;
		}

		Recipe recipe = this.BuildRecipe(order.RecipeGUID, order.Resources, order.SlotIndex);

		if (recipe == null || recipe.Validity != RecipeValidityState.Valid)
		{
			Game.LogWarning("The Recipe creation failed: the recipe is not valid!");
			yield break;
		}

		// The recipe is placed in its slot first, which raises RecipeCollectionChange, and then
		// registered with both repositories.
		this.AddRecipe(recipe);
		this.RegisterRecipe(recipe);
		IEventService service = Services.GetService<IEventService>();
		if (service != null)
		{
			service.Notify(new EventRecipeCreated(base.Empire, recipe));
		}

		yield break;
	}

	private bool TransferResourcePreprocessor(OrderTransferResource order)
	{
		Game.AssertNotNull(order);

		// Without a context GUID, the transfer acts on the empire's own stocks.
		Cyrotor.Unity.Simulation.SimulationObjectWrapper referenceLocation = base.Empire;
		if (order.ContextGUID.IsValid)
		{
			IGameEntity gameEntity;
			if (!gameEntityRepository.Target.TryGetValue(order.ContextGUID, out gameEntity))
			{
				Game.LogWarning("[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", base.empire, order.GetType(), order.ContextGUID);
				return false;
			}

			referenceLocation = gameEntity as Cyrotor.Unity.Simulation.SimulationObjectWrapper;
			if (referenceLocation == null)
			{
				Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not a SimulationObjectWrapper", base.empire, order.GetType(), gameEntity);
				return false;
			}
		}

		if (StaticString.IsNullOrEmpty(order.ResourceName))
		{
			Game.LogWarning("[{0}] {1} preprocessor failed: The resource name is not valid.", base.empire, order.GetType());
			return false;
		}

		// A copy is checked, because the check may lower a positive amount to the free space. A
		// negative amount is a withdrawal and must keep the stock at or above its minimum.
		float amount = order.Amount;
		if (!this.IsTransferOfResourcePossible(referenceLocation.SimulationObject, order.ResourceName, ref amount))
		{
			Game.LogWarning("[{0}] {1} preprocessor failed because the cost of {2:0.00} of '{3}' is not affordable.", base.empire, order.GetType(), order.Amount, order.ResourceName);
			return false;
		}

		return true;
	}

	private IEnumerator TransferResourceProcessor(OrderTransferResource order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}

		order.Log();

		Cyrotor.Unity.Simulation.SimulationObjectWrapper referenceLocation = base.Empire;
		if (order.ContextGUID.IsValid)
		{
			IGameEntity gameEntity;
			if (!gameEntityRepository.Target.TryGetValue(order.ContextGUID, out gameEntity))
			{
				Game.LogError("[{0}] {1} processor failed: Could not retrieve entity #{2}", base.empire, order.GetType(), order.ContextGUID);
				yield break;
			}

			referenceLocation = gameEntity as Cyrotor.Unity.Simulation.SimulationObjectWrapper;
			if (referenceLocation == null)
			{
				Game.LogError("[{0}] {1} processor failed: {2} is not a SimulationObjectWrapper", base.empire, order.GetType(), gameEntity);
				yield break;
			}
		}

		if (StaticString.IsNullOrEmpty(order.ResourceName))
		{
			Game.LogError("[{0}] {1} processor failed: The resource name is not valid.", base.empire, order.GetType());
			yield break;
		}

		// TryTransferResources checks again and caps a deposit at the free space before writing.
		if (!this.TryTransferResources(referenceLocation.SimulationObject, order.ResourceName, order.Amount))
		{
			Game.LogError("[{0}] {1} processor failed: Cannot transfer {2:0.00} '{3}' on {4}.", base.empire, order.GetType(), order.Amount, order.ResourceName, referenceLocation);
			yield break;
		}
	}



	private bool UpdateRecipePreprocessor(OrderUpdateRecipe order)
	{
		// A fresh GUID is made for the replacement recipe, and the processor uses it.
		order.RecipeGUID = this.gameEntityRepository.Target.GenerateGUID();
		if (!order.RecipeGUID.IsValid)
		{
			Game.LogWarning("The Recipe GUID generation failed!");
			return false;
		}

		IGameEntity gameEntity;

		if (!gameEntityRepository.Target.TryGetValue(order.OldRecipeGUID, out gameEntity))
		{
			Game.LogWarning("The Recipe to update is not in the repository");
			return false;
		}

		Recipe oldRecipe = gameEntity as Recipe;

		if (oldRecipe == null)
		{
			Game.LogWarning("The GUID provided for the recipe to update does not correspond to a Recipe entity");
			return false;
		}

		if (!order.RecipeGUID.IsValid)
		{
			Game.LogWarning("The Recipe GUID generation failed!");
			return false;
		}

		// An update must keep the old recipe's slot.
		if (order.SlotIndex != oldRecipe.SlotIndex)
		{
			Game.LogWarning("Cannot update recipe, incorrect slot index !");
			return false;
		}

		if (order.Resources == null || order.Resources.Count <= 0)
		{
			return false;
		}

		// If the old recipe still sits in its slot, it is taken out during the build so its own
		// slot and ingredients do not count against the new one. Otherwise a plain build reports
		// whatever occupies the slot.
		Recipe recipe = (this.GetRecipeBySlotIndex(order.SlotIndex) == oldRecipe) ? this.BuildRecipeInPlaceOf(oldRecipe, order.RecipeGUID, order.Resources) : this.BuildRecipe(order.RecipeGUID, order.Resources, order.SlotIndex);
		if (recipe == null || recipe.Validity != RecipeValidityState.Valid)
		{
			Game.LogWarning("The Recipe creation failed: the recipe is not valid!");
			return false;
		}

		return true;
	}

	private IEnumerator UpdateRecipeProcessor(OrderUpdateRecipe order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}

		order.Log();

		if (!order.RecipeGUID.IsValid)
		{
			Game.LogWarning("The Recipe GUID is not valid!");
			yield break;
		}

		IGameEntity gameEntity;

		if (!gameEntityRepository.Target.TryGetValue(order.OldRecipeGUID, out gameEntity))
		{
			Game.LogWarning("The Recipe to update is not in the repository");
			yield break;
		}

		Recipe oldRecipe = gameEntity as Recipe;

		if (oldRecipe == null)
		{
			Game.LogWarning("The GUID provided for the recipe to update does not correspond to a Recipe entity");
			yield break;
		}

		// ReplaceRecipe returns null both when the old recipe no longer sits in its slot and when
		// the new one is invalid.
		Recipe newRecipe = this.ReplaceRecipe(oldRecipe, order.RecipeGUID, order.Resources);

		if (newRecipe == null)
		{
			Game.LogWarning("Failed to replace the recipe");
			yield break;
		}

		IEventService service = Services.GetService<IEventService>();
		if (service != null)
		{
			// The replacement is announced with the same event as a new recipe.
			service.Notify(new EventRecipeCreated(base.Empire, newRecipe));
		}

		yield break;
	}




	#region IRecipes

	public ReadOnlyCollection<RecipeSlot> AvailableRecipeSlots
	{
		get
		{
			if (this.availableRecipeSlotsReadOnly == null)
			{
				// AsReadOnly wraps the list without copying, so later slot changes show through
				// the same wrapper.
				this.availableRecipeSlotsReadOnly = this.availableRecipeSlots.AsReadOnly();
			}

			return this.availableRecipeSlotsReadOnly;
		}
	}

	/// <summary>
	/// Always returns a Recipe and reports problems through its Validity. Resource names without an
	/// ingredient definition are dropped, so they show up only through the ingredient count checks.
	/// </summary>
	public Recipe BuildRecipe(GameEntityGUID guid, IEnumerable<StaticString> resourceNames, int slotIndex)
	{
		if (resourceNames == null)
		{
			throw new ArgumentNullException("resourceNames");
		}

		List<RecipeIngredientDefinition> inIngredients = new List<RecipeIngredientDefinition>();

		foreach (StaticString resourceName in resourceNames)
		{
			RecipeIngredientDefinition recipeIngredientDefinition = null;
			if (this.availableIngredients.TryGetValue(resourceName, out recipeIngredientDefinition))
			{
				inIngredients.Add(recipeIngredientDefinition);
			}
		}

		List<RecipeSpecialEffectDefinition> specialEffects = new List<RecipeSpecialEffectDefinition>();
		foreach (RecipeSpecialEffectDefinition effect in this.recipeSpecialEffectDatabase)
		{
			if (effect.Hidden)
			{
				continue;
			}

			// An effect matches only when its needed ingredients are exactly the given ones: all
			// present, and as many as given. For example, an effect needing {A} does not match {A,
			// B}, since 1 ≠ 2.
			bool found = true;
			int count = 0;
			foreach (RecipeIngredientDefinition ingredient in effect.NeededIngredients)
			{
				found = inIngredients.Contains(ingredient);
				++count;
				if (!found)
				{
					break;
				}
			}

			if (count != inIngredients.Count)
			{
				found = false;
			}

			if (found)
			{
				specialEffects.Add(effect);
			}
		}

		RecipeValidityState validity = RecipeValidityState.Valid;

		// Luxuries are always allowed, strategics only while the empire property is positive, and
		// any other type makes the recipe invalid.
		for (int i = 0; i < inIngredients.Count; ++i)
		{
			switch (inIngredients[i].Resource.ResourceType)
			{
				case ResourceDefinition.Type.Luxury:
					{
						break;
					}
				case ResourceDefinition.Type.Strategic:
					{
						if (this.Empire.GetPropertyValue(SimulationProperties.Empire.CanUseStrategicForRecipe) <= 0f)
						{
							validity = RecipeValidityState.InvalidIngredients;
						}

						break;
					}
				default:
					{
						validity = RecipeValidityState.InvalidIngredients;
						break;
					}
			}
		}

		int numberOfExpectedIngredients = this.GetNbIngredientsOfSlot(slotIndex);

		// These slot checks overwrite any ingredient-type failure. That failure survives only in
		// the last branch, whose loops run only while validity is still Valid.
		if (this.IsRecipeSlotTaken(slotIndex))
		{
			validity = RecipeValidityState.RecipeSlotTaken;
		}
		else if (numberOfExpectedIngredients <= 0)
		{
			validity = RecipeValidityState.NoIngredientSlots;
		}
		else if (inIngredients.Count <= 0 || inIngredients.Count > numberOfExpectedIngredients)
		{
			validity = RecipeValidityState.WrongNumberOfIngredients;
		}
		else if (inIngredients.Count < numberOfExpectedIngredients)
		{
			validity = RecipeValidityState.IncompleteIngredients;
		}
		else
		{
			for (int i = 0; i < inIngredients.Count && validity == RecipeValidityState.Valid; ++i)
			{
				RecipeIngredientDefinition outer = inIngredients[i];
				for (int j = i + 1; j < inIngredients.Count && validity == RecipeValidityState.Valid; ++j)
				{
					RecipeIngredientDefinition inner = inIngredients[j];
					// Duplicates are found by comparing definition references, which is the same
					// as comparing resource names here, since availableIngredients keeps one
					// definition per name.
					if (outer == inner)
					{
						validity = RecipeValidityState.DuplicateIngredients;
					}
				}
			}

			for (int i = 0; i < this.availableRecipeSlots.Count && validity == RecipeValidityState.Valid; i++)
			{
				Recipe recipe = this.availableRecipeSlots[i].Recipe;
				// A set of ingredients already used by any slot's recipe cannot be used again.
				if (recipe != null && recipe.HasTheseIngredients(inIngredients))
				{
					validity = RecipeValidityState.AlreadyExists;
					break;
				}
			}
		}

		return new Recipe(base.Empire.Index, guid, inIngredients.ToArray(), specialEffects.ToArray(), slotIndex, validity);
	}

	public int GetNbIngredientsOfSlot(int slotIndex)
	{
		// A slot without a definition holds 0 ingredients, which BuildRecipe reports as
		// NoIngredientSlots.
		RecipeSlotDefinition recipeSlotDefinition = RecipeSlotDefinition.GetRecipeSlotDefinition(slotIndex);
		if (recipeSlotDefinition != null)
		{
			return recipeSlotDefinition.NumberOfIngredients;
		}

		return 0;
	}

	public bool IsRecipeSlotTaken(int slotIndex)
	{
		// An index outside the unlocked slots counts as taken, so BuildRecipe reports
		// RecipeSlotTaken for it.
		if (slotIndex >= 0 && slotIndex < this.availableRecipeSlots.Count)
		{
			return this.availableRecipeSlots[slotIndex].Recipe != null;
		}

		return true;
	}

	public Recipe GetRecipeBySlotIndex(int slotIndex)
	{
		// Null for an empty slot and for an index outside the unlocked slots.
		if (slotIndex >= 0 && slotIndex < this.availableRecipeSlots.Count)
		{
			return this.availableRecipeSlots[slotIndex].Recipe;
		}

		return null;
	}

	/// <summary>
	/// The old recipe must still sit in its slot. It is taken out of its slot while the new recipe is built,
	/// because the occupied slot and the identical old ingredients would otherwise fail the
	/// slot-taken and already-exists checks.
	/// </summary>
	public Recipe ReplaceRecipe(Recipe oldRecipe, GameEntityGUID newRecipeGUID, List<StaticString> resources)
	{
		// The checks must pass before BuildRecipeInPlaceOf is called, since it indexes the slot
		// list directly.
		if (oldRecipe.SlotIndex >= 0 && oldRecipe.SlotIndex < this.availableRecipeSlots.Count && this.availableRecipeSlots[oldRecipe.SlotIndex].Recipe == oldRecipe)
		{
			Recipe recipe = this.BuildRecipeInPlaceOf(oldRecipe, newRecipeGUID, resources);
			if (recipe == null || recipe.Validity != RecipeValidityState.Valid)
			{
				return null;
			}

			// The old recipe leaves its slot and the repositories before the new one is placed and
			// registered, so listeners see a Remove followed by an Add.
			this.RemoveRecipe(oldRecipe);
			this.UnregisterRecipe(oldRecipe);
			this.AddRecipe(recipe);
			this.RegisterRecipe(recipe);
			return recipe;
		}

		return null;
	}

	/// <summary>
	/// Builds a recipe for the old recipe's slot with the old recipe taken out of it, and puts the
	/// old recipe back whatever the outcome.
	/// </summary>
	private Recipe BuildRecipeInPlaceOf(Recipe oldRecipe, GameEntityGUID recipeGUID, List<StaticString> resources)
	{
		int slotIndex = oldRecipe.SlotIndex;
		// The slot is emptied only for the duration of the build; the finally block restores it
		// even if the build throws.
		this.availableRecipeSlots[slotIndex].Recipe = null;
		try
		{
			return this.BuildRecipe(recipeGUID, resources, slotIndex);
		}
		finally
		{
			this.availableRecipeSlots[slotIndex].Recipe = oldRecipe;
		}
	}

	/// <summary>
	/// Null when the resource has no ingredient definition.
	/// </summary>
	public RecipeIngredientDefinition GetIngredientFromResourceName(StaticString resourceName)
	{
		RecipeIngredientDefinition recipeIngredientDefinition = null;
		if (this.availableIngredients.TryGetValue(resourceName, out recipeIngredientDefinition))
		{
			return recipeIngredientDefinition;
		}

		return null;
	}

	/// <summary>
	/// The slot is overwritten without a Remove event for any recipe already in it; ReplaceRecipe
	/// removes the old one first.
	/// </summary>
	private void AddRecipe(Recipe recipe)
	{
		Game.AssertNotNull(recipe);
		Game.Assert(recipe.SlotIndex >= 0 && recipe.SlotIndex < this.availableRecipeSlots.Count);

		this.availableRecipeSlots[recipe.SlotIndex].Recipe = recipe;
		if (this.RecipeCollectionChange != null)
		{
			this.RecipeCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, recipe));
		}
	}

	private void RemoveRecipe(Recipe recipe)
	{
		Game.AssertNotNull(recipe);
		// Nothing happens, and no event is raised, when the recipe no longer sits in its slot.
		if (recipe.SlotIndex >= 0 && recipe.SlotIndex < this.availableRecipeSlots.Count && this.availableRecipeSlots[recipe.SlotIndex].Recipe == recipe)
		{
			this.availableRecipeSlots[recipe.SlotIndex].Recipe = null;
			if (this.RecipeCollectionChange != null)
			{
				this.RecipeCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, recipe));
			}
		}
	}

	/// <summary>
	/// A recipe must be in both repositories. UnregisterRecipe removes it from the same two.
	/// </summary>
	private void RegisterRecipe(Recipe recipe)
	{
		this.gameEntityRepository.Target.Register(recipe);
		this.constructibleRepository.Target.Register(recipe);
	}

	private void UnregisterRecipe(Recipe recipe)
	{
		this.gameEntityRepository.Target.Unregister(recipe);
		this.constructibleRepository.Target.Unregister(recipe);
	}

	/// <summary>
	/// Walks the slot definitions in database order and adds each newly satisfied one with its
	/// database position. The first definition whose prerequisites fail ends the walk, so a later
	/// slot is never unlocked before an earlier one.
	/// </summary>
	private void UpdateRecipeSlotsUnlock()
	{
		RecipeSlotDefinition[] recipeSlotsDefinitions = this.recipeSlotDatabase.GetValues();
		for (int i = 0; i < recipeSlotsDefinitions.Length; ++i)
		{
			RecipeSlotDefinition recipeSlotDefinition = recipeSlotsDefinitions[i];
			if (IsRecipeSlotUnlocked(recipeSlotDefinition))
			{
				continue;
			}

			PrerequisiteContext context = new PrerequisiteContext(base.Empire);
			context.Register(InterpreterContext.ContextName, base.Empire.SimulationObject);
			if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(context, recipeSlotDefinition))
			{
				return;
			}

			this.availableRecipeSlots.Add(new RecipeSlot(recipeSlotDefinition, i));
		}
	}

	/// <summary>
	/// Definitions are compared by reference.
	/// </summary>
	private bool IsRecipeSlotUnlocked(RecipeSlotDefinition definition)
	{
		for (int i = 0; i < this.availableRecipeSlots.Count; ++i)
		{
			if (this.availableRecipeSlots[i].RecipeSlotDefinition == definition)
			{
				return true;
			}
		}

		return false;
	}

	private void RegisterRecipeIngredients()
	{
		this.availableIngredients = new Dictionary<StaticString, RecipeIngredientDefinition>();
		foreach (RecipeIngredientDefinition definition in this.recipeIngredientDatabase)
		{
			// Dictionary.Add throws if two ingredient definitions share a resource name.
			this.availableIngredients.Add(definition.Resource.Name, definition);
		}
	}

	private void UnregisterRecipeIngredients()
	{
		this.availableIngredients = null;
	}
	#endregion

	/// <summary>
	/// Exposes the shared context. The helpers in this class register on it only inside a lock on
	/// this same object.
	/// </summary>
	public static Cyrotor.Unity.Framework.InterpreterContext CostInterpreterContext
	{
		get
		{
			return interpreterContext;
		}
	}

	/// <summary>
	/// Returns 0 when no converter exists, the same as a real conversion to 0.
	/// </summary>
	public static float ConvertCostsTo(StaticString to, StaticString from, float amount, ICostResolutionContext context)
	{
		float result = 0f;

		DepartmentOfTheTreasury.TryConvertCostTo(to, from, amount, context, out result);

		return result;
	}

	/// <summary>
	/// Finds the source resource's converter and its first entry for the target. A formula modifier
	/// is evaluated with StockLocation and Input registered; otherwise the result is Modifier.Value
	/// × amount, so a rate of 2.5 turns 40 into 100. No matching entry or no modifier returns false
	/// with result 0.
	/// </summary>
	public static bool TryConvertCostTo(StaticString to, StaticString from, float amount, ICostResolutionContext context, out float result)
	{
		result = 0f;
		ResourceConverterDefinition resourceConverter;
		ResourceConverterDefinition.ToConverter toConverter = null;
		IDatabase<ResourceConverterDefinition> database = Databases.GetDatabase<ResourceConverterDefinition>(true);
		Game.AssertNotNull(database);
		if (database.TryGetValue(from, out resourceConverter) && resourceConverter.ToConverters != null)
		{
			for (int i = 0; i < resourceConverter.ToConverters.Length; i++)
			{
				if (resourceConverter.ToConverters[i].To == to)
				{
					toConverter = resourceConverter.ToConverters[i];
					break;
				}
			}

			if (toConverter != null)
			{
				if (toConverter.InterpreterModifier != null)
				{
					lock (DepartmentOfTheTreasury.interpreterContext)
					{
						DepartmentOfTheTreasury.interpreterContext.Register("StockLocation", context.StockLocationSimulationObject);
						DepartmentOfTheTreasury.interpreterContext.Register("Input", amount);
						result = toConverter.InterpreterModifier.GetValue(DepartmentOfTheTreasury.interpreterContext);
					}
				}
				else if (toConverter.Modifier != null)
				{
					result = toConverter.Modifier.Value * amount;
				}
				else
				{
					return false;
				}

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Uses the caller's context and registers nothing, so Input is not set here: a formula
	/// modifier sees only what the caller registered, and amount is used only by the fixed Modifier
	/// rate.
	/// </summary>
	public static bool TryConvertCostTo(StaticString to, StaticString from, float amount, Cyrotor.Unity.Framework.InterpreterContext interpreterContext, out float result)
	{
		result = 0f;

		IDatabase<ResourceConverterDefinition> database = Databases.GetDatabase<ResourceConverterDefinition>(true);
		Game.AssertNotNull(database);

		ResourceConverterDefinition resourceConverter;
		if (!database.TryGetValue(from, out resourceConverter))
		{
			return false;
		}

		if (resourceConverter.ToConverters == null)
		{
			return false;
		}

		ResourceConverterDefinition.ToConverter toConverter = null;
		for (int i = 0; i < resourceConverter.ToConverters.Length; i++)
		{
			if (resourceConverter.ToConverters[i].To == to)
			{
				toConverter = resourceConverter.ToConverters[i];
				break;
			}
		}

		if (toConverter == null)
		{
			return false;
		}

		if (toConverter.InterpreterModifier != null)
		{
			result = toConverter.InterpreterModifier.GetValue(interpreterContext);
		}
		else if (toConverter.Modifier != null)
		{
			result = toConverter.Modifier.Value * amount;
		}
		else
		{
			return false;
		}

		return true;
	}
	#endregion

	#region Events
	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
	{
		// The saved flag makes the unlock event fire once per empire, even across a save and
		// reload.
		if (this.IsBuyoutUnlocked && !this.privateIsBuyoutUnlocked)
		{
			this.privateIsBuyoutUnlocked = true;
			this.NotifyBuyoutUnlocked();
		}

		// Every technology can satisfy a slot prerequisite, so slots are checked again on each
		// unlock.
		this.UpdateRecipeSlotsUnlock();
	}

	private void BailiffSaleDone(object sender, TicketRaisedEventArgs e)
	{
		// Clearing the ticket lets the bailiff coroutine continue after its yield loop.
		this.bailiffSaleCount++;
		this.currentTicket = null;
	}

	[UnitTestMethod("Game/Recipes", TestMethodAttribute.Scope.Game)]
	public static void UnitTest_CreateRecipe()
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		global::Cyrotor.Unity.Game.Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire;
		List<StaticString> resources = new List<StaticString>();
		resources.Add("Luxury1");
		// The build only checks validity. The order carries the recipe, and its preprocessor makes
		// the real GUID.
		Recipe recipe = empire.GetAgency<DepartmentOfTheTreasury>().BuildRecipe(GameEntityGUID.Zero, resources, 0);
		if (recipe != null && recipe.Validity == RecipeValidityState.Valid)
		{
			OrderCreateRecipe orderCreateRecipe = new OrderCreateRecipe(empire.Index, recipe);
			playerControllerRepositoryService.ActivePlayerController.PostOrder(orderCreateRecipe);
		}
		else
		{
			Assert.Fail(recipe != null ? recipe.Validity.ToString() : string.Empty);
		}
	}

	[UnitTestMethod("Game/Recipes", TestMethodAttribute.Scope.Game)]
	public static void UnitTest_UpdateRecipe()
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		global::Cyrotor.Unity.Game.Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire;

		List<StaticString> resources = new List<StaticString>();
		resources.Add("Luxury1");
		DepartmentOfTheTreasury doTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		int slotIndex = 0;
		Recipe oldRecipe = doTreasury.GetRecipeBySlotIndex(slotIndex);

		Recipe recipe = doTreasury.BuildRecipe(GameEntityGUID.Zero, resources, slotIndex);

		// Slot 0 normally already holds a recipe, so RecipeSlotTaken also counts as success here.
		if (recipe != null && (recipe.Validity == RecipeValidityState.Valid || recipe.Validity == RecipeValidityState.RecipeSlotTaken))
		{
			OrderUpdateRecipe orderUpdateRecipe = new OrderUpdateRecipe(empire.Index, oldRecipe.GUID, recipe);
			playerControllerRepositoryService.ActivePlayerController.PostOrder(orderUpdateRecipe);
		}
		else
		{
			Assert.Fail(string.Empty);
		}
	}

	/// <summary>
	/// Finds where the resource's stock really lives, then checks there. A positive amount may come
	/// back lowered to the free space; a resource or location that cannot be found gives false with
	/// a warning.
	/// </summary>
	public bool IsTransferOfResourcePossible(Cyrotor.Unity.Simulation.SimulationObject referenceLocation, StaticString resourceName, ref float amount)
	{
		if (referenceLocation == null)
		{
			throw new ArgumentNullException("referenceLocation");
		}

		if (StaticString.IsNullOrEmpty(resourceName))
		{
			throw new ArgumentNullException("resourceName");
		}

		ResourceDefinition resourceDefinition;
		if (!this.resourceDatabase.TryGetValue(resourceName, out resourceDefinition))
		{
			Cyrotor.Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName, referenceLocation.Name);
			return false;
		}

		SimulationObject resourceLocation = null;
		ResourceLocationDefinition resourceLocationDefinition;
		if (!this.TryToFindResourceLocation(referenceLocation, resourceDefinition, out resourceLocation, out resourceLocationDefinition))
		{
			Cyrotor.Diagnostics.LogWarning("Can't find resource location for resource '{0}' with base location at '{1}'.", resourceName, referenceLocation.Name);
			return false;
		}

		return this.IsTransferOfResourcePossible(resourceLocation, resourceDefinition, resourceLocationDefinition, ref amount);
	}

	public bool HasResource(Cyrotor.Unity.Simulation.SimulationObject referenceLocation, StaticString resourceName)
	{
		ResourceDefinition resourceDefinition;
		if (!this.resourceDatabase.TryGetValue(resourceName, out resourceDefinition))
		{
			Cyrotor.Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName);
			return false;
		}

		SimulationObject resourceLocation = null;
		ResourceLocationDefinition resourceLocationDefinition;
		if (!this.TryToFindResourceLocation(referenceLocation, resourceDefinition, out resourceLocation, out resourceLocationDefinition))
		{
			Cyrotor.Diagnostics.LogWarning("Can't find resource location '{0}'.", resourceName);
			return false;
		}

		// True only when the resolved stock location is the reference object itself, not a
		// fallback found through a location path.
		return resourceLocation == referenceLocation;
	}

	/// <summary>
	/// A luxury is unlocked when the empire's LuxuryUnlockLevel is at least the luxury's level.
	/// Unknown names and non-luxuries give false with an error.
	/// </summary>
	public bool IsLuxuryUnlocked(StaticString resourceName)
	{
		ResourceDefinition resourceDefinition;
		if (!this.resourceDatabase.TryGetValue(resourceName, out resourceDefinition))
		{
			Cyrotor.Diagnostics.LogError("Can't find resource named '{0}'.", resourceName);
			return false;
		}

		LuxuryResourceDefinition luxuryResourceDefinition = resourceDefinition as LuxuryResourceDefinition;
		if (luxuryResourceDefinition == null)
		{
			Cyrotor.Diagnostics.LogError("resource named '{0}' is not a luxury.", resourceName);
			return false;
		}

		float luxuryLevel = this.empire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.LuxuryUnlockLevel);
		return luxuryLevel >= luxuryResourceDefinition.Level;
	}
	#endregion


	#region Stocks
	/// <summary>
	/// Clamps the stocks kept on one object to their minimum and maximum, for every non-gameplay
	/// resource whose location path accepts that object. For example, a base value of 120 with
	/// maximum 100 becomes 100, and a change of -20 is reported.
	/// </summary>
	public void ClampResourceStocks(Cyrotor.Unity.Simulation.SimulationObject location)
	{
		if (this.resourceDefinitions == null)
		{
			return;
		}

		// Refreshing first gives current minimum and maximum values before clamping.
		location.Refresh();
		for (int resourceDefinitionIndex = this.resourceDefinitions.Length, i = 0; i < resourceDefinitionIndex; i++)
		{
			ResourceDefinition resourceDefinition = this.resourceDefinitions[i];
			if (resourceDefinition.ResourceType == ResourceDefinition.Type.Gameplay)
			{
				continue;
			}

			for (int locationPathIndex = 0; locationPathIndex < resourceDefinition.ResourceLocationDefinitions.Length; locationPathIndex++)
			{
				ResourceLocationDefinition locationDefinition = resourceDefinition.ResourceLocationDefinitions[locationPathIndex];
				this.clampResourceLocationWorkingList.Clear();
				if (!locationDefinition.LocationPath.IsDestinationValid(base.Empire, location))
				{
					continue;
				}

				// The base value is clamped here; the turn-begin pass clamps the current value
				// instead.
				float previousStock = location.GetPropertyBaseValue(locationDefinition.ResourceStockPropertyName);
				Cyrotor.Unity.Simulation.SimulationProperty minimumProperty = location.GetProperty(locationDefinition.MinimumResourceStockPropertyName);
				Cyrotor.Unity.Simulation.SimulationProperty maximumProperty = location.GetProperty(locationDefinition.MaximumResourceStockPropertyName);
				// A missing bound leaves that side open, as an infinity.
				float minimum = (minimumProperty != null) ? minimumProperty.Value : float.NegativeInfinity;
				float maximum = (maximumProperty != null) ? maximumProperty.Value : float.PositiveInfinity;
				float newStock = Mathf.Clamp(previousStock, minimum, maximum);
				location.SetPropertyBaseValue(locationDefinition.ResourceStockPropertyName, newStock);
				location.Refresh();

				this.OnResourcePropertyChange(resourceDefinition, locationDefinition.ResourceStockPropertyName, location, newStock - previousStock, false);
			}
		}
	}
	#endregion

	#region Engine methods
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();

		// The databases must be loaded before RegisterRecipeIngredients, which reads the
		// ingredient database.
		this.resourceDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ResourceDefinition>(true);
		this.recipeIngredientDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<RecipeIngredientDefinition>(true);
		this.recipeSpecialEffectDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<RecipeSpecialEffectDefinition>(true);
		this.recipeSlotDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<RecipeSlotDefinition>(true);
		this.RegisterRecipeIngredients();
		this.resourceDefinitions = this.resourceDatabase.GetValues();

		this.gameEntityRepository = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
		Game.Assert(this.gameEntityRepository != null && this.gameEntityRepository.IsAlive);

		this.eventService = Services.GetServiceWeakRef<IEventService>();
		this.constructibleRepository = Services.GetServiceWeakRef<IConstructibleRepositoryService>();
		Game.Assert(this.constructibleRepository != null && this.constructibleRepository.IsAlive);

		this.playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
		Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);

		this.endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
		Game.Assert(this.endTurnService != null && this.endTurnService.IsAlive);
		// The validator can block ending the turn while a bailiff resource would be negative;
		// OnRelease unregisters it.
		this.endTurnService.Target.RegisterValidator(this.EndTurnValidator);

		this.departmentOfScience = base.empire.GetAgency<DepartmentOfScience>();
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
		}

		// Stocks are clamped at turn begin, normal resources are collected in the resource
		// collection state, late ones at turn end, and the bailiff runs in the server state. The
		// extra names are passed on to RegisterPass with each action.
		base.Empire.RegisterPass(
			"GameClientState_Turn_Begin",
			"ClampResourceStocks",
			new Cyrotor.Unity.Game.Agency.Action(GameClientState_Turn_Begin_ClampResourceStocks),
			"TransferExcessManpower");
		base.Empire.RegisterPass("GameServerState_Bailiff", "ExecuteBailiff", new Cyrotor.Unity.Game.Agency.Action(GameServerState_ComputeBailiff));
		base.Empire.RegisterPass(
			"GameClientState_Turn_ResourcesCollection",
			"CollectResources",
			new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_CollectResources));
		base.Empire.RegisterPass(
			"GameClientState_Turn_End",
			"CollectLateResources",
			new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_CollectLateResources),
			"UpgradeImprovements",
			"CancelUnavailableResearches",
			"UpdatePlanetReserves",
			"RefreshManpowerRefill");
	}


	protected override void OnRelease()
	{
		base.OnRelease();

		// The agency is fetched again, so the handler can be detached even if the field no longer
		// points at it.
		this.departmentOfScience = base.empire.GetAgency<DepartmentOfScience>();
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
		}

		this.eventService = null;
		this.gameEntityRepository = null;
		this.constructibleRepository = null;
		this.playerControllerRepository = null;

		if (this.endTurnService != null && this.endTurnService.IsAlive)
		{
			this.endTurnService.Target.UnregisterValidator(this.EndTurnValidator);
		}

		this.endTurnService = null;
		this.resourceDatabase = null;
		this.recipeIngredientDatabase = null;
		this.recipeSpecialEffectDatabase = null;
		this.recipeSlotDatabase = null;
		this.availableRecipeSlots = null;
		this.UnregisterRecipeIngredients();

		// The context is static, so this clear also removes registrations that other empires'
		// helpers left on it.
		if (DepartmentOfTheTreasury.interpreterContext != null)
		{
			DepartmentOfTheTreasury.interpreterContext.Clear();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		// Register all existing recipes.
		for (int i = 0; i < this.availableRecipeSlots.Count; ++i)
		{
			// The saved order of the list becomes the slot index that recipes and lookups use.
			RecipeSlot recipeSlot = availableRecipeSlots[i];
			recipeSlot.Index = i;
			if (recipeSlot.Recipe != null)
			{
				this.RegisterRecipe(recipeSlot.Recipe);
			}
		}

		// Runs after loading, so slots whose prerequisites are now met are added to the loaded
		// list.
		this.UpdateRecipeSlotsUnlock();
	}


	/// <summary>
	/// Resolves where the resource's stock lives, then returns the wanted property there. Errors
	/// are always logged, and the result is null for an unknown resource or a missing location.
	/// </summary>
	private Cyrotor.Unity.Simulation.SimulationProperty GetResourceProperty(Cyrotor.Unity.Simulation.SimulationObject referenceLocation, StaticString resourceName, ResourceDefinition.ResourceProperty property)
	{
		if (referenceLocation == null)
		{
			throw new ArgumentNullException("referenceLocation");
		}

		if (StaticString.IsNullOrEmpty(resourceName))
		{
			throw new ArgumentNullException("resourceName");
		}

		ResourceDefinition resourceDefinition;
		if (!resourceDatabase.TryGetValue(resourceName, out resourceDefinition))
		{
			Game.LogError("Can't find resource '{0}' in resource database.", resourceName);
			return null;
		}

		SimulationObject resourceLocation = null;
		ResourceLocationDefinition resourceLocationDefintion;
		if (!this.TryToFindResourceLocation(referenceLocation, resourceDefinition, out resourceLocation, out resourceLocationDefintion))
		{
			Game.LogError("Can't find resource location '{0}' (reference location: {1}).", resourceName, referenceLocation.Name);
			return null;
		}

		return this.GetResourceProperty(resourceLocation, resourceDefinition, resourceLocationDefintion, property);
	}

	private Cyrotor.Unity.Simulation.SimulationProperty GetResourceProperty(
		Cyrotor.Unity.Simulation.SimulationObject location,
		ResourceDefinition resourceDefinition,
		ResourceLocationDefinition resourceLocationDefinition,
		ResourceDefinition.ResourceProperty property)
	{
		Cyrotor.Unity.Simulation.SimulationProperty result = null;
		// Each kind of resource property maps to a property name in the location definition; an
		// unmatched kind returns null.
		switch (property)
		{
			case ResourceDefinition.ResourceProperty.Accumulator:
				result = location.GetProperty(resourceLocationDefinition.AccumulatorPropertyName);
				break;

			case ResourceDefinition.ResourceProperty.Count:
				result = location.GetProperty(resourceLocationDefinition.ResourceCountPropertyName);
				break;

			case ResourceDefinition.ResourceProperty.Maximum:
				result = location.GetProperty(resourceLocationDefinition.MaximumResourceStockPropertyName);
				break;

			case ResourceDefinition.ResourceProperty.Minimum:
				result = location.GetProperty(resourceLocationDefinition.MinimumResourceStockPropertyName);
				break;

			case ResourceDefinition.ResourceProperty.Net:
				result = location.GetProperty(resourceLocationDefinition.NetResourcePropertyName);
				break;

			case ResourceDefinition.ResourceProperty.Stock:
				result = location.GetProperty(resourceLocationDefinition.ResourceStockPropertyName);
				break;
		}

		return result;
	}

	private IEnumerator GameClientState_Turn_End_CollectResources(string context, string name)
	{
		if (this.resourceDefinitions == null)
		{
			yield break;
		}

		// Collect resources.
		for (int resourceDefinitionIndex = this.resourceDefinitions.Length, i = 0; i < resourceDefinitionIndex; i++)
		{
			// Resource types are compared by their enum order. Every type at or above LateCollect
			// is skipped here, and the late pass takes only LateCollect itself.
			ResourceDefinition resourceDefinition = this.resourceDefinitions[i];

			// Skip the Late Collect resources
			if (resourceDefinition.ResourceType >= ResourceDefinition.Type.LateCollect)
			{
				continue;
			}

			// Adds net income to stock at every location of this resource.
			CollectResource(resourceDefinition);

		}

		// Raised after both the normal and the late pass.
		if (this.ResourceCollectionPassEnded != null)
		{
			this.ResourceCollectionPassEnded(this, new System.EventArgs());
		}
	}

	private IEnumerator GameClientState_Turn_End_CollectLateResources(string context, string name)
	{
		if (this.resourceDefinitions == null)
		{
			yield break;
		}

		// Late Collect resources.
		for (int resourceDefinitionIndex = this.resourceDefinitions.Length, i = 0; i < resourceDefinitionIndex; i++)
		{
			ResourceDefinition resourceDefinition = this.resourceDefinitions[i];

			// Only look for Late Collect resources
			if (resourceDefinition.ResourceType != ResourceDefinition.Type.LateCollect)
			{
				continue;
			}

			CollectResource(resourceDefinition);

		}

		if (this.ResourceCollectionPassEnded != null)
		{
			this.ResourceCollectionPassEnded(this, new System.EventArgs());
		}
	}

	/// <summary>
	/// Clamps every non-gameplay resource at each location its paths accept. For example, a current
	/// value of 130 with maximum 100 sets the base value to 100 and reports -30 with events
	/// enabled.
	/// </summary>
	private IEnumerator GameClientState_Turn_Begin_ClampResourceStocks(string context, string name)
	{
		if (this.resourceDefinitions == null)
		{
			yield break;
		}

		// Clamp resource stocks.
		for (int resourceDefinitionIndex = this.resourceDefinitions.Length, i = 0; i < resourceDefinitionIndex; i++)
		{
			ResourceDefinition resourceDefinition = this.resourceDefinitions[i];
			if (resourceDefinition.ResourceType == ResourceDefinition.Type.Gameplay)
			{
				continue;
			}

			for (int locationPathIndex = 0; locationPathIndex < resourceDefinition.ResourceLocationDefinitions.Length; locationPathIndex++)
			{
				ResourceLocationDefinition locationDefinition = resourceDefinition.ResourceLocationDefinitions[locationPathIndex];
				this.clampResourceLocationWorkingList.Clear();

				locationDefinition.LocationPath.FillValidatedObjects(base.Empire, this.clampResourceLocationWorkingList);
				for (int locationIndex = 0; locationIndex < this.clampResourceLocationWorkingList.Count; locationIndex++)
				{
					SimulationObject location = this.clampResourceLocationWorkingList[locationIndex];
					// Refreshed before reading, so the values reflect this turn's modifiers.
					location.Refresh();

					// Get stock properties.
					SimulationProperty stockProperty = location.GetProperty(locationDefinition.ResourceStockPropertyName);
					if (stockProperty == null)
					{
						Diagnostics.LogWarning(
							"Property '{0}' does not exist in the simulation object '{1}'.",
							locationDefinition.ResourceStockPropertyName,
							location.Name);
						continue;
					}

					// Clamp stock value.
					SimulationProperty minimumProperty = location.GetProperty(locationDefinition.MinimumResourceStockPropertyName);
					SimulationProperty maximumProperty = location.GetProperty(locationDefinition.MaximumResourceStockPropertyName);
					float minimum = (minimumProperty != null) ? minimumProperty.Value : float.NegativeInfinity;
					float maximum = (maximumProperty != null) ? maximumProperty.Value : float.PositiveInfinity;
					// The current value is clamped and written as the base value;
					// ClampResourceStocks clamps the base value instead.
					float previousStock = stockProperty.Value;
					float newStock = Mathf.Clamp(previousStock, minimum, maximum);
					location.SetPropertyBaseValue(locationDefinition.ResourceStockPropertyName, newStock);
					location.Refresh();

					this.OnResourcePropertyChange(resourceDefinition, locationDefinition.ResourceStockPropertyName, location, newStock - previousStock, false);
				}
			}
		}
	}

	/// <summary>
	/// For each bailiff resource that would be negative next turn, it walks the passes and their
	/// auctions and sells items one order at a time until the resource is no longer negative. The
	/// accumulated instructions are then posted as one report.
	/// </summary>
	private IEnumerator GameServerState_ComputeBailiff(string context, string name)
	{
		BailiffDefinition[] bailiffDefinitions = this.empire.Faction.BailiffDefinitions;
		if (bailiffDefinitions == null)
		{
			yield break;
		}

		List<AuctionInstruction> instructions = new List<AuctionInstruction>();
		PlayerController serverPlayerController = this.empire.PlayerControllers.Server;
		for (int bailiffIndex = 0; bailiffIndex < bailiffDefinitions.Length; bailiffIndex++)
		{
			BailiffDefinition bailiffDefinition = bailiffDefinitions[bailiffIndex];
			StaticString resourceName = bailiffDefinition.ResourceName;
			// GetResourceStockNextTurn returns 0 on lookup failure, which counts as done, so an
			// unresolvable resource triggers no sale.
			bool isBailiffDone = this.GetResourceStockNextTurn(this.empire, resourceName) >= 0f;
			for (int passIndex = 0; passIndex < bailiffDefinition.Passes.Length && !isBailiffDone; passIndex++)
			{
				BailiffPass pass = bailiffDefinition.Passes[passIndex];
				int failedAuctionCount = 0;
				int auctionIndex = 0;
				while (auctionIndex < pass.Auctions.Length && !isBailiffDone)
				{
					IBailiffAuction auction = pass.Auctions[auctionIndex];
					auction.GatherAuctionItems(this.empire);
					auction.SortAuctionItems();
					this.bailiffSaleCount = 0;
					// The loop runs while the count is at most MaximumNumberOfSales; a maximum of
					// 2 allows sales at counts 0, 1 and 2.
					while (this.bailiffSaleCount <= auction.MaximumNumberOfSales && !isBailiffDone)
					{
						Cyrotor.Unity.Game.Orders.Order saleOrder = auction.SellNext(this.empire, ref instructions);
						if (saleOrder == null)
						{
							failedAuctionCount++;
							break;
						}

						serverPlayerController.PostOrder(saleOrder, out this.currentTicket, new EventHandler<TicketRaisedEventArgs>(this.BailiffSaleDone));
						// Waits frame by frame until BailiffSaleDone reports that the sale order
						// was processed.
						while (this.currentTicket != null)
						{
							yield return null;
						}

						// Refreshing the empire makes the next-turn stock include the sale's
						// effect.
						this.empire.Refresh(false);
						isBailiffDone |= this.GetResourceStockNextTurn(this.empire, resourceName) >= 0f;
					}

					auctionIndex++;
					// A looping pass starts over only when at least one of its auctions ended by
					// reaching the sale limit rather than by running out of items.
					if (pass.Loop && auctionIndex == pass.Auctions.Length && failedAuctionCount < auctionIndex)
					{
						failedAuctionCount = 0;
						auctionIndex = 0;
					}
				}
			}
		}

		if (instructions.Count > 0)
		{
			OrderBailiffReport orderBailiffReport = new OrderBailiffReport(this.empire.Index, instructions);
			serverPlayerController.PostOrder(orderBailiffReport);
		}
	}
	#endregion

	#region Extenders


	/// <summary>
	/// An exception is logged and leaves the tokens null, so the next call tries to load them
	/// again.
	/// </summary>
	private void RetrieveInfluenceConversionFormulasTokensIFN()
	{
		if (influenceConversionCostFormulaTokens == null)
		{
			try
			{
				string influenceConversionCostFormula = Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.InfluenceConversionCostFormulaRegistryKey);
				influenceConversionCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(influenceConversionCostFormula);
			}
			catch (Exception e)
			{
				Game.LogException(e);
			}
		}
	}
	#endregion

	#region Transfers

	public float CalculateInfluenceConversionCost(ColonizedStarSystem colonizedStarSystem)
	{
		RetrieveInfluenceConversionFormulasTokensIFN();
		lock (DepartmentOfTheTreasury.interpreterContext)
		{
			// Clears the shared context before registering, so the formula sees only Empire,
			// ColonizedStarSystem and ConversionProgress.
			interpreterContext.Clear();

			interpreterContext.Register("Empire", empire.SimulationObject);
			interpreterContext.Register("ColonizedStarSystem", colonizedStarSystem.SimulationObject);
			float capturePoint = colonizedStarSystem.GetInfluenceConversionProgress(this.empire);
			interpreterContext.Register("ConversionProgress", capturePoint);
			try
			{
				// An exception is logged and the method returns 0, which CanBuyout reports as an
				// impossible buyout.
				return (float)Interpreter.Execute(influenceConversionCostFormulaTokens, interpreterContext);
			}
			catch (Exception e)
			{
				Game.LogException(e);
			}
		}

		return 0f;
	}

	/// <summary>
	/// Runs the checks in order and reports only the first failure, with buyoutCost left at 0 for
	/// every failure before pricing. Empire-point and money buyouts each need their own unlock.
	/// </summary>
	public bool CanBuyout(Construction construction, StaticString resourceName, ColonizedStarSystem colonizedStarSystem, out float buyoutCost, List<FailureInfo> failureInfos = null, bool constructionIsTechnology = false)
	{
		buyoutCost = 0f;

		if (resourceName == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint && !this.IsEmpirePointBuyoutUnlocked)
		{
			FailureInfo.Add(FailureFlags.BuyoutIncompatibleAffinity, failureInfos);
			return false;
		}

		if (resourceName == DepartmentOfTheTreasury.Resources.EmpireMoney && !this.IsBuyoutUnlocked)
		{
			FailureInfo.Add(FailureFlags.BuyoutTechnologyNotUnlocked, failureInfos);
			return false;
		}

		// An element tagged no-buyout is refused. The failure reason depends on whether any of its
		// costs is turn-based.
		if (construction.ConstructibleElement.Tags != null && construction.ConstructibleElement.Tags.Contains(ConstructibleTags.TagNoBuyout))
		{
			bool turnBased = false;
			for (int i = 0; i < construction.ConstructibleElement.Costs.Length; i++)
			{
				if (construction.ConstructibleElement.Costs[i].ResourceName == DepartmentOfTheTreasury.Resources.SystemTurnBased)
				{
					turnBased = true;
					break;
				}
			}

			if (turnBased)
			{
				FailureInfo.Add(FailureFlags.ConstructionIsTurnBased, failureInfos);
			}
			else
			{
				FailureInfo.Add(FailureFlags.BuyoutForbiddenOnThisConstruction, failureInfos);
			}

			return false;
		}

		if (construction.IsAlreadyBoughtOut)
		{
			FailureInfo.Add(FailureFlags.ConstructionAlreadyBoughtOut, failureInfos);
			return false;
		}

		if (construction.WillBeCancelled())
		{
			FailureInfo.Add(FailureFlags.ConstructionWillBeCancelled, failureInfos);
			return false;
		}
		if (colonizedStarSystem != null && colonizedStarSystem.Node.IsLocked)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
			return false;
		}

		buyoutCost = DepartmentOfTheTreasury.GetBuyoutCostWithBonus(construction.ConstructionContext, construction, resourceName);
		// A price of exactly 0 is reported as already bought out. This includes a price that could
		// not be converted to the paying resource.
		if (buyoutCost == 0)
		{
			FailureInfo.Add( FailureFlags.ConstructionAlreadyBoughtOut, failureInfos);
			return false;
		}

		// A negative amount is a withdrawal and the check leaves it unchanged, so -amount below
		// equals buyoutCost.
		float amount = -buyoutCost;
		bool buyout = IsTransferOfResourcePossible(construction.ConstructionContext.Empire.SimulationObject, resourceName, ref amount);
		if (!buyout)
		{
			ICost cost = new ConstructionCost(resourceName, -amount/* hard cast to positive */, true, false);
			StaticString flag = StaticString.Empty;
			// A technology buyout in money leaves flag as StaticString.Empty, and the failure is
			// still added with it.
			if (!constructionIsTechnology)
			{
				if (resourceName == DepartmentOfTheTreasury.Resources.EmpireMoney)
				{
					flag = FailureFlags.CannotAffordBuyout;
				}
				else if (resourceName == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
				{
					flag = FailureFlags.CannotAffordEmpirePointBuyout;
				}
			}
			else
			{
				if (resourceName == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
				{
					flag = FailureFlags.CannotAffordTechnologyEmpirePointBuyout;
				}
			}

			FailureInfo.Add(flag, cost, this.empire, failureInfos);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Buying out a foreign system with influence. Your own system and a missing CanConvertSystem
	/// permission give false without any failure info. A price of 0 or less is reported as
	/// impossible.
	/// </summary>
	public bool CanBuyout(ColonizedStarSystem colonizedStarSystem, StaticString resourceName, out float buyoutCost, List<FailureInfo> failureInfos = null)
	{
		buyoutCost = 0f;

		if (colonizedStarSystem.Empire.Index == this.empire.Index)
		{
			return false;
		}

		if (colonizedStarSystem.Node.IsLocked)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
			return false;
		}

		if (this.empire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.CanConvertSystem) < 1f)
		{
			return false;
		}

		buyoutCost = this.CalculateInfluenceConversionCost(colonizedStarSystem);

		if (buyoutCost <= 0)
		{
			FailureInfo.Add(FailureFlags.BuyoutSystemImpossible, failureInfos);
			return false;
		}

		float amount = -buyoutCost;
		bool buyout = IsTransferOfResourcePossible(this.empire.SimulationObject, resourceName, ref amount);
		if (!buyout)
		{
			ICost cost = new ConstructionCost(resourceName, buyoutCost, true, false);
			FailureInfo.Add(FailureFlags.CannotAfford, cost, this.empire, failureInfos);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Same as the construction check, with the technology-specific failure flag and no star
	/// system.
	/// </summary>
	public bool CanBuyoutTechnology(Construction technology, StaticString resourceName, out float buyoutCost, List<FailureInfo> failureInfos = null)
	{
		return this.CanBuyout(technology, resourceName, null, out buyoutCost, failureInfos, true);
	}

	/// <summary>
	/// Yields locations lazily, path by path. A path with no validated objects ends the whole
	/// enumeration, so later paths are not visited.
	/// </summary>
	public IEnumerable<SimulationObject> FindResourceLocations(StaticString resourceName)
	{
		ResourceDefinition resourceDefinition;
		if (!this.resourceDatabase.TryGetValue(resourceName, out resourceDefinition))
		{
			Cyrotor.Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName);
			yield break;
		}

		int locationPathIndex = 0;
		while (locationPathIndex < resourceDefinition.ResourceLocationDefinitions.Length)
		{
			ResourceLocationDefinition locationDefinition = resourceDefinition.ResourceLocationDefinitions[locationPathIndex];
			SimulationObject[] locations = locationDefinition.LocationPath.GetValidatedObjects(base.Empire);
			if (locations == null || locations.Length == 0)
			{
				yield break;
			}

			int index = 0;
			while (index < locations.Length)
			{
				yield return locations[index];

				index++;
			}

			locationPathIndex++;
		}
	}

	public ResourceDefinition.Type GetResourceType(StaticString resourceName)
	{
		ResourceDefinition resourceDefinition;
		this.resourceDatabase.TryGetValue(resourceName, out resourceDefinition);

		return resourceDefinition.ResourceType;
	}

	/// <summary>
	/// Null for an unknown resource name.
	/// </summary>
	public ResourceDefinition GetResource(StaticString resourceName)
	{
		ResourceDefinition resourceDefinition;
		this.resourceDatabase.TryGetValue(resourceName, out resourceDefinition);

		return resourceDefinition;
	}

	/// <summary>
	/// Gives the name of the net-income property at the resolved location. silent turns off only
	/// this method's own warnings.
	/// </summary>
	public bool TryGetNetResourceName(SimulationObject referenceLocation, StaticString resourceName, out StaticString name, bool silent = false)
	{
		if (referenceLocation == null)
		{
			throw new ArgumentNullException("referenceLocation");
		}

		if (StaticString.IsNullOrEmpty(resourceName))
		{
			throw new ArgumentNullException("resourceName");
		}

		name = StaticString.Empty;

		ResourceDefinition resourceDefinition;
		if (!this.resourceDatabase.TryGetValue(resourceName, out resourceDefinition))
		{
			if (!silent)
			{
				Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName);
			}
			return false;
		}

		SimulationObject resourceLocation = null;
		ResourceLocationDefinition resourceLocationDefintion;
		if (!this.TryToFindResourceLocation(referenceLocation, resourceDefinition, out resourceLocation, out resourceLocationDefintion))
		{
			if (!silent)
			{
				Diagnostics.LogWarning("Can't find resource location '{0}'.", resourceName);
			}
			return false;
		}

		name = resourceLocationDefintion.NetResourcePropertyName;
		return true;
	}

	/// <summary>
	/// GetResourceProperty logs its own errors even when silent is set; silent suppresses only the
	/// message below.
	/// </summary>
	public bool TryGetNetResourceValue(SimulationObject referenceLocation, StaticString resourceName, out float value, bool silent = false)
	{
		if (referenceLocation == null)
		{
			throw new ArgumentNullException("referenceLocation");
		}

		if (StaticString.IsNullOrEmpty(resourceName))
		{
			throw new ArgumentNullException("resourceName");
		}

		value = 0f;

		// Get stock properties.
		SimulationProperty p_Net = this.GetResourceProperty(referenceLocation, resourceName, ResourceDefinition.ResourceProperty.Net);
		if (p_Net == null)
		{
			if (!silent)
			{
				Game.LogError("Can't find resource stock of '{0}' in {1}.", resourceName, referenceLocation);
			}
			return false;
		}

		value = p_Net.Value;
		return true;
	}

	/// <summary>
	/// Free space is maximum minus stock, for example 100 − 70 = 30, and infinity when there is no
	/// maximum. The value is negative when the stock is above its maximum.
	/// </summary>
	public bool TryGetResourceAvailableSpaceValue(SimulationObject referenceLocation, StaticString resourceName, out float value, bool silent = false)
	{
		if (referenceLocation == null)
		{
			throw new ArgumentNullException("referenceLocation");
		}

		if (StaticString.IsNullOrEmpty(resourceName))
		{
			throw new ArgumentNullException("resourceName");
		}

		value = 0f;

		// Get stock properties.
		SimulationProperty p_Stock = this.GetResourceProperty(referenceLocation, resourceName, ResourceDefinition.ResourceProperty.Stock);
		// Read before the stock null check, so a missing maximum is logged by GetResourceProperty
		// even when the stock property exists.
		SimulationProperty p_Maximum = this.GetResourceProperty(referenceLocation, resourceName, ResourceDefinition.ResourceProperty.Maximum);
		if (p_Stock == null)
		{
			if (!silent)
			{
				Game.LogError("Can't find resource stock of '{0}' in {1}.", resourceName, referenceLocation.Name);
			}
			return false;
		}

		if (p_Maximum == null)
		{
			value = float.PositiveInfinity;
		}
		else
		{
			value = p_Maximum.Value - p_Stock.Value;
		}

		return true;
	}

	public bool TryGetResourceStockValue(SimulationObject referenceLocation, StaticString resourceName, out float value, bool silent = false)
	{
		if (referenceLocation == null)
		{
			throw new ArgumentNullException("referenceLocation");
		}

		if (StaticString.IsNullOrEmpty(resourceName))
		{
			throw new ArgumentNullException("resourceName");
		}

		value = 0f;

		// Get stock properties.
		SimulationProperty p_Stock = this.GetResourceProperty(referenceLocation, resourceName, ResourceDefinition.ResourceProperty.Stock);
		if (p_Stock == null)
		{
			if (!silent)
			{
				Game.LogError("Can't find resource stock of '{0}' in {1}.", resourceName, referenceLocation.Name);
			}
			return false;
		}

		value = p_Stock.Value;
		return true;
	}

	/// <summary>
	/// Resolves the location once and reads both properties there; the values stay 0 if either
	/// property is missing.
	/// </summary>
	public bool TryGetResourceStockAndNet(SimulationObject referenceLocation, StaticString resourceName, out float stock, out float net)
	{
		if (referenceLocation == null)
		{
			throw new ArgumentNullException("referenceLocation");
		}

		if (StaticString.IsNullOrEmpty(resourceName))
		{
			throw new ArgumentNullException("resourceName");
		}

		stock = 0f;
		net = 0f;

		ResourceDefinition resourceDefinition;
		if (!this.resourceDatabase.TryGetValue(resourceName, out resourceDefinition))
		{
			Diagnostics.LogError("Can't find resource '{0}' in resource database.", resourceName);
			return false;
		}

		SimulationObject resourceLocation = null;
		ResourceLocationDefinition resourceLocationDefintion;
		if (!this.TryToFindResourceLocation(referenceLocation, resourceDefinition, out resourceLocation, out resourceLocationDefintion))
		{
			Diagnostics.LogError("Can't find resource location '{0}' (reference location: {1}).", resourceName, referenceLocation.Name);
			return false;
		}

		SimulationProperty p_Stock = this.GetResourceProperty(resourceLocation, resourceDefinition, resourceLocationDefintion, ResourceDefinition.ResourceProperty.Stock);
		if (p_Stock == null)
		{
			return false;
		}

		SimulationProperty p_Net = this.GetResourceProperty(resourceLocation, resourceDefinition, resourceLocationDefintion, ResourceDefinition.ResourceProperty.Net);
		if (p_Net == null)
		{
			return false;
		}

		stock = p_Stock.Value;
		net = p_Net.Value;

		return true;
	}

	/// <summary>
	/// Projected stock is stock plus net. A failed lookup logs an error and returns 0, which the
	/// bailiff and the end-turn validator treat as not negative.
	/// </summary>
	public float GetResourceStockNextTurn(SimulationObject referenceLocation, StaticString resourceName)
	{
		float stock = 0f, net = 0f;
		if (!TryGetResourceStockAndNet(referenceLocation, resourceName, out stock, out net))
		{
			Game.LogError("Could not find resource '{0}' in '{1}'", resourceName, referenceLocation);
			return 0f;
		}

		return stock + net;
	}

	public bool TryGetResourceMaximumValue(SimulationObject referenceLocation, StaticString resourceName, out float value, bool silent = false)
	{
		if (referenceLocation == null)
		{
			throw new ArgumentNullException("referenceLocation");
		}

		if (StaticString.IsNullOrEmpty(resourceName))
		{
			throw new ArgumentNullException("resourceName");
		}

		value = 0f;

		// Get stock properties.
		SimulationProperty p_Maximum = this.GetResourceProperty(referenceLocation, resourceName, ResourceDefinition.ResourceProperty.Maximum);
		if (p_Maximum == null)
		{
			if (!silent)
			{
				Game.LogError("Can't find resource stock of '{0}' in {1}.", resourceName, referenceLocation);
			}
			return false;
		}

		value = p_Maximum.Value;
		return true;
	}

	/// <summary>
	/// Goes through the bounds check: a withdrawal fails below the minimum, and a deposit is cut to
	/// the free space before it is written.
	/// </summary>
	public bool TryTransferResources(SimulationObject referenceLocation, StaticString resourceName, float amount)
	{
		ResourceDefinition resourceDefinition;
		if (!this.resourceDatabase.TryGetValue(resourceName, out resourceDefinition))
		{
			Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName);
			return false;
		}

		SimulationObject location = null;
		ResourceLocationDefinition resourceLocationDefintion;
		if (!this.TryToFindResourceLocation(referenceLocation, resourceDefinition, out location, out resourceLocationDefintion))
		{
			Diagnostics.LogWarning("Can't find resource location '{0}'.", resourceName);
			return false;
		}

		return this.TransferResources(location, resourceDefinition, resourceLocationDefintion, amount);
	}

	/// <summary>
	/// Adds amount to the value read with GetPropertyValue and writes the sum with
	/// SetPropertyBaseValue. No bounds check, refresh or change event follows.
	/// </summary>
	public bool TryTransferResourcesUnclamped(SimulationObject referenceLocation, StaticString resourceName, float amount)
	{
		ResourceDefinition resourceDefinition;
		if (!this.resourceDatabase.TryGetValue(resourceName, out resourceDefinition))
		{
			Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName);
			return false;
		}

		SimulationObject location = null;
		ResourceLocationDefinition resourceLocationDefintion;
		if (!this.TryToFindResourceLocation(referenceLocation, resourceDefinition, out location, out resourceLocationDefintion))
		{
			Diagnostics.LogWarning("Can't find resource location '{0}'.", resourceName);
			return false;
		}

		if (!location.ContainsProperty(resourceLocationDefintion.ResourceStockPropertyName))
		{
			Diagnostics.LogWarning("Can't find resource stock property '{0}' on {1}.", resourceName, location);
			return false;
		}

		float value = location.GetPropertyValue(resourceLocationDefintion.ResourceStockPropertyName);
		value += amount;

		location.SetPropertyBaseValue(resourceLocationDefintion.ResourceStockPropertyName, value);

		return true;
	}

	/// <summary>
	/// Checks the location definitions in order. The first one whose path accepts the reference
	/// object itself wins at once. Otherwise the first definition whose path yields another object
	/// is kept and returned after all the others fail to match the reference object directly.
	/// </summary>
	public bool TryToFindResourceLocation(Cyrotor.Unity.Simulation.SimulationObject referenceLocation, ResourceDefinition resourceDefinition, out Cyrotor.Unity.Simulation.SimulationObject location, out ResourceLocationDefinition resourceLocationDefinition)
	{
		location = null;
		resourceLocationDefinition = null;
		SimulationObject possibleLocation = null;
		ResourceLocationDefinition possibleLocationDefinition = null;
		for (int i = 0; i < resourceDefinition.ResourceLocationDefinitions.Length; ++i)
		{
			ResourceLocationDefinition locDefinition = resourceDefinition.ResourceLocationDefinitions[i];
			if (possibleLocation != null)
			{
				if (locDefinition.LocationPath.IsDestinationValid(base.Empire, referenceLocation))
				{
					location = referenceLocation;
					resourceLocationDefinition = locDefinition;
					return true;
				}
			}
			else
			{
				SimulationObject pl = null;
				if (locDefinition.LocationPath.IsDestinationValid(base.Empire, referenceLocation, out pl))
				{
					location = referenceLocation;
					resourceLocationDefinition = locDefinition;
					return true;
				}

				if (pl != null)
				{
					possibleLocation = pl;
					possibleLocationDefinition = locDefinition;
				}
			}
		}

		if (possibleLocation != null)
		{
			location = possibleLocation;
			resourceLocationDefinition = possibleLocationDefinition;
			return true;
		}

		return false;
	}

	/// <summary>
	/// A withdrawal is allowed when stock + amount stays at or above the minimum, and amount is
	/// left unchanged. A deposit, including 0, is always allowed but cut to between 0 and the free
	/// space: stock 90 with maximum 100 turns 25 into 10, and stock 110 turns it into 0.
	/// </summary>
	private bool IsTransferOfResourcePossible(
		Cyrotor.Unity.Simulation.SimulationObject referenceLocation,
		ResourceDefinition resourceDefinition,
		ResourceLocationDefinition resourceLocationDefinition,
		ref float amount)
	{
		SimulationProperty p_Stock = referenceLocation.GetProperty(resourceLocationDefinition.ResourceStockPropertyName);
		if (p_Stock == null)
		{
			Diagnostics.LogWarning("Property '{0}' does not exist in the simulation object '{1}'.", resourceLocationDefinition.ResourceStockPropertyName, referenceLocation.Name);
			return false;
		}

		SimulationProperty p_Minimum = referenceLocation.GetProperty(resourceLocationDefinition.MinimumResourceStockPropertyName);
		SimulationProperty p_Maximum = referenceLocation.GetProperty(resourceLocationDefinition.MaximumResourceStockPropertyName);
		float minimum = (p_Minimum != null) ? p_Minimum.Value : float.NegativeInfinity;
		float maximum = (p_Maximum != null) ? p_Maximum.Value : float.PositiveInfinity;
		if (amount < 0f)
		{
			return p_Stock.Value + amount >= minimum;
		}

		amount = Math.Max(0f, Math.Min(amount, maximum - p_Stock.Value));
		return true;
	}

	/// <summary>
	/// Checks and caps first, then requires a sealed stock property, writes the new base value,
	/// refreshes and notifies with the capped amount.
	/// </summary>
	private bool TransferResources(
		Cyrotor.Unity.Simulation.SimulationObject location,
		ResourceDefinition resourceDefinition,
		ResourceLocationDefinition resourceLocationDefinition,
		float amount)
	{
		if (!this.IsTransferOfResourcePossible(location, resourceDefinition, resourceLocationDefinition, ref amount))
		{
			return false;
		}

		SimulationProperty p_Stock = location.GetProperty(resourceLocationDefinition.ResourceStockPropertyName);
		if (p_Stock == null)
		{
			Diagnostics.LogWarning("Property '{0}' does not exist in the simulation object '{1}'.", resourceLocationDefinition.ResourceStockPropertyName, location.Name);
			return false;
		}

		if (!p_Stock.PropertyDescriptor.IsSealed)
		{
			Diagnostics.LogWarning("The property '{0}' must be a sealed property.", resourceLocationDefinition.ResourceStockPropertyName);
			return false;
		}

		// The current value plus the amount becomes the new base value.
		location.SetPropertyBaseValue(resourceLocationDefinition.ResourceStockPropertyName, p_Stock.Value + amount);
		location.Refresh();

		this.OnResourcePropertyChange(resourceDefinition, resourceLocationDefinition.ResourceStockPropertyName, location, amount);
		return true;
	}

	/// <summary>
	/// Re-evaluates a resource's conditional descriptors after a stock change, then raises the
	/// change event unless silent, then announces a first acquisition of a luxury or strategic
	/// resource.
	/// </summary>
	private void OnResourcePropertyChange(ResourceDefinition resourceDefinition, StaticString resourcePropertyName, SimulationObject location, float amount, bool silent = false)
	{
		if (resourceDefinition.ConditionalDescriptorsGroups != null)
		{
			List<SimulationDescriptor> descriptorsToAdd = new List<SimulationDescriptor>();
			for (int i = 0; i < resourceDefinition.ConditionalDescriptorsGroups.Length; i++)
			{
				ResourceDefinition.ResourceConditionalDescriptorGroup descriptorGroup = resourceDefinition.ConditionalDescriptorsGroups[i];
				bool groupPrerequisitesValid = descriptorGroup.Prerequisites == null || Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(location, descriptorGroup);
				for (int j = 0; j < descriptorGroup.ConditionalDescriptors.Length; j++)
				{
					ResourceDefinition.ResourceConditionalDescriptorDefinition conditionalDescriptor = descriptorGroup.ConditionalDescriptors[j];
					bool prerequisitesValid = groupPrerequisitesValid && Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(location, conditionalDescriptor);
					IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
					for (int k = 0; k < conditionalDescriptor.XmlSerializableSimulationDescriptorReferences.Length; k++)
					{
						SimulationDescriptorReference descriptorReference = conditionalDescriptor.XmlSerializableSimulationDescriptorReferences[k];
						SimulationDescriptor descriptor = null;
						if (simulationDescriptorDatabase.TryGetValue(descriptorReference, out descriptor))
						{
							// Every referenced descriptor is removed first; those that pass are
							// added back only after all groups are done, so a later group cannot
							// undo an earlier group's addition.
							location.RemoveDescriptor(descriptor);
							if (prerequisitesValid)
							{
								descriptorsToAdd.Add(descriptor);
							}
						}
						else
						{
							Game.LogError("The descriptor '{0}' cannot be found in the database", descriptorReference);
						}
					}
				}
			}

			for (int i = 0; i < descriptorsToAdd.Count; i++)
			{
				location.AddDescriptor(descriptorsToAdd[i]);
			}

			location.Refresh();
		}

		// silent suppresses only this event; the acquisition events below are still sent.
		if (this.ResourcePropertyChange != null && !silent)
		{
			this.ResourcePropertyChange(this, new ResourcePropertyChangeEventArgs(resourceDefinition, resourcePropertyName, location, amount));
		}

		if (resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury || resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
		{
			float value = location.GetPropertyValue(resourcePropertyName);
			// The stock exactly equals the amount just added only when it was 0 before, for
			// example 0 + 3 = 3, so the event marks a first acquisition.
			if (value > float.Epsilon && value == amount)
			{
				IEventService eventService = Services.GetService<IEventService>();
				Game.AssertNotNull(eventService);
				if (resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
				{
					eventService.Notify(new EventLuxuryResourceAcquired(this.empire, resourceDefinition.Name));
				}
				else
				{
					eventService.Notify(new EventStrategicResourceAcquired(this.empire, resourceDefinition.Name));
				}
			}
		}
	}

	/// <summary>
	/// At every location of every path, adds net income to stock, adds positive income to the
	/// accumulator, refreshes, and raises events. Nothing clamps the result here; the turn-begin
	/// pass clamps it next turn.
	/// </summary>
	private void CollectResource(ResourceDefinition resourceDefinition)
	{
		for (int n = 0; n < resourceDefinition.ResourceLocationDefinitions.Length; n++)
		{
			ResourceLocationDefinition locationDefinition = resourceDefinition.ResourceLocationDefinitions[n];

			this.clampResourceLocationWorkingList.Clear();
			locationDefinition.LocationPath.FillValidatedObjects(base.Empire, this.clampResourceLocationWorkingList);
			for (int i = 0; i < this.clampResourceLocationWorkingList.Count; i++)
			{
				SimulationObject location = this.clampResourceLocationWorkingList[i];
				location.Refresh();
				SimulationProperty netProperty = location.GetProperty(locationDefinition.NetResourcePropertyName);
				if (netProperty == null)
				{
					Diagnostics.LogWarning(Diagnostics.Flags.DepartmentOfTheTreasury, "Property '{0}' does not exist in the simulation object '{1}'.", locationDefinition.NetResourcePropertyName, location.Name);
				}
				else
				{
					SimulationProperty stockProperty = location.GetProperty(locationDefinition.ResourceStockPropertyName);
					if (stockProperty == null)
					{
						Diagnostics.LogWarning(Diagnostics.Flags.DepartmentOfTheTreasury, "Property '{0}' does not exist in the simulation object '{1}'.", locationDefinition.ResourceStockPropertyName, location.Name);
					}
					else
					{
						float value = stockProperty.Value + netProperty.Value;
						location.SetPropertyBaseValue(locationDefinition.ResourceStockPropertyName, value);

						// Only positive income feeds the accumulator, so losses never lower it.
						if (!StaticString.IsNullOrEmpty(locationDefinition.AccumulatorPropertyName) && netProperty.Value > 0f)
						{
							SimulationProperty accumulatorProperty = location.GetProperty(locationDefinition.AccumulatorPropertyName);
							if (accumulatorProperty != null)
							{
								// A non-sealed accumulator only gets a warning, and it is still
								// written.
								if (!accumulatorProperty.PropertyDescriptor.IsSealed)
								{
									Cyrotor.Diagnostics.LogWarning("The property '{0}' must be a sealed property.", accumulatorProperty.Name);
								}

								location.SetPropertyBaseValue(locationDefinition.AccumulatorPropertyName, accumulatorProperty.Value + netProperty.Value);
							}
						}

						location.Refresh();

						// The change is re-evaluated silently, and listeners get ResourceCollected
						// instead.
						this.OnResourcePropertyChange(resourceDefinition, locationDefinition.ResourceStockPropertyName, location, netProperty.Value, true);

						if (this.ResourceCollected != null)
						{
							this.ResourceCollected(this, new ResourcePropertyChangeEventArgs(resourceDefinition, locationDefinition.ResourceStockPropertyName, location, netProperty.Value));
						}
					}
				}
			}
		}
	}
	#endregion

	#region Validator

	private bool EndTurnValidator(bool force)
	{
		// Only the active player's empire can block, and a forced end of turn always passes.
		if (base.Empire == this.playerControllerRepository.Target.ActivePlayerController.Empire && !force)
		{
			BailiffDefinition[] bailiffDefinitions = empire.Faction.BailiffDefinitions;
			if (bailiffDefinitions == null)
			{
				return true;
			}

			List<StaticString> resourceNames = new List<StaticString>();
			for (int i = 0; i < bailiffDefinitions.Length; i++)
			{
				BailiffDefinition bailiffDefinition = bailiffDefinitions[i];
				StaticString resourceName = bailiffDefinition.ResourceName;

				float stockNextTurn = this.GetResourceStockNextTurn(empire, resourceName);
				// Any bailiff resource projected below zero blocks ending the turn and triggers an
				// event naming all such resources.
				if (stockNextTurn < 0)
				{
					resourceNames.Add(resourceName);
				}
			}

			if (resourceNames.Count > 0)
			{
				this.eventService.Target.Notify(new EventBailiffImminent(base.Empire, resourceNames));
				return false;
			}
		}

		return true;
	}
	#endregion

	private void NotifyBuyoutUnlocked()
	{
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);

		eventService.Notify(new EventGameplayUnlockedBuyout(base.Empire));
	}

	/// <summary>
	/// Names of resources that the code above refers to directly, for example when checking
	/// resource names and when adding retrofit money.
	/// </summary>
	public static class Resources
	{
		public static readonly StaticString SystemGrowth = "SystemGrowth";
		public static readonly StaticString SystemProduction = "SystemProduction";
		public static readonly StaticString EmpireMoney = "EmpireMoney";
		public static readonly StaticString EmpireEmpirePoint = "EmpireEmpirePoint";
		public static readonly StaticString EmpireResearch = "EmpireResearch";
		public static readonly StaticString EmpireManpower = "EmpireManpower";
		public static readonly StaticString EmpireLifeforce = "EmpireLifeforce";
		public static readonly StaticString SystemTurnBased = "SystemTurnBased";
		public static readonly StaticString ActionPoint = "ActionPoint";
		public static readonly StaticString SystemInfluence = "SystemInfluence";
		public static readonly StaticString ShipProbe = "ShipProbe";
		public static readonly StaticString EmpireOutpostSupply = "EmpireOutpostSupply";
		public static readonly StaticString OutpostProgress = "OutpostProgress";
		public static readonly StaticString SystemMigrationGrowth = "SystemMigrationGrowth";
		public static readonly StaticString SystemOutpostMigrationGrowth = "SystemOutpostMigrationGrowth";
		public static readonly StaticString PirateReinforcements = "PirateReinforcements";
		public static readonly StaticString PowerPoints = "PowerPoints";
		public static readonly StaticString PirateMarks = "PirateMarks";
	}
}
