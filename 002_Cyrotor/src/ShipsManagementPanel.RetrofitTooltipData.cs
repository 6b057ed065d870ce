/*
 * Wraps a list of retrofit costs so the tooltip system can read it. Costs are held as an array,
 * the buyout modifier is fixed at 1, stocks and reductions are null, and the final cost text comes
 * from Gui.FormatCosts called on this object.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Gui;

public partial class ShipsManagementPanel
{
	private class RetrofitTooltipData : ICostProvider, IFinalCostsProvider, ITitleProvider
	{
		public ICost[] Costs { get; private set; }

		public string Title
		{
			get
			{
				return "%FleetRetrofitDescription";
			}
		}

		public float BuyoutCostModifier
		{
			get
			{
				return 1f;
			}
		}

		public IStock[] CurrentStocks
		{
			get
			{
				return null;
			}
		}

		public CostReduction[] CostReductions
		{
			get
			{
				return null;
			}
		}

		public RetrofitTooltipData(List<ICost> costs)
		{
			// ToArray takes a snapshot, so later changes to the caller's list do not reach Costs.
			Costs = costs.ToArray();
		}

		public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
		{
			return Gui.FormatCosts(this, costResolutionContext, null, null, 1f);
		}

		public string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
		{
			return string.Empty;
		}
	}
}
