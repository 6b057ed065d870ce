namespace Cyrotor.Unity.Framework
{
	using System;

	/// <summary>
	/// Looks a service up by the type it was registered under; null when none is registered.
	/// </summary>
	public interface IServiceProvider
	{
		IService GetService(Type type);

		T GetService<T>() where T : class, IService;
	}
}
