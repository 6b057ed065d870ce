/*
 * Holds a process-wide registry of services keyed by Type, with generic and Type-based forms for
 * registering, looking up and removing. Lookups return null for an unregistered type, and the
 * weak-reference forms wrap null instead. Registering a type twice logs an error, and then
 * Dictionary.Add throws.
 */
namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Marks a single property or field and carries no data.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class ServiceAttribute : Attribute
	{
		public ServiceAttribute()
		{
		}
	}

	public static class Services
	{
		/// <summary>
		/// Created in the static constructor, so it exists before any call.
		/// </summary>
		private static Dictionary<Type, IService> services;

		static Services()
		{
			Services.services = new Dictionary<Type, IService>();
		}

		/// <summary>
		/// Adds the service internal.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="service">The service.</param>
		public static void AddService(Type type, IService service)
		{
			if (Services.services.ContainsKey(type))
			{
				Diagnostics.LogError("Service {0} is already registered", type);
			}

			Services.services.Add(type, service);
		}

		/// <summary>
		/// Adds the service.
		/// </summary>
		/// <param name="service">The service.</param>
		public static void AddService<T>(T service) where T : IService
		{
			if (Services.services.ContainsKey(typeof(T)))
			{
				Diagnostics.LogError("Service {0} is already registered", typeof(T));
			}

			Services.services.Add(typeof(T), service);
		}

		/// <summary>
		/// Gets the service.
		/// </summary>
		public static IService GetService(Type type)
		{
			IService iService = null;
			if (Services.services.TryGetValue(type, out iService))
			{
				return iService;
			}

			return null;
		}

		/// <summary>
		/// Gets the service.
		/// </summary>
		public static T GetService<T>() where T : class, IService
		{
			IService iService = null;
			if (Services.services.TryGetValue(typeof(T), out iService))
			{
				// "as T" gives null when the entry registered under typeof(T) is not a T, which
				// the Type-based AddService allows.
				return iService as T;
			}

			return null;
		}

		public static Cyrotor.WeakReference<IService> GetServiceWeakRef(Type type)
		{
			IService iService = null;
			if (Services.services.TryGetValue(type, out iService))
			{
				return new Cyrotor.WeakReference<IService>(iService);
			}

			return new Cyrotor.WeakReference<IService>(null);
		}

		public static Cyrotor.WeakReference<T> GetServiceWeakRef<T>() where T : class, IService
		{
			IService iService = null;
			if (Services.services.TryGetValue(typeof(T), out iService))
			{
				return new Cyrotor.WeakReference<T>(iService as T);
			}

			return new Cyrotor.WeakReference<T>(null);
		}

		/// <summary>
		/// Removes the service internal.
		/// </summary>
		/// <param name="type">The type.</param>
		public static void RemoveService(Type type)
		{
			// Removing an unregistered type does nothing.
			Services.services.Remove(type);
		}

		/// <summary>
		/// Removes the service.
		/// </summary>
		public static void RemoveService<T>() where T : IService
		{
			Services.services.Remove(typeof(T));
		}
	}
}
