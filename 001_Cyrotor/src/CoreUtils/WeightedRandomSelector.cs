/*
 * Picks an index with chance proportional to its weight by drawing a value from zero to the weight
 * total and walking the running sum.
 */
using System.Collections.Generic;
using System.Linq;

namespace CoreUtils
{
	public class WeightedRandomSelector
	{
		// Methods
		public WeightedRandomSelector()
		{
		}

		public WeightedRandomSelector(Randomizer random, IEnumerable<float> weights)
		{
			this.Random = random;
			this.Weights = new List<float>(weights);
		}

		// Properties
		public Randomizer Random { get; set; }
		public List<float> Weights { get; set; }

		// Methods
		public int GetRandomIndex()
		{
			if (Random == null || Weights == null)
			{
				return -1;
			}

			if (this.Weights.Count < 1)
			{
				return -1;
			}

			float weightTotal = this.Weights.Sum();
			if (weightTotal <= 0.0f)
			{
				return -1;
			}

			float value = this.Random.Range(0.0f, weightTotal);

			int index = 0;
			float leftValue = this.Weights[0];

			// Weights 1, 3 with a draw of 2.5: 2.5 >= 1, the sum becomes 4, and index 1 is
			// returned.
			while (value >= leftValue)
			{
				leftValue += this.Weights[++index];
			}

			return index;
		}
	}
}
