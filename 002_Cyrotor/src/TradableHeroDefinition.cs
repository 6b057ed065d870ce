/*
 * Prices heroes for the marketplace. A hero definition's class reference, with its "HeroClass"
 * prefix removed, selects a "TradableHero" entry in the tradable definition database. That entry's
 * subcategory is bound, along with the marketplace and a level, into the shared interpreter
 * context, where this instance's base value formula runs. A hero definition is priced at the
 * academy's level, while a recruited hero uses its own level minus its ship's repair cost.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;

public class TradableHeroDefinition : TradableDefinition
{
	public TradableHeroDefinition()
	{
	}

	public static TradableHeroDefinition GetTradableDefinition(HeroDefinition heroDefinition)
	{
		string classReference = heroDefinition.ClassReference;
		IDatabase<TradableDefinition> database = Databases.GetDatabase<TradableDefinition>(false);
		Game.AssertNotNull(database);
		string prefix = "HeroClass";
		Game.Assert(classReference.StartsWith(prefix), "'{0}' doesn't start with '{1}'", new object[]
		{
			classReference,
			prefix
		});
		// For a class reference "HeroClassX", removing the prefix leaves "X" and the key becomes
		// "TradableHeroX". A missing key, or an entry of another definition type, yields null.
		string className = classReference.Remove(0, prefix.Length);
		string key = string.Format("TradableHero{0}", className);
		TradableDefinition definition;
		if (!database.TryGetValue(key, out definition))
		{
			return null;
		}
		return definition as TradableHeroDefinition;
	}

	public override float GetTradableBaseValue(object parameter)
	{
		if (parameter is HeroDefinition)
		{
			HeroDefinition heroDefinition = parameter as HeroDefinition;
			IGameService gameService = Services.GetService<IGameService>();
			Game.AssertNotNull(gameService);
			Game game = gameService.Game as Game;
			Game.AssertNotNull(game);
			Academy academy = game.Academy;
			Game.AssertNotNull(academy);
			return this.GetHeroBaseValue(heroDefinition, academy.Level);
		}
		if (parameter is Hero)
		{
			Hero hero = parameter as Hero;
			float baseValue = this.GetHeroBaseValue(hero.Definition, hero.Level);
			// The repair cost is subtracted only for a hero owned by an empire; Math.Max floors
			// the result, so a base of 120 with 150 repair gives 0.
			if (hero.Empire != null)
			{
				baseValue -= DepartmentOfTheTreasury.GetRepairCost(hero.Empire, hero.Ship);
			}
			return Math.Max(0f, baseValue);
		}
		// Any parameter that is neither a HeroDefinition nor a Hero is priced at zero.
		return 0f;
	}

	private float GetHeroBaseValue(HeroDefinition heroDefinition, int level)
	{
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		// The subcategory comes from the definition found for the hero's class, while the formula
		// tokens are this instance's own.
		TradableHeroDefinition tradableDefinition = TradableHeroDefinition.GetTradableDefinition(heroDefinition);
		Game.AssertNotNull(tradableDefinition);
		TradableSubCategory subCategory;
		if (!tradingManagementService.TryGetTradableSubCategory(tradableDefinition.SubCategory.Name, out subCategory))
		{
			return 0f;
		}
		object interpreterContext = TradableDefinition.InterpreterContext;
		float result;
		// The interpreter context is one static object, so it is locked while it is cleared,
		// filled and evaluated; otherwise two callers could mix their registrations. A formula
		// that throws is logged and priced at zero.
		lock (interpreterContext)
		{
			TradableDefinition.InterpreterContext.Clear();
			TradableDefinition.InterpreterContext.Register("Marketplace", tradingManagementService.SimulationObject);
			TradableDefinition.InterpreterContext.Register("SubCategory", subCategory.SimulationObject);
			TradableDefinition.InterpreterContext.Register("Level", level);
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

	public readonly static StaticString ReadOnlyTradableDefinitionName = new StaticString("TradableHero");

	public readonly static StaticString ReadOnlyTradableCategoryDefinitionName = new StaticString("TradableCategoryHero");
}
