namespace Cyrotor.Unity.Framework
{
	using System;

	/// <summary>
	/// A provider in which services can be registered and removed; ancillaries bind their services
	/// through the container they are ignited with.
	/// </summary>
	public interface IServiceContainer : IServiceProvider
	{
		void AddService(Type type, IService service);

		void AddService<T>(T service) where T : IService;

		void RemoveService(Type type);

		void RemoveService<T>() where T : IService;
	}
}
