/*
 * A prerequisite that is checked against a context and carries an array of flag names.
 */
using System;

namespace Cyrotor.Unity.AI.Decision
{
	public interface IAIPrerequisite<TContext>
	{
		StaticString[] Flags { get; }
		bool Check(TContext context);
	}
}
