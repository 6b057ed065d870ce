using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.AI.Decision
{
	/// <summary>
	/// The evaluation helper of a decision maker whose elements are checked against a simulation
	/// object (a PrerequisiteContext).
	/// </summary>
	public interface ISimulationAIEvaluationHelper<T> : IAIEvaluationHelper<T, PrerequisiteContext>
	{
	}
}
