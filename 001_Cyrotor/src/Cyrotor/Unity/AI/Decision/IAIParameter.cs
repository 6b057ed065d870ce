/*
 * A named parameter whose float value is read from a context.
 */
namespace Cyrotor.Unity.AI.Decision
{
	public interface IAIParameter<TContext>
	{
		StaticString Name { get; }
		float GetValue(TContext context);
	}
}
