/*
 * Abstract test on an Item whose Evaluate returns the DoEvaluate result, negated when
 * ReversedCondition is set; Unity requires a SelectorTask on the same GameObject.
 */
using UnityEngine;

using Generator.Tasks;

namespace Generator
{
	[RequireComponent(typeof(SelectorTask))]
	public abstract class Condition : Adjunct
	{
		#region Fields

		public bool ReversedCondition;

		#endregion

		#region Methods

		protected abstract bool DoEvaluate(Item item);

		public bool Evaluate(Item item)
		{
			bool res = this.DoEvaluate(item);

			if (this.ReversedCondition)
				return !res;

			return res;
		}

		#endregion
	}
}
