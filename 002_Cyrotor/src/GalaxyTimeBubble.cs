/*
 * Keeps a time bubble's galaxy-map object in step with what the active player's empire can see of
 * that bubble. Ignite binds to the TimeBubble entity and subscribes to its visibility-layer change
 * and to active-player changes; both call RefreshVisibility. That method turns the object on or
 * off by visibility layer, and draws the vision disk only while the bubble's vision is active and
 * shared with the local empire. Release removes both subscriptions and releases the disk renderer.
 */
using System;
using System.Collections;
using UnityEngine;

public class GalaxyTimeBubble : GalaxyEntity, IGalaxyEntityWithCulling
{
	/// <summary>
	/// Optional child renderer for the vision disk; every use checks it for null.
	/// </summary>
	private DiskRenderer diskRenderer;

    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;

	public Transform Transform { get; private set; }

    /// <summary>
    /// The culling system treats the bubble as static, with a fixed bounding sphere radius.
    /// </summary>
    bool IGalaxyEntityWithCulling.Static { get { return true; } }

    float IGalaxyEntityWithCulling.BoundingSphereRadius { get { return 0.10f; } }

    int IGalaxyEntityWithCulling.InternalIndex { get; set; }

    public bool Visible { get; set; }

	public TimeBubble TimeBubble { get; private set; }
    
	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		// The base class is ignited first; fields below are set only once that finishes.
		yield return base.Ignite(gameEntity);

		this.Transform = base.transform;

		this.TimeBubble = gameEntity as TimeBubble;
		// The cast gives null for any entity that is not a TimeBubble, so the assertion catches a
		// wrong binding here.
		View.AssertNotNull(this.TimeBubble);

		this.TimeBubble.Visibility.OnLayerChanged += this.EntityVisibility_OnLayerChanged;

        this.playerControllerRepository = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        // The repository must be alive because its Target is dereferenced on the next line and
        // again in every refresh.
        Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);
        this.playerControllerRepository.Target.ActivePlayerControllerChange += this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;

        // Found before the first RefreshVisibility so the initial refresh can already draw the
        // disk.
        diskRenderer = transform.GetComponentInChildren<DiskRenderer>();

		this.RefreshVisibility();
	}

	public override void Release(UnbindType unbindType)
	{
		base.Release(unbindType);
        
        // The weak reference may be dead by now, so the unsubscribe is guarded instead of
        // asserted.
        if (this.playerControllerRepository != null && this.playerControllerRepository.IsAlive)
        {
            this.playerControllerRepository.Target.ActivePlayerControllerChange -= this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;
        }

        // Clearing TimeBubble here makes a second Release skip the unsubscribe.
        if (this.TimeBubble != null)
		{
			this.TimeBubble.Visibility.OnLayerChanged -= this.EntityVisibility_OnLayerChanged;
			this.TimeBubble = null;
		}

        if (diskRenderer != null)
        {
            diskRenderer.Release();
            diskRenderer = null;
        }
	}

    private void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        RefreshVisibility();
    }

    private void EntityVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		this.RefreshVisibility();
	}

	private void RefreshVisibility()
	{
        // Looks up the bubble's visibility layer for the active player's empire, cast to
        // MajorEmpire. Unknown and Known hide the object. Visible and Exposed show it at the
        // bubble's galaxy position.
        switch (this.TimeBubble.Visibility[playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire])
        {
			case EntityVisibility.Layer.Unknown:
			case EntityVisibility.Layer.Known:
				this.Transform.gameObject.SetActive(false);
                if (diskRenderer != null)
                {
                    diskRenderer.Hidden = true;
                }
                break;
			case EntityVisibility.Layer.Visible:
			case EntityVisibility.Layer.Exposed:
				this.Transform.gameObject.SetActive(true);
                this.Transform.position = this.TimeBubble.GalaxyPosition;
                if (diskRenderer != null)
                {
                    // The disk starts hidden and is shown only when the vision-sharing test below
                    // passes.
                    diskRenderer.Hidden = true;
                    if (playerControllerRepository != null && playerControllerRepository.IsAlive && playerControllerRepository.Target.ActivePlayerController != null)
                    {
                        Empire localEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as Empire;
                        View.AssertNotNull(localEmpire);
                        // Bitmask test: if the local empire's VisionSharingBits are 0b0110 and the
                        // bubble owner's Bits are 0b0100, the AND is nonzero and the disk is
                        // drawn; with Bits of 0b1000 it is zero and the disk stays hidden.
                        if (this.TimeBubble != null && this.TimeBubble.VisionActive && (localEmpire.VisionSharingBits & this.TimeBubble.Empire.Bits) != 0)
                        {
                            // The disk radius is set to the vision range before Draw, so the drawn
                            // disk uses the current range.
                            diskRenderer.Radius = this.TimeBubble.VisionRange;
                            diskRenderer.Hidden = false;
                            diskRenderer.Draw();

                            // The component may have been disabled elsewhere; it is re-enabled
                            // after drawing so the disk shows.
                            if (diskRenderer.enabled == false)
                            {
                                diskRenderer.enabled = true;
                            }
                        }
                    }
                }
				break;
		}
	}
}
