/*
 * Draws a preview of a fleet's route across the galaxy map: a current movement, a planned path, or
 * both. RenderPath turns them into a queue of PathDataToDisplay records: rounded curves at nodes,
 * markers for spent movement points, numbered turn markers, portal spans and an end marker.
 * DisplayMovement simulates movement-point spending along each leg to decide where markers go.
 * OnPreCullHook, subscribed in Load, rebuilds pooled marker GameObjects and Bezier curve lines
 * from that queue on each pre-cull callback, places the single portal object and drives the GPU
 * color-slot fades. RenderPath only appends to the queue, which is cleared only by ClearPathData
 * or Unload. While the queue is empty the visuals fade out and are released after discardDuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using UnityEngine;
using Cyrotor.Unity.Graphics;
using Services = Cyrotor.Unity.Framework.Services;
using Diagnostics = Cyrotor.Diagnostics;

public class PathRenderer : GalaxyViewTechniqueAncillary, IPathRendererService, IFleetTrajectoryComputingService
{
	/// <summary>
	/// Wraps one pooled marker GameObject with the Type and ControlPointIndex used to match it for
	/// reuse. State is Available while the instance sits inactive in the pool and NotAvailable
	/// while it is shown.
	/// </summary>
	public class PathPointInstance
	{
		public enum InstanceState
		{
			Available,
			NotAvailable
		}

		public GameObject GameObject
		{
			get;
			private set;
		}

		public Material Material
		{
			get;
			private set;
		}

		/// <summary>
		/// Reads and writes the world position of the wrapped GameObject's transform directly.
		/// </summary>
		public Vector3 Position
		{
			get
			{
				View.AssertNotNull(this.GameObject);
				return this.GameObject.transform.position;
			}
			set
			{
				View.AssertNotNull(this.GameObject);
				this.GameObject.transform.position = value;
			}
		}

		public InstanceState State
		{
			get;
			set;
		}

		public StaticString Type
		{
			get;
			private set;
		}

		/// <summary>
		/// Holds -1 for markers that carry no turn number. GetPathPointInstance matches pool
		/// entries on both Type and this index, so a numbered marker is only reused for the same
		/// number.
		/// </summary>
		public int ControlPointIndex
		{
			get;
			private set;
		}

		public PathPointInstance(StaticString type, GameObject gameObject, int controlPointIndex = -1)
		{
			this.State = InstanceState.Available;
			this.Type = type;
			this.GameObject = gameObject;
			this.ControlPointIndex = controlPointIndex;
			// Material ends up as the last non-null material found among the child MeshRenderers,
			// or stays null when there is none.
			MeshRenderer[] componentsInChildren = this.GameObject.GetComponentsInChildren<MeshRenderer>();
			if (componentsInChildren != null)
			{
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					MeshRenderer meshRenderer = componentsInChildren[i];
					if (!(meshRenderer == null))
					{
						Material material = meshRenderer.material;
						if (!(material == null))
						{
							this.Material = material;
						}
					}
				}
			}
		}

		/// <summary>
		/// Activating marks the instance NotAvailable and deactivating marks it Available.
		/// ReleasePathPointInstance relies on this to avoid adding the same instance to the pool
		/// twice.
		/// </summary>
		public void SetActive(bool active)
		{
			this.GameObject.SetActive(active);
			this.State = ((!active) ? InstanceState.Available : InstanceState.NotAvailable);
		}
	}

	/// <summary>
	/// Holds the single portal GameObject. The object is hidden in Inactive and shown in both
	/// FadingOut and Active, while the fade itself is carried by the portal color slot.
	/// </summary>
	public class PathPortalInstance
	{
		public enum PortalState
		{
			Inactive,
			FadingOut,
			Active,
		}

		private MeshRenderer meshRenderer;

		public GameObject GameObject { get; private set; }
		public PortalState State { get; private set; }

		/// <summary>
		/// Starts Inactive with the object disabled, and asserts that the prefab has a MeshRenderer
		/// with at least one material.
		/// </summary>
		public PathPortalInstance(GameObject gameObject)
		{
			this.GameObject = gameObject;
			View.AssertNotNull(this.GameObject);
			this.meshRenderer = this.GameObject.GetComponent<MeshRenderer>();
			View.Assert(this.meshRenderer != null && this.meshRenderer.materials.Length > 0);
			this.State = PathPortalInstance.PortalState.Inactive;
			this.GameObject.SetActive(value: false);
		}

		public void SetState(PathPortalInstance.PortalState state)
		{
			// A call with the current state does nothing, so OnPreCullHook can request the same
			// state on every callback without toggling the object.
			if (state != State)
			{
				this.State = state;
				switch (state)
				{
					case PortalState.FadingOut:
					case PortalState.Active:
						GameObject.SetActive(true);
						break;
					case PortalState.Inactive:
						GameObject.SetActive(false);
						break;
				}
			}
		}
	}

	private PathPortalInstance portalInstance;

	[SerializeField]
	private Material pathCurveMaterial = null;

	[SerializeField]
	private PathPointPrefabDefinition[] pathPointPrefabDefinitions = null;

	[SerializeField]
	private GameObject portalPrefab;

	/// <summary>
	/// When true, the end marker sits on the last node. Otherwise DisplayPathEnd places it around
	/// the node at a fixed angle.
	/// </summary>
	[SerializeField]
	private bool showPathEndAtCenter = true;

	/// <summary>
	/// Radius of the loop built when a path nearly doubles back on itself at a node. The loop is
	/// only built if the angle between the two arms is within uTurnMaxAngle degrees.
	/// </summary>
	[SerializeField]
	private float uTurnRadius = 0.2f;

	[SerializeField]
	private float uTurnMaxAngle = 20f;

	/// <summary>
	/// Below this arm angle in degrees, the loop's side direction is built as a perpendicular
	/// instead of by normalizing a chord that is nearly zero.
	/// </summary>
	[SerializeField]
	private float angleMinPrecision = 0.5f;

	/// <summary>
	/// Seconds between the queue becoming empty and the release of markers, curves and the portal.
	/// </summary>
	[SerializeField]
	private float discardDuration = 3f;

	/// <summary>
	/// Fade speeds passed to ChangeColorSlot for the path color slot; the two portal speeds below
	/// do the same for the portal slot.
	/// </summary>
	[SerializeField]
	private float fadeInColorEvolutionSpeed = 0.1f;

	[SerializeField]
	private float fadeOutColorEvolutionSpeed = 0.6f;

	[SerializeField]
	private float portalFadeInSpeed = 0.03f;

	[SerializeField]
	private float portalFadeOutSpeed = 0.03f;

	/// <summary>
	/// Distance from a node's centre, toward the neighbouring node, at which curves start and end
	/// (see GetPathCurveVisualStartPosition).
	/// </summary>
	[SerializeField]
	private float visualOrbitRetractation = 1.8f;

	/// <summary>
	/// Becomes the portal's X scale. pathPortalHeightMargin is added to the leg length to give its
	/// Y scale.
	/// </summary>
	[SerializeField]
	private float pathPortalWidth = 1f;

	[SerializeField]
	private float pathPortalHeightMargin = 0.5f;

	/// <summary>
	/// Selects which CameraPreRenderHookHandler Load subscribes to.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private int rendererContextIndex = 0;

	/// <summary>
	/// Kept so that Unload unsubscribes from the same handler that Load subscribed to.
	/// </summary>
	private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;

	/// <summary>
	/// Identity means the rotation has not been captured yet. The first portal draw stores the
	/// prefab's rotation, and later draws compose the orientation on top of it.
	/// </summary>
	private Quaternion pathPortalInitialRotation = Quaternion.identity;

	/// <summary>
	/// Weak references, so Target can be null. DisplayMovement throws in that case.
	/// </summary>
	private Cyrotor.WeakReference<IPathfindingService> pathfindingService;

	private Cyrotor.WeakReference<IPositioningService> positionningService;

	/// <summary>
	/// Inactive instances waiting to be reused. displayedPoints and displayedCurves hold what the
	/// latest rebuild showed, so it can be released later.
	/// </summary>
	private List<PathPointInstance> pointInstancesPool = new List<PathPointInstance>();

	private List<PathPointInstance> displayedPoints = new List<PathPointInstance>();

	private List<CurvedLineToRender> displayedCurves = new List<CurvedLineToRender>();

	/// <summary>
	/// -1 means no release is pending. Otherwise it is the Time.time at or after which the
	/// discarded visuals are released.
	/// </summary>
	private float discardedElementsRemovalDate = -1f;

	/// <summary>
	/// Filled by RenderPath and read, but never cleared, by OnPreCullHook, so the same records are
	/// redrawn on every callback until ClearPathData.
	/// </summary>
	private List<PathDataToDisplay> pathDatasToDisplay = new List<PathDataToDisplay>();

	/// <summary>
	/// Buffer reused by every FillCurvedLineToRender call to avoid a new list per curve.
	/// </summary>
	private List<SerializableVector3> controlPointsCache;

	private IGPUColorEvolutionService colorEvolutionService;

	/// <summary>
	/// Both slots are -1 until Load registers them, and Unload sets them back to -1 after freeing
	/// them.
	/// </summary>
	private int gpuColorSlot = -1;

	private int portalGPUColorSlot = -1;

	private int curveMaterialIndex = -1;

	private int colorSlotPropertyID = -1;

	private Dictionary<StaticString, GameObject> pointPrefabsByType = new Dictionary<StaticString, GameObject>();

	/// <summary>
	/// The Bezier handle length is this fraction of the chord. Example: a chord of 10 gives handles
	/// of length 4.
	/// </summary>
	private static readonly float BezierHandleTangentScale = 0.4f;

	/// <summary>
	/// Step in t for the arc-length estimate, about 200 samples per segment.
	/// </summary>
	private static readonly float BezierPathPrecision = 0.005f;

	private static readonly StaticString PathPointTypeName = (StaticString)"PathPoint";

	private static readonly StaticString PathControlPointTypeName = (StaticString)"PathControlPoint";

	private static readonly StaticString PathNodeTypeName = (StaticString)"PathNode";

	private static readonly StaticString PathEndControlPointTypeName = (StaticString)"PathEndControlPoint";

	private static readonly StaticString PathCurveTypeName = (StaticString)"PathCurve";

	private static readonly StaticString PathPortalTypeName = (StaticString)"PathPortal";

	private static readonly StaticString ColorSlotPropertyName = (StaticString)"_ColorSlot";

	/// <summary>
	/// Caps turn numbers so that quad widths and pool keys stay bounded.
	/// </summary>
	private static readonly int MaxTurnDisplayable = 99;

	/// <summary>
	/// Builds the control point list start, then the additional points, then end in controlPoints,
	/// creating the list if it is null. It then creates one cubic Bezier line per consecutive pair
	/// of points and appends the lines to curvedLineToRenderToFill. Each line records cumulative
	/// start and end distances, so distances chain along the whole curve. Example: segment lengths
	/// 3 and 5 give ranges 0 to 3 and 3 to 8.
	/// </summary>
	public static void FillCurvedLineToRender(Vector3 startPosition, Quaternion startOrientation, Vector3 endPosition, Quaternion endOrientation, int gpuColorSlot, float width, int materialIndex, List<Vector3> additionalControlPoints, List<CurvedLineToRender> curvedLineToRenderToFill, ref List<SerializableVector3> controlPoints)
	{
		if (controlPoints == null)
		{
			controlPoints = new List<SerializableVector3>();
		}
		else
		{
			controlPoints.Clear();
		}

		controlPoints.Add(new SerializableVector3(startPosition));
		if (additionalControlPoints != null)
		{
			for (int i = 0; i < additionalControlPoints.Count; i++)
			{
				controlPoints.Add(new SerializableVector3(additionalControlPoints[i]));
			}
		}
		controlPoints.Add(new SerializableVector3(endPosition));
		ICurvedLineRendererService curvedLineRendererService = Services.GetService<ICurvedLineRendererService>();
		float startDistance = 0f;
		Color encodedColor = GetEncodedColor(gpuColorSlot, 65535);
		Color encodedColor_PortalsDisabled = Color.white;
		for (int j = 0; j < controlPoints.Count - 1; j++)
		{
			Vector3 segmentStart = (Vector3)controlPoints[j];
			Vector3 segmentEnd = (Vector3)controlPoints[j + 1];
			Vector3 startHandle;
			if (j == 0)
			{
				// The first segment's start handle follows startOrientation's forward axis.
				// Interior segments use the negated Handle1 of the line just added.
				startHandle = startOrientation * Vector3.forward * Vector3.Distance(segmentStart, segmentEnd) * BezierHandleTangentScale;
			}
			else
			{
				startHandle = -curvedLineToRenderToFill[curvedLineToRenderToFill.Count - 1].Handle1;
			}
			Vector3 endHandle;
			// With no additional points there is a single segment, which is both first and last,
			// so both handles come from the orientations.
			if (j == controlPoints.Count - 2)
			{
				endHandle = endOrientation * Vector3.back * Vector3.Distance(segmentStart, segmentEnd) * BezierHandleTangentScale;
			}
			else
			{
				// An interior end handle points from the next point back toward segmentStart. Its
				// length is the mean of this segment and the next one, times 0.4. Example: lengths
				// 4 and 6 give 5 × 0.4 = 2.
				Vector3 nextPoint = (Vector3)controlPoints[j + 2];
				endHandle = Vector3.Normalize(segmentStart - nextPoint) * (((nextPoint - segmentEnd).magnitude + (segmentEnd - segmentStart).magnitude) / 2f) * BezierHandleTangentScale;
			}
			Vector3 startControl = segmentStart + startHandle;
			Vector3 endControl = segmentEnd + endHandle;
			// Arc length is estimated by summing the distances between successive curve samples. t
			// is clamped to 1, so the last sample lands exactly on segmentEnd before the loop
			// exits.
			float segmentLength = 0f;
			Vector3 previous = segmentStart;
			float t = 0f;
			while (true)
			{
				t = Math.Min(1f, t + BezierPathPrecision);
				float tSquared = t * t;
				float tCubed = tSquared * t;
				float oneMinusT = 1f - t;
				float oneMinusTSquared = oneMinusT * oneMinusT;
				float oneMinusTCubed = oneMinusTSquared * oneMinusT;
				Vector3 sample = oneMinusTCubed * segmentStart + 3f * t * oneMinusTSquared * startControl + 3f * tSquared * oneMinusT * endControl + tCubed * segmentEnd;
				segmentLength += Vector3.Distance(sample, previous);
				if (t >= 1f)
				{
					break;
				}
				previous = sample;
			}
			// Each line gets the encoded slot color, whose second slot is 65535, plus white as its
			// second color.
			CurvedLineToRender curvedLineToRender = curvedLineRendererService.CreateLine(segmentStart, startDistance, startHandle, segmentEnd, startDistance + segmentLength, endHandle, width, encodedColor, encodedColor_PortalsDisabled, materialIndex);
			curvedLineToRenderToFill.Add(curvedLineToRender);
			startDistance += segmentLength;
		}
	}

	/// <summary>
	/// Packs two 16-bit values into a Color32, low byte first: slot0 goes into r and g, slot1 into
	/// b and a. Example: slot0 = 258 gives r = 2, g = 1, and slot1 = 65535 gives b = 255, a = 255.
	/// Bits above 16 are dropped.
	/// </summary>
	public static Color32 GetEncodedColor(int gpuColorSlot0, int gpuColorSlot1 = 65535)
	{
		int lowByteMask = 255; // 0x000000FF
		int highByteMask = 65280; // 0x0000FF00
		return new Color32((byte)(gpuColorSlot0 & lowByteMask), (byte)((gpuColorSlot0 & highByteMask) >> 8), (byte)(gpuColorSlot1 & lowByteMask), (byte)((gpuColorSlot1 & highByteMask) >> 8));
	}

	/// <summary>
	/// Registers this object under both service interfaces once base binding has finished.
	/// UnbindServices removes them in the reverse order before unbinding the base.
	/// </summary>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		this.SetLastError(0, "Waiting for dependencies.");
		serviceContainer.AddService<IPathRendererService>(this);
		serviceContainer.AddService<IFleetTrajectoryComputingService>(this);
		yield break;
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IFleetTrajectoryComputingService>();
		serviceContainer.RemoveService<IPathRendererService>();
		base.UnbindServices(serviceContainer);
	}

	/// <summary>
	/// With the queue empty, the next OnPreCullHook starts the fade-out and schedules the release.
	/// </summary>
	public void ClearPathData()
	{
		this.pathDatasToDisplay.Clear();
	}

	public void ClearPathDataAndRenderPath(Movement movement, GalaxyPath path, PathfindingRendererData overrideData)
	{
		this.ClearPathData();
		this.RenderPath(movement, path, overrideData);
	}

	/// <summary>
	/// Order matters here. It builds the prefab map (Dictionary.Add throws on a duplicate
	/// TypeName), polls once per frame until the curve renderer service exists, resolves the curve
	/// material index, then takes service references. Only then does it subscribe the pre-cull
	/// hook, register the two color slots and create the portal.
	/// </summary>
	public override IEnumerator Load()
	{
		yield return base.Load();
		if (this.pathPointPrefabDefinitions != null)
		{
			for (int i = 0; i < this.pathPointPrefabDefinitions.Length; i++)
			{
				this.pointPrefabsByType.Add((StaticString)this.pathPointPrefabDefinitions[i].TypeName, this.pathPointPrefabDefinitions[i].Prefab);
			}
		}
		int warnCount = 0;
		ICurvedLineRendererService curvedLineRendererService = null;
		while (curvedLineRendererService == null)
		{
			curvedLineRendererService = Services.GetService<ICurvedLineRendererService>();
			if (curvedLineRendererService == null)
			{
				warnCount++;
				// Warns only on every 100th failed poll, so a long wait does not flood the log.
				if (warnCount % 100 == 0)
				{
					Diagnostics.LogWarning("Still waiting for service [{0}]", new object[]
					{
						typeof(ICurvedLineRendererService)
					});
				}
				yield return null;
			}
		}
		this.curveMaterialIndex = curvedLineRendererService.GetMaterialIndex(this.pathCurveMaterial);
		if (this.curveMaterialIndex < 0)
		{
			Diagnostics.LogError("The material [{0}] is not registered in the service [{1}]", new object[]
			{
				this.pathCurveMaterial.name,
				typeof(ICurvedLineRendererService)
			});
			// An unregistered material falls back to index 0 so that curves can still be created.
			this.curveMaterialIndex = 0;
		}
		this.pathfindingService = new Cyrotor.WeakReference<IPathfindingService>(Services.GetService<IPathfindingService>());
		this.positionningService = new Cyrotor.WeakReference<IPositioningService>(Services.GetService<IPositioningService>());
		this.cameraPreRenderHookHandlerWhereHookIsRegistered = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(this.rendererContextIndex);
		if (this.cameraPreRenderHookHandlerWhereHookIsRegistered != null)
		{
			this.cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook += this.OnPreCullHook;
		}
		this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
		// Both slots start as fully transparent black, so nothing shows until the first fade-in.
		this.gpuColorSlot = this.colorEvolutionService.RegisterColorSlot(new Color(0f, 0f, 0f, 0f));
		this.portalGPUColorSlot = this.colorEvolutionService.RegisterColorSlot(new Color(0f, 0f, 0f, 0f));
		this.colorSlotPropertyID = Shader.PropertyToID((string)ColorSlotPropertyName);
		// The portal is only created when none exists, and it is parented under this object's
		// transform.
		if (this.portalInstance == null)
		{
			View.AssertNotNull(this.portalPrefab);
			this.portalInstance = new PathPortalInstance(Instantiate(this.portalPrefab));
			this.portalInstance.GameObject.transform.parent = this.gameObject.transform;
			this.ApplyColorInfoToGraphicComponent(this.portalInstance.GameObject, this.portalGPUColorSlot, true);
		}
		yield break;
	}

	/// <summary>
	/// Appends records to the queue without clearing it. Call ClearPathData first, or use
	/// ClearPathDataAndRenderPath, to replace a previous path. When no override is given, fresh
	/// renderer data is filled by copying path.Data.
	/// </summary>
	public void RenderPath(Movement movement, GalaxyPath path, PathfindingRendererData overrideData)
	{
		View.AssertNotNull(this.positionningService);
		View.AssertNotNull(this.pathfindingService);
		PathfindingRendererData pathfindingRendererData;
		if (overrideData != null)
		{
			pathfindingRendererData = overrideData;
		}
		else
		{
			pathfindingRendererData = new PathfindingRendererData();
			if (path != null)
			{
				pathfindingRendererData.PathFindingData.Copy(path.Data);
			}
		}
		// The turn counter is passed by ref through every DisplayMovement call and then handed to
		// DisplayPathEnd, so turn numbers keep rising along the whole route.
		int controlPointIndex = 0;
		// A curve record holds the node in Position0, the entry point in Position1 and the exit
		// point in Position2. Here it joins the explicit start position to the visual start of the
		// first leg.
		if (pathfindingRendererData.StartPosition != null)
		{
			GalaxyPosition value = pathfindingRendererData.StartPosition.Value;
			if (movement != null && movement.IsValid)
			{
				GalaxyPosition pathCurveVisualStartPosition = this.GetPathCurveVisualStartPosition(movement.Start, movement.Goal);
				GalaxyPosition position = this.positionningService.Target.Get3DPosition(movement.Start);
				this.pathDatasToDisplay.Add(new PathDataToDisplay
				{
					Type = PathRenderer.PathCurveTypeName,
					Position0 = position,
					Position1 = value,
					Position2 = pathCurveVisualStartPosition,
					Bool0 = path != null && path.UsesPortals
				});
			}
			else if (path != null && path.PathPositions != null && path.PathPositions.Length >= 2)
			{
				// With no valid movement, the first path node acts as the curve's node.
				GameNode gameNode = this.positionningService.Target.GetGameNode(path.PathPositions[0]);
				Game.AssertNotNull(gameNode);
				GalaxyPosition firstLegVisualStart = this.GetPathCurveVisualStartPosition(path.PathPositions[0], path.PathPositions[1]);
				GalaxyPosition firstNodePosition = this.positionningService.Target.Get3DPosition(path.PathPositions[0]);
				this.pathDatasToDisplay.Add(new PathDataToDisplay
				{
					Type = PathRenderer.PathCurveTypeName,
					Position0 = firstNodePosition,
					Position1 = value,
					Position2 = firstLegVisualStart,
					Bool0 = path.UsesPortals
				});
			}
		}
		// The current movement is drawn separately only when it is not already the path's first
		// leg. That is the case when the path is missing, has fewer than two positions, or its
		// first leg differs from Start to Goal.
		if (movement != null && movement.IsValid && (path == null || path.PathPositions == null || path.PathPositions.Length <= 1 || path.PathPositions[0] != movement.Start || path.PathPositions[1] != movement.Goal))
		{
			// Passing movement.Progress makes DisplayMovement emit markers only for the part of
			// the leg still to travel.
			this.DisplayMovement(pathfindingRendererData, movement.Start, movement.Goal, movement.Settings, ref controlPointIndex, movement.Progress, path != null && path.UsesPortals);
			if (path != null && path.PathPositions != null && path.PathPositions.Length > 1)
			{
				GalaxyPosition movementVisualEnd = this.GetPathCurveVisualStartPosition(movement.Goal, movement.Start);
				// Rounds the corner at the movement's goal, from the end of the movement leg
				// toward the path's second position.
				GalaxyPosition nextLegVisualStart = this.GetPathCurveVisualStartPosition(movement.Goal, path.PathPositions[1]);
				GalaxyPosition goalPosition = this.positionningService.Target.Get3DPosition(movement.Goal);
				this.pathDatasToDisplay.Add(new PathDataToDisplay
				{
					Type = PathRenderer.PathCurveTypeName,
					Position0 = goalPosition,
					Position1 = movementVisualEnd,
					Position2 = nextLegVisualStart,
					Bool0 = path.UsesPortals
				});
			}
		}
		// Every path leg is simulated with progress 0, in order, so movement points carry over
		// from one leg to the next.
		if (path != null && path.PathPositions != null && path.PathPositions.Length >= 1)
		{
			if (path.PathPositions.Length >= 2)
			{
				for (int i = 0; i < path.PathPositions.Length - 1; i++)
				{
					this.DisplayMovement(pathfindingRendererData, path.PathPositions[i], path.PathPositions[i + 1], path.Settings, ref controlPointIndex, 0f, path.UsesPortals);
				}
			}
			// Each interior node gets a curve from the end of its incoming leg to the start of its
			// outgoing leg. Example: 4 positions give 3 legs and 2 interior curves.
			if (path.PathPositions.Length >= 3)
			{
				for (int j = 0; j < path.PathPositions.Length - 2; j++)
				{
					GalaxyPosition incomingLegVisualEnd = this.GetPathCurveVisualStartPosition(path.PathPositions[j + 1], path.PathPositions[j]);
					GalaxyPosition outgoingLegVisualStart = this.GetPathCurveVisualStartPosition(path.PathPositions[j + 1], path.PathPositions[j + 2]);
					GalaxyPosition innerNodePosition = this.positionningService.Target.Get3DPosition(path.PathPositions[j + 1]);
					this.pathDatasToDisplay.Add(new PathDataToDisplay
					{
						Type = PathRenderer.PathCurveTypeName,
						Position0 = innerNodePosition,
						Position1 = incomingLegVisualEnd,
						Position2 = outgoingLegVisualStart,
						Bool0 = path.UsesPortals
					});
				}
			}
		}
		// The end marker goes at the path's last node if there is one, otherwise at the movement's
		// goal.
		if (path != null && path.PathPositions != null && path.PathPositions.Length >= 2)
		{
			GameNode lastGameNode = this.positionningService.Target.GetGameNode(path.PathPositions[path.PathPositions.Length - 1]);
			GalaxyPosition lastNodePosition = lastGameNode.GalaxyPosition;
			GalaxyPosition endMovementPosition = this.GetPathCurveVisualStartPosition(path.PathPositions[path.PathPositions.Length - 1], path.PathPositions[path.PathPositions.Length - 2]);
			this.DisplayPathEnd(endMovementPosition, lastNodePosition, controlPointIndex, path.UsesPortals);
		}
		else if (movement != null && movement.IsValid)
		{
			GameNode goalGameNode = this.positionningService.Target.GetGameNode(movement.Goal);
			GalaxyPosition goalNodePosition = goalGameNode.GalaxyPosition;
			GalaxyPosition movementEndPosition = this.GetPathCurveVisualStartPosition(movement.Goal, movement.Start);
			this.DisplayPathEnd(movementEndPosition, goalNodePosition, controlPointIndex, path != null && path.UsesPortals);
		}
	}

	/// <summary>
	/// Frees both color slots, unsubscribes the hook, clears the prefab map and queue, and releases
	/// all shown points and curves. It also resets the portal rotation sentinel so the next Load
	/// starts fresh.
	/// </summary>
	public override void Unload()
	{
		if (this.colorEvolutionService != null)
		{
			this.colorEvolutionService.FreeColorSlot(this.gpuColorSlot);
			this.colorEvolutionService.FreeColorSlot(this.portalGPUColorSlot);
			this.gpuColorSlot = -1;
			this.portalGPUColorSlot = -1;
		}
		if (this.cameraPreRenderHookHandlerWhereHookIsRegistered != null)
		{
			this.cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= this.OnPreCullHook;
		}
		this.cameraPreRenderHookHandlerWhereHookIsRegistered = null;
		this.pointPrefabsByType.Clear();
		this.pathDatasToDisplay.Clear();
		this.ReleasePoints();
		this.ReleaseCurves();
		this.pathPortalInitialRotation = Quaternion.identity;
		this.portalInstance = null;
		base.Unload();
	}

	/// <summary>
	/// Returns an empty list unless the signed angle between the two arms, seen from the node, is
	/// within ±uTurnMaxAngle degrees, meaning the path nearly doubles back. In that case it returns
	/// three points forming a small loop toward the node. The sign comes from the Y component of
	/// the cross product, so it is measured about the world up axis.
	/// </summary>
	public List<Vector3> ComputeControlPointsForArcAroundNode(Vector3 nodePosition, Vector3 startPosition, Vector3 endPosition, Quaternion startOrientation, Quaternion endOrientation, float uTurnMaxAngle, float uTurnRadius, float angleMinPrecision)
	{
		List<Vector3> loopPoints = new List<Vector3>();
		Vector3 startArm = startPosition - nodePosition;
		Vector3 endArm = endPosition - nodePosition;
		float angle = Vector3.Angle(startArm, endArm);
		if (Vector3.Cross(startArm, endArm).y < 0f)
		{
			angle = -angle;
		}
		if (angle < uTurnMaxAngle && angle > -uTurnMaxAngle)
		{
			Vector3 midpoint;
			Vector3 towardNode;
			Vector3 side;
			// Rotates the shorter arm about the up axis by the signed angle, then takes the
			// midpoint between the rotated point and the shorter arm's end. Both lie at the
			// shorter arm's length from the node.
			if (startArm.sqrMagnitude > endArm.sqrMagnitude)
			{
				Vector3 rotatedEnd = nodePosition + Quaternion.AngleAxis(-angle, Vector3.up) * endArm;
				midpoint = (rotatedEnd + endPosition) / 2f;
				towardNode = nodePosition - midpoint;
				towardNode.Normalize();
				side = rotatedEnd - midpoint;
			}
			else
			{
				Vector3 rotatedStart = nodePosition + Quaternion.AngleAxis(angle, Vector3.up) * startArm;
				midpoint = (startPosition + rotatedStart) / 2f;
				towardNode = nodePosition - midpoint;
				towardNode.Normalize();
				side = startPosition - midpoint;
			}
			// When the arms almost coincide the chord is close to zero, so the X and Z of side are
			// replaced by towardNode turned 90 degrees.
			if (Mathf.Abs(angle) < angleMinPrecision)
			{
				side.x = -towardNode.z;
				side.z = towardNode.x;
			}
			else
			{
				side.Normalize();
			}
			// The loop centre lies 2 × uTurnRadius from the midpoint toward the node. Example with
			// radius 0.2: the centre is 0.4 from the midpoint and the tip point is 0.6 from it.
			Vector3 loopCenter = midpoint + towardNode * (uTurnRadius * 2f);
			loopPoints.Add(loopCenter + side * uTurnRadius);
			loopPoints.Add(loopCenter + towardNode * uTurnRadius);
			loopPoints.Add(loopCenter - side * uTurnRadius);
		}
		return loopPoints;
	}

	/// <summary>
	/// Called before culling for the subscribed camera. While records are queued it rebuilds every
	/// visual from the queue; when the queue is empty it fades the visuals and schedules their
	/// release.
	/// </summary>
	private void OnPreCullHook(Camera camera)
	{
		float time = Time.time;
		if (this.pathDatasToDisplay.Count > 0)
		{
			// Cancels any pending release and returns everything to the pool first, so each
			// rebuild starts empty and reuses instances through GetPathPointInstance.
			this.discardedElementsRemovalDate = -1f;
			this.ReleasePoints();
			this.ReleaseCurves();
			bool portalShown = false;
			for (int i = 0; i < this.pathDatasToDisplay.Count; i++)
			{
				PathDataToDisplay pathDataToDisplay = this.pathDatasToDisplay[i];
				if (pathDataToDisplay.Type == PathRenderer.PathControlPointTypeName || pathDataToDisplay.Type == PathRenderer.PathEndControlPointTypeName)
				{
					// Turn and end markers are fetched by their index; other marker types use -1.
					PathPointInstance pathPointInstance = this.GetPathPointInstance(pathDataToDisplay.Type, pathDataToDisplay.Bool0, pathDataToDisplay.Index0);
					pathPointInstance.Position = (Vector3)pathDataToDisplay.Position0;
					this.displayedPoints.Add(pathPointInstance);
				}
				else if (pathDataToDisplay.Type == PathRenderer.PathPointTypeName)
				{
					PathPointInstance pointInstance = this.GetPathPointInstance(pathDataToDisplay.Type, pathDataToDisplay.Bool0, -1);
					pointInstance.Position = (Vector3)pathDataToDisplay.Position0;
					this.displayedPoints.Add(pointInstance);
				}
				else if (pathDataToDisplay.Type == PathRenderer.PathNodeTypeName)
				{
					PathPointInstance nodeInstance = this.GetPathPointInstance(pathDataToDisplay.Type, pathDataToDisplay.Bool0, -1);
					nodeInstance.Position = (Vector3)pathDataToDisplay.Position0;
					this.displayedPoints.Add(nodeInstance);
				}
				else if (pathDataToDisplay.Type == PathRenderer.PathCurveTypeName)
				{
					GalaxyPosition nodePosition = pathDataToDisplay.Position0;
					GalaxyPosition entryPosition = pathDataToDisplay.Position1;
					GalaxyPosition exitPosition = pathDataToDisplay.Position2;
					Quaternion startOrientation;
					Quaternion endOrientation;
					Vector3 incomingArm = (Vector3)(nodePosition - entryPosition);
					Vector3 outgoingArm = (Vector3)(exitPosition - nodePosition);
					List<Vector3> additionalControlPoints;
					// The outgoing arm is zero when the exit equals the node, as in the end curve
					// with showPathEndAtCenter. The curve then keeps the incoming direction at
					// both ends and gets no loop.
					if (outgoingArm == Vector3.zero)
					{
						startOrientation = Quaternion.FromToRotation(Vector3.forward, incomingArm);
						endOrientation = startOrientation;
						additionalControlPoints = new List<Vector3>();
					}
					else
					{
						// Shortens a longer incoming arm to the outgoing arm's length and moves
						// the entry point to match. Example: an incoming arm of 3 and an outgoing
						// arm of 1.8 pull the entry to 1.8 from the node.
						if (incomingArm.sqrMagnitude > outgoingArm.sqrMagnitude)
						{
							incomingArm *= outgoingArm.magnitude / incomingArm.magnitude;
							entryPosition = nodePosition - (GalaxyPosition)incomingArm;
						}
						startOrientation = Quaternion.FromToRotation(Vector3.forward, incomingArm);
						endOrientation = Quaternion.FromToRotation(Vector3.forward, outgoingArm);
						additionalControlPoints = this.ComputeControlPointsForArcAroundNode((Vector3)nodePosition, (Vector3)entryPosition, (Vector3)exitPosition, startOrientation, endOrientation, this.uTurnMaxAngle, this.uTurnRadius, this.angleMinPrecision);
					}
					// Every curve is built with a fixed width of 10 and the shared path color
					// slot.
					PathRenderer.FillCurvedLineToRender((Vector3)entryPosition, startOrientation, (Vector3)exitPosition, endOrientation, this.gpuColorSlot, 10f, this.curveMaterialIndex, additionalControlPoints, this.displayedCurves, ref this.controlPointsCache);
				}
				else if (pathDataToDisplay.Type == PathRenderer.PathPortalTypeName)
				{
					// There is only one portal object, so when several portal records are queued
					// the last one processed sets its placement. It is centred on the leg, faces
					// along it and is scaled to the leg length plus the margin, with a Z scale of
					// 0.
					portalShown = true;
					GameObject gameObject = this.portalInstance.GameObject;
					if (this.pathPortalInitialRotation == Quaternion.identity)
					{
						this.pathPortalInitialRotation = gameObject.transform.rotation;
					}
					Vector3 portalCenter = (Vector3)(pathDataToDisplay.Position0 + pathDataToDisplay.Position1) * 0.5f;
					Vector3 portalStepVector = (Vector3)(pathDataToDisplay.Position1 - pathDataToDisplay.Position0);
					float portalStepMagnitude = portalStepVector.magnitude;
					Quaternion portalOrientation = Quaternion.FromToRotation(Vector3.forward, portalStepVector / portalStepMagnitude) * this.pathPortalInitialRotation;
					gameObject.transform.position = portalCenter;
					gameObject.transform.rotation = portalOrientation;
					gameObject.transform.localScale = new Vector3(this.pathPortalWidth, portalStepMagnitude + this.pathPortalHeightMargin, 0f);
				}
			}
			ICurvedLineRendererService curvedLineRendererService = Services.GetService<ICurvedLineRendererService>();
			int count = this.displayedCurves.Count;
			for (int j = 0; j < count; j++)
			{
				curvedLineRendererService.ShowLine(this.displayedCurves[j]);
			}
			// With no portal record it switches to FadingOut and fades the portal slot to
			// transparent; with a portal record it switches to Active and fades the slot to
			// opaque. The state guards stop the color change from restarting on every callback.
			if (!portalShown && this.portalInstance != null && this.portalInstance.State != PathPortalInstance.PortalState.FadingOut)
			{
				this.portalInstance.SetState(PathPortalInstance.PortalState.FadingOut);
				if (this.colorEvolutionService != null)
				{
					this.colorEvolutionService.ChangeColorSlot(this.portalGPUColorSlot, new Color(0f, 0f, 0f, 0f), this.portalFadeOutSpeed);
				}
			}
			else if (portalShown && this.portalInstance != null && this.portalInstance.State != PathPortalInstance.PortalState.Active)
			{
				this.portalInstance.SetState(PathPortalInstance.PortalState.Active);
				if (this.colorEvolutionService != null)
				{
					this.colorEvolutionService.ChangeColorSlot(this.portalGPUColorSlot, new Color(1f, 1f, 1f, 1f), this.portalFadeInSpeed);
				}
			}
			// The path slot is asked to fade toward opaque on every callback while records are
			// queued.
			if (this.colorEvolutionService != null)
			{
				this.colorEvolutionService.ChangeColorSlot(this.gpuColorSlot, new Color(1f, 1f, 1f, 1f), this.fadeInColorEvolutionSpeed);
			}
		}
		else
		{
			// With an empty queue, both slots fade toward transparent while the existing markers
			// and curves stay in place for now.
			this.portalInstance.SetState(PathPortalInstance.PortalState.FadingOut);
			if (this.colorEvolutionService != null)
			{
				this.colorEvolutionService.ChangeColorSlot(this.gpuColorSlot, new Color(0f, 0f, 0f, 0f), this.fadeOutColorEvolutionSpeed);
				this.colorEvolutionService.ChangeColorSlot(this.portalGPUColorSlot, new Color(0f, 0f, 0f, 0f), this.portalFadeOutSpeed);
			}
			// The release is scheduled only once per emptying. Example: if the queue empties at
			// time 10 with discardDuration 3, everything is released on the first callback at time
			// 13 or later.
			if ((this.displayedPoints.Count > 0 || this.displayedCurves.Count > 0) && this.discardedElementsRemovalDate < 0f)
			{
				this.discardedElementsRemovalDate = time + this.discardDuration;
			}
		}
		// When the release is due, points and curves go back to the pool or the service and the
		// portal object is disabled.
		if (this.discardedElementsRemovalDate >= 0f && this.discardedElementsRemovalDate <= time)
		{
			this.discardedElementsRemovalDate = -1f;
			this.ReleasePoints();
			this.ReleaseCurves();
			if (this.portalInstance != null)
			{
				this.portalInstance.SetState(PathPortalInstance.PortalState.Inactive);
			}
		}
	}

	/// <summary>
	/// Simulates spending movement points along one leg and appends markers to the queue. A
	/// PathPoint marks each whole point spent. A numbered PathControlPoint marks where the points
	/// run out, after which they are refilled by MaximumMovementPoints. Wormhole legs only adjust
	/// the points, and portal legs add a portal record.
	/// </summary>
	private void DisplayMovement(PathfindingRendererData data, NodePosition start, NodePosition end, PathfindingRequestSettings settings, ref int controlPointIndex, float currentProgress, bool usesPortals)
	{
		if (this.positionningService == null || this.positionningService.Target == null)
		{
			throw new Diagnostics.Exception("Positionning service not available.");
		}
		if (this.pathfindingService == null || this.pathfindingService.Target == null)
		{
			throw new Diagnostics.Exception("Pathfinding service not available.");
		}
		PathfindingData pathFindingData = data.PathFindingData;
		// The leg's endpoints are each end's movement start position taken toward the other end.
		GalaxyPosition movementStartPosition = this.positionningService.Target.GetMovementStartPosition(start, end);
		GalaxyPosition movementEndPosition = this.positionningService.Target.GetMovementStartPosition(end, start);
		GalaxyPosition legVector = movementEndPosition - movementStartPosition;
		// Anything at or below float.Epsilon counts as no points left.
		if (pathFindingData.CurrentMovementPoints <= float.Epsilon)
		{
			// If the points are already spent when the leg begins, they are refilled. For an
			// unstarted leg, a turn marker is also placed at the leg's start.
			pathFindingData.CurrentMovementPoints += pathFindingData.MaximumMovementPoints;
			if (currentProgress == 0f)
			{
				controlPointIndex = Math.Min(controlPointIndex + 1, PathRenderer.MaxTurnDisplayable);
				this.pathDatasToDisplay.Add(new PathDataToDisplay
				{
					Type = PathRenderer.PathControlPointTypeName,
					Position0 = movementStartPosition,
					Index0 = controlPointIndex,
					Bool0 = usesPortals
				});
			}
		}
		PathfindingTransitionCost transitionCost = this.pathfindingService.Target.GetTransitionCost(pathFindingData, start, end, settings);
		float cost = transitionCost.Cost;
		PathfindingTransitionMethod method = transitionCost.Method;
		if (method == PathfindingTransitionMethod.Wormhole)
		{
			// For a leg already in progress, the points are reset to the value stored at the start
			// of the move.
			if (currentProgress > 0f)
			{
				pathFindingData.CurrentMovementPoints = data.MovementPointAtMoveStart;
			}
			else if (pathFindingData.CurrentMovementPoints <= float.Epsilon)
			{
				pathFindingData.CurrentMovementPoints += pathFindingData.MaximumMovementPoints;
			}
			if (cost <= 0f || cost == float.PositiveInfinity)
			{
				return;
			}
			pathFindingData.CurrentMovementPoints -= cost;
		}
		else if (method == PathfindingTransitionMethod.Portal)
		{
			// Same bookkeeping as a wormhole leg, except the cost is not checked before
			// subtracting, and one portal record spans the leg.
			if (currentProgress > 0f)
			{
				pathFindingData.CurrentMovementPoints = data.MovementPointAtMoveStart;
			}
			else if (pathFindingData.CurrentMovementPoints <= float.Epsilon)
			{
				pathFindingData.CurrentMovementPoints += pathFindingData.MaximumMovementPoints;
			}
			pathFindingData.CurrentMovementPoints -= cost;
			this.pathDatasToDisplay.Add(new PathDataToDisplay
			{
				Type = PathRenderer.PathPortalTypeName,
				Position0 = movementStartPosition,
				Position1 = movementEndPosition,
				Bool0 = usesPortals
			});
		}
		else
		{
			// A zero or infinite cost adds nothing for this leg.
			if (cost <= 0f || cost == float.PositiveInfinity)
			{
				return;
			}
			// Starting from progress × cost means only the untravelled remainder of the leg gets
			// markers.
			float spentCost = currentProgress * cost;
			while (true)
			{
				float step;
				// Each step first spends the fractional part, then whole points, and never more
				// than the cost left. Example with 2.5 points, Max 4 and cost 3: spent 0.5 (marker
				// at 1/6 of the leg), spent 1.5 (marker at 1/2), spent 2.5 (points reach 0, refill
				// to 4, turn marker at 5/6), spent 3 (loop ends).
				float fractionalPoints = pathFindingData.CurrentMovementPoints - (float)Math.Floor(pathFindingData.CurrentMovementPoints);
				if (fractionalPoints >= float.Epsilon)
				{
					step = Math.Min(fractionalPoints, cost - spentCost);
				}
				else
				{
					step = Math.Min(1f, cost - spentCost);
				}
				pathFindingData.CurrentMovementPoints -= step;
				spentCost += step;
				// The step that completes the cost, within 0.001, adds no marker, so the leg's far
				// end is never marked here.
				if (Math.Abs(spentCost - cost) <= 0.001f)
				{
					break;
				}
				StaticString type = PathRenderer.PathPointTypeName;
				if (pathFindingData.CurrentMovementPoints <= float.Epsilon)
				{
					pathFindingData.CurrentMovementPoints += pathFindingData.MaximumMovementPoints;
					type = PathRenderer.PathControlPointTypeName;
					controlPointIndex = Math.Min(controlPointIndex + 1, PathRenderer.MaxTurnDisplayable);
				}
				// Markers are placed linearly along the leg at the fraction spentCost / cost.
				float scalar = spentCost / cost;
				this.pathDatasToDisplay.Add(new PathDataToDisplay
				{
					Type = type,
					Position0 = movementStartPosition + scalar * legVector,
					Index0 = controlPointIndex,
					Bool0 = usesPortals
				});
			}
		}
	}

	/// <summary>
	/// Adds a curve from the arrival point to the end marker position, then the end marker numbered
	/// one past the last turn (capped at 99). controlPointIndex is a by-value copy here, so the
	/// increment does not reach the caller.
	/// </summary>
	private void DisplayPathEnd(GalaxyPosition endMovementPosition, GalaxyPosition lastNodePosition, int controlPointIndex, bool usesPortals)
	{
		float endAngle = FleetDockingController_DiplomaticState.FirstAlliedSlotAngle;
		GalaxyPosition arrivalPosition = endMovementPosition;
		GalaxyPosition endMarkerPosition;
		if (this.showPathEndAtCenter)
		{
			endMarkerPosition = lastNodePosition;
		}
		else
		{
			// Away from the centre, the marker sits at the arrival point's distance from the node,
			// rotated FirstAlliedSlotAngle degrees about up from the back direction.
			endMarkerPosition = (GalaxyPosition)(Quaternion.AngleAxis(endAngle, Vector3.up) * Vector3.back * (lastNodePosition - arrivalPosition).Magnitude);
			endMarkerPosition += lastNodePosition;
		}
		controlPointIndex = Math.Min(controlPointIndex + 1, PathRenderer.MaxTurnDisplayable);
		this.pathDatasToDisplay.Add(new PathDataToDisplay
		{
			Type = PathRenderer.PathCurveTypeName,
			Position0 = lastNodePosition,
			Position1 = arrivalPosition,
			Position2 = endMarkerPosition,
			Bool0 = usesPortals
		});
		this.pathDatasToDisplay.Add(new PathDataToDisplay
		{
			Type = PathRenderer.PathEndControlPointTypeName,
			Position0 = endMarkerPosition,
			Index0 = controlPointIndex,
			Bool0 = usesPortals
		});
	}

	/// <summary>
	/// Reuses a pooled instance whose type and index both match, or instantiates a new one from the
	/// prefab map. It returns null when no prefab is registered for the type and throws on a null
	/// or empty type. Colors are applied on every fetch because the portal flag can differ between
	/// uses.
	/// </summary>
	private PathPointInstance GetPathPointInstance(StaticString type, bool usesPortals, int controlPointIndex = -1)
	{
		if (StaticString.IsNullOrEmpty(type))
		{
			throw new ArgumentNullException("type");
		}
		PathPointInstance pathPointInstance = null;
		int count = this.pointInstancesPool.Count;
		for (int i = 0; i < count; i++)
		{
			PathPointInstance pooledInstance = this.pointInstancesPool[i];
			if (pooledInstance.Type == type && pooledInstance.ControlPointIndex == controlPointIndex)
			{
				pathPointInstance = pooledInstance;
				// Removes the entry by swapping it with the last one, which takes constant time
				// and does not keep pool order.
				this.pointInstancesPool[i] = this.pointInstancesPool[count - 1];
				this.pointInstancesPool.RemoveAt(count - 1);
				break;
			}
		}
		if (pathPointInstance == null)
		{
			if (!this.pointPrefabsByType.ContainsKey(type))
			{
				return null;
			}
			GameObject gameObject = Instantiate(this.pointPrefabsByType[type]);
			gameObject.transform.parent = base.gameObject.transform;
			if (type == PathRenderer.PathControlPointTypeName || type == PathRenderer.PathEndControlPointTypeName)
			{
				// Numbered markers are sized to 1 + index wide. Example: index 3 gives a quad size
				// of (4, 1).
				QuadRenderer component = gameObject.GetComponent<QuadRenderer>();
				component.Size = new Vector2(1 + controlPointIndex, 1f);
			}
			pathPointInstance = new PathPointInstance(type, gameObject, controlPointIndex);
		}
		this.ApplyColorInfoToGraphicComponent(pathPointInstance.GameObject, this.gpuColorSlot, usesPortals);
		pathPointInstance.SetActive(true);
		return pathPointInstance;
	}

	/// <summary>
	/// Returns the point visualOrbitRetractation units from start toward goal. Example with 1.8: a
	/// start at the origin and a goal at (10, 0, 0) give (1.8, 0, 0).
	/// </summary>
	private GalaxyPosition GetPathCurveVisualStartPosition(NodePosition start, NodePosition goal)
	{
		GalaxyPosition startPosition = this.positionningService.Target.Get3DPosition(start);
		GalaxyPosition goalPosition = this.positionningService.Target.Get3DPosition(goal);
		GalaxyPosition normalized = (goalPosition - startPosition).Normalized;
		return startPosition + this.visualOrbitRetractation * normalized;
	}

	/// <summary>
	/// Only instances marked NotAvailable are pooled, so releasing the same instance twice adds it
	/// once.
	/// </summary>
	private void ReleasePathPointInstance(PathPointInstance instance)
	{
		if (instance != null && instance.State == PathPointInstance.InstanceState.NotAvailable)
		{
			this.pointInstancesPool.Add(instance);
			instance.SetActive(false);
		}
	}

	private void ReleasePoints()
	{
		for (int i = 0; i < this.displayedPoints.Count; i++)
		{
			this.ReleasePathPointInstance(this.displayedPoints[i]);
		}
		this.displayedPoints.Clear();
	}

	/// <summary>
	/// Hides each line before releasing it to the curve renderer service, then forgets all of them.
	/// </summary>
	private void ReleaseCurves()
	{
		ICurvedLineRendererService curvedLineRendererService = Services.GetService<ICurvedLineRendererService>();
		int count = this.displayedCurves.Count;
		for (int i = 0; i < count; i++)
		{
			curvedLineRendererService.HideLine(this.displayedCurves[i]);
			curvedLineRendererService.ReleaseLine(this.displayedCurves[i]);
		}
		this.displayedCurves.Clear();
	}

	/// <summary>
	/// Writes the encoded color into any QuadRenderer or CircleRenderer on the object and into the
	/// _ColorSlot property of each MeshRenderer material.
	/// </summary>
	private void ApplyColorInfoToGraphicComponent(GameObject gameObject, int gpuColorSlot, bool usesPortals)
	{
		// The second packed value is 65535 when the path uses portals and 0 otherwise.
		Color32 encodedColor = PathRenderer.GetEncodedColor(gpuColorSlot, (!usesPortals) ? 0 : 65535);
		QuadRenderer quadRenderer = gameObject.GetComponent<QuadRenderer>();
		if (quadRenderer != null)
		{
			quadRenderer.Color = encodedColor;
		}
		CircleRenderer circleRenderer = gameObject.GetComponent<CircleRenderer>();
		if (circleRenderer != null)
		{
			circleRenderer.Color = encodedColor;
		}
		MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if (meshRenderer != null && meshRenderer.materials != null)
		{
			for (int i = 0; i < meshRenderer.materials.Length; i++)
			{
				Material material = meshRenderer.materials[i];
				material.SetColor(this.colorSlotPropertyID, encodedColor);
			}
		}
	}

	/// <summary>
	/// A queued drawing record whose fields are read according to Type. Curves use Position0 as the
	/// node, Position1 as the entry and Position2 as the exit. Markers use Position0, with Index0
	/// as the turn number. Portals use Position0 and Position1 as the leg ends. Bool0 is the portal
	/// flag forwarded to the color encoding.
	/// </summary>
	public struct PathDataToDisplay
	{
		public StaticString Type;

		public GalaxyPosition Position0;

		public GalaxyPosition Position1;

		public GalaxyPosition Position2;

		public int Index0;

		public bool Bool0;
	}

	/// <summary>
	/// An inspector-set pairing of a marker type name with its prefab. Load turns TypeName into the
	/// key of pointPrefabsByType, so names must be unique.
	/// </summary>
	[Serializable]
	public struct PathPointPrefabDefinition
	{
		[SerializeField]
		public string TypeName;

		[SerializeField]
		public GameObject Prefab;
	}
}
