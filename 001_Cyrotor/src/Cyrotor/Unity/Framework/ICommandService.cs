namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// The console commands, registered by <see cref="CommandManager"/>.
	/// </summary>
	public interface ICommandService : IService
	{
	}
}
