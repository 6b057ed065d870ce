namespace Cyrotor.Unity.Input
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Turns the key bindings pressed into input actions and offers each action to the registered
	/// handlers, lowest priority number first, until one handles it.
	/// </summary>
	public interface IInputService : IService
	{
		void RegisterInputHandler(IInputHandler inputHandler, uint priority);
	}
}
