namespace Cyrotor.Unity.Framework
{
	using System.Collections.Generic;

	/// <summary>
	/// The stack on which the interpreter evaluates, and the parameters it pops for a call.
	/// </summary>
	public interface IInterpreterExecutionData
	{
		Stack<object> ExecutionStack { get; }

		object[] GetParametersArray(int parameterCount);
	}
}
