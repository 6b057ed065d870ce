using System.Linq;

namespace Generator.Tasks
{
	/// <summary>
	/// Scores each target for Purpose with the sum of the evaluators on its object.
	/// </summary>
	public class ScoringTask : Task
	{
		public string Purpose;

		protected override void CoreExecution()
		{
			Evaluator[] evaluators = this.GetComponents<Evaluator>();
			foreach (Item item in this.TargetList)
			{
				item.SetScore(this.Purpose, evaluators.Sum(e => e.Evaluate(item)));
			}
		}
	}
}
