/*
 * Binds a view object to a Garrison game entity and gives it a cursor target for picking. Ignite
 * must finish before Garrison, Transform and CursorTarget are usable, and Release clears them
 * before the base class releases. For culling, the object reports itself as non-static with a
 * fixed 0.1 bounding sphere.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Model script used to control the look of the free ships orbiting planets
/// Its parameters can be altered in unity
/// </summary>
public class GalaxyGarrison : GalaxyEntity, IGalaxyEntityWithCulling
{
	#region Fields

	Transform myTransform;

	#endregion

	#region Properties
	public GalaxyGarrisonCursorTarget CursorTarget { get; private set; }

	public Garrison Garrison { get; private set; }

	#region IGalaxyEntityWithCulling Implementation
	bool IGalaxyEntityWithCulling.Static
	{
		get
		{
			return false;
		}
	}

	float IGalaxyEntityWithCulling.BoundingSphereRadius
	{
		get
		{
			return 0.1f;
		}
	}

	int IGalaxyEntityWithCulling.InternalIndex { get; set; }
	#endregion

	public Transform Transform
	{
		get { return myTransform; }
	}

	public bool Visible { get; set; }
	#endregion

	#region Unity & Component API
	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);

		this.Garrison = gameEntity as Garrison;

		if(this.Garrison == null)
		{
			throw new InvalidOperationException("The game entity is not a Garrison.");
		}

		// The Transform property returns this cached value, so it stays null until Ignite reaches
		// this point.
		this.myTransform = this.transform;

		// Get cursor target.
		this.CursorTarget = this.GetComponent<GalaxyGarrisonCursorTarget>();
		// A missing cursor target is logged and then added at runtime, so CursorTarget is set once
		// Ignite completes.
		if (this.CursorTarget == null)
		{
			View.LogError("The prefab {0} that contains a GalaxyHangar should have a GalaxyHangarCursorTarget", this.gameObject.name);
			this.CursorTarget = this.gameObject.AddComponent<GalaxyHangarCursorTarget>();
		}
	}

	public override void Release(UnbindType unbindType)
	{
		this.Garrison = null;

		if (this.CursorTarget != null)
		{
			this.CursorTarget.Release();
			this.CursorTarget = null;
		}

		base.Release(unbindType);
	}

	protected override void OnDrawGizmosSelected()
	{
		if(this.Garrison.Empire != null)
			Gizmos.color = this.Garrison.Empire.Color;
		base.OnDrawGizmosSelected();
	}
	#endregion
}
