/*
 * Shows a close-up of one planet in the galaxy view. Activation decodes the target planet and
 * tells it when focus starts or ends. Focus toggles the camera controller, cursor and camera
 * binding. Transitions raise the planet's render quality on entry and drop it on exit. A move from
 * one planet straight to another within this level is handled through the remembered previous
 * planet: its quality is lowered while the star system flag stays set.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;

public class GalaxyViewLevel_PlanetOverview : GalaxyViewLevel, IPlanetGalaxyViewLevel
{
	public override ICameraController CameraController
	{
		get
		{
			return this.cameraController;
		}
	}

	public AbstractGalaxyPlanet Planet { get; private set; }

	public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
	{
		position = this.Planet.PlanetOverviewCameraAnchor.position;
		rotation = this.Planet.PlanetOverviewCameraAnchor.rotation;
		fieldOfView = this.VerticalFieldOfView;
	}

	public override IEnumerator ActivateAsync(bool active, params object[] parameters)
	{
		yield return base.ActivateAsync(active, parameters);
		if (active)
		{
			if (parameters[0] is object[])
			{
				parameters = ((object[])parameters[0]);
			}
			this.DecodeParameters(parameters);
		}
		// Runs on both activation and deactivation, so the planet also receives
		// OnPlanetFocused(false). Planet is not cleared on exit.
		if (this.Planet != null)
		{
			this.Planet.OnPlanetFocused(active);
		}
		yield break;
	}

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
				this.cameraController.BindPlanet(this.Planet);
			}
			else
			{
				this.cameraController.BindPlanet(null);
			}
		}
	}

	public override void BeginTransition(GalaxyViewLevel from, GalaxyViewLevel to, float transitionDuration)
	{
		base.BeginTransition(from, to, transitionDuration);
		if (to == this)
		{
			this.Planet.SetInternalQualityLevel(HighQualityElementLevel.Level1);
			this.Planet.GalaxyStarSystem.InPlanetViewOrInTransition = true;
		}
	}

	public override void EndTransition(GalaxyViewLevel from, GalaxyViewLevel to)
	{
		base.EndTransition(from, to);
		if (from == this)
		{
			// From and to both being this level means a planet-to-planet move, so only the
			// previous planet returns to no high quality.
			if (to == this)
			{
				this.previousPlanet.SetInternalQualityLevel(HighQualityElementLevel.None);
			}
			else
			{
				this.Planet.SetInternalQualityLevel(HighQualityElementLevel.None);
				this.Planet.GalaxyStarSystem.InPlanetViewOrInTransition = false;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.cameraController = base.GetComponent<PlanetOverviewCameraController>();
	}

	private void DecodeParameters(object[] parameters)
	{
		if (parameters[0] is AbstractGalaxyPlanet)
		{
			AbstractGalaxyPlanet abstractGalaxyPlanet = parameters[0] as AbstractGalaxyPlanet;
			// previousPlanet changes only when a different planet arrives, so reactivating the
			// same planet keeps the older value.
			if (this.Planet != abstractGalaxyPlanet)
			{
				this.previousPlanet = this.Planet;
			}
			this.Planet = abstractGalaxyPlanet;
		}
	}

	private PlanetOverviewCameraController cameraController;

	private AbstractGalaxyPlanet previousPlanet;
}
