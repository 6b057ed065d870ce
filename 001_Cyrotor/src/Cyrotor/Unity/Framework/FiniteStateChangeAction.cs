namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// What happened to a state of a <see cref="FiniteStateMachine"/>: the old state is ending, then
	/// ended, then the new one has begun.
	/// </summary>
	public enum FiniteStateChangeAction
	{
		Ending,

		Ended,

		Begun,

		/// <summary>The name the game's listeners give to a state that has begun.</summary>
		Enter = Begun,

		/// <summary>The name the game's listeners give to a state that has ended.</summary>
		Exit = Ended,
	}
}
