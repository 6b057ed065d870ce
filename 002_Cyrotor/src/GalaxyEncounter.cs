/*
 * Plays back one space battle on the client: it turns an Encounter's phase reports into timed
 * events on the visual entities of an arena, moves the cameras and drives the battle screens.
 * Ignite subscribes to the Encounter, and when the Encounter enters its Loading state, LoadAsync
 * builds the arena, groups, pools and Director, then waits for the player to confirm. Each Update
 * advances a scaled CurrentTime through the GalaxyEncounterState machine. It then feeds due report
 * instructions through static per-type handlers, which find their entities in the GUID registry,
 * and updates every registered entity. LateUpdate places the cameras and blends the overview.
 * TerminateBattle and Release tear everything down through Unload.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Video;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// Is itself the GUID-keyed registry of every visual battle entity passed to Register, such as
/// ships, groups and salvos. While it is Running it also takes the encounter speed and pause input
/// actions.
/// </summary>
public class GalaxyEncounter : GalaxyEntity, IGalaxyEncounterEntityRepository, Cyrotor.Unity.Input.IInputHandler
{
	#region BattleScreenStateRequest
	/// <summary>
	/// A battle screen display mode scheduled for an absolute encounter time. Requests sort by
	/// Time, and equal times sort by the mode's enum order, so two modes due on the same frame are
	/// applied in that order.
	/// </summary>
	public struct BattleScreenStateRequest : IComparable<BattleScreenStateRequest>
	{ 
		public BattleScreen.BattleDisplayMode State;
		/// <summary>
		/// Absolute value on the CurrentTime clock, not a delay; RequestBattleScreenStateIn adds
		/// the delay before storing it.
		/// </summary>
		public double Time;

		public BattleScreenStateRequest(BattleScreen.BattleDisplayMode state, double time)
		{
			this.State = state;
			this.Time = time;
		}

		public int CompareTo(BattleScreenStateRequest other)
		{
			int compareTime = this.Time.CompareTo(other.Time);
			if (compareTime == 0)
			{
				return this.State.CompareTo(other.State);
			}
			return compareTime;
		}
	}
	#endregion

	#region BattleScreen states
	/// <summary>
	/// Kept sorted ascending by BattleScreenStateRequest.CompareTo so UpdateBattleScreenState can
	/// stop at the first request that is not yet due.
	/// </summary>
	private List<BattleScreenStateRequest> pendingBattleScreenStates = new List<BattleScreenStateRequest>();
	/// <summary>
	/// Non-null only between ShowBattleScreen and HideBattleScreen. UpdateBattleScreenState does
	/// nothing while it is null, so requests made before the battle starts wait in the list.
	/// </summary>
	private BattleScreen battleScreen;
	#endregion

	#region BattleDisplayMode machine
	private void ShowBattleScreen()
	{
		// If no window is returned, the screen stays hidden and scheduled modes are never applied.
		this.battleScreen = Gui.GuiService.GetWindow<BattleScreen>(true);
		if (this.battleScreen != null)
		{
			Gui.GuiService.ShowWindow(this.battleScreen, false);
		}
	}

	private void HideBattleScreen()
	{
		if (this.battleScreen != null)
		{
			Gui.GuiService.HideWindow(this.battleScreen, false);
			// Detaches the screen from this encounter; Update attaches it again when the player
			// confirms the loading screen.
			this.battleScreen.GalaxyEncounter = null;
			this.battleScreen = null;
			// Pending modes are dropped only when a screen was shown; without one the list is left
			// as is.
			this.pendingBattleScreenStates.Clear();
		}
	}

	/// <summary>
	/// Schedules a mode duration seconds after the current encounter time. Example: at CurrentTime
	/// 12.0 with duration 5.0 the request is due at 17.0. The list is re-sorted on each add, so it
	/// stays ordered even when a later call schedules an earlier time.
	/// </summary>
	private void RequestBattleScreenStateIn(BattleScreen.BattleDisplayMode state, double duration)
	{
		this.pendingBattleScreenStates.Add(new BattleScreenStateRequest(state, (this.CurrentTime + duration)));
		this.pendingBattleScreenStates.Sort();
	}

	private void UpdateBattleScreenState()
	{
		if (this.battleScreen == null)
		{
			return;
		}
		if (this.pendingBattleScreenStates.Count == 0)
		{
			return;
		}
		// RemoveAt(i--) steps the index back so the loop reads the element that slid into slot i.
		// Because the list is sorted, due requests are consumed from the front. Example: requests
		// at 13, 17 and 18 with CurrentTime 17.2 apply the first two and leave 18.
		for (int i = 0; i < this.pendingBattleScreenStates.Count; i++)
		{
			if (this.pendingBattleScreenStates[i].Time > this.CurrentTime)
			{
				break;
			}
			this.battleScreen.SwitchBattleDisplayMode(this.pendingBattleScreenStates[i].State);
			this.pendingBattleScreenStates.RemoveAt(i--);
		}
	}
	#endregion
	#region CameraController
	/// <summary>
	/// Starts in Realization, the mode driven by the Director. LoadAsync also resets it here
	/// directly, bypassing the setter, so no controller is toggled.
	/// </summary>
	private GalaxyEncounter.CameraMode cameraModeCurrent = GalaxyEncounter.CameraMode.Realization;

	public event EventHandler OverviewToggled;

	public event EventHandler CameraModeChanged;

	/// <summary>
	/// Both controller accessors return null until LoadAsync has created the arena, and again after
	/// Unload.
	/// </summary>
	public EncounterFreeCameraController CameraFPSController
	{
		get
		{
			if (this.GalaxyEncounterArena != null)
			{
				return this.GalaxyEncounterArena.CameraFPSController;
			}
			return null;
		}
	}

	public EncounterCameraOverviewController CameraOverviewController
	{
		get
		{
			if (this.GalaxyEncounterArena != null)
			{
				return this.GalaxyEncounterArena.CameraOverviewController;
			}
			return null;
		}
	}

	public GalaxyEncounter.CameraMode CameraModeCurrent
	{
		get
		{
			return this.cameraModeCurrent;
		}
		// Deactivates the old mode's controller, stores the new mode, activates the new mode's
		// controller, then raises CameraModeChanged. Realization has no controller here, so
		// entering or leaving it toggles only the other side. Setting the current mode again does
		// nothing and raises no event.
		set
		{
			if (this.cameraModeCurrent != value)
			{
				switch (this.cameraModeCurrent)
				{
				case GalaxyEncounter.CameraMode.Free:
					if (this.CameraFPSController != null)
					{
						this.CameraFPSController.Activate(false);
					}
					break;
				case GalaxyEncounter.CameraMode.Overview:
					if (this.CameraOverviewController != null)
					{
						this.CameraOverviewController.Activate(false);
					}
					break;
				}
				this.cameraModeCurrent = value;
				switch (this.cameraModeCurrent)
				{
				case GalaxyEncounter.CameraMode.Free:
					if (this.CameraFPSController != null)
					{
						this.CameraFPSController.Activate(true);
					}
					break;
				case GalaxyEncounter.CameraMode.Overview:
					if (this.CameraOverviewController != null)
					{
						this.CameraOverviewController.Activate(true);
					}
					break;
				}
				if (this.CameraModeChanged != null)
				{
					this.CameraModeChanged(this, new EventArgs());
				}
			}
		}
	}
	#endregion
	#region Overview
	/// <summary>
	/// Set by UpdateOverview from the camera height, not by the camera mode; Overview camera mode
	/// and IsInOverview are separate things.
	/// </summary>
	public bool IsInOverview { get; protected set; }
	#endregion
	#region Director
	/// <summary>
	/// Created by BuildDirector during LoadAsync and disposed by ReleaseDirector in Unload.
	/// Register and Unregister forward entities to it only while it exists, so entities registered
	/// before BuildDirector are not made targets.
	/// </summary>
	public Director_Encounter Director { get; private set; }

	public void BuildDirector()
	{
		this.Director = new Director_Encounter(this);
	}

	/// <summary>
	/// Builds the Director if needed, then hands it every CameraShotDefinition in the database.
	/// When the database is absent, the Director receives null.
	/// </summary>
	public void PopulateDirectorShots()
	{
		if (this.Director == null)
		{
			this.BuildDirector();
		}
		CameraShotDefinition[] allShotDefinitions = null;
		IDatabase<CameraShotDefinition> shotDefinitionsDatabase = Databases.GetDatabase<CameraShotDefinition>(false);
		if (shotDefinitionsDatabase != null)
		{
			allShotDefinitions = shotDefinitionsDatabase.GetValues();
		}
		this.Director.PopulateShotDefinitions(allShotDefinitions);
	}

	public void ReleaseDirector()
	{
		if (this.Director != null)
		{
			this.Director.Dispose();
			this.Director = null;
		}
	}
	#endregion
	#region Manage overviewAnimation
	/// <summary>
	/// Camera height above which the overview switches on, unless the overview camera's own target
	/// height minus the margin is lower; see UpdateOverview.
	/// </summary>
	[SerializeField]
	private float inOverviewMinY = 500f;

	/// <summary>
	/// Used twice: it lowers the overview camera's target height when the threshold is derived, and
	/// it widens the gap between the heights that switch the overview on and off.
	/// </summary>
	[SerializeField]
	private float overviewSwitchMargin = 10f;

	/// <summary>
	/// A negative value means the threshold has not been computed yet. Ignite resets it, so the
	/// threshold is derived on the first LateUpdate of each run.
	/// </summary>
	private float calculatedOverviewMinY = -1f;

	/// <summary>
	/// Records whether scan view was already on when the overview began, so leaving the overview
	/// turns scan view off only if this class turned it on.
	/// </summary>
	private bool wasInScanviewBeforeOverview = false;

	private bool overviewTransition = false;

	private float overviewTransitionTimeStart;

	private float overviewTransitionTimeTarget;

	/// <summary>
	/// Current overview blend in [0,1], pushed to the overview shader global on each LateUpdate.
	/// The two Time fields above hold the start and target values of the current blend, not times.
	/// </summary>
	private float overviewTransitionProportion;

	/// <summary>
	/// Begins a blend from wherever the proportion is now, so reversing partway continues smoothly.
	/// Example: toggling off at 0.6 gives a start of 0.6 and a target of 0.
	/// </summary>
	private void StartOverviewTransition(bool on)
	{
		this.overviewTransition = true;
		this.overviewTransitionTimeStart = this.overviewTransitionProportion;
		this.overviewTransitionTimeTarget = (on ? 1f : 0f);
	}

	private void UpdateOverview(CameraParameters cameraParameters)
	{
		bool previouslyInOverview = this.IsInOverview;
		// The threshold is derived once, from the aspect of the first arena camera or 16:9 when
		// there is none. Example: inOverviewMinY 500, margin 10 and an overview target height of
		// 480 give min(470, 500) = 470. A negative result counts as not computed and is derived
		// again next frame.
		if (this.calculatedOverviewMinY < 0f)
		{
			float aspect = 1.77777779f;
			if (this.GalaxyEncounterArena != null && this.GalaxyEncounterArena.ArenaCameras != null && this.GalaxyEncounterArena.ArenaCameras.Length > 0)
			{
				aspect = this.GalaxyEncounterArena.ArenaCameras[0].aspect;
			}
			Vector3 targetPosition;
			Vector3 targetLookAt;
			this.CameraOverviewController.GetTargetCameraPosition(aspect, out targetPosition, out targetLookAt);
			float cameraOverviewMinY = targetPosition.y - this.overviewSwitchMargin;
			float encounterMinY = this.inOverviewMinY;
			this.calculatedOverviewMinY = Math.Min(cameraOverviewMinY, encounterMinY);
		}
		// Hysteresis: with a threshold of 470 and a margin of 10, the overview turns on above 470
		// and off only below 460, so a camera hovering near one height does not flicker. Being in
		// Realization camera mode also ends the overview.
		if (this.IsInOverview)
		{
			if (cameraParameters.Position.y < this.calculatedOverviewMinY - this.overviewSwitchMargin || this.CameraModeCurrent == GalaxyEncounter.CameraMode.Realization)
			{
				this.IsInOverview = false;
			}
		}
		else if (cameraParameters.Position.y > this.calculatedOverviewMinY)
		{
			this.IsInOverview = true;
		}
		// Runs only on the frame the overview flips. On entry it forces scan view on if it was
		// off; on exit it restores scan view. In both cases it starts the blend and raises
		// OverviewToggled.
		if (this.IsInOverview != previouslyInOverview)
		{
			IViewService viewService = Services.GetService<IViewService>();
			if (viewService != null)
			{
				if (this.IsInOverview)
				{
					this.wasInScanviewBeforeOverview = viewService.InScanViewMode;
					if (!this.wasInScanviewBeforeOverview)
					{
						viewService.ForceScanViewStatus(true);
					}
				}
				else if (previouslyInOverview && !this.wasInScanviewBeforeOverview)
				{
					viewService.ForceScanViewStatus(false);
				}
			}
			this.StartOverviewTransition(this.IsInOverview);
			if (this.OverviewToggled != null)
			{
				this.OverviewToggled(this, new EventArgs());
			}
		}
		if (this.overviewTransition)
		{
			// Moves the proportion toward the target at a rate that covers the start-to-target
			// distance in OverviewTransitionDuration seconds of frame time not scaled by encounter
			// speed. Example: start 0, target 1, duration 0.5 and 0.1 s frames add 0.2 per frame,
			// ending after five frames. The overshoot check then clamps to [0,1], and a blend
			// whose start equals its target ends on its first step.
			this.overviewTransitionProportion += (this.overviewTransitionTimeTarget - this.overviewTransitionTimeStart) / this.OverviewTransitionDuration * Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
			if (Mathf.Abs(this.overviewTransitionProportion - this.overviewTransitionTimeStart) >= Mathf.Abs(this.overviewTransitionTimeTarget - this.overviewTransitionTimeStart))
			{
				this.overviewTransitionProportion = Mathf.Clamp01(this.overviewTransitionProportion);
				this.overviewTransition = false;
			}
		}
		// In Overview camera mode, once the overview camera has finished its move (or there is
		// none), a focus request from the free camera switches to Free mode.
		if (this.CameraModeCurrent == GalaxyEncounter.CameraMode.Overview)
		{
			if (this.CameraOverviewController == null || this.CameraOverviewController.MoveFinished)
			{
				if (this.CameraFPSController != null && this.CameraFPSController.IsAskingForFocus())
				{
					this.CameraModeCurrent = GalaxyEncounter.CameraMode.Free;
				}
			}
		}
		// Written on every LateUpdate while the battle is Running or Skipping, even when no blend
		// is active.
		Cyrotor.Unity.Graphics.HxGlobalShaderState.SetGlobalFloat(GalaxyEncounter.overviewShaderPropertyId, this.overviewTransitionProportion);
	}

	private static readonly string OverviewShaderProperty = "_OverviewAnimation";

	/// <summary>
	/// Shader property id resolved on the first Ignite and kept for the rest of the process; -1
	/// means not resolved yet.
	/// </summary>
	private static int overviewShaderPropertyId = -1;
	#endregion
	#region Manage content
	/// <summary>
	/// Master registry keyed by the entity GUID as ulong; every report handler looks entities up in
	/// this key space. Register keeps the first entity under a known GUID here, but still adds a
	/// later one to the category lists.
	/// </summary>
	private Dictionary<ulong, IGalaxyEncounterEntity> entitiesByGUID = new Dictionary<ulong, IGalaxyEncounterEntity>();

	/// <summary>
	/// Category lists filled by Register from the interfaces each entity implements; one entity can
	/// sit in several lists.
	/// </summary>
	private List<GalaxyEncounterShip> ships = new List<GalaxyEncounterShip>();

	private List<IAnimatorsHandler> animatorHandlers = new List<IAnimatorsHandler>();

	private List<IGuiBattleCardHolder> guiBattleCardHolders = new List<IGuiBattleCardHolder>();

	/// <summary>
	/// Subset of guiBattleCardHolders whose CanOccludeOtherGuiBattleCards was true when they were
	/// registered.
	/// </summary>
	private List<IGuiBattleCardHolder> guiBattleCardVisibilityObstacles = new List<IGuiBattleCardHolder>();

	private List<IMotionControllerHolder> motionControllerHandlers = new List<IMotionControllerHolder>();

	private List<IGalaxyEncounterObstacle> obstacles = new List<IGalaxyEncounterObstacle>();

	/// <summary>
	/// Live view over the registry values that reflects later Register and Unregister calls. The
	/// registry must not change while a caller enumerates this view, because Dictionary enumeration
	/// then throws.
	/// </summary>
	public IEnumerable<IGalaxyEncounterEntity> Entities
	{
		get
		{
			return this.entitiesByGUID.Values;
		}
	}

	/// <summary>
	/// These properties return the live lists, not copies, so a caller that changes them changes
	/// this encounter's state.
	/// </summary>
	public List<IGuiBattleCardHolder> GuiBattleCardHolders
	{
		get
		{
			return this.guiBattleCardHolders;
		}
	}

	public List<IGuiBattleCardHolder> GuiBattleCardVisibilityObstacles
	{
		get
		{
			return this.guiBattleCardVisibilityObstacles;
		}
	}

	public List<IGalaxyEncounterObstacle> Obstacles
	{
		get
		{
			return this.obstacles;
		}
	}

	/// <summary>
	/// Ignores null. Each category is reached through an as-cast, so an entity joins every list
	/// whose interface it implements, and the Director receives it as a target when a Director
	/// exists.
	/// </summary>
	public void Register(IGalaxyEncounterEntity instance)
	{
		if (instance == null)
		{
			return;
		}
		if (!this.entitiesByGUID.ContainsKey((ulong)instance.EncounterEntityGUID))
		{
			this.entitiesByGUID.Add((ulong)instance.EncounterEntityGUID, instance);
		}
		this.RegisterShip(instance as GalaxyEncounterShip);
		this.RegisterAnimatorHandler(instance as IAnimatorsHandler);
		this.RegisterMotionControllerHandler(instance as IMotionControllerHolder);
		this.RegisterGuiBattleCardHolder(instance as IGuiBattleCardHolder);
		this.RegisterObstacle(instance);
		if (this.Director != null)
		{
			this.Director.RegisterTarget(instance);
		}
	}

	/// <summary>
	/// Mirror of Register. Removing an entity that was never registered is harmless, because each
	/// removal tolerates a missing item.
	/// </summary>
	public void Unregister(IGalaxyEncounterEntity instance)
	{
		if (instance == null)
		{
			return;
		}
		this.entitiesByGUID.Remove((ulong)instance.EncounterEntityGUID);
		this.UnregisterShip(instance as GalaxyEncounterShip);
		this.UnregisterAnimatorHandler(instance as IAnimatorsHandler);
		this.UnregisterMotionControllerHandler(instance as IMotionControllerHolder);
		this.UnregisterGuiBattleCardHolder(instance as IGuiBattleCardHolder);
		this.UnregisterObstacle(instance);
		if (this.Director != null)
		{
			this.Director.UnregisterTarget(instance);
		}
	}

	/// <summary>
	/// Lookup used by all report handlers; the GUID is converted to the same ulong key that
	/// Register used.
	/// </summary>
	public bool TryGetValue(GameEntityGUID guid, out IGalaxyEncounterEntity encounterEntity)
	{
		return this.entitiesByGUID.TryGetValue((ulong)guid, out encounterEntity);
	}

	public IEnumerable<IGalaxyEncounterEntity> GetValues()
	{
		return this.entitiesByGUID.Values;
	}

	private void RegisterShip(GalaxyEncounterShip ship)
	{
		if (ship == null)
		{
			return;
		}
		// A ship's destruction and simulation property changes are re-raised as this encounter's
		// ShipDestruction and ShipSimulationPropertyChanged events. UnregisterShip removes both
		// handlers.
		ship.DestructionComplete += this.GalaxyEncounterShip_DestructionComplete;
		ship.SimulationPropertyChanged += this.GalaxyEncounterShip_SimulationPropertyChanged;
		this.ships.Add(ship);
	}

	private void UnregisterShip(GalaxyEncounterShip ship)
	{
		if (ship == null)
		{
			return;
		}
		ship.DestructionComplete -= this.GalaxyEncounterShip_DestructionComplete;
		ship.SimulationPropertyChanged -= this.GalaxyEncounterShip_SimulationPropertyChanged;
		this.ships.Remove(ship);
	}

	private void RegisterAnimatorHandler(IAnimatorsHandler animatorHandler)
	{
		if (animatorHandler == null)
		{
			return;
		}
		if (!this.animatorHandlers.Contains(animatorHandler))
		{
			this.animatorHandlers.Add(animatorHandler);
		}
	}

	private void UnregisterAnimatorHandler(IAnimatorsHandler animatorHandler)
	{
		if (animatorHandler == null)
		{
			return;
		}
		this.animatorHandlers.Remove(animatorHandler);
	}

	private void RegisterMotionControllerHandler(IMotionControllerHolder motionControllerHandler)
	{
		if (motionControllerHandler == null)
		{
			return;
		}
		if (!this.motionControllerHandlers.Contains(motionControllerHandler))
		{
			this.motionControllerHandlers.Add(motionControllerHandler);
		}
	}

	private void UnregisterMotionControllerHandler(IMotionControllerHolder motionControllerHandler)
	{
		if (motionControllerHandler == null)
		{
			return;
		}
		this.motionControllerHandlers.Remove(motionControllerHandler);
	}
	
	private void RegisterGuiBattleCardHolder(IGuiBattleCardHolder guiBattleCardHolder)
	{
		if (guiBattleCardHolder == null)
		{
			return;
		}
		if (!this.guiBattleCardHolders.Contains(guiBattleCardHolder))
		{
			this.guiBattleCardHolders.Add(guiBattleCardHolder);
		}
		// Only holders flagged as able to occlude other cards become visibility obstacles.
		if (guiBattleCardHolder.CanOccludeOtherGuiBattleCards && !this.guiBattleCardVisibilityObstacles.Contains(guiBattleCardHolder))
		{
			this.guiBattleCardVisibilityObstacles.Add(guiBattleCardHolder);
		}
	}

	private void UnregisterGuiBattleCardHolder(IGuiBattleCardHolder guiBattleCardHolder)
	{
		if (guiBattleCardHolder == null)
		{
			return;
		}
		this.guiBattleCardHolders.Remove(guiBattleCardHolder);
		// Whether the holder leaves the obstacle list depends on the flag's current value, not its
		// value at registration.
		if (guiBattleCardHolder.CanOccludeOtherGuiBattleCards)
		{
			this.guiBattleCardVisibilityObstacles.Remove(guiBattleCardHolder);
		}
	}

	/// <summary>
	/// An entity may be an obstacle itself, provide a set of obstacles, or both; each obstacle is
	/// added once.
	/// </summary>
	private void RegisterObstacle(IGalaxyEncounterEntity entity)
	{
		IGalaxyEncounterObstacle obstacle = entity as IGalaxyEncounterObstacle;
		IGalaxyEncounterObstacleProvider obstacleProvider = entity as IGalaxyEncounterObstacleProvider;
		if (obstacle != null && !this.obstacles.Contains(obstacle))
		{
			this.obstacles.Add(obstacle);
		}
		if (obstacleProvider != null)
		{
			foreach (IGalaxyEncounterObstacle newObstacle in obstacleProvider.Obstacles)
			{
				if (!this.obstacles.Contains(newObstacle))
				{
					this.obstacles.Add(newObstacle);
				}
			}
		}
	}

	/// <summary>
	/// Removes the entity and each obstacle that its provider currently reports.
	/// </summary>
	private void UnregisterObstacle(IGalaxyEncounterEntity entity)
	{
		IGalaxyEncounterObstacle obstacle = entity as IGalaxyEncounterObstacle;
		IGalaxyEncounterObstacleProvider obstacleProvider = entity as IGalaxyEncounterObstacleProvider;
		if (obstacle != null)
		{
			this.obstacles.Remove(obstacle);
		}
		if (obstacleProvider != null)
		{
			foreach (IGalaxyEncounterObstacle newObstacle in obstacleProvider.Obstacles)
			{
				this.obstacles.Remove(newObstacle);
			}
		}
	}

	/// <summary>
	/// Walks backwards because UnregisterShip removes ships from the list being walked; this also
	/// detaches both event handlers from every ship.
	/// </summary>
	private void ClearShipsList()
	{
		for (int i = this.ships.Count - 1; i >= 0; i--)
		{
			this.UnregisterShip(this.ships[i]);
		}
	}

	private void ClearAnimatorHandlersList()
	{
		this.animatorHandlers.Clear();
	}

	private void ClearMotionControllersList()
	{
		this.motionControllerHandlers.Clear();
	}

	private void ClearGuiBattleCardHoldersList()
	{
		this.guiBattleCardHolders.Clear();
		this.guiBattleCardVisibilityObstacles.Clear();
	}

	private void ClearObstacleList()
	{
		this.obstacles.Clear();
	}

	/// <summary>
	/// Raises ShipDestruction before dropping the ship from the ships list. The ship stays in the
	/// GUID registry and in the other category lists.
	/// </summary>
	private void GalaxyEncounterShip_DestructionComplete(object sender, EventArgs e)
	{
		GalaxyEncounterShip ship = sender as GalaxyEncounterShip;
		if (ship != null)
		{
			if (this.ShipDestruction != null)
			{
				this.ShipDestruction(this, new GalaxyEncounterShipDestructionEventArgs(ship));
			}
			this.UnregisterShip(ship);
		}
	}

	/// <summary>
	/// Reads the ship from the event arguments rather than the sender, and forwards the property
	/// name, new value and delta unchanged.
	/// </summary>
	private void GalaxyEncounterShip_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
	{
		GalaxyEncounterShip ship = args.Entity as GalaxyEncounterShip;
		if (ship != null && this.ShipSimulationPropertyChanged != null)
		{
			this.ShipSimulationPropertyChanged(this, new GalaxyEncounterShipSimulationPropertyChangedEventArgs(ship, args.PropertyName, args.NewValue, args.DeltaValue));
		}
	}
	#endregion
	#region Manage EncounterReport
	/// <summary>
	/// The phase report being played. A null value means the next pending report is taken on the
	/// next call to UpdateParseReport.
	/// </summary>
	private EncounterPhaseReport currentEncounterReport = null;

	/// <summary>
	/// Index of the next unplayed instruction in currentEncounterReport.
	/// </summary>
	private int currentEncounterReportInstructionIndex = -1;

	/// <summary>
	/// Phase reports waiting to be played. RestorePhaseReportsAndDurations fills it in phase order
	/// once the player confirms the loading screen.
	/// </summary>
	private Queue<EncounterPhaseReport> pendingEncounterReports = new Queue<EncounterPhaseReport>();

	/// <summary>
	/// Each handler below receives an instruction whose exact type parseReportInstructionDelegates
	/// has already matched. Spawn forwards the arrival and deployment timings to the entity's
	/// alteration controller; an unknown GUID or a missing controller makes it a no-op.
	/// </summary>
	private static void ParseReportInstructionSpawn(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_Spawn instructionSpawn = instruction as EncounterReportInstruction_Spawn;
		IGalaxyEncounterEntity encounterEntity;
		if (galaxyEncounter.TryGetValue(instructionSpawn.EntityEncounterGUID, out encounterEntity))
		{
			if (encounterEntity.AlterationController != null)
			{
				encounterEntity.AlterationController.HandleEvent(AlterationController.Events.Arrival, new object[]
				{
					instructionSpawn.ArrivalDuration,
					instructionSpawn.DelayBeforeHullDeployment,
					instructionSpawn.DelayBeforeModuleDeployment,
					instructionSpawn.ModuleDeploymentDuration,
					instructionSpawn.AlreadyVisible
				});
			}
		}
	}

	private static void ParseReportInstructionBattleEffect(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
	}

	/// <summary>
	/// The weapon, the target and the estimated sub-target must all be known; if any lookup fails,
	/// the attack preparation is skipped entirely.
	/// </summary>
	private static void ParseReportInstructionPrepareAttack(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_PrepareAttack instructionPrepareAttack = instruction as EncounterReportInstruction_PrepareAttack;
		IGalaxyEncounterEntity weaponEncounter;
		if (galaxyEncounter.TryGetValue(instructionPrepareAttack.WeaponEncounterGUID, out weaponEncounter))
		{
			IGalaxyEncounterEntity targetEncounter;
			if (!galaxyEncounter.TryGetValue(instructionPrepareAttack.TargetEncounterGUID, out targetEncounter))
			{
				return;
			}
			IGalaxyEncounterEntity subTargetEncounter;
			if (!galaxyEncounter.TryGetValue(instructionPrepareAttack.EstimatedSubTargetEncounterGUID, out subTargetEncounter))
			{
				return;
			}
			if (weaponEncounter.AlterationController != null)
			{
				weaponEncounter.AlterationController.HandleEvent(AlterationController.Events.PrepareAttack, new object[]
				{
					targetEncounter,
					subTargetEncounter,
					instructionPrepareAttack
				});
			}
		}
	}

	/// <summary>
	/// Unlike PrepareAttack, the salvo is spawned whenever the weapon is known, even if the target
	/// or sub-target is not; only the CreateSalvo event to the weapon needs both. A weapon entity
	/// that is not a GalaxyEncounterModule_Weapon reaches SpawnSalvo as a null launcher.
	/// </summary>
	private static void ParseReportInstructionCreateSalvo(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_CreateSalvo instructionCreateSalvo = instruction as EncounterReportInstruction_CreateSalvo;
		IGalaxyEncounterEntity weaponEncounter;
		if (!galaxyEncounter.TryGetValue(instructionCreateSalvo.WeaponEncounterGUID, out weaponEncounter))
		{
			return;
		}
		IGalaxyEncounterEntity targetEncounter;
		galaxyEncounter.TryGetValue(instructionCreateSalvo.TargetEncounterGUID, out targetEncounter);
		IGalaxyEncounterEntity subTargetEncounter;
		galaxyEncounter.TryGetValue(instructionCreateSalvo.SubTargetEncounterGUID, out subTargetEncounter);
		if (targetEncounter != null && subTargetEncounter != null && weaponEncounter.AlterationController != null)
		{
			weaponEncounter.AlterationController.HandleEvent(AlterationController.Events.CreateSalvo, new object[]
			{
				targetEncounter,
				subTargetEncounter,
				instructionCreateSalvo
			});
		}
		galaxyEncounter.SpawnSalvo(instructionCreateSalvo.SalvoEncounterGUID, weaponEncounter as GalaxyEncounterModule_Weapon, instructionCreateSalvo.SalvoMaxmumHealth, instructionCreateSalvo.ProjectilesCount);
	}

	/// <summary>
	/// Only the Deactivated status produces an event; any other status reaches only the
	/// Encounter.ParseReportInstruction call made before this handler.
	/// </summary>
	private static void ParseReportInstructionEntityStatus(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_EntityStatus instructionEntityStatus = instruction as EncounterReportInstruction_EntityStatus;
		IGalaxyEncounterEntity encounterEntity;
		if (!galaxyEncounter.TryGetValue(instructionEntityStatus.EntityEncounterGUID, out encounterEntity))
		{
			return;
		}
		if (encounterEntity.AlterationController != null && instructionEntityStatus.EntityStatus == EncounterEntityStatus.Deactivated)
		{
			encounterEntity.AlterationController.HandleEvent(AlterationController.Events.Deactivation, new object[0]);
		}
	}

	private static void ParseReportInstructionUpdateProperty(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_UpdateProperty instructionUpdateProperty = instruction as EncounterReportInstruction_UpdateProperty;
		IGalaxyEncounterEntity encounterEntity;
		if (!galaxyEncounter.TryGetValue(instructionUpdateProperty.EntityEncounterGUID, out encounterEntity))
		{
			return;
		}
		if (encounterEntity.AlterationController != null)
		{
			encounterEntity.AlterationController.HandleEvent(AlterationController.Events.UpdateProperty, new object[]
			{
				instructionUpdateProperty
			});
		}
	}

	private static void ParseReportInstructionDescriptor(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_Descriptor instructionDescriptor = instruction as EncounterReportInstruction_Descriptor;
		IGalaxyEncounterEntity encounterEntity;
		if (!galaxyEncounter.TryGetValue(instructionDescriptor.EntityEncounterGUID, out encounterEntity))
		{
			return;
		}
		if (encounterEntity.AlterationController != null)
		{
			encounterEntity.AlterationController.HandleEvent(AlterationController.Events.UpdateDescriptor, new object[]
			{
				instructionDescriptor
			});
		}
	}

	/// <summary>
	/// The event goes to the target's controller and carries the weapon entity, the hit start time
	/// and the theoretical damage; both GUIDs must be known.
	/// </summary>
	private static void ParseReportInstructionHit(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_Hit instructionHit = instruction as EncounterReportInstruction_Hit;
		IGalaxyEncounterEntity weaponEncounter;
		if (!galaxyEncounter.TryGetValue(instructionHit.WeaponEncounterGUID, out weaponEncounter))
		{
			return;
		}
		IGalaxyEncounterEntity targetEncounter;
		if (!galaxyEncounter.TryGetValue(instructionHit.TargetEncounterGUID, out targetEncounter))
		{
			return;
		}
		if (targetEncounter.AlterationController != null)
		{
			targetEncounter.AlterationController.HandleEvent(AlterationController.Events.Hit, new object[]
			{
				weaponEncounter,
				instructionHit.StartTime,
				instructionHit.TheoreticalDamages
			});
		}
	}

	/// <summary>
	/// Passes the destruction duration. The later DestructionComplete event instruction is handled
	/// separately by ParseReportInstructionEventDestructionComplete.
	/// </summary>
	private static void ParseReportInstructionDestruction(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_Destruction instructionDestruction = instruction as EncounterReportInstruction_Destruction;
		IGalaxyEncounterEntity encounterEntity;
		if (!galaxyEncounter.TryGetValue(instructionDestruction.EntityEncounterGUID, out encounterEntity))
		{
			return;
		}
		if (encounterEntity.AlterationController != null)
		{
			encounterEntity.AlterationController.HandleEvent(AlterationController.Events.Destruction, new object[]
			{
				instructionDestruction.DestructionDuration
			});
		}
	}

	/// <summary>
	/// Joins the squadron leader to the formation owned by the anchor entity. The join is stamped
	/// with the encounter time at which the instruction is played, not with its StartTime.
	/// </summary>
	private static void ParseReportInstructionRegisterSquadronInMetaFormation(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_RegisterSquadronInMetaFormation instructionRegisterSquadron = instruction as EncounterReportInstruction_RegisterSquadronInMetaFormation;
		IGalaxyEncounterEntity squadronLeader;
		if (!galaxyEncounter.TryGetValue(instructionRegisterSquadron.EntityEncounterGUID, out squadronLeader))
		{
			return;
		}
		IGalaxyEncounterEntity metaFormationAnchor;
		if (!galaxyEncounter.TryGetValue(instructionRegisterSquadron.MetaFormationOwnerEncounterGUID, out metaFormationAnchor))
		{
			return;
		}
		if (squadronLeader.AlterationController != null)
		{
			squadronLeader.AlterationController.HandleEvent(AlterationController.Events.JoinMetaFormation, new object[]
			{
				metaFormationAnchor,
				instructionRegisterSquadron.RoleInMetaFormation,
				instructionRegisterSquadron.InitialMetaFormationForSquadron,
				galaxyEncounter.CurrentTime
			});
		}
	}

	/// <summary>
	/// Uses the same lookups as the join handler; the leave is stamped with the current encounter
	/// time.
	/// </summary>
	private static void ParseReportInstructionUnregisterSquadronFromMetaFormation(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_UnregisterSquadronFromMetaFormation instructionRegisterSquadron = instruction as EncounterReportInstruction_UnregisterSquadronFromMetaFormation;
		IGalaxyEncounterEntity squadronLeader;
		if (!galaxyEncounter.TryGetValue(instructionRegisterSquadron.EntityEncounterGUID, out squadronLeader))
		{
			return;
		}
		IGalaxyEncounterEntity metaFormationAnchor;
		if (!galaxyEncounter.TryGetValue(instructionRegisterSquadron.MetaFormationOwnerEncounterGUID, out metaFormationAnchor))
		{
			return;
		}
		if (squadronLeader.AlterationController != null)
		{
			squadronLeader.AlterationController.HandleEvent(AlterationController.Events.LeaveMetaFormation, new object[]
			{
				metaFormationAnchor,
				galaxyEncounter.CurrentTime
			});
		}
	}

	/// <summary>
	/// The target GUID is looked up first as an entity and then as a squadron match, so both kinds
	/// share one GUID space. If neither is found, nothing is sent.
	/// </summary>
	private static void ParseReportInstructionSquadronMotionIntention(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_SquadronMotionIntention instructionSquadronMotionIntention = instruction as EncounterReportInstruction_SquadronMotionIntention;
		IGalaxyEncounterEntity squadronEncounterEntity;
		if (!galaxyEncounter.TryGetValue(instructionSquadronMotionIntention.EntityEncounterGUID, out squadronEncounterEntity))
		{
			return;
		}
		if (squadronEncounterEntity.AlterationController != null)
		{
			IGalaxyEncounterEntity target;
			if (galaxyEncounter.TryGetValue(instructionSquadronMotionIntention.TargetEncounterGUID, out target))
			{
				squadronEncounterEntity.AlterationController.HandleEvent(AlterationController.Events.UpdateSquadronMotionIntention, new object[]
				{
					instructionSquadronMotionIntention.MotionType,
					galaxyEncounter.CurrentTime,
					instructionSquadronMotionIntention.EndTime,
					target,
					instructionSquadronMotionIntention.Destination
				});
			}
			else
			{
				GalaxySquadronMatch match;
				if (galaxyEncounter.TryGetSquadronMatch(instructionSquadronMotionIntention.TargetEncounterGUID, out match))
				{
					squadronEncounterEntity.AlterationController.HandleEvent(AlterationController.Events.UpdateSquadronMotionIntention, new object[]
					{
						instructionSquadronMotionIntention.MotionType,
						galaxyEncounter.CurrentTime,
						instructionSquadronMotionIntention.EndTime,
						match,
						instructionSquadronMotionIntention.Destination
					});
				}
			}
		}
	}

	/// <summary>
	/// Builds the match subclass chosen by MatchType; only Duel takes a trajectory provider, reused
	/// from the pool when one is free. The leader may be null when its GUID is unknown. Each
	/// contender is registered only if found, and the match is ignited before it is stored, so
	/// SquadronMatchRegistered listeners get a started match.
	/// </summary>
	private static void ParseReportInstructionCreateSquadronMatch(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_CreateSquadronMatch instructionCreateSquadronMatch = instruction as EncounterReportInstruction_CreateSquadronMatch;
		if (!instructionCreateSquadronMatch.MatchGUID.IsValid)
		{
			return;
		}
		IGalaxyEncounterEntity leader;
		galaxyEncounter.TryGetValue(instructionCreateSquadronMatch.LeaderEncounterGUID, out leader);
		GalaxySquadronMatch newMatch = null;
		if (instructionCreateSquadronMatch.MatchType == SquadronMatch.MatchType.Duel)
		{
			GalaxySquadronDuelTrajectoryProvider matchSunTrajectory = galaxyEncounter.GetFreeSquadronDuelTrajectoryProvider();
			newMatch = new GalaxySquadronMatch_Duel(instructionCreateSquadronMatch.MatchGUID, instructionCreateSquadronMatch.MatchType, instructionCreateSquadronMatch.StartingPosition, leader, matchSunTrajectory);
		}
		else if (instructionCreateSquadronMatch.MatchType == SquadronMatch.MatchType.Chase)
		{
			newMatch = new GalaxySquadronMatch_Chase(instructionCreateSquadronMatch.MatchGUID, instructionCreateSquadronMatch.MatchType, instructionCreateSquadronMatch.StartingPosition, leader);
		}
		else if (instructionCreateSquadronMatch.MatchType == SquadronMatch.MatchType.Assault)
		{
			newMatch = new GalaxySquadronMatch_Assault(instructionCreateSquadronMatch.MatchGUID, instructionCreateSquadronMatch.MatchType, instructionCreateSquadronMatch.StartingPosition, leader);
		}
		else
		{
			newMatch = new GalaxySquadronMatch(instructionCreateSquadronMatch.MatchGUID, instructionCreateSquadronMatch.MatchType, instructionCreateSquadronMatch.StartingPosition, leader);
		}
		IGalaxyEncounterEntity contenderEntity;
		SquadronMatchContenderSetup contenderSetup = instructionCreateSquadronMatch.Contender1;
		if (galaxyEncounter.TryGetValue(contenderSetup.ContenderGUID, out contenderEntity))
		{
			newMatch.RegisterEntity(contenderEntity, contenderSetup.GroupGUID, contenderSetup.Role);
		}
		IGalaxyEncounterEntity mebeEnemyContenderEntity;
		SquadronMatchContenderSetup mebeEnemyContenderSetup = instructionCreateSquadronMatch.Contender2;
		if (galaxyEncounter.TryGetValue(mebeEnemyContenderSetup.ContenderGUID, out mebeEnemyContenderEntity))
		{
			newMatch.RegisterEntity(mebeEnemyContenderEntity, mebeEnemyContenderSetup.GroupGUID, mebeEnemyContenderSetup.Role);
		}
		newMatch.Ignite();
		galaxyEncounter.RegisterSquadronMatch(newMatch);
	}

	/// <summary>
	/// Adds a contender to an existing match; an invalid or unknown match GUID, or an unknown
	/// contender, makes it a no-op.
	/// </summary>
	private static void ParseReportInstructionRegisterSquadronMatchContender(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_RegisterSquadronMatchContender instructionRegisterSquadronMatchContender = instruction as EncounterReportInstruction_RegisterSquadronMatchContender;
		if (!instructionRegisterSquadronMatchContender.MatchGUID.IsValid)
		{
			return;
		}
		GalaxySquadronMatch newMatch;
		if (!galaxyEncounter.TryGetSquadronMatch(instructionRegisterSquadronMatchContender.MatchGUID, out newMatch))
		{
			return;
		}
		IGalaxyEncounterEntity contenderEntity;
		SquadronMatchContenderSetup contenderSetup = instructionRegisterSquadronMatchContender.Contender;
		if (galaxyEncounter.TryGetValue(contenderSetup.ContenderGUID, out contenderEntity))
		{
			newMatch.RegisterEntity(contenderEntity, contenderSetup.GroupGUID, contenderSetup.Role);
		}
	}

	/// <summary>
	/// Docks the contender's battle card onto the match with the role the match assigns, the
	/// leader's card holder (null if the leader has none), the match position and the match GUID.
	/// Contenders without a battle card are skipped.
	/// </summary>
	private static void ParseReportInstructionActivateSquadronMatchContender(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_ActivateSquadronMatchContender instructionActivateSquadronMatchContender = instruction as EncounterReportInstruction_ActivateSquadronMatchContender;
		if (!instructionActivateSquadronMatchContender.MatchGUID.IsValid)
		{
			return;
		}
		GalaxySquadronMatch match;
		if (!galaxyEncounter.TryGetSquadronMatch(instructionActivateSquadronMatchContender.MatchGUID, out match))
		{
			return;
		}
		IGalaxyEncounterEntity contender;
		if (galaxyEncounter.TryGetValue(instructionActivateSquadronMatchContender.ContenderGUID, out contender))
		{
			IGuiBattleCardHolder guiBattleCardHolder = contender as IGuiBattleCardHolder;
			if (guiBattleCardHolder != null)
			{
				GuiBattleCardHolderDockingRole role = match.GetGuiBattleCardHolderDockingRoleForContender(contender);
				guiBattleCardHolder.OnDocked(true, role, (match.Leader as IGuiBattleCardHolder), match.Position, match.MatchGUID);
			}
		}
	}

	/// <summary>
	/// Undocks the battle card before removing the contender from the match, so the match can still
	/// report the contender's role for the undock call.
	/// </summary>
	private static void ParseReportInstructionUnregisterSquadronMatchContender(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_UnregisterSquadronMatchContender instructionUnregisterSquadronMatchContender = instruction as EncounterReportInstruction_UnregisterSquadronMatchContender;
		if (!instructionUnregisterSquadronMatchContender.MatchGUID.IsValid)
		{
			return;
		}
		GalaxySquadronMatch match;
		if (!galaxyEncounter.TryGetSquadronMatch(instructionUnregisterSquadronMatchContender.MatchGUID, out match))
		{
			return;
		}
		IGalaxyEncounterEntity contender;
		if (galaxyEncounter.TryGetValue(instructionUnregisterSquadronMatchContender.ContenderGUID, out contender))
		{
			IGuiBattleCardHolder guiBattleCardHolder = contender as IGuiBattleCardHolder;
			if (guiBattleCardHolder != null)
			{
				GuiBattleCardHolderDockingRole role = match.GetGuiBattleCardHolderDockingRoleForContender(contender);
				guiBattleCardHolder.OnDocked(false, role, (match.Leader as IGuiBattleCardHolder), match.Position, match.MatchGUID);
			}
			match.UnregisterEntity(contender);
		}
	}

	/// <summary>
	/// Disposes the match and raises SquadronMatchUnregistered; UnregisterSquadronMatch ignores an
	/// unknown GUID.
	/// </summary>
	private static void ParseReportInstructionDestroySquadronMatch(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_DestroySquadronMatch instructionDestroySquadronMatch = instruction as EncounterReportInstruction_DestroySquadronMatch;
		if (!instructionDestroySquadronMatch.MatchGUID.IsValid)
		{
			return;
		}
		galaxyEncounter.UnregisterSquadronMatch(instructionDestroySquadronMatch.MatchGUID);
	}

	/// <summary>
	/// Sends the target, the attack start time and the hit time to the attacker's controller; both
	/// entities must be known.
	/// </summary>
	private static void ParseReportInstructionSquadronAttack(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_SquadronAttack instructionSquadronAttack = instruction as EncounterReportInstruction_SquadronAttack;
		IGalaxyEncounterEntity attackerEntity;
		if (!galaxyEncounter.TryGetValue(instructionSquadronAttack.EntityEncounterGUID, out attackerEntity))
		{
			return;
		}
		IGalaxyEncounterEntity targetEntity;
		if (!galaxyEncounter.TryGetValue(instructionSquadronAttack.TargetEncounterGUID, out targetEntity))
		{
			return;
		}
		if (attackerEntity.AlterationController != null)
		{
			attackerEntity.AlterationController.HandleEvent(AlterationController.Events.SquadronAttack, new object[]
			{
				targetEntity,
				instructionSquadronAttack.StartTime,
				instructionSquadronAttack.HitTime
			});
		}
	}

	/// <summary>
	/// Signature of the per-type handlers. Handlers are static and receive the encounter as a
	/// parameter, so the static constructor can build one shared table.
	/// </summary>
	public delegate void ParseReportInstructionDelegate(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter);

	public delegate void ParseReportInstructionEventDelegate(EncounterReportInstruction_Event instruction, GalaxyEncounter galaxyEncounter);

	/// <summary>
	/// Keyed by the exact runtime type of an instruction, so a subclass of a registered type finds
	/// no handler. The static constructor fills it once.
	/// </summary>
	private static Dictionary<Type, ParseReportInstructionDelegate> parseReportInstructionDelegates = new Dictionary<Type, ParseReportInstructionDelegate>();

	private static Dictionary<EncounterEventType, ParseReportInstructionEventDelegate> parseReportInstructionEventDelegates = new Dictionary<EncounterEventType, ParseReportInstructionEventDelegate>();

	/// <summary>
	/// Second-level dispatch for event instructions by EventType; event types missing from the
	/// table are ignored.
	/// </summary>
	private static void ParseReportInstructionEvent(EncounterReportInstruction instruction, GalaxyEncounter galaxyEncounter)
	{
		EncounterReportInstruction_Event instructionEvent = instruction as EncounterReportInstruction_Event;
		ParseReportInstructionEventDelegate parseDelegate;
		if (parseReportInstructionEventDelegates.TryGetValue(instructionEvent.EventType, out parseDelegate))
		{
			parseDelegate(instructionEvent, galaxyEncounter);
		}
	}

	/// <summary>
	/// Schedules the opening screen sequence relative to the moment the instruction is played.
	/// Example: played at 3.0, Introduction is due at 4.0, IntroductionEnd at 8.0 and Main at 9.0.
	/// </summary>
	private static void ParseReportInstructionEventBattleStart(EncounterReportInstruction_Event instruction, GalaxyEncounter galaxyEncounter)
	{
		galaxyEncounter.RequestBattleScreenStateIn(BattleScreen.BattleDisplayMode.Introduction, 1.0);
		galaxyEncounter.RequestBattleScreenStateIn(BattleScreen.BattleDisplayMode.IntroductionEnd, 5.0);
		galaxyEncounter.RequestBattleScreenStateIn(BattleScreen.BattleDisplayMode.Main, 6.0);
	}

	/// <summary>
	/// Schedules the closing screen modes at +1, +2 and +6 seconds, then arms the end timer for 9
	/// seconds of encounter time, after which Update calls TerminateBattle.
	/// </summary>
	private static void ParseReportInstructionEventBattleFinalization(EncounterReportInstruction_Event instruction, GalaxyEncounter galaxyEncounter)
	{
		galaxyEncounter.RequestBattleScreenStateIn(BattleScreen.BattleDisplayMode.MainEnd, 1.0);
		galaxyEncounter.RequestBattleScreenStateIn(BattleScreen.BattleDisplayMode.Outcome, 2.0);
		galaxyEncounter.RequestBattleScreenStateIn(BattleScreen.BattleDisplayMode.OutcomeEnd, 6.0);
		galaxyEncounter.OnWatchComplete(9f);
	}

	/// <summary>
	/// Uses the event's initiator GUID; that entity gets the DestructionComplete alteration with no
	/// arguments.
	/// </summary>
	private static void ParseReportInstructionEventDestructionComplete(EncounterReportInstruction_Event instruction, GalaxyEncounter galaxyEncounter)
	{
		IGalaxyEncounterEntity encounterEntity;
		if (!galaxyEncounter.TryGetValue(instruction.InitiatorEncounterGUID, out encounterEntity))
		{
			return;
		}
		if (encounterEntity.AlterationController != null)
		{
			encounterEntity.AlterationController.HandleEvent(AlterationController.Events.DestructionComplete, new object[0]);
		}
	}

	/// <summary>
	/// Plays instructions in list order from instructionIndex until one starts after currentTime,
	/// and returns the index to resume from next frame. Example: instructions at 1.0, 2.0 and 5.0
	/// with currentTime 3.0 play two and return 2. An exception is logged as a warning, and the
	/// index of the instruction that threw is returned.
	/// </summary>
	private int ParsePhaseReport(EncounterPhaseReport phaseReport, int instructionIndex, double currentTime)
	{
		try
		{
			while (instructionIndex < phaseReport.Instructions.Count)
			{
				EncounterReportInstruction instruction = phaseReport.Instructions[instructionIndex];
				if (!this.ParseReportInstruction(instruction, currentTime))
				{
					break;
				}
				instructionIndex++;
			}
		}
		catch (Exception ex)
		{
			Encounter.LogWarning(ex.ToString(), new object[0]);
		}
		return instructionIndex;
	}

	/// <summary>
	/// Returns false and does nothing when the instruction is not yet due. Otherwise the Encounter
	/// model sees the instruction first, then the visual handler for its exact type runs, then its
	/// sub-instructions run recursively; their return values are ignored.
	/// </summary>
	private bool ParseReportInstruction(EncounterReportInstruction instruction, double currentTime)
	{
		if (instruction.StartTime > currentTime)
		{
			return false;
		}
		this.Encounter.ParseReportInstruction(instruction, false);
		ParseReportInstructionDelegate parseReportInstructionDelegate = null;
		if (parseReportInstructionDelegates.TryGetValue(instruction.GetType(), out parseReportInstructionDelegate))
		{
			parseReportInstructionDelegate(instruction, this);
		}
		// The first active instruction played locks phase skipping until
		// RestorePhaseReportsAndDurations or LoadAsync allows it again.
		if (this.PhaseSkippingStatusCurrent == GalaxyEncounter.PhaseSkippingStatus.Allowed && instruction.IsActive)
		{
			this.PhaseSkippingStatusCurrent = GalaxyEncounter.PhaseSkippingStatus.Forbidden;
		}
		for (int i = 0; i < instruction.SubInstructions.Count; i++)
		{
			this.ParseReportInstruction(instruction.SubInstructions[i], currentTime);
		}
		return true;
	}

	/// <summary>
	/// Advances at most one phase report per frame: a finished report is cleared here, and the next
	/// one is dequeued on the following call. Dequeuing also sets the Encounter's
	/// CurrentPhaseIndex.
	/// </summary>
	private void UpdateParseReport()
	{
		if (this.currentEncounterReport == null)
		{
			if (this.pendingEncounterReports.Count > 0)
			{
				this.currentEncounterReport = this.pendingEncounterReports.Dequeue();
				this.currentEncounterReportInstructionIndex = 0;
				if (this.currentEncounterReport != null)
				{
					this.Encounter.CurrentPhaseIndex = this.currentEncounterReport.PhaseIndex;
				}
			}
			else
			{
				return;
			}
		}
		if (this.currentEncounterReport != null)
		{
			this.currentEncounterReportInstructionIndex = this.ParsePhaseReport(this.currentEncounterReport, this.currentEncounterReportInstructionIndex, this.CurrentTime);
			if (this.currentEncounterReportInstructionIndex >= this.currentEncounterReport.Instructions.Count)
			{
				this.currentEncounterReport = null;
			}
		}
	}

	/// <summary>
	/// Passes the remaining instructions to the Encounter with the finalizing flag set; no visual
	/// handler runs for them.
	/// </summary>
	private void FinalizeParseReport(EncounterPhaseReport currentReport, int startingInstructionIndex = 0)
	{
		if (currentReport == null)
		{
			return;
		}
		for (int i = startingInstructionIndex; i < currentReport.Instructions.Count; i++)
		{
			this.Encounter.ParseReportInstruction(currentReport.Instructions[i], true);
		}
	}

	/// <summary>
	/// Drains the current report from its resume index and then every pending report, so the
	/// Encounter model reaches the end of the battle before teardown. It is called before
	/// TerminateBattle on retreat and on shutdown.
	/// </summary>
	private void FinalizeParseReport()
	{
		if (this.currentEncounterReport != null)
		{
			this.FinalizeParseReport(this.currentEncounterReport, this.currentEncounterReportInstructionIndex);
		}
		while (this.pendingEncounterReports.Count > 0)
		{
			this.FinalizeParseReport(this.pendingEncounterReports.Dequeue(), 0);
		}
		this.currentEncounterReport = null;
	}
	#endregion
	#region Manage pool of GalaxyEncounterSalvo
	/// <summary>
	/// Every salvo ever created, kept for release; availableSlavos holds the inactive ones that are
	/// free to reuse.
	/// </summary>
	private List<GalaxyEncounterSalvo> salvosPool;

	private Queue<GalaxyEncounterSalvo> availableSlavos;

	private Transform poolTransform;

	/// <summary>
	/// Reuses a free salvo, or creates one when the queue is empty. It ignites the salvo with the
	/// report's values, registers it so report handlers can find it by GUID, and activates it last.
	/// </summary>
	public GalaxyEncounterSalvo SpawnSalvo(GameEntityGUID salvoGUID, GalaxyEncounterModule_Weapon launcher, float salvoMaximumHealth, int projectilesCount)
	{
		GalaxyEncounterSalvo newSalvo = null;
		if (this.availableSlavos.Count > 0)
		{
			newSalvo = this.availableSlavos.Dequeue();
		}
		if (newSalvo == null)
		{
			newSalvo = this.CreateNewSalvo();
		}
		// Null only if creating the component failed, in which case the caller receives null.
		if (newSalvo != null)
		{
			newSalvo.Ignite(salvoGUID, launcher, salvoMaximumHealth, projectilesCount);
			this.Register(newSalvo);
			newSalvo.gameObject.SetActive(true);
		}
		return newSalvo;
	}

	/// <summary>
	/// New salvos start inactive under the pool object. The destruction handler is attached once
	/// here and returns the salvo to the queue each time it completes. Salvos made on demand also
	/// join salvosPool, so ReleaseSalvosPool destroys them too.
	/// </summary>
	private GalaxyEncounterSalvo CreateNewSalvo()
	{
		GameObject newSalvoObject = new GameObject("Salvo");
		newSalvoObject.transform.parent = this.poolTransform;
		newSalvoObject.SetActive(false);
		GalaxyEncounterSalvo newSalvo = newSalvoObject.AddComponent<GalaxyEncounterSalvo>();
		if (newSalvo == null)
		{
			UnityEngine.Object.DestroyImmediate(newSalvoObject);
			return null;
		}
		newSalvo.DestructionComplete += this.GalaxyEncounterSalvo_DestructionComplete;
		this.salvosPool.Add(newSalvo);
		return newSalvo;
	}

	/// <summary>
	/// Pre-creates poolCapacity inactive salvos; LoadAsync sizes the pool to the number of
	/// registered weapon modules. Example: 12 weapons give 12 ready salvos, and a 13th simultaneous
	/// salvo is created on demand.
	/// </summary>
	private void InitSalvosPool(int poolCapacity)
	{
		GameObject newSalvosPoolObject = new GameObject("SalvosPool");
		this.poolTransform = newSalvosPoolObject.transform;
		this.poolTransform.parent = base.transform;
		this.salvosPool = new List<GalaxyEncounterSalvo>(poolCapacity);
		this.availableSlavos = new Queue<GalaxyEncounterSalvo>(poolCapacity);
		for (int i = 0; i < poolCapacity; i++)
		{
			GalaxyEncounterSalvo newSalvo = this.CreateNewSalvo();
			if (newSalvo == null)
			{
				continue;
			}
			this.availableSlavos.Enqueue(newSalvo);
		}
	}

	/// <summary>
	/// Detaches the handler, then releases and destroys every salvo, whether active or not.
	/// </summary>
	private void ReleaseSalvosPool()
	{
		this.availableSlavos.Clear();
		for (int i = 0; i < this.salvosPool.Count; i++)
		{
			this.salvosPool[i].DestructionComplete -= this.GalaxyEncounterSalvo_DestructionComplete;
			this.salvosPool[i].Release();
			UnityEngine.Object.DestroyImmediate(this.salvosPool[i].gameObject);
		}
		this.salvosPool.Clear();
		this.poolTransform = null;
	}

	/// <summary>
	/// Returns the salvo to the pool: it leaves the GUID registry and is deactivated before it is
	/// queued for reuse.
	/// </summary>
	private void GalaxyEncounterSalvo_DestructionComplete(object sender, EventArgs args)
	{
		GalaxyEncounterSalvo salvo = sender as GalaxyEncounterSalvo;
		if (salvo != null)
		{
			this.Unregister(salvo);
			salvo.gameObject.SetActive(false);
			this.availableSlavos.Enqueue(salvo);
		}
	}
	#endregion
	#region Manage pool of GalaxySquadronDuelTrajectoryProvider
	/// <summary>
	/// Carries the match for SquadronMatchRegistered and SquadronMatchUnregistered.
	/// </summary>
	public class SquadronMatchEventArgs : EventArgs
	{
		public GalaxySquadronMatch Match;
	}

	/// <summary>
	/// Prefabs from which AddSquadronDuelTrajectoryProvider picks one at random for each new
	/// provider.
	/// </summary>
	[SerializeField]
	private GameObject[] squadronDuelTrajectoryProviderPrefabs;

	public float FollowTargetFactor = 10f;

	public float AvoidanceFactor = 1.5f;

	public float AvoidanceRangeMaxMin = 0.8f;

	public float AvoidanceRangeMaxMax = 100f;

	public float AvoidanceMinCos;

	public float ObstacleSizeMin;

	public float ObstacleSizeMax = 50f;

	public float SquadronUnitAvoidanceSafety = 0.02f;

	public float SquadronUnitMotionMaxDT = 0.05f;

	public float RollDampingDuration = 0.2f;

	public float RollFactor = 2000f;

	/// <summary>
	/// Seconds that a full overview blend takes in UpdateOverview.
	/// </summary>
	public float OverviewTransitionDuration = 0.5f;

	public bool ConsiderFacing;

  	public bool ConsiderRelativeSpeed;

  	public bool ConsiderAvoidance;

	public event EventHandler<SquadronMatchEventArgs> SquadronMatchRegistered;

	public event EventHandler<SquadronMatchEventArgs> SquadronMatchUnregistered;

	/// <summary>
	/// Matches keyed by GUID as ulong. The create-match instruction fills it; the destroy
	/// instruction or ClearSquadronMatchData empties it.
	/// </summary>
	private Dictionary<ulong, GalaxySquadronMatch> squadronMatchesByGUID = new Dictionary<ulong, GalaxySquadronMatch>();

	private List<GalaxySquadronDuelTrajectoryProvider> squadronDuelTrajectoryProvidersPool = new List<GalaxySquadronDuelTrajectoryProvider>();

	/// <summary>
	/// Returns the first pooled provider that no match is using, or else grows the pool by one.
	/// Growing returns null when the instantiated prefab has no provider component.
	/// </summary>
	public GalaxySquadronDuelTrajectoryProvider GetFreeSquadronDuelTrajectoryProvider()
	{
		for (int i = 0; i < this.squadronDuelTrajectoryProvidersPool.Count; i++)
		{
			if (!this.squadronDuelTrajectoryProvidersPool[i].IsUsedByMatch)
			{
				return this.squadronDuelTrajectoryProvidersPool[i];
			}
		}
		return this.AddSquadronDuelTrajectoryProvider();
	}

	/// <summary>
	/// Dictionary.Add throws if the GUID is already registered.
	/// </summary>
	public void RegisterSquadronMatch(GalaxySquadronMatch squadronMatch)
	{
		this.squadronMatchesByGUID.Add((ulong)squadronMatch.MatchGUID, squadronMatch);
		if (this.SquadronMatchRegistered != null)
		{
			this.SquadronMatchRegistered(this, new SquadronMatchEventArgs
			{
				Match = squadronMatch
			});
		}
	}

	/// <summary>
	/// Disposes the match before raising SquadronMatchUnregistered, so listeners receive a match
	/// that is already disposed; it is removed from the table last.
	/// </summary>
	public void UnregisterSquadronMatch(GameEntityGUID squadronMatchGUID)
	{
		GalaxySquadronMatch squadronMatch = null;
		if (this.squadronMatchesByGUID.TryGetValue((ulong)squadronMatchGUID, out squadronMatch))
		{
			squadronMatch.Dispose();
			if (this.SquadronMatchUnregistered != null)
			{
				this.SquadronMatchUnregistered(this, new SquadronMatchEventArgs
				{
					Match = squadronMatch
				});
			}
			this.squadronMatchesByGUID.Remove((ulong)squadronMatchGUID);
		}
	}

	public bool TryGetSquadronMatch(GameEntityGUID guid, out GalaxySquadronMatch squadronMatch)
	{
		return this.squadronMatchesByGUID.TryGetValue((ulong)guid, out squadronMatch);
	}

	public IEnumerable<GalaxySquadronMatch> SquadronMatches
	{
		get
		{
			return this.squadronMatchesByGUID.Values;
		}
	}

	/// <summary>
	/// LoadAsync pre-creates 3 providers.
	/// </summary>
	private void InitSquadronDuelTrajectoryProvidersPool(int poolCapacity)
	{
		for (int i = 0; i < poolCapacity; i++)
		{
			this.AddSquadronDuelTrajectoryProvider();
		}
	}

	/// <summary>
	/// Raises SquadronMatchUnregistered for each match without disposing it, then destroys every
	/// pooled provider object.
	/// </summary>
	private void ClearSquadronMatchData()
	{
		if (this.SquadronMatchUnregistered != null)
		{
			foreach (GalaxySquadronMatch squadronMatch in this.SquadronMatches)
			{
				this.SquadronMatchUnregistered(this, new SquadronMatchEventArgs
				{
					Match = squadronMatch
				});
			}
		}
		this.squadronMatchesByGUID.Clear();
		for (int i = 0; i < this.squadronDuelTrajectoryProvidersPool.Count; i++)
		{
			UnityEngine.Object.DestroyImmediate(this.squadronDuelTrajectoryProvidersPool[i].gameObject);
		}
		this.squadronDuelTrajectoryProvidersPool.Clear();
	}
	#endregion
	private List<GalaxyEncounterGroup> groups = new List<GalaxyEncounterGroup>();

	/// <summary>
	/// Random.Range with integer bounds excludes the upper bound, so every prefab index can be
	/// chosen. The new object is parented to this encounter and is kept only if it carries a
	/// GalaxySquadronDuelTrajectoryProvider.
	/// </summary>
	private GalaxySquadronDuelTrajectoryProvider AddSquadronDuelTrajectoryProvider()
	{
		int prefabIndex = UnityEngine.Random.Range(0, this.squadronDuelTrajectoryProviderPrefabs.Length);
		GameObject prefab = this.squadronDuelTrajectoryProviderPrefabs[prefabIndex];
		GameObject newProviderObject = UnityEngine.Object.Instantiate<GameObject>(prefab);
		if (newProviderObject != null)
		{
			newProviderObject.transform.parent = base.transform;
			GalaxySquadronDuelTrajectoryProvider newProvider = newProviderObject.GetComponent<GalaxySquadronDuelTrajectoryProvider>();
			if (newProvider != null)
			{
				this.squadronDuelTrajectoryProvidersPool.Add(newProvider);
				return newProvider;
			}
		}
		return null;
	}

	#region Public events
	/// <summary>
	/// Raised from GalaxyEncounterShip_DestructionComplete, with this encounter as the sender.
	/// </summary>
	public event EventHandler<GalaxyEncounterShipDestructionEventArgs> ShipDestruction;

	public event EventHandler<GalaxyEncounterShipSimulationPropertyChangedEventArgs> ShipSimulationPropertyChanged;

	public event EventHandler<GalaxyEncounterStateChangedEventArgs> StateChanged;

	public event EventHandler<GalaxyEncounterPhaseSkippingStatusChangedEventArgs> PhaseSkippingStatusChanged;
	#endregion
	#region Public properties
	/// <summary>
	/// Points at the encounter most recently started by StartBattle; it is cleared when that
	/// encounter unloads.
	/// </summary>
	public static GalaxyEncounter DebugRunningGalaxyEncounter;

	/// <summary>
	/// The encounter currently shown in manual mode. LoadAsync interrupts the previous one, and
	/// StopBattle clears this field.
	/// </summary>
	public static GalaxyEncounter CurrentManualGalaxyEncounter;

	/// <summary>
	/// When true, the LoadingWaitForPlayer state proceeds without a key or mouse press.
	/// </summary>
	public static bool DoNotWaitForPlayerInput;
	
	/// <summary>
	/// True from StartLoading until StartBattle, including the PrepareRunning state.
	/// </summary>
	public bool IsLoading
	{
		get
		{
			return this.State == GalaxyEncounter.GalaxyEncounterState.Loading || this.State == GalaxyEncounter.GalaxyEncounterState.LoadingWaitForPlayer || this.State == GalaxyEncounter.GalaxyEncounterState.PrepareRunning;
		}
	}

	public GalaxyEncounter.GalaxyEncounterState State
	{
		get
		{
			return this.state;
		}
		// Raises StateChanged on every assignment, even when the value is unchanged.
		private set
		{
			GalaxyEncounter.GalaxyEncounterState previousState = this.state;
			this.state = value;
			if (this.StateChanged != null)
			{
				this.StateChanged(this, new GalaxyEncounterStateChangedEventArgs(this, previousState, this.state));
			}
		}
	}

	public Encounter Encounter { get; private set; }

	public GalaxyEncounterArena GalaxyEncounterArena { get; private set; }

	public CameraAlterationController CameraAlterationController { get; private set; }

	public GalaxyEncounter.PhaseSkippingStatus PhaseSkippingStatusCurrent
	{
		get
		{
			return this.phaseSkippingStatusCurrent;
		}
		// Raises PhaseSkippingStatusChanged on every assignment.
		private set
		{
			GalaxyEncounter.PhaseSkippingStatus previousStatus = this.phaseSkippingStatusCurrent;
			this.phaseSkippingStatusCurrent = value;
			if (this.PhaseSkippingStatusChanged != null)
			{
				this.PhaseSkippingStatusChanged(this, new GalaxyEncounterPhaseSkippingStatusChangedEventArgs(this, previousStatus, this.phaseSkippingStatusCurrent));
			}
		}
	}

	public bool CanSkipCurrentPhase
	{
		get
		{
			return this.PhaseSkippingStatusCurrent == GalaxyEncounter.PhaseSkippingStatus.Allowed;
		}
	}

	/// <summary>
	/// Time advances while the encounter waits for the player, so CurrentTime can climb from -0.5
	/// to 0. It does not advance in Inactive, Loading or Released.
	/// </summary>
	public bool CanUpdateTime
	{
		get
		{
			return this.State == GalaxyEncounter.GalaxyEncounterState.Running || this.State == GalaxyEncounter.GalaxyEncounterState.PreparingSkipping || this.State == GalaxyEncounter.GalaxyEncounterState.Skipping || this.State == GalaxyEncounter.GalaxyEncounterState.PrepareRunning || this.State == GalaxyEncounter.GalaxyEncounterState.LoadingWaitForPlayer;
		}
	}

	public double CurrentTime { get; private set; }

	public float DeltaTime { get; private set; }

	/// <summary>
	/// Combined scale applied to frame time. Example: an encounter speed of 2 and a local factor of
	/// 50 during skipping give 100.
	/// </summary>
	public float DeltaTimeScaleFactor
	{
		get
		{
			return this.EncounterSpeedScaleFactor * this.deltaTimeScaleFactorLocal;
		}
	}

	public float DeltaTimeScaleFactorLocal
	{
		get
		{
			return this.deltaTimeScaleFactorLocal;
		}
		// Setting it immediately reapplies the combined scale to animators and entities.
		private set
		{
			this.deltaTimeScaleFactorLocal = value;
			this.OnSpeedScaleFactorChanged();
		}
	}

	/// <summary>
	/// Returns 1 until the Encounter is known.
	/// </summary>
	public float EncounterSpeedScaleFactor
	{
		get
		{
			if (this.Encounter != null)
			{
				return this.Encounter.SpeedScaleFactor;
			}
			return 1f;
		}
	}

	/// <summary>
	/// Fraction of the battle phases elapsed, clamped to [0,1]. Example: phases starting at 5 s
	/// with a total of 100 s give 0.5 at CurrentTime 55.
	/// </summary>
	public float CurrentBattleTimeRatio
	{
		get
		{
			return Mathf.Clamp01((float)((this.CurrentTime - this.battlePhasesStartTime) / this.battlePhasesTotalDuration));
		}
	}

	public static int EncounterLayerIndex = 11;

	public static float MaximumSpeedScale = 4f;

	/// <summary>
	/// The wrapper is created once and remains a live view of the groups list.
	/// </summary>
	public ReadOnlyCollection<GalaxyEncounterGroup> Groups
	{
		get
		{
			if (this.cachedGroups == null)
			{
				this.cachedGroups = this.groups.AsReadOnly();
			}
			return this.cachedGroups;
		}
	}

	public bool IsPaused
	{
		get
		{
			return this.isPaused;
		}
	}

	public bool HasBeenLoaded
	{
		get
		{
			return this.hasBeenLoaded;
		}
	}

	public float CurrentOverviewAnimation
	{
		get
		{
			return this.overviewTransitionProportion;
		}
	}

	/// <summary>
	/// Enables or disables the NoiseAndScratches image effect on each arena camera that has one.
	/// Without an arena or cameras it logs a warning and does nothing.
	/// </summary>
	private bool BattleFilmGrainEnabled
	{
		set
		{
			if (this.GalaxyEncounterArena == null)
			{
				Diagnostics.LogWarning("No arena found.");
				return;
			}
			if (this.GalaxyEncounterArena.ArenaCameras == null)
			{
				Diagnostics.LogWarning("No camera found.");
				return;
			}
			for (int i = 0; i < this.GalaxyEncounterArena.ArenaCameras.Length; i++)
			{
				UnityStandardAssets.ImageEffects.NoiseAndScratches noiseAndScratches = this.GalaxyEncounterArena.ArenaCameras[i].GetComponent<UnityStandardAssets.ImageEffects.NoiseAndScratches>();
				if (noiseAndScratches != null)
				{
					noiseAndScratches.enabled = value;
				}
			}
		}
	}

	/// <summary>
	/// Looked up on first use and then cached.
	/// </summary>
	private IVideoOptionsService VideoOptionsService
	{
		get
		{
			if (this.videoOptionsService == null)
			{
				this.videoOptionsService = Services.GetService<IVideoOptionsService>();
			}
			return this.videoOptionsService;
		}
	}
	#endregion
	#region Unity engine behaviours
	public bool CanHandleInput()
	{
		return this.State == GalaxyEncounter.GalaxyEncounterState.Running;
	}
	#endregion
	#region Utilities methods
	/// <summary>
	/// Handles every encounter whose local contender belongs to empire and whose GameObject is
	/// known and not Released. For each, it pushes the rest of its reports to the model and tears
	/// it down. LoadAsync calls this before a new battle for the same empire starts.
	/// </summary>
	public static void ShutdownRunningGalaxyEncounters(Empire empire)
	{
		IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
		if (galaxyEntityFactoryService != null)
		{
			IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
			if (encounterRepositoryService != null)
			{
				foreach (Encounter encouter in encounterRepositoryService.Encounters)
				{
					EncounterContender contender = encouter.GetLocalContender();
					if (contender != null && contender.Empire == empire)
					{
						GameObject encounterGameObject = null;
						if (galaxyEntityFactoryService.TryGetValue(encouter.GUID, out encounterGameObject))
						{
							GalaxyEncounter galaxyEncounter = encounterGameObject.GetComponent<GalaxyEncounter>();
							if (galaxyEncounter != null && galaxyEncounter.State != GalaxyEncounter.GalaxyEncounterState.Released)
							{
								galaxyEncounter.FinalizeParseReport();
								galaxyEncounter.TerminateBattle();
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Doubles the speed; when paused it doubles the speed saved at pause, which also resumes
	/// playback. Example: 1 becomes 2, then 4, then 8 is clamped to 4. Returns the speed read back
	/// from the Encounter.
	/// </summary>
	public float IncreaseEncounterSpeed()
	{
		if (this.isPaused)
		{
			this.RequestEncounterSpeedScaleChange(this.previousEncounterSpeedScaleFactor * 2f);
		}
		else
		{
			this.RequestEncounterSpeedScaleChange(this.EncounterSpeedScaleFactor * 2f);
		}
		return this.EncounterSpeedScaleFactor;
	}

	/// <summary>
	/// Halves the speed; RequestEncounterSpeedScaleChange raises values below 1/64 to 1/64.
	/// </summary>
	public float DecreaseEncounterSpeed()
	{
		if (this.isPaused)
		{
			this.RequestEncounterSpeedScaleChange(this.previousEncounterSpeedScaleFactor * 0.5f);
		}
		else
		{
			this.RequestEncounterSpeedScaleChange(this.EncounterSpeedScaleFactor * 0.5f);
		}
		return this.EncounterSpeedScaleFactor;
	}

	public float ResetEncounterSpeed()
	{
		this.RequestEncounterSpeedScaleChange(1f);
		return this.EncounterSpeedScaleFactor;
	}

	/// <summary>
	/// Pausing saves the speed and sets it to 0; resuming restores the saved speed. isPaused
	/// changes only when the Encounter reports the new speed through Encounter_SpeedScaleChanged.
	/// </summary>
	public void RequestEncounterPaused(bool paused)
	{
		if (this.isPaused != paused)
		{
			if (paused)
			{
				this.previousEncounterSpeedScaleFactor = this.EncounterSpeedScaleFactor;
				this.RequestEncounterSpeedScaleChange(0f);
			}
			else
			{
				this.RequestEncounterSpeedScaleChange(this.previousEncounterSpeedScaleFactor);
			}
		}
	}

	/// <summary>
	/// Speed keys are ignored while paused, and the pause key always toggles. Returns true when the
	/// action was consumed.
	/// </summary>
	public bool HandleInput(StaticString inputAction)
	{
		if (!this.isPaused)
		{
			if (inputAction == InputAction.EncounterSpeedUp)
			{
				this.IncreaseEncounterSpeed();
				return true;
			}
			if (inputAction == InputAction.EncounterSlowDown)
			{
				this.DecreaseEncounterSpeed();
				return true;
			}
			if (inputAction == InputAction.EncounterResetSpeed)
			{
				this.ResetEncounterSpeed();
				return true;
			}
		}
		if (inputAction == InputAction.EncounterPause)
		{
			this.RequestEncounterPaused(!this.isPaused);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Switches the local contender to the Auto encounter mode.
	/// </summary>
	public void InterruptBattle()
	{
		this.SetEncounterModeForLocalContender(EncounterMode.Auto, false);
	}

	/// <summary>
	/// Marks skipping as pending and asks the Encounter to jump; the skip itself starts in
	/// Encounter_JumpToPhaseRequested.
	/// </summary>
	public void SkipCurrentPhase()
	{
		this.PhaseSkippingStatusCurrent = GalaxyEncounter.PhaseSkippingStatus.Pending;
		this.Encounter.OnJumpToPhase(1);
	}

	/// <summary>
	/// During the initial execution, the change is posted as an order, and only when the mode
	/// differs. Otherwise, or when forbidOrder is set, the contender's mode is written directly.
	/// Throws when the player controller service is missing.
	/// </summary>
	public void SetEncounterModeForLocalContender(EncounterMode newMode, bool forbidOrder = false)
	{
		if (this.localContender == null)
		{
			return;
		}
		if (this.Encounter.IsInitialExecution && !forbidOrder)
		{
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepositoryService == null)
			{
				throw new Diagnostics.Exception("The IPlayerControllerRepositoryService could not be found.");
			}
			OrderSetEncounterContendersMode order = null;
			if (this.localContender != null && this.localContender.EncounterMode != newMode)
			{
				order = new OrderSetEncounterContendersMode(this.Encounter.GUID, this.localContender.Group.Index, this.localContender.Empire.Index, newMode);
				playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
		}
		else
		{
			this.localContender.EncounterMode = newMode;
		}
	}
	#endregion
	#region Override GalaxyEntityBehaviour
	/// <summary>
	/// Runs after the base ignite: it resolves the shader id, resets the clock to -0.5 and the
	/// overview threshold, hooks the Encounter and the end turn service, and leaves the state
	/// Inactive. Loading waits for Encounter_StateChanged.
	/// </summary>
	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);
		GalaxyEncounter.overviewShaderPropertyId = ((GalaxyEncounter.overviewShaderPropertyId != -1) ? GalaxyEncounter.overviewShaderPropertyId : Cyrotor.Unity.Graphics.HxGlobalShaderState.PropertyToId(GalaxyEncounter.OverviewShaderProperty));
		this.CurrentTime = -0.5;
		this.DeltaTime = 0f;
		this.calculatedOverviewMinY = -1f;
		if (base.GameEntity is Encounter)
		{
			Encounter encounter = base.GameEntity as Encounter;
			if (encounter == null)
			{
				throw new Diagnostics.Exception("Trying to ignite a GalaxyEncounter without a valid Encounter.");
			}
			this.Encounter = encounter;
			this.Encounter.StateChanged += this.Encounter_StateChanged;
			this.Encounter.PhasesDurationChanged += this.Encounter_PhasesDurationChanged;
		}
		this.endTurnService = Services.GetService<IEndTurnService>();
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
		}
		this.State = GalaxyEncounter.GalaxyEncounterState.Inactive;
		yield break;
	}
	
	/// <summary>
	/// Replays a finished encounter for the given empire. It restores the Encounter, fills in the
	/// local contender and Encounter only where they are unset, and starts LoadAsync with an
	/// exception callback.
	/// </summary>
	public void StartPostExecutionWatch(int empireIndex, Encounter encounter)
	{
		this.CurrentTime = -0.5;
		this.DeltaTime = 0f;
		encounter.RestoreForPostExecutionWatch(empireIndex);
		if (this.localContender == null)
		{
			this.localContender = encounter.GetLocalContender();
		}
		if (this.Encounter == null)
		{
			this.Encounter = encounter;
		}
		Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.LoadAsync(), new EventHandler<CoroutineExceptionEventArgs>(LoadAsync_CoroutineExceptionCallback));
	}
	private float endWatchTimer = 0f;
	/// <summary>
	/// A non-zero delay arms the end timer in encounter seconds, and zero terminates at once. A
	/// negative delay arms nothing, because Update counts down only a positive timer.
	/// </summary>
	public void OnWatchComplete(float delay)
	{
		if(delay != 0f)
		{
			endWatchTimer = delay;
		}
		else
		{
			TerminateBattle();
		}
	}

	/// <summary>
	/// Unload returns early when loading never finished, so in that case the subscriptions made by
	/// Ignite are removed here.
	/// </summary>
	public override void Release(GalaxyEntity.UnbindType unbindType)
	{
		base.Release(unbindType);
		if (!this.hasBeenLoaded)
		{
			this.UnsubscribeEncounterEvents();
		}
		this.Unload();
	}

	/// <summary>
	/// Shared by Unload and by Release of an encounter whose load has not finished.
	/// </summary>
	private void UnsubscribeEncounterEvents()
	{
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			this.endTurnService = null;
		}
		// The mode handler is attached in LoadAsync; removing it from a contender that never had
		// it is harmless.
		if (this.localContender != null)
		{
			this.localContender.EncounterModeChanged -= this.EncounterContender_EncounterModeChanged;
			this.localContender = null;
		}
		if (this.Encounter != null)
		{
			this.Encounter.StateChanged -= this.Encounter_StateChanged;
			this.Encounter.PhasesDurationChanged -= this.Encounter_PhasesDurationChanged;
		}
	}

	/// <summary>
	/// Coroutine that builds the playback. Before anything visual is created, it stops quietly if
	/// the active player is not a contender, if the Encounter is retreating, or if the local
	/// contender is not in manual mode.
	/// </summary>
	private IEnumerator LoadAsync()
	{
		if (this.Encounter == null)
		{
			throw new Diagnostics.Exception("The Encounter cannot be null.");
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService == null)
		{
			throw new Diagnostics.Exception("The IPlayerControllerRepositoryService could not be found.");
		}
		if (playerControllerRepositoryService.ActivePlayerController == null || playerControllerRepositoryService.ActivePlayerController.Empire == null)
		{
			throw new Diagnostics.Exception("The active player controller does not control any empire.");
		}
		// Throws when services or the player's empire are missing; the callback passed by
		// StartPostExecutionWatch logs such exceptions.
		this.localContender = this.Encounter.GetContenderByEmpireIndex(playerControllerRepositoryService.ActivePlayerController.Empire.Index);
		if (this.localContender == null)
		{
			yield break;
		}
		GalaxyEncounter.ShutdownRunningGalaxyEncounters(this.localContender.Empire);
		GalaxyGroundBattle.ShutdownRunningGalaxyGroundBattle(this.localContender.Empire);
		// Subscribed before the mode check, so a later switch to Retreat during a running battle
		// can terminate it.
		this.localContender.EncounterModeChanged += this.EncounterContender_EncounterModeChanged;
		if (this.Encounter.EncounterMode == EncounterMode.Retreat || this.localContender.EncounterMode != EncounterMode.Manual)
		{
			yield break;
		}
		if (GalaxyEncounter.CurrentManualGalaxyEncounter != null)
		{
			GalaxyEncounter.CurrentManualGalaxyEncounter.InterruptBattle();
		}
		GalaxyEncounter.CurrentManualGalaxyEncounter = this;
		// Other renderers are disabled for the battle. Unload re-enables the ship design renderer,
		// and StopBattle resumes notification popping.
		IShipDesignRendererService shipDesignRendererService = Services.GetService<IShipDesignRendererService>();
		if (shipDesignRendererService != null)
		{
			shipDesignRendererService.Disable();
		}
		IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
		if (discoveryRendererService != null)
		{
			discoveryRendererService.Disable();
		}
		IExternalViewRendererService externalRendererService = Services.GetService<IExternalViewRendererService>();
		if (externalRendererService != null)
		{
			externalRendererService.Disable();
		}
		IGuiNotificationService guiNotificationService = Services.GetService<IGuiNotificationService>();
		if(guiNotificationService != null)
		{
			guiNotificationService.PauseNotificationPopping = true;
		}
		BattleLoadingWindow loadingScreen = this.StartLoading();
		if (loadingScreen != null)
		{
			// Waits until the loading window no longer reports Showing before creating the arena.
			while (loadingScreen.Showing)
			{
				yield return null;
			}
		}
		if (this.EncounterArenaPrefab != null)
		{
			GameObject arenaGameObject = UnityEngine.Object.Instantiate<GameObject>(this.EncounterArenaPrefab);
			if (arenaGameObject != null)
			{
				this.GalaxyEncounterArena = arenaGameObject.GetComponent<GalaxyEncounterArena>();
				// Adds the component when the prefab lacks it, and throws if AddComponent fails.
				if (this.GalaxyEncounterArena == null)
				{
					this.GalaxyEncounterArena = arenaGameObject.AddComponent<GalaxyEncounterArena>();
					if (this.GalaxyEncounterArena == null)
					{
						throw new Diagnostics.Exception("The GalaxyEncounterArena could not be found on the prefab {0} and the AddComponent function failed.", new object[]
						{
							this.EncounterArenaPrefab.name
						});
					}
				}
				arenaGameObject.transform.parent = base.transform;
				// The registry stores the film grain option as text, and only the exact string
				// True enables it.
				if (Cyrotor.Unity.Framework.Application.Registry.GetValue(Cyrotor.Unity.Video.VideoManager.Registers.BattleFilmGrain) == "True")
				{
					this.BattleFilmGrainEnabled = true;
				}
				else
				{
					this.BattleFilmGrainEnabled = false;
				}
				if (VideoOptionsService != null)
				{
					VideoOptionsService.BattleFilmGrainChange += this.VideoOptionsService_BattleFilmGrainChange;
				}
				yield return this.GalaxyEncounterArena.Ignite(this.Encounter.Arena, this);
			}
		}
		Transform parentTransform = base.transform;
		if (this.GalaxyEncounterArena != null)
		{
			parentTransform = this.GalaxyEncounterArena.transform;
		}
		this.cameraModeCurrent = GalaxyEncounter.CameraMode.Realization;
		BuildDirector();
		// Waits until the Encounter is replayable and in Report state, or Finished, before
		// restoring entity simulation and building groups.
		while ((!this.Encounter.CanBeReplayed || this.Encounter.State != EncounterState.Report) && this.Encounter.State != EncounterState.Finished)
		{
			yield return null;
		}
		this.Encounter.RestoreEntitiesSimulation();
		for (int groupIndex = 0; groupIndex < this.Encounter.Groups.Length; groupIndex++)
		{
			EncounterGroup group = this.Encounter.Groups[groupIndex];
			// Spectator and undefined groups get no visual group.
			if (group.Role == EncounterGroupRole.Spectator || group.Role == EncounterGroupRole.Undefined)
			{
				continue;
			}
			GameObject groupGameObject = new GameObject("Group#" + group.Index);
			GalaxyEncounterGroup galaxyGroup = groupGameObject.AddComponent<GalaxyEncounterGroup>();
			if (galaxyGroup != null)
			{
				groupGameObject.transform.parent = parentTransform;
				yield return galaxyGroup.Ignite(group, this);
				this.Register(galaxyGroup);
				this.groups.Add(galaxyGroup);
				// Only the group containing the local contender becomes the Director's owner.
				if (this.Director != null && group.Contenders.Contains(this.localContender))
				{
					this.Director.BindOwner(galaxyGroup);
				}
			}
		}
		// Must follow group creation, because LoadAudio walks groups, flotillas and ships.
		this.LoadAudio();
		PopulateDirectorShots();
		// One pooled salvo per registered weapon module.
		int poolCapacity = 0;
		foreach (IGalaxyEncounterEntity entity in this.entitiesByGUID.Values)
		{
			if (entity is GalaxyEncounterModule_Weapon)
			{
				poolCapacity++;
			}
		}
		InitSalvosPool(poolCapacity);
		InitSquadronDuelTrajectoryProvidersPool(3);
		System.GC.Collect();
		this.CameraAlterationController = new CameraAlterationController();
		// Jump and speed events are hooked only in manual mode; Unload unhooks them under the same
		// check.
		if (this.Encounter.EncounterMode == EncounterMode.Manual)
		{
			this.Encounter.JumpToPhaseRequested += this.Encounter_JumpToPhaseRequested;
			this.Encounter.SpeedScaleChanged += this.Encounter_SpeedScaleChanged;
		}
		this.State = GalaxyEncounter.GalaxyEncounterState.LoadingWaitForPlayer;
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
			if (galaxyView != null)
			{
				galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_Encounter), new object[]
				{
					this
				});
			}
		}
		// Assigning through the property pushes the scale to animators and entities now that they
		// exist.
		this.DeltaTimeScaleFactorLocal = 1f;
		this.PhaseSkippingStatusCurrent = GalaxyEncounter.PhaseSkippingStatus.Allowed;
		this.Encounter.HasBeenWatched = true;
		this.hasBeenLoaded = true;
		yield break;
	}

	/// <summary>
	/// Clears the debug pointer even when nothing was loaded. Order matters: subscriptions go
	/// first, audio is unloaded while groups still exist, and the arena is destroyed after the
	/// groups. The state ends as Released, with timers and flags reset for a possible reload.
	/// </summary>
	private void Unload()
	{
		if (GalaxyEncounter.DebugRunningGalaxyEncounter == this)
		{
			GalaxyEncounter.DebugRunningGalaxyEncounter = null;
		}
		if (!this.hasBeenLoaded)
		{
			return;
		}
		this.UnsubscribeEncounterEvents();
		if (this.Encounter != null)
		{
			if (this.Encounter.EncounterMode == EncounterMode.Manual)
			{
				this.Encounter.JumpToPhaseRequested -= this.Encounter_JumpToPhaseRequested;
				this.Encounter.SpeedScaleChanged -= this.Encounter_SpeedScaleChanged;
			}
			this.Encounter = null;
		}
		this.UnloadAudio();
		this.ClearShipsList();
		this.ClearAnimatorHandlersList();
		this.ClearMotionControllersList();
		this.ClearGuiBattleCardHoldersList();
		this.ClearObstacleList();
		this.ClearSquadronMatchData();
		for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
		{
			this.groups[groupIndex].Release();
			UnityEngine.Object.DestroyImmediate(this.groups[groupIndex].gameObject);
		}
		this.groups.Clear();
		if (this.GalaxyEncounterArena != null)
		{
			if (VideoOptionsService != null)
			{
				VideoOptionsService.BattleFilmGrainChange -= this.VideoOptionsService_BattleFilmGrainChange;
			}
			this.GalaxyEncounterArena.Release();
			UnityEngine.Object.DestroyImmediate(this.GalaxyEncounterArena.gameObject);
			this.GalaxyEncounterArena = null;
		}
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null && viewService.CurrentView is GalaxyView)
		{
			(viewService.CurrentView as GalaxyView).RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), new object[0]);
		}
		IShipDesignRendererService shipDesignRendererService = Services.GetService<IShipDesignRendererService>();
		if (shipDesignRendererService != null)
		{
			shipDesignRendererService.Enable();
		}
		if (this.CameraAlterationController != null)
		{
			this.CameraAlterationController.Dispose();
			this.CameraAlterationController = null;
		}
		this.entitiesByGUID.Clear();
		this.pendingEncounterReports.Clear();
		this.currentEncounterReport = null;
		this.loadingScreenBattle = null;
		ReleaseDirector();
		this.ReleaseSalvosPool();
		this.State = GalaxyEncounter.GalaxyEncounterState.Released;
		endWatchTimer = 0f;
		localContenderReadyHasBeenRequested = false;
		this.hasBeenLoaded = false;
	}

	/// <summary>
	/// Sends one design-load event per ship in every flotilla, then the battle-load event, and lets
	/// audio entities with ship tags play.
	/// </summary>
	private void LoadAudio()
	{
		Cyrotor.WeakReference<IAudioModulesService> audioModulesServiceWeakRef = Services.GetServiceWeakRef<IAudioModulesService>();
		for (int groupIndex = 0; groupIndex < this.Groups.Count; groupIndex++)
		{
			GalaxyEncounterGroup group = this.Groups[groupIndex];
			for (int flotillaIndex = 0; flotillaIndex < group.Flotillas.Count; flotillaIndex++)
			{
				GalaxyEncounterFlotilla flotilla = group.Flotillas[flotillaIndex];
				for (int shipIndex = 0; shipIndex < flotilla.Ships.Length; shipIndex++)
				{
					GalaxyEncounterShip ship = flotilla.Ships[shipIndex];
					audioModulesServiceWeakRef.Target.SendEventToAudioModules(Audio.ModuleEvents.ShipDesignLoad, new object[]
					{
						ship.EncounterShip.ShipDesign
					});
				}
			}
		}
		audioModulesServiceWeakRef.Target.SendEventToAudioModules(Audio.ModuleEvents.BattleLoad, new object[0]);
		IAudioService audioService = Services.GetService<IAudioService>();
		audioService.AllowAudioEntitiesByTag(Audio.ShipTags);
	}

	/// <summary>
	/// Undoes LoadAudio in reverse order: ship tags are muted and the battle is unloaded before
	/// each ship design.
	/// </summary>
	private void UnloadAudio()
	{
		IAudioService audioService = Services.GetService<IAudioService>();
		audioService.IgnoreAudioEntitiesByTag(Audio.ShipTags);
		Cyrotor.WeakReference<IAudioModulesService> audioModulesServiceWeakRef = Services.GetServiceWeakRef<IAudioModulesService>();
		audioModulesServiceWeakRef.Target.SendEventToAudioModules(Audio.ModuleEvents.BattleUnload, new object[0]);
		for (int groupIndex = 0; groupIndex < this.Groups.Count; groupIndex++)
		{
			GalaxyEncounterGroup group = this.Groups[groupIndex];
			for (int flotillaIndex = 0; flotillaIndex < group.Flotillas.Count; flotillaIndex++)
			{
				GalaxyEncounterFlotilla flotilla = group.Flotillas[flotillaIndex];
				for (int shipIndex = 0; shipIndex < flotilla.Ships.Length; shipIndex++)
				{
					GalaxyEncounterShip ship = flotilla.Ships[shipIndex];
					audioModulesServiceWeakRef.Target.SendEventToAudioModules(Audio.ModuleEvents.ShipDesignUnload, new object[]
					{
						ship.EncounterShip.ShipDesign
					});
				}
			}
		}
	}

	/// <summary>
	/// Uses the same order-or-direct pattern as SetEncounterModeForLocalContender; returns false
	/// only when there is no local contender.
	/// </summary>
	private bool SetStateForLocalContender(EncounterContenderState state)
	{
		if (this.localContender == null)
		{
			return false;
		}
		if (this.Encounter.IsInitialExecution)
		{
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepositoryService == null)
			{
				throw new Diagnostics.Exception("The IPlayerControllerRepositoryService could not be found.");
			}
			OrderSetEncounterContendersState order = null;
			order = new OrderSetEncounterContendersState(this.Encounter.GUID, this.localContender.Group.Index, this.localContender.Empire.Index, state);
			playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
		}
		else
		{
			this.localContender.SetState(state);
		}
		return true;
	}

	/// <summary>
	/// Clamps to at most 4, and positive values to at least 1/64; 0 passes through as the pause
	/// value. Example: 0.03 halved gives 0.015, which is raised to 0.015625.
	/// </summary>
	private void RequestEncounterSpeedScaleChange(float speedScaleFactor)
	{
		if (this.localContender == null)
		{
			return;
		}
		if (speedScaleFactor > 4f)
		{
			speedScaleFactor = 4f;
		}
		else if (speedScaleFactor > 0f && speedScaleFactor < 0.015625f)
		{
			speedScaleFactor = 0.015625f;
		}
		this.Encounter.SpeedScaleFactor = speedScaleFactor;
	}

	/// <summary>
	/// Posts one of two 2D audio events each time the pause state changes.
	/// </summary>
	private void SetEncounterPaused(bool paused)
	{
		if (this.isPaused != paused)
		{
			this.isPaused = paused;
			IAudioService audioService = Services.GetService<IAudioService>();
			if (audioService != null)
			{
				if (this.isPaused)
				{
					audioService.Post2DEvent(0xF6448A3E);
				}
				else
				{
					audioService.Post2DEvent(0x98639E41);
				}
			}
		}
	}

	/// <summary>
	/// Applies the encounter speed times the local factor to every animator of each animator
	/// handler, and notifies every entity.
	/// </summary>
	private void OnSpeedScaleFactorChanged()
	{
		float timeScaleFactor = this.DeltaTimeScaleFactor;
		for (int i = 0; i < animatorHandlers.Count; i++)
		{
			for (int j = 0; j < animatorHandlers[i].Animators.Count; j++)
			{
				animatorHandlers[i].Animators[j].speed = timeScaleFactor;
			}
		}
		foreach (IGalaxyEncounterEntity entity in this.Entities)
		{
			entity.OnTimeScaleChanged(timeScaleFactor);
		}
	}

	/// <summary>
	/// Per-frame order: advance the scaled clock, run state transitions, count down the end timer
	/// and play due report instructions. Then update entities in three full passes, so each pass
	/// sees every entity finished with the previous one.
	/// </summary>
	private void Update()
	{
		#region Updating time and state
		if (this.CanUpdateTime)
		{
			// Frame time scaled by speed and local factor; it is zero while paused because the
			// speed is 0.
			this.DeltaTime = Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
			this.DeltaTime *= this.DeltaTimeScaleFactor;
			this.CurrentTime += (double)this.DeltaTime;
		}
		if (this.State == GalaxyEncounter.GalaxyEncounterState.PreparingSkipping)
		{
			// Skipping starts once the clock passes the start time, and the local factor of 50
			// fast-forwards until the end time. There the clock snaps back to the end time and
			// normal speed resumes. Example: start 10.5, end 39.5, speed 1 and 0.02 s frames cover
			// 1 s per frame, about 29 frames.
			if (this.CurrentTime > this.battleSkippingStartTime)
			{
				this.DeltaTimeScaleFactorLocal = 50f;
				this.State = GalaxyEncounter.GalaxyEncounterState.Skipping;
			}
		}
		else if (this.State == GalaxyEncounter.GalaxyEncounterState.Skipping)
		{
			if (this.CurrentTime > this.battleSkippingEndTime)
			{
				this.DeltaTimeScaleFactorLocal = 1f;
				this.CurrentTime = this.battleSkippingEndTime;
				this.State = GalaxyEncounter.GalaxyEncounterState.Running;
			}
		}
		else if (this.State == GalaxyEncounter.GalaxyEncounterState.LoadingWaitForPlayer)
		{
			// A space press, a left click or DoNotWaitForPlayer confirms once. Confirming attaches
			// the battle screen and queues the phase reports, which moves the state to
			// PrepareRunning.
			if (!this.localContenderReadyHasBeenRequested)
			{
				if (UnityEngine.Input.GetKeyDown(KeyCode.Space) || UnityEngine.Input.GetMouseButtonDown(0) || DoNotWaitForPlayerInput)
				{
					this.localContenderReadyHasBeenRequested = true;
					this.loadingScreenBattle.ForbidCaptionTextRefresh = true;
					BattleScreen battleScreen = Gui.GuiService.GetWindow<BattleScreen>(true);
					if (battleScreen != null)
					{
						battleScreen.GalaxyEncounter = this;
					}
					this.RestorePhaseReportsAndDurations();
				}
			}
			// The clock runs up from -0.5 and is then held at 0 while the encounter waits.
			if (this.CurrentTime >= 0)
			{
				this.DeltaTime = 0f;
				this.CurrentTime = 0;
			}
		}
		else if (this.State == GalaxyEncounter.GalaxyEncounterState.PrepareRunning)
		{
			// Starts the battle as soon as the clock is at or past 0, snapping it to exactly 0.
			if (this.CurrentTime >= 0)
			{
				this.CurrentTime = 0;
				this.StartBattle();
			}
		}
		#endregion
		#region Watch End Timer
		// Counts down in scaled encounter time, so pausing also halts the countdown.
		if(endWatchTimer > 0)
		{
			endWatchTimer -= DeltaTime;
			if(endWatchTimer <= 0)
			{
				TerminateBattle();
			}
		}
		#endregion
		#region Updating report and ships damages
		this.RunOnFrame();
		foreach (IGalaxyEncounterEntity encounterEntity in this.Entities)
		{
			encounterEntity.PreUpdateEntity(this.CurrentTime);
		}
		foreach (IGalaxyEncounterEntity positionedEntity in this.Entities)
		{
			positionedEntity.UpdatePositionAndRotation(this.CurrentTime);
		}
		foreach (IGalaxyEncounterEntity updatedEntity in this.Entities)
		{
			updatedEntity.UpdateEntity(this.CurrentTime);
		}
		#endregion
	}
	
	/// <summary>
	/// Battle screen modes and ship damage records advance only while Running or Skipping, and
	/// damage records not while paused. Report parsing runs in every state but has nothing queued
	/// before the player confirms.
	/// </summary>
	private void RunOnFrame()
	{
		if (this.State == GalaxyEncounter.GalaxyEncounterState.Running || this.State == GalaxyEncounter.GalaxyEncounterState.Skipping)
		{
			this.UpdateBattleScreenState();
		}
		this.UpdateParseReport();
		if (this.State == GalaxyEncounter.GalaxyEncounterState.Running || this.State == GalaxyEncounter.GalaxyEncounterState.Skipping)
		{
			if (!this.isPaused)
			{
				for (int shipIndex = 0; shipIndex < this.ships.Count; shipIndex++)
				{
					this.ships[shipIndex].UpdateDamagesRecords(this.CurrentTime);
				}
			}
		}
	}

	/// <summary>
	/// Starts from the first arena camera, else the camera service's camera, else a 40 degree
	/// camera at the origin. The active camera mode may replace these parameters, which are then
	/// written to every arena camera and fed to UpdateOverview.
	/// </summary>
	private void LateUpdate()
	{
		if (this.State == GalaxyEncounter.GalaxyEncounterState.Running || this.State == GalaxyEncounter.GalaxyEncounterState.Skipping)
		{
			Camera[] arenaCameras = null;
			if (this.GalaxyEncounterArena != null)
			{
				arenaCameras = this.GalaxyEncounterArena.ArenaCameras;
			}
			Camera mainCamera = null;
			if (arenaCameras != null && arenaCameras.Length > 0)
			{
				mainCamera = arenaCameras[0];
			}
			else
			{
				ICameraService cameraService = Services.GetService<ICameraService>();
				if (cameraService != null && cameraService.Camera != null)
				{
					mainCamera = cameraService.Camera;
				}
			}
			CameraParameters cameraParameters = (mainCamera != null) ? new CameraParameters(mainCamera.fieldOfView, mainCamera.transform.position, mainCamera.transform.rotation) : new CameraParameters(40f, Vector3.zero, Quaternion.identity);
			switch (this.cameraModeCurrent)
			{
			case GalaxyEncounter.CameraMode.Free:
				if (this.CameraFPSController != null)
				{
					cameraParameters = new CameraParameters(this.CameraFPSController.FieldOfView, this.CameraFPSController.CameraPosition, this.CameraFPSController.CameraRotation);
				}
				break;
			case GalaxyEncounter.CameraMode.Realization:
				if (this.Director != null)
				{
					// In Realization the Director supplies the whole shot for the current
					// encounter time.
					cameraParameters = this.Director.GetCameraParametersAtTime(this.CurrentTime);
				}
				break;
			case GalaxyEncounter.CameraMode.Overview:
				if (this.CameraOverviewController != null)
				{
					cameraParameters = new CameraParameters(this.CameraOverviewController.FieldOfView, this.CameraOverviewController.CameraPosition, this.CameraOverviewController.CameraRotation);
				}
				break;
			}
			if (this.GalaxyEncounterArena != null)
			{
				if (arenaCameras != null && arenaCameras.Length > 0)
				{
					for(int cameraIndex = 0; cameraIndex < arenaCameras.Length; cameraIndex++)
					{
						arenaCameras[cameraIndex].transform.position = cameraParameters.Position;
						arenaCameras[cameraIndex].transform.rotation = cameraParameters.Rotation;
						arenaCameras[cameraIndex].fieldOfView = cameraParameters.FieldOfView;
					}
				}
				else
				{
					// Without arena cameras the service camera is moved instead, but only when an
					// arena exists.
					ICameraService fallbackCameraService = Services.GetService<ICameraService>();
					if (fallbackCameraService != null && fallbackCameraService.Camera != null)
					{
						Camera serviceCamera = fallbackCameraService.Camera;
						serviceCamera.transform.position = cameraParameters.Position;
						serviceCamera.transform.rotation = cameraParameters.Rotation;
						serviceCamera.fieldOfView = cameraParameters.FieldOfView;
					}
				}
			}
			this.UpdateOverview(cameraParameters);
		}
	}

	/// <summary>
	/// Sets the Loading state and shows the loading window bound to this encounter and its
	/// Encounter.
	/// </summary>
	private BattleLoadingWindow StartLoading()
	{
		this.State = GalaxyEncounter.GalaxyEncounterState.Loading;
		this.loadingScreenBattle = Gui.GuiService.GetWindow<BattleLoadingWindow>(true);
		this.loadingScreenBattle.Encounter = this.Encounter;
		this.loadingScreenBattle.GalaxyEncounter = this;
		Gui.GuiService.ShowWindow(this.loadingScreenBattle, false);
		return this.loadingScreenBattle;
	}

	/// <summary>
	/// Returns to Inactive, which IsLoading does not cover, so a following TerminateBattle takes
	/// the non-loading path.
	/// </summary>
	private void StopLoading()
	{
		this.State = GalaxyEncounter.GalaxyEncounterState.Inactive;
		Gui.GuiService.HideWindow<BattleLoadingWindow>(false);
	}

	private void PrepareStartBattle()
	{
		this.State = GalaxyEncounter.GalaxyEncounterState.PrepareRunning;
	}

	/// <summary>
	/// Called from PrepareRunning, which IsLoading counts, so the loading window is closed first.
	/// Disables the galaxy world camera while the battle is shown; StopBattle re-enables it.
	/// </summary>
	private void StartBattle()
	{
		if (this.IsLoading)
		{
			this.StopLoading();
		}
		Cyrotor.WeakReference<IAudioModulesService> audioModulesServiceWeakRef = Services.GetServiceWeakRef<IAudioModulesService>();
		audioModulesServiceWeakRef.Target.SendEventToAudioModules(Audio.ModuleEvents.BattleStart, new object[]
		{
			this.Encounter
		});
		CameraPreRenderHookHandler galaxyCamerasPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(0);
		galaxyCamerasPreRenderHookHandler.WorldCamera.enabled = false;
		this.ShowBattleScreen();
		this.State = GalaxyEncounter.GalaxyEncounterState.Running;
		GalaxyEncounter.DebugRunningGalaxyEncounter = this;
	}

	/// <summary>
	/// Undoes StartBattle and the notification pause from LoadAsync, and clears
	/// CurrentManualGalaxyEncounter if it is this encounter.
	/// </summary>
	private void StopBattle()
	{
		CameraPreRenderHookHandler galaxyCamerasPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(0);
		if (galaxyCamerasPreRenderHookHandler != null && galaxyCamerasPreRenderHookHandler.WorldCamera != null)
		{
			galaxyCamerasPreRenderHookHandler.WorldCamera.enabled = true;
		}
		this.HideBattleScreen();
		Cyrotor.WeakReference<IAudioModulesService> audioModulesServiceWeakRef = Services.GetServiceWeakRef<IAudioModulesService>();
		audioModulesServiceWeakRef.Target.SendEventToAudioModules(Audio.ModuleEvents.BattleStop, new object[]
		{
			this.Encounter
		});
		IGuiNotificationService guiNotificationService = Services.GetService<IGuiNotificationService>();
		if (guiNotificationService != null)
		{
			guiNotificationService.PauseNotificationPopping = false;
		}
		if (GalaxyEncounter.CurrentManualGalaxyEncounter == this)
		{
			GalaxyEncounter.CurrentManualGalaxyEncounter = null;
		}
	}

	/// <summary>
	/// Closes the loading window if still loading, otherwise the battle views, then unloads
	/// everything.
	/// </summary>
	private void TerminateBattle()
	{
		if (this.IsLoading)
		{
			this.StopLoading();
		}
		else
		{
			this.StopBattle();
		}
		this.Unload();
	}

	/// <summary>
	/// Forbids further skips right away; the state moves to PreparingSkipping only when the end
	/// time is after the start time.
	/// </summary>
	private void StartSkippingPhase(double skippingStartTime, double skippingEndTime)
	{
		this.PhaseSkippingStatusCurrent = GalaxyEncounter.PhaseSkippingStatus.Forbidden;
		this.battleSkippingStartTime = skippingStartTime;
		this.battleSkippingEndTime = skippingEndTime;
		if (this.battleSkippingEndTime > this.battleSkippingStartTime)
		{
			this.State = GalaxyEncounter.GalaxyEncounterState.PreparingSkipping;
		}
	}

	/// <summary>
	/// Called once the player confirms. Applies the phase durations to each flotilla's motion path,
	/// then requeues every phase report in order after the Director has planned its shots. Finally
	/// allows skipping and moves to PrepareRunning.
	/// </summary>
	private void RestorePhaseReportsAndDurations()
	{
		for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
		{
			GalaxyEncounterGroup encounterGroup = this.groups[groupIndex];
			for (int entityIndex = 0; entityIndex < encounterGroup.Flotillas.Count; entityIndex++)
			{
				encounterGroup.Flotillas[entityIndex].FlotillaMotionController.SetPathStepDurations(this.battlePhasesDuration);
			}
		}
		this.pendingEncounterReports.Clear();
		for (int phaseIndex = 0; phaseIndex < this.Encounter.PhaseReports.Count; phaseIndex++)
		{
			if (this.Director != null)
			{
				this.Director.ComputePhaseEditing(this.Encounter.PhaseReports[phaseIndex]);
			}
			this.pendingEncounterReports.Enqueue(this.Encounter.PhaseReports[phaseIndex]);
		}
		this.PhaseSkippingStatusCurrent = GalaxyEncounter.PhaseSkippingStatus.Allowed;
		this.PrepareStartBattle();
	}

	private void LoadAsync_CoroutineExceptionCallback(object sender, CoroutineExceptionEventArgs e)
	{
		View.LogError("An exception has been raised while initializing the GalaxyEncounter.", new object[0]);
		View.LogException(e.Exception);
	}
	#endregion
	#region Handling events
	/// <summary>
	/// Only the Encounter's Loading state starts LoadAsync, and here it runs without an exception
	/// callback.
	/// </summary>
	private void Encounter_StateChanged(object sender, EncounterStateChangedEventArgs args)
	{
		if (args.State == EncounterState.Loading)
		{
			Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.LoadAsync(), null);
		}
	}

	/// <summary>
	/// Stores the phase timing used by CurrentBattleTimeRatio and by
	/// RestorePhaseReportsAndDurations.
	/// </summary>
	private void Encounter_PhasesDurationChanged(object sender, EncounterPhasesDurationChangedEventArgs args)
	{
		this.battlePhasesStartTime = args.BattlePhasesStartTime;
		this.battlePhasesTotalDuration = args.BattlePhasesTotalDuration;
		this.battlePhasesDuration = args.PhasesDuration;
	}

	/// <summary>
	/// Searches the queued reports for the target phase and skips from half a second after now to
	/// half a second before its first active instruction. Example: at 10.0 with the first active
	/// instruction at 40.0, the window is 10.5 to 39.5. If that instruction starts within 1 s of
	/// now, no skip happens.
	/// </summary>
	private void Encounter_JumpToPhaseRequested(object sender, EncounterJumpToPhaseRequestedEventArgs args)
	{
		this.battleSkippingTargetPhaseIndex = args.TargetPhaseIndex;
		if (this.pendingEncounterReports.Count > 0)
		{
			foreach (EncounterPhaseReport phase in this.pendingEncounterReports)
			{
				if (phase.PhaseIndex == this.battleSkippingTargetPhaseIndex)
				{
					EncounterReportInstruction firstActiveInstruction = phase.GetFirstActiveInstruction();
					if (firstActiveInstruction != null)
					{
						this.StartSkippingPhase(this.CurrentTime + 0.5, firstActiveInstruction.StartTime - 0.5);
					}
				}
			}
		}
	}

	/// <summary>
	/// Reapplies the scale, then treats any speed at or below 0.00001 as paused.
	/// </summary>
	private void Encounter_SpeedScaleChanged(object sender, EncounterSpeedScaleChangedEventArgs args)
	{
		this.OnSpeedScaleFactorChanged();
		if (args.NewSpeedScaleFactor <= 0.00001f)
		{
			if (!this.isPaused)
			{
				this.SetEncounterPaused(true);
			}
		}
		else if (this.isPaused)
		{
			this.SetEncounterPaused(false);
		}
	}

	/// <summary>
	/// A retreat while Running pushes the remaining reports to the model and tears the battle down.
	/// </summary>
	private void EncounterContender_EncounterModeChanged(object sender, EncounterContenderModeChangedEventArgs args)
	{
		if (args.Mode == EncounterMode.Retreat && this.State == GalaxyEncounter.GalaxyEncounterState.Running)
		{
			this.FinalizeParseReport();
			this.TerminateBattle();
		}
	}

	private void OrderScaleEncounterSpeed_TicketRaised(object sender, TicketRaisedEventArgs args)
	{
		if (this.pendingSpeedScaleFactorChange)
		{
			this.pendingSpeedScaleFactorChange = false;
		}
	}

	private void VideoOptionsService_BattleFilmGrainChange(object sender, Cyrotor.Unity.Video.VideoBattleFilmGrainChangeEventArgs e)
	{
		this.BattleFilmGrainEnabled = e.BattleFilmGrainEnabled;
	}

	/// <summary>
	/// Ends the playback once the game client finishes and locks a turn at least one past the
	/// encounter's turn. Example: an encounter from turn 12 ends when turn 13 is locked.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) && this.endTurnService.Turn >= this.Encounter.GameTurn + 1)
		{
			this.TerminateBattle();
		}
	}
	#endregion

	private bool pendingSpeedScaleFactorChange = false;

	/// <summary>
	/// Extra playback multiplier local to this view: 1 normally, 50 while skipping.
	/// </summary>
	private float deltaTimeScaleFactorLocal = 1f;

	/// <summary>
	/// Speed saved on pause and restored on resume.
	/// </summary>
	private float previousEncounterSpeedScaleFactor = 1f;
	
	private ReadOnlyCollection<GalaxyEncounterGroup> cachedGroups;

	private GalaxyEncounter.GalaxyEncounterState state = GalaxyEncounter.GalaxyEncounterState.Inactive;

	private GalaxyEncounter.PhaseSkippingStatus phaseSkippingStatusCurrent = GalaxyEncounter.PhaseSkippingStatus.Forbidden;
	
	private bool isPaused = false;

	/// <summary>
	/// Phase index requested by the most recent jump.
	/// </summary>
	private int battleSkippingTargetPhaseIndex = -1;

	private BattleLoadingWindow loadingScreenBattle;

	private bool hasBeenLoaded;

	public GameObject EncounterArenaPrefab;

	private EncounterContender localContender;

	private double battlePhasesStartTime;

	private double battlePhasesTotalDuration;

	/// <summary>
	/// Per-phase durations handed to each flotilla's motion controller.
	/// </summary>
	private double[] battlePhasesDuration;

	private double battleSkippingEndTime;

	private double battleSkippingStartTime;

	/// <summary>
	/// Set when the player confirms the loading screen, so the confirmation runs only once; Unload
	/// resets it.
	/// </summary>
	private bool localContenderReadyHasBeenRequested = false;

	private IVideoOptionsService videoOptionsService;

	private IEndTurnService endTurnService;

	/// <summary>
	/// Lifecycle runs Inactive, Loading, LoadingWaitForPlayer, PrepareRunning, then Running.
	/// PreparingSkipping and Skipping are detours that lead back to Running, and Released follows
	/// Unload.
	/// </summary>
	public enum GalaxyEncounterState
	{
		Inactive,
		Loading,
		LoadingWaitForPlayer,
		PrepareRunning,
		Running,
		PreparingSkipping,
		Skipping,
		Released
	}

	public enum CameraMode
	{
		Realization,
		Free,
		Overview
	}

	/// <summary>
	/// Allowed until the first active instruction or a skip; Pending between SkipCurrentPhase and
	/// the jump event.
	/// </summary>
	public enum PhaseSkippingStatus
	{
		Allowed,
		Pending,
		Forbidden
	}
	
	/// <summary>
	/// Builds the shared dispatch tables once per process. Each instruction type and event type may
	/// appear only once, because Dictionary.Add throws on duplicates.
	/// </summary>
	static GalaxyEncounter()
	{
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_Spawn), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionSpawn));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_BattleEffect), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionBattleEffect));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_PrepareAttack), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionPrepareAttack));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_CreateSalvo), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionCreateSalvo));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_Event), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionEvent));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_EntityStatus), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionEntityStatus));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_UpdateProperty), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionUpdateProperty));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_Descriptor), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionDescriptor));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_Hit), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionHit));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_Destruction), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionDestruction));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_RegisterSquadronInMetaFormation), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionRegisterSquadronInMetaFormation));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_UnregisterSquadronFromMetaFormation), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionUnregisterSquadronFromMetaFormation));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_SquadronMotionIntention), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionSquadronMotionIntention));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_CreateSquadronMatch), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionCreateSquadronMatch));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_RegisterSquadronMatchContender), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionRegisterSquadronMatchContender));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_ActivateSquadronMatchContender), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionActivateSquadronMatchContender));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_UnregisterSquadronMatchContender), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionUnregisterSquadronMatchContender));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_DestroySquadronMatch), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionDestroySquadronMatch));
		GalaxyEncounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_SquadronAttack), new ParseReportInstructionDelegate(GalaxyEncounter.ParseReportInstructionSquadronAttack));
		GalaxyEncounter.parseReportInstructionEventDelegates.Add(EncounterEventType.BattleStart, new ParseReportInstructionEventDelegate(GalaxyEncounter.ParseReportInstructionEventBattleStart));
		GalaxyEncounter.parseReportInstructionEventDelegates.Add(EncounterEventType.BattleFinalization, new ParseReportInstructionEventDelegate(GalaxyEncounter.ParseReportInstructionEventBattleFinalization));
		GalaxyEncounter.parseReportInstructionEventDelegates.Add(EncounterEventType.DestructionComplete, new ParseReportInstructionEventDelegate(GalaxyEncounter.ParseReportInstructionEventDestructionComplete));
	}
}
