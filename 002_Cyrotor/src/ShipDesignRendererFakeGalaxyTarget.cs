/*
 * A minimal IGalaxyTarget on a Unity object. Its inner and outer bounds are the serialized values
 * at any time, its predicted position is the object's current local-to-world matrix, and it never
 * reports itself dead. It has no sections: every name maps to 0 and every id maps to null.
 */
using System.Runtime.CompilerServices;
using Cyrotor;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Game.Orders;

public class ShipDesignRendererFakeGalaxyTarget : MonoBehaviour, IGalaxyTarget
{
	HxFxCollider hxFxCollider;
	[SerializeField]
	Bounds innerBounds = default(Bounds);
	[SerializeField]
	Bounds outerBounds = default(Bounds);
	int IGalaxyTarget.GetSectionId (string sectionName)
	{
		return 0;
	}
	IGalaxyModuleSection IGalaxyTarget.GetSection (int sectionId)
	{
		return null;
	}
	Bounds IGalaxyTarget.GetInnerBounds (float time)
	{
		return innerBounds;
	}
	Bounds IGalaxyTarget.GetOuterBounds (float time)
	{
		return outerBounds;
	}
	Matrix4x4 IGalaxyTarget.GetPredictedPositionInfo (float absoluteTime, float relativeTime)
	{
		return transform.localToWorldMatrix;
	}
	int IGalaxyTarget.HxFxColliderIndex ()
	{
		// The first call finds or adds an HxFxCollider; an added one gets the Gameplay context. It
		// then loads the collider and creates its impact id with the effect system of that
		// context. Later calls return the cached parameter index.
		if (hxFxCollider == null) {
			hxFxCollider = base.transform.GetComponent<HxFxCollider> ();
			if (hxFxCollider == null) {
				hxFxCollider = gameObject.AddComponent<HxFxCollider> ();
				hxFxCollider.SetRendererContextIndex ((int)RendererContextIndex.Gameplay);
			}
			hxFxCollider.Load ();
			var hxFxCollisionSystem = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem> (hxFxCollider.RendererContextIndex);
			hxFxCollider.CreateColliderImpactUniqueId (hxFxCollisionSystem);
		}
		return hxFxCollider.ParameterIndex;
	}
	bool IGalaxyTarget.StillAlive (float time)
	{
		return true;
	}
}
