using System.Linq;
using CoreUtils;

namespace Generator
{
	/// <summary>
	/// Draws an entry of a weight table, each with a chance in proportion to its weight.
	/// </summary>
	public class WeightedTableRandomSelector : WeightedRandomSelector
	{
		private readonly WeightTable table;

		public WeightedTableRandomSelector(WeightTable table, Randomizer random) : base(random, table.Entries.Select(e => e.Weight))
		{
			this.table = table;
		}

		public WeightTable.Entry GetRandomSelected()
		{
			return this.table.Entries[this.GetRandomIndex()];
		}
	}
}
