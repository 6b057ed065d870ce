/*
 * Looks up what is needed to evaluate an element in a context. Parameters and prerequisites are
 * fetched per element, while parameter converters are fetched by a parameter name.
 */
using System.Collections.Generic;

namespace Cyrotor.Unity.AI.Decision
{
	public interface IAIEvaluationHelper<TElement, TContext>
	{
		IEnumerable<IAIParameter<TContext>> GetAIParameters(TElement element);
		IEnumerable<IAIParameterConverter<TContext>> GetAIParameterConverters(StaticString aiParameterName);
		IEnumerable<IAIPrerequisite<TContext>> GetAIPrerequisites(TElement element);
	}
}
