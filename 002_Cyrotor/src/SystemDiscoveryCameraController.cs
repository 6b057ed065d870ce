/*
 * Camera controller for the system discovery and planet destruction view levels. It stores the
 * bound camera and star system and passes input to whichever of the two view levels was set.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.View;
using UnityEngine;

public class SystemDiscoveryCameraController : Cyrotor.Unity.Framework.Behaviour, ICameraController, IInputHandler
{
	private GalaxyViewLevel_SystemDiscovery systemDiscovery;

	private GalaxyViewLevel_PlanetDestruction systemEvent;

	public Camera Camera
	{
		get;
		set;
	}

	public float FarClipPlane
	{
		get;
		set;
	}

	public float FieldOfView
	{
		get;
		set;
	}

	public float NearClipPlane
	{
		get;
		set;
	}

	public GalaxyStarSystem StarSystem
	{
		get;
		private set;
	}

	public void SetGalaxyViewLevel_SystemDiscovery(GalaxyViewLevel_SystemDiscovery systemDiscovery)
	{
		this.systemDiscovery = systemDiscovery;
	}

	public void SetGalaxyViewLevel_SystemEvent(GalaxyViewLevel_PlanetDestruction systemEvent)
	{
		this.systemEvent = systemEvent;
	}

	public void BindStarSystem(GalaxyStarSystem starSystem)
	{
		this.StarSystem = starSystem;
	}

	public void OnAspectRatioChange(float aspectRatio)
	{
	}

	public void OnBindCamera(Camera camera)
	{
		this.Camera = camera;
	}

	public void OnUnbindCamera()
	{
		this.Camera = null;
	}

	public void OnUpdateCamera()
	{
	}

	public bool CanHandleInput()
	{
		return true;
	}

	public bool HandleInput(StaticString inputAction)
	{
		// A set discovery level takes precedence: its result is returned as it is, even when
		// false, and the planet destruction level is then not asked.
		if (this.systemDiscovery != null)
		{
			return this.systemDiscovery.HandleInput(inputAction);
		}
		// With neither level set, input is reported as unhandled.
		return this.systemEvent != null && this.systemEvent.HandleInput(inputAction);
	}

	/// <summary>
	/// Empty override, so the base Awake is not run.
	/// </summary>
	protected override void Awake()
	{
	}

	private void Update()
	{
	}
}
