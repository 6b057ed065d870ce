/*
 * Places a moon on a randomly tilted orbit around its parent and draws that orbit as a circle.
 * Start registers the moon with the GalaxyPlanet above it and copies colour and sun lighting from
 * the PlanetoidRenderer above it onto the orbit circle and onto the moon's own renderer. OnDestroy
 * removes the moon from the planet again.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

/// <summary>
/// This script is part of the prefab of the moons used in the map.
/// It controls the display of the moons and their orbit.
/// </summary>
public class GalaxyMoon : HxFxBehaviour
{
	/// <summary>
	/// Used both as the orbit circle's size and as the local x offset of the moon's renderer.
	/// </summary>
	[SerializeField]
	private float orbitDistance = 0.40f;

	[SerializeField]
	private float managementViewOrbitDistance = 0.40f;

	[SerializeField]
	private float managementViewOrbitAngle = 0f;

	private CircleRenderer circleRenderer;

	private PlanetoidRenderer planetoidRenderer;

	private GalaxyPlanet galaxyPlanet;

	#region Helpers
	public void StartAlignment(float duration)
	{
	}

	public void StopAlignment(float duration)
	{
	}

	public void OnMoonFocused(bool focused)
	{
	}

	public float OrbitDistance
	{
		get
		{
			return this.orbitDistance;
		}
	}

	public float ManagementViewOrbitDistance
	{
		get
		{
			return this.managementViewOrbitDistance;
		}
	}

	public float ManagementViewOrbitAngle
	{
		get
		{
			return this.managementViewOrbitAngle;
		}
	}
	#endregion

	#region Unity API

	public void Start()
	{
		// A moon with no GalaxyPlanet above it is not registered; OnDestroy undoes the
		// registration.
		this.galaxyPlanet = base.transform.GetComponentInParent<GalaxyPlanet>();
		if (this.galaxyPlanet != null)
		{
			this.galaxyPlanet.AddMoon(this);
		}

		// This local shadows the field: it is the source of the colour and lighting copied below,
		// while the field later receives the child renderer.
		PlanetoidRenderer planetoidRenderer = base.transform.GetComponentInParent<PlanetoidRenderer>();
		if (planetoidRenderer == null)
		{
			Diagnostics.LogWarning("Wrong usage of GalaxyMoon without a [{0}] in their parent.", typeof(PlanetoidRenderer));
		}

		// Random tilt of up to 30° either way on x and z and any heading on y, so each moon gets
		// its own orbit plane.
		this.transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(-30f, 30f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-30f, 30f));

		// Get circle renderer.
		this.circleRenderer = GetComponentInChildren<CircleRenderer>();
		if (this.circleRenderer != null)
		{
			if (planetoidRenderer != null)
			{
				this.circleRenderer.Color = planetoidRenderer.EncodedInfoColor;
			}

			// Drawn around Vector3.zero with OrbitDistance, the same value used below to place the
			// moon, so the moon sits on the circle.
			this.circleRenderer.Draw(Vector3.zero, this.OrbitDistance);
			this.circleRenderer.Hidden = false;
		}

		// Get planetoid renderer.
		this.planetoidRenderer = GetComponentInChildren<PlanetoidRenderer>();
		if (this.planetoidRenderer != null)
		{
			// Moves the child renderer out along local x onto the orbit, then gives it its own
			// tilt of up to 15° either way.
			this.planetoidRenderer.transform.localPosition = new Vector3(this.OrbitDistance, 0.0f, 0.0f);
			this.planetoidRenderer.transform.localRotation = Quaternion.Euler(UnityEngine.Random.Range(-15f, 15f), 0, UnityEngine.Random.Range(-15f, 15f));

			if (planetoidRenderer != null)
			{
				this.planetoidRenderer.SunPosition = planetoidRenderer.SunPosition;
				this.planetoidRenderer.SunColor = planetoidRenderer.SunColor;
				this.planetoidRenderer.SunIntensity = planetoidRenderer.SunIntensity;
				this.planetoidRenderer.EncodedInfoColor = planetoidRenderer.EncodedInfoColor;


				// The renderer is shown only when a parent PlanetoidRenderer has supplied its
				// lighting.
				this.planetoidRenderer.Hidden = false;
			}
		}
	}
	public void OnDestroy()
	{
		this.circleRenderer = null;
		this.planetoidRenderer = null;

		if (this.galaxyPlanet != null)
		{
			this.galaxyPlanet.RemoveMoon(this);
			this.galaxyPlanet = null;
		}
	}
	#endregion
}
