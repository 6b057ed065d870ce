/*
 * Runs the star-system management level of the galaxy view. Activation decodes the target system
 * and an optional source system and sets the galaxy view's focused entity. Focus swaps the cursor
 * and binds the camera controller to the system. Transitions keep the system's
 * InManagementViewOrInTransition flag set while this level is shown or being entered.
 * previousStarSystem lets a switch from this level to itself clear the flag on the system being
 * left.
 */
#define ENABLE_DIAGNOSTICS

using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

public class GalaxyViewLevel_SystemManagement : GalaxyViewLevel, IStarSystemGalaxyViewLevel
{
	/// <summary>
	/// Zero means the camera uses VerticalFieldOfView; any other value is turned into a vertical
	/// value from the camera aspect.
	/// </summary>
	public float HorizontalFieldOfView;

	private SystemManagementCameraController cameraController;
	
	/// <summary>
	/// Updated only when a new activation names a different system, for EndTransition's
	/// self-to-self case.
	/// </summary>
	private GalaxyStarSystem previousStarSystem;

	public override ICameraController CameraController
	{
		get
		{
			return this.cameraController;
		}
	}

	public GalaxyStarSystem StarSystem
	{
		get;
		private set;
	}

	/// <summary>
	/// Taken from the optional second parameter. It keeps its old value when a later activation
	/// omits it.
	/// </summary>
	public GalaxyStarSystem SourceStarSystem
	{
		get;
		private set;
	}

	/// <summary>
	/// Parameters are decoded before the galaxy view focus is set, so the focused entity is the
	/// newly decoded system. Deactivation clears the focus.
	/// </summary>
	public override IEnumerator ActivateAsync(bool active, params object[] parameters)
	{
		yield return base.ActivateAsync(active, parameters);
		if (active)
		{
			this.DecodeParameters(parameters);
		}
		if (this.galaxyView != null)
		{
			if (active)
			{
				this.galaxyView.SetFocusedGalaxyEntity(this.StarSystem);
			}
			else
			{
				this.galaxyView.SetFocusedGalaxyEntity(null);
			}
		}
	}

	/// <summary>
	/// The cursor change and the camera binding follow focus; losing focus resets the cursor and
	/// unbinds the camera.
	/// </summary>
	public override void Focus(bool focused)
	{
		base.Focus(focused);
		if (this.cameraController != null)
		{
			this.cameraController.enabled = focused;
		}
		ICursorService cursorService = Services.GetService<ICursorService>();
		if (cursorService != null)
		{
			if (focused)
			{
				cursorService.ChangeCursor(typeof(StarSystemCursor), new object[0]);
			}
			else
			{
				cursorService.ResetCursorToNull();
			}
		}
		if (this.cameraController != null)
		{
			if (focused)
			{
				this.cameraController.BindStarSystem(this.StarSystem);
			}
			else
			{
				this.cameraController.BindStarSystem(null);
			}
		}
	}

	/// <summary>
	/// StarSystem must be set before entering, because its flag is raised without a null check.
	/// </summary>
	public override void BeginTransition(GalaxyViewLevel from, GalaxyViewLevel to, float transitionDuration)
	{
		base.BeginTransition(from, to, transitionDuration);
		if (to == this)
		{
			this.StarSystem.InManagementViewOrInTransition = true;
		}
	}

    /// <summary>
    /// A transition from this level to itself means another system was chosen: the old system's
    /// flag is cleared and the new one stays set. Otherwise the flag on the current system is
    /// cleared.
    /// </summary>
    public override void EndTransition(GalaxyViewLevel from, GalaxyViewLevel to)
    {
        base.EndTransition(from, to);
        if (from == this)
		{
			if (to == this && this.previousStarSystem != null)
			{
				this.previousStarSystem.InManagementViewOrInTransition = false;
			}
			else
			{
				this.StarSystem.InManagementViewOrInTransition = false;
			}
		}
    }

	/// <summary>
	/// Only for an active MajorEmpire does a colonized system record have to exist at the node's
	/// position for Gui.PlayerEmpire and not be Lost. In every other case, including a non-system
	/// parameter, it returns true.
	/// </summary>
	public override bool CanBeActivated(params object[] parameters)
	{
		if (parameters[0] is GalaxyStarSystem)
		{
			GalaxyStarSystem galaxyStarSystem = parameters[0] as GalaxyStarSystem;
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire != null && playerControllerRepositoryService.ActivePlayerController.Empire is MajorEmpire)
			{
				IColonizedStarSystemRepositoryService starSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
				Gui.Assert(!(starSystemRepositoryService == null));
				ColonizedStarSystem value = starSystemRepositoryService.GetValue(Gui.PlayerEmpire, galaxyStarSystem.Node.NodePosition);
				return value != null && value.State != StarSystemState.Lost;
			}
		}
		return true;
	}

	/// <summary>
	/// The position and rotation come from the system's management anchor. A horizontal value of 90
	/// on a 16:9 camera (aspect about 1.78) gives 90 / 1.78 ≈ 50.6.
	/// </summary>
	public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
	{
		position = this.StarSystem.SystemManagementCameraAnchor.position;
		rotation = this.StarSystem.SystemManagementCameraAnchor.rotation;
		if (this.HorizontalFieldOfView != 0f)
		{
			float aspect = cameraReference.aspect;
			fieldOfView = this.HorizontalFieldOfView / aspect;
		}
		else
		{
			fieldOfView = this.VerticalFieldOfView;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.cameraController = base.GetComponent<SystemManagementCameraController>();
	}

	/// <summary>
	/// Activating the same system again leaves previousStarSystem unchanged.
	/// </summary>
	private void DecodeParameters(object[] parameters)
	{
		if (parameters.Length >= 1 && parameters[0] is GalaxyStarSystem)
		{
			GalaxyStarSystem galaxyStarSystem = parameters[0] as GalaxyStarSystem;
			if (galaxyStarSystem != this.StarSystem)
			{
				this.previousStarSystem = this.StarSystem;
			}
			this.StarSystem = galaxyStarSystem;
		}
		if (parameters.Length >= 2 && parameters[1] is GalaxyStarSystem)
		{
			this.SourceStarSystem = (parameters[1] as GalaxyStarSystem);
		}
	}
}
