/*
 * Wraps a colonized star system for the growth panel: how full the growth bar is and how wide it
 * spans, the net rate per turn, the turns until the next change, and which population changes
 * next. Each figure comes from one of two sources. When the system has population types that
 * should grow, it uses the system's growth stock, growth limits and population helpers. Otherwise
 * it reads the production stock, maximum production stock and net production properties. Every
 * property runs the same count test, so a panel reading several of them sees one consistent mode
 * while that count holds.
 */
using System;

public class GuiSystemGrowth : GuiWrapper, ISystemGrowthProvider
{
	public GuiSystemGrowth(ColonizedStarSystem colonizedStarSystem) : base(colonizedStarSystem.Name)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public override string Title
	{
		get
		{
			return "%PanelFeatureSystemGrowthTitle";
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "SystemGrowth";
		}
	}

	public float RelativeSystemGrowthStock
	{
		get
		{
			// The stock is shifted down by the lower growth limit so the bar starts at zero. For
			// example, stock 130 with limits 100..200 gives 30, which pairs with a
			// RelativeSystemGrowthMax of 100.
			if (this.ColonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
			{
				float growthMinimum;
				float growthMaximum;
				this.ColonizedStarSystem.GetGrowthLimits(out growthMinimum, out growthMaximum);
				return this.ColonizedStarSystem.SystemGrowthStock - growthMinimum;
			}
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
		}
	}

	public float RelativeSystemGrowthMax
	{
		get
		{
			float growthMinimum;
			float growthMaximum;
			if (this.ColonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
			{
				this.ColonizedStarSystem.GetGrowthLimits(out growthMinimum, out growthMaximum);
			}
			else
			{
				// Without growing population types the bar spans from zero to the maximum
				// production stock, matching the raw stock that RelativeSystemGrowthStock returns
				// in that mode.
				growthMinimum = 0f;
				growthMaximum = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);
			}
			return growthMaximum - growthMinimum;
		}
	}

	public float NetSystemGrowth
	{
		get
		{
			float netGrowth = 0f;
			if (this.ColonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
			{
				netGrowth = this.ColonizedStarSystem.NetSystemGrowth;
			}
			else
			{
				netGrowth = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
			}
			// At or above the population cap the rate is clamped to at most zero, so a full system
			// never shows positive growth; negative rates still pass through unchanged.
			if (this.ColonizedStarSystem.PopulationCount >= this.ColonizedStarSystem.MaximumPopulationCount)
			{
				netGrowth = Math.Min(netGrowth, 0f);
			}
			return netGrowth;
		}
	}

	public int PopulationCount
	{
		get
		{
			return this.ColonizedStarSystem.PopulationCount;
		}
	}

	public int TurnsBeforeChange
	{
		get
		{
			if (this.ColonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
			{
				return this.ColonizedStarSystem.GetTurnsBeforePopulationChange();
			}
			float productionStock = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
			float maximumProductionStock = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);
			float netProduction = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
			// int.MaxValue stays as the result when net production is exactly zero and the stock
			// never moves.
			int result = int.MaxValue;
			if (netProduction > 0f)
			{
				// Turns needed to fill the remaining stock, rounded up and at least 1. For
				// example, stock 40, maximum 100 and net 25 gives ceil(60 / 25) = 3.
				result = (int)Math.Max(1.0, Math.Ceiling((double)((maximumProductionStock - productionStock) / netProduction)));
			}
			else if (netProduction < 0f)
			{
				// Turns needed to drain the stock at a negative rate, rounded up and at least 1.
				// For example, stock 40 and net -15 gives ceil(2.67) = 3.
				result = (int)Math.Max(1.0, Math.Ceiling((double)(productionStock / -netProduction)));
			}
			return result;
		}
	}

	public Population NextChangingPopulation
	{
		get
		{
			switch (this.NextChange)
			{
			case PopulationChange.Gain:
				return this.ColonizedStarSystem.GetPopulationToAddFirst();
			case PopulationChange.Loss:
				return this.ColonizedStarSystem.GetPopulationToRemoveFirst();
			default:
				return null;
			}
		}
	}

	public PopulationChange NextChange
	{
		get
		{
			if (this.ColonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
			{
				return this.ColonizedStarSystem.GetNextPopulationChange();
			}
			// Production-based gain or loss is reported only for outposts; any other state without
			// growing population types reports None.
			if (this.ColonizedStarSystem.State == StarSystemState.Outpost)
			{
				float netSystemProduction = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
				if (netSystemProduction > 0f)
				{
					return PopulationChange.Gain;
				}
				if (netSystemProduction < 0f)
				{
					return PopulationChange.Loss;
				}
			}
			return PopulationChange.None;
		}
	}
}
