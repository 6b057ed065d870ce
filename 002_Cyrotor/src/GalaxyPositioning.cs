/*
 * Resolves a map position to the component of type T on the game object built for that node.
 * BindServices waits for the entity factory service, then takes the positioning service from the
 * global service locator and asserts it exists. Only then does it publish itself, and
 * GetGalaxyEntity depends on both references.
 */
using System.Collections;
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GalaxyPositioning : GalaxyViewTechniqueAncillary, IGalaxyPositioningService
{
	// Fields
	private WeakReference<IPositioningService> positionningService;

	private WeakReference<IGalaxyEntityFactoryService> galaxyEntityFactoryService;

	// Methods
	public GalaxyPositioning()
		{
			return;
		}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
		{
			yield return base.BindServices(serviceContainer);
			// Status reported while the factory dependency is still pending.
			base.SetLastError(0, "Waiting for dependencies.");
			yield return base.BindService<IGalaxyEntityFactoryService>(delegate (WeakReference<IGalaxyEntityFactoryService> service)
				{
					this.galaxyEntityFactoryService = service;
					return;
				}
				);
			this.positionningService = new WeakReference<IPositioningService>(Services.GetService<IPositioningService>());
			View.AssertNotNull(this.positionningService.Target);
			serviceContainer.AddService<IGalaxyPositioningService>(this);
		}

	public T GetGalaxyEntity<T>(NodePosition position)
		where T : GalaxyEntity
		{
			GameNode gameNode;
			GameObject gameObject;
			// Throws when either dependency was never bound or is gone, whereas a missing node or
			// object only yields null.
			if (this.positionningService == null || this.positionningService.Target == null)
			{
				throw new Exception("Positionning service not available.");
			}
			if (this.galaxyEntityFactoryService == null || this.galaxyEntityFactoryService.Target == null)
			{
				throw new Exception("GalaxyEntityFactory service not available.");
			}
			gameNode = this.positionningService.Target.GetGameNode(position);
			if (gameNode == null)
			{
				return null;
			}
			// The factory is looked up by the node's GUID.
			if (!this.galaxyEntityFactoryService.Target.TryGetValue(gameNode.GUID, out gameObject))
			{
				return null;
			}
			View.AssertNotNull(gameObject);
			// Returns whatever GetComponent finds, which is null when the object has no T.
			return gameObject.GetComponent<T>();
		}

	public override void UnbindServices(IServiceContainer serviceContainer)
		{
			serviceContainer.RemoveService<IGalaxyPositioningService>();
			base.UnbindServices(serviceContainer);
			return;
		}
}
