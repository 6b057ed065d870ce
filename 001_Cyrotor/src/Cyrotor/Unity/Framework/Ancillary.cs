/*
 * An abstract serializable manager that is started through Ignite, a coroutine that does its work
 * at most once for each object. If the object also implements IService, Ignite needs a service
 * container and waits on BindServices, whose base version stores the container in
 * ServiceContainer. A null container records ExceptionOccured and stops before the object is
 * marked ignited, so a later Ignite can try again. When Ignite completes, HasBeenIgnited is set
 * and the component is enabled, whatever error BindServices left in LastError.
 */
namespace Cyrotor.Unity.Framework
{
	using System.Collections;

	using Cyrotor.Test;
	using Cyrotor.Serialization;
	using Cyrotor.Unity;
	using Cyrotor.Unity.Event;
	using Cyrotor.Unity.Game;
	using UnityEngine;

	public abstract class Ancillary : Manager, ISerializable
	{
		~Ancillary()
		{
		}

		public IServiceContainer ServiceContainer { get; private set; }



		public virtual IEnumerator BindServices(IServiceContainer serviceContainer)
		{
			this.ServiceContainer = serviceContainer;
			yield break;
		}

		public virtual void UnbindServices(IServiceContainer serviceContainer)
		{
		}

		public virtual IEnumerator Ignite(IServiceContainer serviceContainer)
		{
			if (this.HasBeenIgnited)
			{
				yield break;
			}

			this.SetLastError(Error.Success, "Igniting...");

			// Bind services if this Ancillary is a service
			{
				if (this is IService)
				{
					if (serviceContainer == null)
					{
						this.SetLastError(Error.ExceptionOccured, "The service container is null.");
						yield break;
					}

					yield return this.BindServices(serviceContainer);
				}
			}

			// Initializing...
			{
				this.HasBeenIgnited = true;
				this.enabled = true;

				if (LastError != Error.Success)
				{
					// <!> non-blocking error
				}
			}
		}

		public abstract void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider);

		public abstract void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider);

		public virtual void PreRelease()
		{
		}
	}
}
