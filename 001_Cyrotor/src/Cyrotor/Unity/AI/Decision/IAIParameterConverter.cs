/*
 * A float value read from a context under an output parameter name.
 */
namespace Cyrotor.Unity.AI.Decision
{
	public interface IAIParameterConverter<TContext>
	{
		StaticString OutputAIParameterName { get; }
		float GetValue(TContext context);
	}
}
