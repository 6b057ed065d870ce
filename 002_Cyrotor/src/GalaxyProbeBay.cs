/*
 * Places a probe slot beside a star system in the galaxy view and binds it to a colonized star
 * system. A static constructor reads the slot's yaw and forward offset from the registry, and the
 * slot prefab is loaded lazily and shared by all bays. Ignite instantiates one hidden slot as a
 * child, and RebindIFN and Release change or clear the bound system.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using System;
using UnityEngine;
using Behaviour = Cyrotor.Unity.Framework.Behaviour;
using Diagnostics = Cyrotor.Diagnostics;

public class GalaxyProbeBay : Cyrotor.Unity.Framework.Behaviour
{
	private static readonly StaticString ProbeSlotPrefabPath = "Prefabs/Game/Probe/ProbeSlot";

	private static float probeBayAngle;

	private static float probeBayForwardDelta;

	private static GameObject probeSlotPrefab;

	private ProbeBayCursorTarget probeBayCursorTarget;

	static GalaxyProbeBay()
	{
		Registry registry = Runtime.Registry;
		// Registry values override these defaults of 140 degrees of yaw and a -4 unit offset.
		probeBayAngle = registry.GetValue<float>("View/Galaxy/GalaxyProbeBay/ProbeBayAngle", 140f);
		probeBayForwardDelta = registry.GetValue<float>("View/Galaxy/GalaxyProbeBay/ProbeBayForwardDelta", -4f);
	}

	public static GameObject ProbeSlotPrefab
	{
		get
		{
			// The prefab is loaded only on first access and cached for every later bay; it is
			// expected to be stored inactive.
			if (GalaxyProbeBay.probeSlotPrefab == null)
			{
				GalaxyProbeBay.probeSlotPrefab = (Resources.Load(GalaxyProbeBay.ProbeSlotPrefabPath) as GameObject);
				if (GalaxyProbeBay.probeSlotPrefab.activeSelf)
				{
					Diagnostics.LogError("Object {0} should be not actif in the prefab", new object[]
					{
						GalaxyProbeBay.ProbeSlotPrefabPath
					});
				}
			}
			return GalaxyProbeBay.probeSlotPrefab;
		}
	}

	private ColonizedStarSystem ColonizedStarSystem
	{
		get;
		set;
	}

	public void Ignite()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(GalaxyProbeBay.ProbeSlotPrefab);
		Game.AssertNotNull(gameObject);
		this.probeBayCursorTarget = gameObject.GetComponent<ProbeBayCursorTarget>();
		this.probeBayCursorTarget.gameObject.SetActive(false);
		Transform transform = gameObject.transform;
		transform.parent = base.transform;
		// Yaw is set first so that forward points along it; the position is then forward times the
		// delta, so the default -4 puts the slot four units against its own facing.
		transform.eulerAngles = new Vector3(0f, GalaxyProbeBay.probeBayAngle, 0f);
		transform.localPosition = gameObject.transform.forward * GalaxyProbeBay.probeBayForwardDelta;
	}

	public void Release()
	{
		this.ColonizedStarSystem = null;
		if (this.probeBayCursorTarget != null)
		{
			this.probeBayCursorTarget.Release();
			this.probeBayCursorTarget = null;
		}
	}

	/// <summary>
	/// Ignite must have run first. Rebinding the same system does nothing. Null hides the slot and
	/// clears its system, while a new system is only handed to the slot and logged; only the null
	/// path changes the slot's active state here.
	/// </summary>
	public void RebindIFN(ColonizedStarSystem colonizedStarSystem)
	{
		if (this.ColonizedStarSystem == colonizedStarSystem)
		{
			return;
		}
		this.ColonizedStarSystem = colonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			this.probeBayCursorTarget.gameObject.SetActive(false);
			this.probeBayCursorTarget.ColonizedStarSystem = null;
			return;
		}
		Game.AssertNotNull(colonizedStarSystem.Empire);
		this.probeBayCursorTarget.ColonizedStarSystem = this.ColonizedStarSystem;
		Game.Log("[Probe] Bind probe bay on '{0}' {1}.", new object[]
		{
			colonizedStarSystem.LocalizedName,
			colonizedStarSystem.Empire.Name
		});
	}
}
