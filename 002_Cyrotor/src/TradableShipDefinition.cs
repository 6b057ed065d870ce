/*
 * Prices a ship by running this definition's base value formula in the shared interpreter context.
 * The marketplace, the subcategory of the tradable definition on the ship design's role, and the
 * ship itself are registered there first. That role supplies the tradable definition directly,
 * with no name lookup.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;

public class TradableShipDefinition : TradableDefinition
{
	public TradableShipDefinition()
	{
	}

	public static TradableShipDefinition GetTradableDefinition(ShipRoleDefinition role)
	{
		return role.TradableDefinition as TradableShipDefinition;
	}

	public override float GetTradableBaseValue(object parameter)
	{
		Ship ship = parameter as Ship;
		// Anything other than a Ship becomes null through the as cast before the assertion.
		Game.AssertNotNull(ship);
		return this.GetShipBaseValue(ship);
	}

	private float GetShipBaseValue(Ship ship)
	{
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		TradableDefinition tradableDefinition = TradableShipDefinition.GetTradableDefinition(ship.ShipDesign.Role);
		Game.AssertNotNull(tradableDefinition);
		TradableSubCategory subCategory;
		// A missing subcategory prices the ship at zero without touching the context.
		if (!tradingManagementService.TryGetTradableSubCategory(tradableDefinition.SubCategory.Name, out subCategory))
		{
			return 0f;
		}
		object interpreterContext = TradableDefinition.InterpreterContext;
		float result;
		// The static context is locked while it is cleared, filled and evaluated. A formula that
		// throws is logged and priced at zero.
		lock (interpreterContext)
		{
			TradableDefinition.InterpreterContext.Clear();
			TradableDefinition.InterpreterContext.Register("Marketplace", tradingManagementService.SimulationObject);
			TradableDefinition.InterpreterContext.Register("SubCategory", subCategory.SimulationObject);
			TradableDefinition.InterpreterContext.Register("Ship", ship.SimulationObject);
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

	public readonly static StaticString ReadOnlyTradableCategoryDefinitionName = new StaticString("TradableCategoryShip");
}
