/*
 * Builds a list of RequestedTotalQuantity picks from the keys of AvailableQuantities, using up one
 * unit of stock per pick. Picks go first evenly to ToBeBalancedSets, up to the smallest stock
 * among them, then to the least-picked other keys, then to any key still in stock. Callers read
 * the result through DistributionOrderedList after Execute.
 */
using System.Collections.Generic;
using System.Linq;

using CoreUtils;

namespace Generator
{
	public class BalanceAlgorithm<T> where T : class, System.IEquatable<T>
	{
		#region Fields

		public int RequestedTotalQuantity;
		/// <summary>
		/// Stock per key; Execute decrements it in place, so the caller's dictionary is used up by
		/// each run.
		/// </summary>
		public Dictionary<T, int> AvailableQuantities;
		public List<T> ToBeBalancedSets;
		protected List<T> resultList;

		#endregion

		#region Properties

		public List<T> DistributionOrderedList
		{
			get { return resultList; }
		}

		#endregion

		#region Methods

		public void Execute(Randomizer random = null)
		{
			this.resultList = new List<T>();

			// Each early return leaves an empty list rather than null: too few requested, more
			// requested than the total stock, or a balanced set with no stock entry.
			if (this.RequestedTotalQuantity < 1)
				return;

			if (this.RequestedTotalQuantity > this.AvailableQuantities.Values.Sum())
				return;

			if (this.ToBeBalancedSets.Any(s => !this.AvailableQuantities.ContainsKey(s)))
				return;

			int maximumBalanceableQuantity = 0;
			if (this.ToBeBalancedSets.Count > 0)
			{
				maximumBalanceableQuantity = this.ToBeBalancedSets.Min(s => this.AvailableQuantities[s]);
			}

			int distributableQuantityPerSet = 0;
			if (this.ToBeBalancedSets.Count > 0)
			{
				// Example: 7 requested over balanced A and B with stock A 5, B 2 gives 7 / 2 = 3
				// per set. That is capped to 2, so there are 4 balanced picks (A, B, A, B) and 3
				// residual picks.
				distributableQuantityPerSet = this.RequestedTotalQuantity / this.ToBeBalancedSets.Count;
			}

			if(distributableQuantityPerSet > maximumBalanceableQuantity)
				distributableQuantityPerSet = maximumBalanceableQuantity;

			int distributableBalancedQuantity = distributableQuantityPerSet * this.ToBeBalancedSets.Count;
			int residualDistributableBalancedQuantity = this.RequestedTotalQuantity - distributableBalancedQuantity;

			List<T> residualSets = new List<T>(this.AvailableQuantities.Keys.Where(s => !this.ToBeBalancedSets.Contains(s)));

			List<T> remaningSets = new List<T>();
			// This order only breaks ties: among sets with the same pick count, the first one in
			// this list wins.
			if (random != null)
				remaningSets.AddRange(this.AvailableQuantities.Keys.OrderByDescending(s => random.NextDouble()));
			else
				remaningSets.AddRange(this.AvailableQuantities.Keys);

			for (int i = this.RequestedTotalQuantity; i > 0; i--)
			{
				T set = null;

				if (distributableBalancedQuantity > 0)
				{
					int min = this.ToBeBalancedSets.Min(s => this.resultList.Count(r => r == s));
					set = remaningSets.First(b => this.AvailableQuantities[b] > 0 && this.ToBeBalancedSets.Contains(b) && this.resultList.Count(r => r == b) == min);
					distributableBalancedQuantity--;
				}
				else if (residualSets.Any(s => this.AvailableQuantities[s] > 0) && residualDistributableBalancedQuantity > 0)
				{
					int min = residualSets.Where(s => this.AvailableQuantities[s] > 0).Min(s => this.resultList.Count(r => r == s));
					set = remaningSets.First(b => this.AvailableQuantities[b] > 0 && residualSets.Contains(b) && this.resultList.Count(r => r == b) == min);
					residualDistributableBalancedQuantity--;
				}
				else
				{
					// Once both quotas are spent, picks go to the least-picked key among all sets with stock.
					int min = remaningSets.Where(s => this.AvailableQuantities[s] > 0).Min(s => this.resultList.Count(r => r == s));
					set = remaningSets.First(a => this.AvailableQuantities[a] > 0 && this.resultList.Count(r => r == a) == min);
				}

				if (set != null && this.AvailableQuantities[set] > 0)
				{
					this.resultList.Add(set);
					this.AvailableQuantities[set]--;
				}
			}
		}

		#endregion
	}
}
