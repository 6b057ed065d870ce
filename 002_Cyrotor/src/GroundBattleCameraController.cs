/*
 * Camera controller for the ground battle view level. It stores the bound camera and star system
 * but moves nothing itself. Input is passed to whichever GalaxyViewLevel_GroundBattle was handed
 * in through SetGalaxyViewLevel_GroundBattle, and until one is set every action is reported as
 * unhandled.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.View;
using UnityEngine;

public class GroundBattleCameraController : Cyrotor.Unity.Framework.Behaviour, ICameraController, IInputHandler
{
	private GalaxyViewLevel_GroundBattle galaxyViewLevelGroundBattle;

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

	public void SetGalaxyViewLevel_GroundBattle(GalaxyViewLevel_GroundBattle viewLevel)
	{
		this.galaxyViewLevelGroundBattle = viewLevel;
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

	/// <summary>
	/// Returns false while no view level is set, even though CanHandleInput always accepts input.
	/// </summary>
	public bool HandleInput(StaticString inputAction)
	{
		if (this.galaxyViewLevelGroundBattle != null)
		{
			return this.galaxyViewLevelGroundBattle.HandleInput(inputAction);
		}
		return false;
	}

	protected override void Awake()
	{
	}

	private void Update()
	{
	}
}
