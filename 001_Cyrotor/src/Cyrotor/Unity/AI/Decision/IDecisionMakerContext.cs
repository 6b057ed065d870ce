/*
 * Stores a named object value in a decision context.
 */
namespace Cyrotor.Unity.AI.Decision
{
	public interface IDecisionMakerContext
	{
		void Register(StaticString name, object value);
	}
}
