namespace Cyrotor.Unity.Input
{
	/// <summary>
	/// Receives the input actions that the input service offers it.
	/// </summary>
	public interface IInputHandler
	{
		bool CanHandleInput();

		bool HandleInput(StaticString inputAction);
	}
}
