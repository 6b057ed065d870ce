/*
 * A Unity component that edits and previews camera shots against a timeline cursor. Each frame,
 * Update may advance the cursor while playback runs, asks the Director which shot lies under it,
 * makes that shot's CameraShotController current, and then either feeds the free FPS camera
 * controller with targets or copies the Director's evaluated position, rotation and field of view
 * onto every arena camera. Shot definitions sit in an available list that can be filled from or
 * written to XML; editing one rebuilds the shot controllers as child GameObjects registered with
 * the Director. The IMGUI panel methods share the selected entity filter and the selected target
 * selection method, and those selections are cleared whenever camera control is left or a shot is
 * removed. Awake must run before shots are created, because it builds the Director and the
 * controller list.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Serialization;
using Cyrotor.Unity.Cinematic;

/// <summary>
/// Owns the Director, the shot controllers and the editing state that the GUI panels share.
/// </summary>
public class DirectorController : MonoBehaviour
{
	#region Fields
	// Timeline parameters
	public static CameraShotKeyTransitionLayerTags[] AvailableTags
		= new CameraShotKeyTransitionLayerTags[] { CameraShotKeyTransitionLayerTags.Position, CameraShotKeyTransitionLayerTags.Rotation, CameraShotKeyTransitionLayerTags.FieldOfView };

	/// <summary>
	/// SphericalRotation is the only option listed.
	/// </summary>
	public static CameraShotKeyTransitionLayerOptions[] AvailableOptions
		= new CameraShotKeyTransitionLayerOptions[] { CameraShotKeyTransitionLayerOptions.SphericalRotation };

	/// <summary>
	/// Rotation is the only tag condition listed.
	/// </summary>
	public static CameraShotKeyTransitionLayerTags[] AvailableOptionTagConditions
		= new CameraShotKeyTransitionLayerTags[] { CameraShotKeyTransitionLayerTags.Rotation };

	// Entity filter parameters
	public static List<EncounterEntityTags> AvailableEntityTags = new List<EncounterEntityTags>();

	// Play/Pause parameters
	public static KeyCode KeyCodeRun = KeyCode.Space;
	/// <summary>
	/// Update reads both static key codes, so a change applies to every instance: the run key
	/// toggles playback and the reset key moves the cursor back to the start.
	/// </summary>
	public static KeyCode KeyCodeReset = KeyCode.Home;

	// GUI parameters, should not be edited
	public GUISkin Skin;

	// Types that can be serialized in camera shot definition
	private static Type[] cameraShotDefinitionExtraTypes = new Type[]
	{
		typeof(CameraShotDefinition_EncounterEvent)
	};

	/// <summary>
	/// Every registered target, static ones included. It is passed to ResetKeysParameters and
	/// InitTargetsAtTime whenever keys or the free camera are refreshed.
	/// </summary>
	private List<ICameraTarget> cameraTargets = new List<ICameraTarget>();
	/// <summary>
	/// Subset of cameraTargets that the target selection panel lists by name, with one button per
	/// entry.
	/// </summary>
	private List<ICameraTarget> staticCameraTargets = new List<ICameraTarget>();

	// Parameters to create shot
	public enum CameraShotType
	{
		/// <summary>
		/// Default makes CreateCameraShotDefinition build a plain CameraShotDefinition.
		/// </summary>
		Default,
		/// <summary>
		/// EncounterEvent makes CreateCameraShotDefinition build a
		/// CameraShotDefinition_EncounterEvent tied to the current realization event.
		/// </summary>
		EncounterEvent
	}

	/// <summary>
	/// Read by CreateCameraTargetSelectionMethod when a "+" button adds a target filter.
	/// </summary>
	public enum CameraTargetSelectionMethodType
	{
		/// <summary>
		/// ByName yields a CameraTargetSelectionMethodDefinition_Name, filled by picking a static
		/// target.
		/// </summary>
		ByName,
		/// <summary>
		/// FromEvent yields a CameraTargetSelectionMethodDefinition_EncounterEntity, edited through
		/// the event entity role selector.
		/// </summary>
		FromEvent
	}

	// Timeline parameters
	[SerializeField] private double cursorCurrentTime;

	// Main references, should not be removed
	[SerializeField] private GalaxyEncounterArena galaxyEncounterArena;
	/// <summary>
	/// Update, ActivateCameraController and the camera panel check this for null, so free camera
	/// mode is simply off when it is unassigned.
	/// </summary>
	[SerializeField] private EncounterCameraFPSController cameraController;
	/// <summary>
	/// Its RealizationEvent is passed as a key parameter. RegisterCameraTarget and
	/// UnregisterCameraTarget read it without a null check, so it must be assigned before targets
	/// register.
	/// </summary>
	[SerializeField] private RealizationEventController realizationEventController;

	// Parameters to create shot
	[SerializeField] private CameraShotType cameraShotType;
	/// <summary>
	/// Decides which concrete selection method a newly added camera or follow filter receives.
	/// </summary>
	[SerializeField] private CameraTargetSelectionMethodType cameraTargetSelectionMethodType;

	// Alteration parameters
	[SerializeField] private bool alterationFocusAvailable;
	/// <summary>
	/// These alteration flags, together with the shake and damping ones, are folded into one mask
	/// by UpdateOptionOfCameraShotController. Update reapplies that mask to the current shot every
	/// frame, so inspector changes take effect while editing.
	/// </summary>
	[SerializeField] private bool alterationAudioAvailable;
	/// <summary>
	/// Turns on the event alteration bit in the option mask.
	/// </summary>
	[SerializeField] private bool alterationEventAvailable;
	/// <summary>
	/// Turns on the planet destruction alteration bit in the option mask.
	/// </summary>
	[SerializeField] private bool alterationPlanetDestructionAvailable;

	// UI Parameters
	[SerializeField] private bool displayAlterationAndKeyTogether;
	/// <summary>
	/// Copied to each shot controller's LayoutKeyRectWidth together with the option mask.
	/// </summary>
	[SerializeField] private int layoutKeyRectWidth = 6;

	/// <summary>
	/// Toggled by the run key. While true, Update calls UpdateRunning each frame to advance the
	/// cursor.
	/// </summary>
	private bool isRunning;
	/// <summary>
	/// Read by UpdateRunning when the cursor reaches the end: true wraps back, false clamps and
	/// stops. It starts false.
	/// </summary>
	private bool isLooping;
	/// <summary>
	/// When true, reset and loop return to the current shot's start instead of zero. It starts
	/// false.
	/// </summary>
	private bool focusOnCurrentShot;

	// Scene setting, do not use, hold for save
	private string fileName = string.Empty;
	/// <summary>
	/// Replaced by the full path after a successful OpenFile or SaveFile; fileName then takes its
	/// last segment.
	/// </summary>
	private string filePath = "Public/Simulation/Battles";

	// Director
	private Transform directorTransform;

	// Shots management
	private List<CameraShotDefinition> availableShotDefinitions = new List<CameraShotDefinition>();
	/// <summary>
	/// A value of -1 means nothing is selected. It starts at 0, so the first available shot is
	/// preselected.
	/// </summary>
	private int selectedShotIndex; //index of the available shot that is selected

	// GUI Parameters
	private Vector2 entitiesScrollPosition;

	/// <summary>
	/// Flipped by the H key.
	/// </summary>
	private bool showGUI = true;
	/// <summary>
	/// Flipped by the arrow button in the current shot panel; the button shows "&gt;" while
	/// expanded.
	/// </summary>
	private bool cameraShotGUIExpanded;

	/// <summary>
	/// Target of the entity filter panel. A null value hides that panel. It points into a camera or
	/// shot filter, so it is cleared whenever that filter may go away.
	/// </summary>
	private EncounterEntityFilterDefinition selectedEntityFilter;
	/// <summary>
	/// Heading shown above the entity filter panel.
	/// </summary>
	private string selectedEntityFilterTitle = string.Empty;
	private Vector2 entityFilterScrollPosition;

	/// <summary>
	/// Selection method whose name the target selection panel fills. A null value hides the panel.
	/// </summary>
	private CameraTargetSelectionMethodDefinition_Name selectedTargetSelectionMethod;
	private Vector2 staticCameraTargetsScrollPosition;

	/// <summary>
	/// FIFO of messages posted through PostErrorMessage. UpdateErrorMessages shows them one at a
	/// time.
	/// </summary>
	private Queue<string> pendingErrorMessages = new Queue<string>();
	private string currentErrorMessage = string.Empty;
	private float currentErrorMessageRemainingTime = 0f;
	/// <summary>
	/// Seconds each dequeued message stays as currentErrorMessage.
	/// </summary>
	private static float errorMessageDisplayDuration = 3.0f;

	// Alteration parameters
	[SerializeField] private bool alterationShakeAvailable = true;
	/// <summary>
	/// Shake and damping default to enabled, while the other alteration flags default to false.
	/// </summary>
	[SerializeField] private bool alterationDampingAvailable = true;

	// Shot parameters
	[SerializeField] private string[] predefinedAudioStartEventName = new string[0];
	/// <summary>
	/// Both arrays are handed as a pair to every shot controller through
	/// SetPredefinedAudioEventName.
	/// </summary>
	[SerializeField] private string[] predefinedAudioEndEventName = new string[0];

	/// <summary>
	/// Static, so the counter is shared by all instances and only grows. Default shots are named
	/// NewShot0, NewShot1, and so on.
	/// </summary>
	private static int cameraShotNextIndex = 0;
	private static string cameraShotDefaultName = "NewShot";
	#endregion

	#region Properties
	/// <summary>
	/// Created in Awake. It holds the shots in timeline order and evaluates camera parameters at a
	/// given time.
	/// </summary>
	public Director Director { get; private set; }

	public RealizationEventController RealizationEventController { get { return realizationEventController; } }

	public EncounterCameraFPSController CameraController { get { return cameraController; } }

	/// <summary>
	/// Returns null when no arena is assigned; callers check for null and for length before
	/// looping.
	/// </summary>
	public Camera[] Cameras
	{
		get
		{
			if (this.galaxyEncounterArena != null)
			{
				return this.galaxyEncounterArena.ArenaCameras;
			}

			return null;
		}
	}

	/// <summary>
	/// True while the current shot is editing its selected key. The cursor is frozen then, so the
	/// edited key keeps its time.
	/// </summary>
	public bool IsTimerLocked { get { return CurrentCameraShotController != null && CurrentCameraShotController.IsEditingSelectedKey; } }
	/// <summary>
	/// The setter silently drops writes while IsTimerLocked is true. Playback, reset and
	/// EditCameraShot therefore leave the cursor in place during key editing.
	/// </summary>
	public double CursorCurrentTime
	{
		get
		{
			return this.cursorCurrentTime;
		}
		set
		{
			if (this.IsTimerLocked == false)
			{
				this.cursorCurrentTime = value;
			}
		}
	}

	/// <summary>
	/// Created in Awake. It lists every live shot controller whose shot is also in the Director.
	/// </summary>
	public List<CameraShotController> CameraShotControllers { get; private set; }
	/// <summary>
	/// The shot under the cursor, chosen in Update. It is null when the cursor lies outside every
	/// shot or after the shot is removed.
	/// </summary>
	public CameraShotController CurrentCameraShotController { get; private set; }

	public List<ICameraTarget> CameraTargets { get { return this.cameraTargets; } }

	/// <summary>
	/// Nothing in this class reads it.
	/// </summary>
	public EncounterArenaManager ArenaManager { get; set; }
	#endregion

	#region Methods
	/// <summary>
	/// Appends the given references without checking for duplicates. The definitions are shared,
	/// not copied, so later edits reach the caller's objects too.
	/// </summary>
	public void AddShotDefinitions(List<CameraShotDefinition> shotsToAdd)
	{
		this.availableShotDefinitions.AddRange(shotsToAdd);
	}

	/// <summary>
	/// Adds the target to the static list first, then registers it as a camera target, which
	/// refreshes the current shot's keys.
	/// </summary>
	public void RegisterStaticCameraTarget(ICameraTarget cameraTarget)
	{
		this.staticCameraTargets.Add(cameraTarget);
		this.RegisterCameraTarget(cameraTarget);
	}

	/// <summary>
	/// Removes the target from both lists in reverse order of registration and refreshes the keys
	/// the same way.
	/// </summary>
	public void UnregisterStaticCameraTarget(ICameraTarget cameraTarget)
	{
		this.staticCameraTargets.Remove(cameraTarget);
		this.UnregisterCameraTarget(cameraTarget);
	}

	/// <summary>
	/// The current realization event is passed as the key parameter, so keys that resolve targets
	/// from the event see the new target at once.
	/// </summary>
	public void RegisterCameraTarget(ICameraTarget cameraTarget)
	{
		this.cameraTargets.Add(cameraTarget);
		this.RefreshCurrentShotKeysParameters(this.RealizationEventController.RealizationEvent);
	}

	public void UnregisterCameraTarget(ICameraTarget cameraTarget)
	{
		this.cameraTargets.Remove(cameraTarget);
		this.RefreshCurrentShotKeysParameters(this.RealizationEventController.RealizationEvent);
	}

	/// <summary>
	/// Passing null closes the entity filter panel; the title is kept.
	/// </summary>
	public void SelectEntityFilterToEdit(EncounterEntityFilterDefinition entityFilter)
	{
		this.selectedEntityFilter = entityFilter;
	}

	/// <summary>
	/// Sets the filter to edit and the heading shown above it in the entity filter panel.
	/// </summary>
	public void SelectEntityFilterToEdit(EncounterEntityFilterDefinition entityFilter, string entityFilterTitle)
	{
		this.SelectEntityFilterToEdit(entityFilter);
		this.selectedEntityFilterTitle = entityFilterTitle;
	}

	/// <summary>
	/// Resets the scroll so that every new selection opens the target list at its top.
	/// </summary>
	public void SelectTargetSelectionMethod(CameraTargetSelectionMethodDefinition_Name selectionMethod)
	{
		this.selectedTargetSelectionMethod = selectionMethod;
		this.staticCameraTargetsScrollPosition = Vector2.zero;
	}

	/// <summary>
	/// Only a current shot of the encounter event kind changes the event. For example, a shot
	/// starting at 10 with duration 4 and EventStartTimeRatio 0.25 gives StartTime 10 + 4 × 0.25 =
	/// 11.
	/// </summary>
	public void ApplyRealizationEvent(EncounterRealizationEvent realizationEvent)
	{
		if (this.CurrentCameraShotController != null)
		{
			// Start event
			var shotDefinitionEvent = this.CurrentCameraShotController.ShotDefinition as CameraShotDefinition_EncounterEvent;
			if (shotDefinitionEvent != null)
			{
				realizationEvent.StartTime = this.CurrentCameraShotController.ShotStartTime + this.CurrentCameraShotController.Shot.Duration * shotDefinitionEvent.EventStartTimeRatio;
			}
		}
	}

	/// <summary>
	/// The parameters are forwarded untouched to both the current shot's keys, anchored at the
	/// shot's start time, and the free camera, evaluated at the cursor time.
	/// </summary>
	public void RefreshCurrentShotKeysParameters(params object[] parameters)
	{
		if (this.CurrentCameraShotController != null)
		{
			this.CurrentCameraShotController.Shot.ResetKeysParameters(this.CurrentCameraShotController.ShotStartTime, this.cameraTargets, parameters);
		}

		if (this.CameraController != null && this.CameraController.IsActive)
		{
			this.CameraController.InitTargetsAtTime(this.CursorCurrentTime, this.cameraTargets, parameters);
		}
	}

	/// <summary>
	/// Queued only; UpdateErrorMessages shows it once every earlier message has had its display
	/// time.
	/// </summary>
	public void PostErrorMessage(string message)
	{
		this.pendingErrorMessages.Enqueue(message);
	}

	// Camera controller
	public void ActivateCameraController(bool active, bool moveEnabled)
	{
		// Without a camera controller nothing changes, including playback.
		if (this.CameraController == null)
		{
			return;
		}

		// Entering free camera stops playback. Leaving ends key editing and closes both panels,
		// because those panels may edit the camera controller's filters.
		if (active == true)
		{
			this.OnStopRunning();
		}
		else
		{
			if (this.CurrentCameraShotController != null)
			{
				this.CurrentCameraShotController.IsEditingSelectedKey = false;
			}

			this.SelectEntityFilterToEdit(null);
			this.SelectTargetSelectionMethod(null);
		}

		this.CameraController.Activate(active);
	}

	// Camera shot
	public CameraShotKeyDefinition CreateCameraShotKey(float startTimeRatio, CameraShotKeyDefinition model = null)
	{
		// With a model, the clone keeps every setting except the start ratio. Without one, a fresh
		// key copies the free camera's pose, FOV, offsets and cloned filters when that camera is
		// active, so later camera moves do not change the key; otherwise the key keeps its
		// constructor defaults.
		CameraShotKeyDefinition cameraShotKeyDefinition;

		if (model != null)
		{
			cameraShotKeyDefinition = model.Clone() as CameraShotKeyDefinition;
			cameraShotKeyDefinition.StartTimeRatio = startTimeRatio;
		}
		else
		{
			cameraShotKeyDefinition = new CameraShotKeyDefinition(startTimeRatio);

			if (this.CameraController.IsActive == true)
			{
				cameraShotKeyDefinition.CameraPosition = this.CameraController.CameraPosition;
				cameraShotKeyDefinition.CameraRotation = this.CameraController.CameraRotation;
				cameraShotKeyDefinition.FieldOfView = this.CameraController.FieldOfView;
				cameraShotKeyDefinition.TargetOffset = this.CameraController.TargetOffset;
				cameraShotKeyDefinition.TargetToFollowOffset = this.CameraController.TargetToFollowOffset;
				cameraShotKeyDefinition.CameraLocalOffset = this.CameraController.CameraLocalOffset;

				// Camera target
				if (this.CameraController.TargetFilter != null)
				{
					cameraShotKeyDefinition.TargetFilter = this.CameraController.TargetFilter.Clone() as CameraTargetFilterDefinition;
				}
				else
				{
					cameraShotKeyDefinition.TargetFilter = null;
				}

				// Target to follow
				if (this.CameraController.TargetToFollowFilter != null)
				{
					cameraShotKeyDefinition.TargetToFollowFilter = this.CameraController.TargetToFollowFilter.Clone() as CameraTargetFilterDefinition;
				}
				else
				{
					cameraShotKeyDefinition.TargetToFollowFilter = null;
				}
			}
		}

		return cameraShotKeyDefinition;
	}

	/// <summary>
	/// A null definition produces a new named definition with one key at ratio 0 and adds it to the
	/// available list. A given definition is used as is and is not added again. Either way, the
	/// resulting controller is added to the Director and registered.
	/// </summary>
	public CameraShotController CreateCameraShot(CameraShotDefinition cameraShotDefinition = null)
	{
		CameraShotController cameraShotController = null;

		if (cameraShotDefinition == null)
		{
			// Create a camera shot definition
			cameraShotDefinition = this.CreateCameraShotDefinition(DirectorController.cameraShotDefaultName + DirectorController.cameraShotNextIndex++);

			// Create a key
			CameraShotKeyDefinition cameraShotKeyDefinition = this.CreateCameraShotKey(0f);

			cameraShotDefinition.AddKey(cameraShotKeyDefinition);

			// Register the camera shot definition as available
			this.availableShotDefinitions.Add(cameraShotDefinition);
		}

		if (cameraShotDefinition != null)
		{
			cameraShotController = this.CreateCameraShotController(cameraShotDefinition);
			if (cameraShotController != null)
			{
				// Add shot in director
				this.Director.AddCameraShot(cameraShotController.Shot);

				// Register the shot controller
				this.CameraShotControllers.Add(cameraShotController);
			}
		}

		return cameraShotController;
	}

	/// <summary>
	/// Walks backward because RemoveCameraShot removes each controller from the list being walked.
	/// The available definitions are dropped afterwards.
	/// </summary>
	public void ReleaseShots()
	{
		for (int shotControllerIndex = this.CameraShotControllers.Count - 1; shotControllerIndex >= 0; shotControllerIndex--)
		{
			this.RemoveCameraShot(this.CameraShotControllers[shotControllerIndex]);
		}

		this.CameraShotControllers.Clear();

		this.availableShotDefinitions.Clear();
	}
	#endregion

	#region GUI Methods
	/// <summary>
	/// Header layout example: with width 300 the title field is 300 − 40 − 10 = 250 wide, the
	/// expand button sits at x 4 + 300 − 45 = 259, and the close button at x 284.
	/// </summary>
	private void OnCurrentCameraShotControllerGUI(float width, float height)
	{
		if (this.CurrentCameraShotController == null || this.CurrentCameraShotController.Shot == null)
		{
			return;
		}

		float offsetLeft = 4f;
		float offsetTop = 4f;

		float cameraShotGUIButtonWidth = 20f;
		float cameraShotGUIButtonSpace = 5f;
		float cameraShotGUIHeaderSpace = 5f;
		float cameraShotGUITitleHeight = 20f;

		// The returned text is written straight back into the definition every frame, so typing
		// renames the shot at once.
		this.CurrentCameraShotController.ShotDefinition.XmlSerializableName = GUI.TextField(
					new Rect(
						offsetLeft,
						offsetTop,
						width - cameraShotGUIButtonWidth * 2 - cameraShotGUIHeaderSpace * 2,
						cameraShotGUITitleHeight),
					this.CurrentCameraShotController.ShotDefinition.XmlSerializableName, "Title");

		if (GUI.Button(
			new Rect(offsetLeft + width - cameraShotGUIButtonWidth * 2f - cameraShotGUIButtonSpace, offsetTop, cameraShotGUIButtonWidth, cameraShotGUITitleHeight), this.cameraShotGUIExpanded == true ? ">" : "<"))
		{
			this.cameraShotGUIExpanded = !this.cameraShotGUIExpanded;
		}

		// Deselects and removes the shot, then returns so the body is not drawn for a controller
		// that is already being destroyed.
		if (GUI.Button(new Rect(offsetLeft + width - cameraShotGUIButtonWidth, offsetTop, cameraShotGUIButtonWidth, cameraShotGUITitleHeight), "X"))
		{
			// Clear and destroy current selected shot
			if (this.CurrentCameraShotController != null)
			{
				this.CurrentCameraShotController.OnSelect(false);
				this.RemoveCameraShot(this.CurrentCameraShotController);
				this.CurrentCameraShotController = null;
			}

			return;
		}

		offsetTop += cameraShotGUITitleHeight + cameraShotGUIButtonSpace;

		// The remaining area below the header belongs to the shot controller's own panel.
		this.CurrentCameraShotController.OnCameraShotGUI(offsetLeft, width, offsetTop, height);
	}

	private void OnAvailableShotDefinitionsGUI(float width, float height)
	{
		float left = 4f;
		float top = 4f;

		GUI.Label(new Rect(left, top, width, 20f), "Available shots", "Title");

		top += 25f;

		// Display camera shots
		this.entitiesScrollPosition = GUI.BeginScrollView(new Rect(left, top, width - 2f, 140f), this.entitiesScrollPosition, new Rect(left, top, width - 16f, availableShotDefinitions.Count * 20f));

		// Each row is 20 high, so the scroll content height is the count × 20, inside a 140 high
		// view.
		float cameraShotTop = top;

		int newSelectedShotIndex = this.selectedShotIndex;

		for (int shotIndex = 0; shotIndex < this.availableShotDefinitions.Count; shotIndex++)
		{
			bool isSelected = shotIndex == this.selectedShotIndex;
			bool isSelectedPostToggle = isSelected;

			// Clicking an unselected row selects it, and clicking the selected row clears the
			// selection to -1. If several rows change in one frame, the last one wins.
			isSelectedPostToggle = GUI.Toggle(new Rect(left, cameraShotTop, width - 8f, 20f), isSelected, this.availableShotDefinitions[shotIndex].Name.ToString());

			if (isSelected == false && isSelectedPostToggle == true)
			{
				newSelectedShotIndex = shotIndex;
			}
			else if (isSelected == true && isSelectedPostToggle == false)
			{
				newSelectedShotIndex = -1;
			}

			cameraShotTop += 20f;
		}

		if (newSelectedShotIndex != this.selectedShotIndex)
		{
			this.selectedShotIndex = newSelectedShotIndex;
		}

		GUI.EndScrollView();

		// Display shot informations
		if (this.selectedShotIndex >= 0 && this.selectedShotIndex < this.availableShotDefinitions.Count)
		{
			// The bounds check covers -1 and an index left stale after the available list shrinks.
			top += 145f;

			CameraShotDefinition selectedCameraShot = this.availableShotDefinitions[this.selectedShotIndex];
			if (selectedCameraShot != null)
			{
				// EditCameraShot replaces every current shot controller with one for this
				// definition.
				if (GUI.Button(new Rect(left, top, width, 20f), "Edit shot"))
				{
					this.EditCameraShot(selectedCameraShot);
				}
				
				top += 25f;
			}
		}
	}

	private void OnCameraControllerGUI(float width, float height)
	{
		float left = 4f;
		float top = 4f;

		float parameterButtonWidth = 20f;
		float parameterButtonSpace = 5f;

		float parameterLabelWidth = width - parameterButtonWidth - parameterButtonSpace;
		float parameterSpace = 25f;

		GUI.Label(new Rect(left, top, width - parameterSpace, 20f), "Camera parameters", "Title");

		if (GUI.Button(new Rect(left + width - parameterButtonWidth, top, parameterButtonWidth, 20f), "X"))
		{
			this.ActivateCameraController(false, true);
			return;
		}

		// Show field of view parameters
		GUI.Label(new Rect(left, top + parameterSpace, 40, 20), "FOV : ", "SubTitle");
		// The slider is bounded to 1–179 and its value rounded to a whole degree.
		this.CameraController.FieldOfView = GUI.HorizontalSlider(new Rect(left + 45f, top + parameterSpace + 6f, width - 45f - 20f - 20f, 20f), this.CameraController.FieldOfView, 1f, 179f);
		this.CameraController.FieldOfView = Mathf.Round(this.CameraController.FieldOfView);

		float fieldOfView = this.CameraController.FieldOfView;
		// The text field shows the rounded value. Input is accepted only when it parses and lies
		// strictly between 0 and 180; for example "45.6" becomes 46. Invalid text is discarded,
		// and the next frame shows the controller's value again.
		string newFieldOfViewText = GUI.TextField(new Rect(left + 45f + width - 45f - 20f - 20f + 5f, top + parameterSpace, 30f, 20), fieldOfView.ToString());
		if (float.TryParse(newFieldOfViewText, out fieldOfView) == true && fieldOfView > 0f && fieldOfView < 180)
		{
			this.CameraController.FieldOfView = Mathf.Round(fieldOfView);
		}

		top += parameterSpace + 25f;

		// Each filter group is 149 high; the later top += 154 leaves a 5 pixel gap between groups.
		GUI.BeginGroup(new Rect(left + 4f, top, width - 8, 149f), string.Empty, "SubArea");

		float groupLeft = 0f;
		float groupTop = 4f;
		float groupWidth = width - 16f;

		// Entity for eye
		GUI.Label(new Rect(groupLeft + left, groupTop, groupWidth - parameterButtonWidth - parameterButtonSpace, 20f), "Camera target", "SubTitle");

		// The red X clears the filter and closes both panels that may point into it. The flag then
		// skips drawing the filter body in that same frame.
		if (this.CameraController.TargetFilter != null)
		{
			Color oldColor = GUI.color;
			GUI.color = Color.red;

			bool targetFilterIsNotNull = true;
			if (GUI.Button(new Rect(left + groupWidth - parameterButtonWidth, groupTop, parameterButtonWidth, 20f), "X"))
			{
				this.SelectEntityFilterToEdit(null);
				this.SelectTargetSelectionMethod(null);

				this.CameraController.TargetFilter = null;

				targetFilterIsNotNull = false;
			}

			GUI.color = oldColor;

			if (targetFilterIsNotNull == true)
			{
				groupTop += 20;
				
				// The offset goes through a local copy passed by ref, so the Reset button in
				// OnTargetFilterGUI can zero it; it is then written back.
				Vector3 targetOffset = this.CameraController.TargetOffset;
				this.OnTargetFilterGUI(left, groupTop, groupWidth, 149f, this.CameraController.TargetFilter, ref targetOffset);
				this.CameraController.TargetOffset = targetOffset;
			}
		}
		else
		{
			// A new filter gets exactly one selection method, of the kind set by
			// cameraTargetSelectionMethodType.
			if (GUI.Button(new Rect(left + groupWidth - parameterButtonWidth, groupTop, parameterButtonWidth, 20f), "+"))
			{
				this.CameraController.TargetFilter = new CameraTargetFilterDefinition();

				this.CameraController.TargetFilter.XmlSerializableSelectionMethod = new CameraTargetSelectionMethodDefinition[1];
				this.CameraController.TargetFilter.XmlSerializableSelectionMethod[0] = this.CreateCameraTargetSelectionMethod();
			}
		}

		GUI.EndGroup();

		top += 154f;

		GUI.BeginGroup(new Rect(left + 4f, top, width - 8, 149f), string.Empty, "SubArea");

		groupWidth = width - 16f;
		groupTop = 4f;

		// Entity for target to follow
		GUI.Label(new Rect(groupLeft + left, groupTop, groupWidth - parameterButtonWidth - parameterButtonSpace, 20f), "Camera position", "SubTitle");

		// Same pattern as the camera target group, applied to the follow filter and its offset.
		if (this.CameraController.TargetToFollowFilter != null)
		{
			Color oldColor = GUI.color;
			GUI.color = Color.red;

			bool targetToFollowFilterIsNotNull = true;
			if (GUI.Button(new Rect(left + groupWidth - parameterButtonWidth, groupTop, parameterButtonWidth, 20f), "X"))
			{
				this.SelectEntityFilterToEdit(null);
				this.SelectTargetSelectionMethod(null);

				this.CameraController.TargetToFollowFilter = null;

				targetToFollowFilterIsNotNull = false;
			}

			GUI.color = oldColor;

			if (targetToFollowFilterIsNotNull == true)
			{
				groupTop += 20;

				Vector3 targetToFollowOffset = this.CameraController.TargetToFollowOffset;
				this.OnTargetFilterGUI(left, groupTop, groupWidth, 149f, this.CameraController.TargetToFollowFilter, ref targetToFollowOffset);
				this.CameraController.TargetToFollowOffset = targetToFollowOffset;
			}
		}
		else
		{
			if (GUI.Button(new Rect(left + groupWidth - parameterButtonWidth, groupTop, parameterButtonWidth, 20f), "+"))
			{
				this.CameraController.TargetToFollowFilter = new CameraTargetFilterDefinition();

				CameraTargetFilterDefinition cameraTargetToFollowFilter = this.CameraController.TargetToFollowFilter;

				cameraTargetToFollowFilter.XmlSerializableSelectionMethod = new CameraTargetSelectionMethodDefinition[1];
				cameraTargetToFollowFilter.XmlSerializableSelectionMethod[0] = this.CreateCameraTargetSelectionMethod();
			}
		}

		GUI.EndGroup();

		top += 154f;

		GUI.Label(new Rect(left, top, width - parameterSpace - parameterButtonWidth, 20f), "Local offset: " + this.CameraController.CameraLocalOffset.ToString());

		// Edit starts local offset editing on the camera controller and Save ends it. The X button
		// beside them zeroes the offset.
		if (this.CameraController.IsEditingCameraLocalOffset == false)
		{
			if (GUI.Button(new Rect(left + width - parameterButtonWidth * 2f - parameterButtonSpace - parameterButtonWidth, top, parameterButtonWidth * 2f, 20f), "Edit"))
			{
				this.CameraController.EditCameraLocalOffset(true);
			}
		}
		else
		{
			if (GUI.Button(new Rect(left + width - parameterButtonWidth * 2f - parameterButtonSpace - parameterButtonWidth, top, parameterButtonWidth * 2f, 20f), "Save"))
			{
				this.CameraController.EditCameraLocalOffset(false);
			}
		}

		if (GUI.Button(new Rect(left + width - parameterButtonWidth, top, parameterButtonWidth, 20f), "X"))
		{
			this.CameraController.CameraLocalOffset = Vector3.zero;
		}
	}

	private void OnEntityFilterGUI(float width, float height)
	{
		float left = 4f;
		float top = 4f;

		// With no filter selected the panel draws nothing.
		if (this.selectedEntityFilter == null)
		{
			return;
		}

		// GUI for entity type
		GUI.Label(new Rect(left, top, width - 25f, 20f), this.selectedEntityFilterTitle, "Title");

		if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), "X"))
		{
			this.SelectEntityFilterToEdit(null);
			return;
		}

		top += 25f;

		GUI.Label(new Rect(left, top, 110f, 20f), "Entity type:");
		// If the filter's type is not found among the enum values, the index stays 0.
		int entityTypeIndex = 0;
		EncounterEntityType[] entityTypeValues = System.Enum.GetValues(typeof(EncounterEntityType)) as EncounterEntityType[];
		for (int entityTypeValueIndex = 0; entityTypeValueIndex < entityTypeValues.Length; entityTypeValueIndex++)
		{
			if (this.selectedEntityFilter.EntityType == entityTypeValues[entityTypeValueIndex])
			{
				entityTypeIndex = entityTypeValueIndex;
				break;
			}
		}

		// The arrows wrap around. With N values, "<" at index 0 goes to N − 1, and ">" at N − 1
		// goes to 0.
		if (GUI.Button(new Rect(left + 115, top, 20f, 20f), "<"))
		{
			entityTypeIndex--;
			if (entityTypeIndex < 0)
			{
				entityTypeIndex = entityTypeValues.Length - 1;
			}
		}

		if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), ">"))
		{
			entityTypeIndex++;
			if (entityTypeIndex > entityTypeValues.Length - 1)
			{
				entityTypeIndex = 0;
			}
		}

		if (entityTypeIndex < 0)
		{
			entityTypeIndex = 0;
		}
		else if (entityTypeIndex > entityTypeValues.Length - 1)
		{
			entityTypeIndex = entityTypeValues.Length - 1;
		}

		EncounterEntityType newEntityType = entityTypeValues[entityTypeIndex];
		GUI.Label(new Rect(left + 115 + 25, top, width - 50 - left - left, 20f), newEntityType.ToString());
		// Written every frame, even without a click; it equals the current type unless an arrow
		// was pressed.
		this.selectedEntityFilter.EntityType = newEntityType;

		// GUI for entity tags
		GUI.Label(new Rect(left, top + 25f, width, 20f), "Entity flags:");

		top += 25f + 20f;

		this.entityFilterScrollPosition = GUI.BeginScrollView(new Rect(left + 8f, top, width - 8f, 80), this.entityFilterScrollPosition, new Rect(left + 8f, top, width - 20f, AvailableEntityTags.Count * 20f));

		float entityTagsAreaTop = top;
		for (int availableEntityTagIndex = 0; availableEntityTagIndex < AvailableEntityTags.Count; availableEntityTagIndex++)
		{
			// A tag counts as included only when all of its bits are set. Toggling ORs the bits in
			// or masks them out; for example, with A|B, turning B off leaves A.
			bool isIncluded = ((this.selectedEntityFilter.EntityTags & AvailableEntityTags[availableEntityTagIndex]) == AvailableEntityTags[availableEntityTagIndex]);
			bool isIncludedResult = GUI.Toggle(new Rect(left + 8f, entityTagsAreaTop, width - 12f, 20f), isIncluded, AvailableEntityTags[availableEntityTagIndex].ToString());

			if (isIncludedResult != isIncluded)
			{
				if (isIncludedResult == true)
				{
					this.selectedEntityFilter.EntityTags = this.selectedEntityFilter.EntityTags | AvailableEntityTags[availableEntityTagIndex];
				}
				else
				{
					this.selectedEntityFilter.EntityTags = this.selectedEntityFilter.EntityTags & ~AvailableEntityTags[availableEntityTagIndex];
				}
			}

			entityTagsAreaTop += 20f;
		}

		GUI.EndScrollView();
	}

	private void OnTargetSelectionMethodGUI(float width, float height)
	{
		float left = 4f;
		float top = 4f;

		// With no selection method selected the panel draws nothing.
		if (this.selectedTargetSelectionMethod == null)
		{
			return;
		}

		GUI.Label(new Rect(left, top, width - 25f, 20f), "Select a target", "Title");

		if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), "X"))
		{
			this.SelectTargetSelectionMethod(null);
			return;
		}

		// GUI for available galaxy entity
		top += 25f;

		this.staticCameraTargetsScrollPosition = GUI.BeginScrollView(new Rect(left, top, width - 2f, 125), this.staticCameraTargetsScrollPosition, new Rect(left, top, width - 16f, staticCameraTargets.Count * 25f));

		float staticCameraTargetsTop = top;
		for (int staticCameraTargetIndex = 0; staticCameraTargetIndex < staticCameraTargets.Count; staticCameraTargetIndex++)
		{
			// Picking a target writes its name into the method and closes the panel. The loop
			// breaks because the selection is gone, and EndScrollView still runs.
			if (GUI.Button(new Rect(left, staticCameraTargetsTop, width - 8f, 20f), staticCameraTargets[staticCameraTargetIndex].Name))
			{
				this.selectedTargetSelectionMethod.XmlSerializableName = staticCameraTargets[staticCameraTargetIndex].Name;
				this.SelectTargetSelectionMethod(null);

				break;
			}

			staticCameraTargetsTop += 25f;
		}

		GUI.EndScrollView();
	}
	#endregion

	#region Internal Methods
	// Update error messages
	private void UpdateErrorMessages()
	{
		// Returns early when idle. The first message posted while idle is dequeued on the next
		// call, because the remaining time already starts at or below 0.
		if (this.pendingErrorMessages.Count == 0 && string.IsNullOrEmpty(this.currentErrorMessage) == true)
		{
			return;
		}

		this.currentErrorMessageRemainingTime -= UnityEngine.Time.deltaTime;

		// For example, with two messages posted, the first shows for 3 seconds, then the second
		// shows for 3 seconds, and then the text is cleared.
		if (this.currentErrorMessageRemainingTime <= 0f)
		{
			if (this.pendingErrorMessages.Count > 0)
			{
				this.currentErrorMessage = this.pendingErrorMessages.Dequeue();
				this.currentErrorMessageRemainingTime = DirectorController.errorMessageDisplayDuration;
			}
			else
			{
				this.currentErrorMessage = string.Empty;
				this.currentErrorMessageRemainingTime = 0f;
			}
		}
	}
	#endregion
	
	#region Unity API
	private void Update()
	{
		// Order within the frame: messages, key input, playback advance, then shot selection,
		// option refresh and the camera update, all done after the cursor has moved.
		this.UpdateErrorMessages();

		if (Input.GetKeyDown(KeyCode.F1) == true && this.CameraController != null)
		{
			// F1 toggles free camera, but not while a key is being edited, because leaving would
			// end that edit.
			if (this.CurrentCameraShotController == null || this.CurrentCameraShotController.IsEditingSelectedKey == false)
			{
				this.ActivateCameraController(!this.CameraController.IsActive, true);
			}
		}

		// Show GUI
		if (Input.GetKeyDown(KeyCode.H) == true)
		{
			// Flips the flag that hides or shows the editor panels.
			this.showGUI = !this.showGUI;
		}

		// Remove current key
		if (Input.GetKeyDown(KeyCode.Delete) == true)
		{
			if (this.CurrentCameraShotController != null)
			{
				// The Delete key removes the selected key of the current shot.
				this.CurrentCameraShotController.RemoveSelectedKey();
			}
		}

		// Run
		if (Input.GetKeyDown(DirectorController.KeyCodeRun) == true)
		{
			if (this.isRunning == false)
			{
				this.OnStartRunning();
			}
			else
			{
				this.OnStopRunning();
			}
		}

		// Reset
		if (Input.GetKeyDown(DirectorController.KeyCodeReset) == true)
		{
			// Go to beginning of the focused range
			if (this.focusOnCurrentShot == true && this.CurrentCameraShotController != null)
			{
				// Force going onto a new frame, as if one more slot forward
				this.CursorCurrentTime = this.CurrentCameraShotController.ShotStartTime + UnityEngine.Time.smoothDeltaTime;
			}
			else
			{
				// Without focus, or with no current shot, reset goes to time 0. The setter ignores
				// this while a key is being edited.
				this.CursorCurrentTime = 0d;
			}
		}

		if (this.isRunning == true)
		{
			this.UpdateRunning();
		}

		if (this.Director != null)
		{
			// Durations are refreshed before the lookup, so edited shot lengths are used this
			// frame.
			this.Director.RefreshDuration();

			double actualTime = 0f;
			// actualTime receives the returned shot's start. A cursor past start + duration counts
			// as no shot, which deselects the current controller.
			CameraShot currentCameraShot = this.Director.GetCameraShotAtTime(this.CursorCurrentTime, out actualTime);
			if (currentCameraShot != null && this.CursorCurrentTime <= actualTime + currentCameraShot.Duration)
			{
				for (int cameraShotControllerIndex = 0; cameraShotControllerIndex < this.CameraShotControllers.Count; cameraShotControllerIndex++)
				{
					// Finds the controller owning the shot. OnSelect(true) fires only when the
					// current controller changes, not every frame.
					if (this.CameraShotControllers[cameraShotControllerIndex].Shot == currentCameraShot)
					{
						if (this.CurrentCameraShotController != this.CameraShotControllers[cameraShotControllerIndex])
						{
							this.CurrentCameraShotController = this.CameraShotControllers[cameraShotControllerIndex];

							if (this.CurrentCameraShotController != null)
							{
								this.CurrentCameraShotController.OnSelect(true);
							}
						}

						break;
					}
				}
			}
			else
			{
				if (this.CurrentCameraShotController != null)
				{
					this.CurrentCameraShotController.OnSelect(false);
					this.CurrentCameraShotController = null;
				}
			}

			if (this.CurrentCameraShotController != null)
			{
				// Options are reapplied every frame, so inspector flag changes reach the current
				// shot immediately.
				this.UpdateOptionOfCameraShotController(this.CurrentCameraShotController);
			}

			// Push camera parameters
			if (this.CameraController != null && this.CameraController.IsActive == true)
			{
				// The realization event is added as a target parameter only when the controller
				// exists.
				if (this.realizationEventController != null)
				{
					this.CameraController.InitTargetsAtTime(this.CursorCurrentTime, this.cameraTargets, this.realizationEventController.RealizationEvent);
				}
				else
				{
					this.CameraController.InitTargetsAtTime(this.CursorCurrentTime, this.cameraTargets);
				}
			}
			else
			{
				// Without free camera, the Director's evaluated parameters drive every arena
				// camera identically.
				Camera[] cameras = this.Cameras;
				if (cameras != null && cameras.Length > 0)
				{
					CameraParameters cameraParameters = this.Director.GetCameraParametersAtTime(this.CursorCurrentTime);
					for (int cameraIndex = 0; cameraIndex < cameras.Length; cameraIndex++)
					{
						cameras[cameraIndex].transform.position = cameraParameters.Position;
						cameras[cameraIndex].transform.rotation = cameraParameters.Rotation;
						cameras[cameraIndex].fieldOfView = cameraParameters.FieldOfView;
					}
				}
			}

		}
	}

	private void Awake()
	{
		// Creates the controller list and the Director, which every shot method needs, so this
		// must run before any shot is created.
		this.CameraShotControllers = new List<CameraShotController>();

		this.directorTransform = transform;
		this.Director = new Director();

		// Rebuild current available tag
		EncounterEntityTags[] entityTagValues = System.Enum.GetValues(typeof(EncounterEntityTags)) as EncounterEntityTags[];
		for (int entityTagIndex = 0; entityTagIndex < entityTagValues.Length; entityTagIndex++)
		{
			// None is skipped, so every listed tag has bits for the flag panel to toggle.
			if (entityTagValues[entityTagIndex] != EncounterEntityTags.None)
			{
				DirectorController.AvailableEntityTags.Add(entityTagValues[entityTagIndex]);
			}
		}
	}

	private void Start()
	{
		// Enable cameras
		Camera[] cameras = this.Cameras;
		// Turns on every arena camera that exists, since Update moves them once free camera is
		// off.
		if (cameras != null && cameras.Length > 0)
		{
			for (int cameraIndex = 0; cameraIndex < cameras.Length; cameraIndex++)
			{
				cameras[cameraIndex].enabled = true;
			}
		}
	}
	#endregion

	#region Helper methods
	// Camera Shot Controller
	private CameraTargetSelectionMethodDefinition CreateCameraTargetSelectionMethod()
	{
		// Any value other than ByName, that is FromEvent, yields the encounter entity method.
		if (this.cameraTargetSelectionMethodType == CameraTargetSelectionMethodType.ByName)
		{
			var cameraTargetSelectionMethodDefinition = new CameraTargetSelectionMethodDefinition_Name();
			return cameraTargetSelectionMethodDefinition;
		}
		else
		{
			var cameraTargetSelectionMethodDefinition = new CameraTargetSelectionMethodDefinition_EncounterEntity();
			return cameraTargetSelectionMethodDefinition;
		}
	}

	private CameraShotDefinition CreateCameraShotDefinition(string shotName)
	{
		CameraShotDefinition cameraShotDefinition = null;
		// An encounter event shot gets a prerequisite only when a realization event exists. The
		// prerequisite carries that event's name and empty initiator and target filters.
		if (this.cameraShotType == CameraShotType.EncounterEvent)
		{
			CameraShotDefinition_EncounterEvent cameraShotDefinitionCombatEvent = new CameraShotDefinition_EncounterEvent();
			if (this.realizationEventController != null && this.realizationEventController.RealizationEvent != null)
			{
				cameraShotDefinitionCombatEvent.EventPrerequisite = new EncounterRealizationEventPrerequisiteDefinition();
				cameraShotDefinitionCombatEvent.EventPrerequisite.XmlSerializableRealizationEventName = this.realizationEventController.RealizationEvent.Name;

				cameraShotDefinitionCombatEvent.EventPrerequisite.EventInitiatorFilter = new EncounterEntityFilterDefinition();
				cameraShotDefinitionCombatEvent.EventPrerequisite.EventTargetFilter = new EncounterEntityFilterDefinition();
			}

			cameraShotDefinition = cameraShotDefinitionCombatEvent;
		}
		else
		{
			cameraShotDefinition = new CameraShotDefinition();
		}

		cameraShotDefinition.XmlSerializableName = shotName;

		return cameraShotDefinition;
	}

	private CameraShotController CreateCameraShotController(CameraShotDefinition shotDefinition)
	{
		// The shot gets its own GameObject parented under the director, so it also goes when the
		// director's object is destroyed.
		GameObject cameraShotGameObject = new GameObject("Shot");
		if (cameraShotGameObject == null)
		{
			return null;
		}

		cameraShotGameObject.transform.parent = this.directorTransform;

		CameraShotController cameraShotController = cameraShotGameObject.AddComponent<CameraShotController>();
		if (cameraShotController != null)
		{
			// The definition is set before the options, so the options apply to the loaded shot.
			cameraShotController.SetShotDefinition(shotDefinition);

			this.UpdateOptionOfCameraShotController(cameraShotController);
		}

		return cameraShotController;
	}

	private void RemoveCameraShot(CameraShotController cameraShotController)
	{
		// If the current shot is in key editing, free camera is left first, which also ends the
		// edit.
		if (cameraShotController != null && cameraShotController == this.CurrentCameraShotController)
		{
			if (cameraShotController.IsEditingSelectedKey == true)
			{
				// Leave camera edition
				this.ActivateCameraController(false, true);
			}
		}

		//remove active parameters
		this.SelectEntityFilterToEdit(null);
		// Both panels are closed, since they may point into filters of the removed shot.
		this.SelectTargetSelectionMethod(null);

		this.Director.RemoveShot(cameraShotController.Shot);
		this.CameraShotControllers.Remove(cameraShotController);

		// Release runs before Destroy. Unity destroys the GameObject at the end of the frame.
		cameraShotController.Release();
		UnityEngine.Object.Destroy(cameraShotController.gameObject);
	}

	// Run & Play
	private void OnStartRunning()
	{
		this.isRunning = true;
	}

	private void OnStopRunning()
	{
		this.isRunning = false;
	}

	private void UpdateRunning()
	{
		if (this.isRunning == false)
		{
			return;
		}

		// Playback advances by Cyrotor's smoothed or fixed frame step, not by the raw frame delta.
		float runnningDeltaTime = Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
		this.CursorCurrentTime += runnningDeltaTime;

		double maximumCursorCurrentTime = 0;
		// The end of the current shot is the limit; with no current shot the limit is 0.
		if (this.CurrentCameraShotController != null)
		{
			maximumCursorCurrentTime = this.CurrentCameraShotController.ShotStartTime + this.CurrentCameraShotController.Shot.Duration;
		}

		// Clamp
		if (this.CursorCurrentTime >= maximumCursorCurrentTime)
		{
			if (this.isLooping == true)
			{
				if (this.focusOnCurrentShot == true)
				{
					// Force going onto a new frame, as if one more slot forward
					this.CursorCurrentTime = this.CurrentCameraShotController.ShotStartTime + runnningDeltaTime;
				}
				else
				{
					this.CursorCurrentTime = 0d;
				}
			}
			else
			{
				this.CursorCurrentTime = maximumCursorCurrentTime;
				this.OnStopRunning();
			}
		}
	}

	private void UpdateOptionOfCameraShotController(CameraShotController cameraShotController)
	{
		// The flags are summed, so each enabled flag adds its mask constant once. For example,
		// with only shake and damping on, the mask is their two constants added.
		int optionMask = (this.alterationShakeAvailable ? CameraShotController.AlterationShakeAvailableMask : 0)
			+ (this.alterationDampingAvailable ? CameraShotController.AlterationDampingAvailableMask : 0)
			+ (this.alterationFocusAvailable ? CameraShotController.AlterationFocusAvailableMask : 0)
			+ (this.alterationAudioAvailable ? CameraShotController.AlterationAudioAvailableMask : 0)
			+ (this.displayAlterationAndKeyTogether ? CameraShotController.DisplayAlterationAndKeyTimelineTogether : 0)
			+ (this.alterationEventAvailable ? CameraShotController.AlterationEventAvailableMask : 0)
			+ (this.alterationPlanetDestructionAvailable ? CameraShotController.AlterationPlanetDestructionAvailableMask : 0);

		cameraShotController.SetOptionMask(optionMask);

		cameraShotController.LayoutKeyRectWidth = this.layoutKeyRectWidth;

		cameraShotController.SetPredefinedAudioEventName(this.predefinedAudioStartEventName, this.predefinedAudioEndEventName);
	}

	// Target filter 
	private void OnTargetFilterGUI(float startLeft, float startTop, float width, float height, CameraTargetFilterDefinition targetFilter, ref Vector3 targetOffset)
	{
		// The colour is saved so it can be restored after the red X buttons. Each row advances
		// startTop by 25.
		Color color = GUI.color;

		// Target attached
		targetFilter.AttachedToTarget = GUI.Toggle(new Rect(startLeft, startTop, width / 2f, 20), targetFilter.AttachedToTarget, "Attached to target");
		targetFilter.IgnoreTargetStatus = GUI.Toggle(new Rect(startLeft + width / 2f + startLeft, startTop, width / 2f - startLeft, 20), targetFilter.IgnoreTargetStatus, "Ignore status");

		startTop += 25;
		
		// Selection method
		if (targetFilter.SelectionMethod is CameraTargetSelectionMethodDefinition_EncounterEntity)
		{
			CameraTargetSelectionMethodDefinition_EncounterEntity cameraTargetSelectionMethodDefinition = targetFilter.SelectionMethod as CameraTargetSelectionMethodDefinition_EncounterEntity;

			// Event entity role
			GUI.Label(new Rect(startLeft, startTop, 110f, 20f), "Event entity role:");
			int eventEntityRoleIndex = 0;
			EncounterEventEntityRole[] eventEntityRoleValues = System.Enum.GetValues(typeof(EncounterEventEntityRole)) as EncounterEventEntityRole[];
			for (int eventEntityRoleValueIndex = 0; eventEntityRoleValueIndex < eventEntityRoleValues.Length; eventEntityRoleValueIndex++)
			{
				if (cameraTargetSelectionMethodDefinition.EventEntityRole == eventEntityRoleValues[eventEntityRoleValueIndex])
				{
					eventEntityRoleIndex = eventEntityRoleValueIndex;
					break;
				}
			}

			// The roles wrap the same way as the entity types: with N roles, "<" at 0 goes to N −
			// 1.
			if (GUI.Button(new Rect(startLeft + 115, startTop, 20f, 20f), "<"))
			{
				eventEntityRoleIndex--;
				if (eventEntityRoleIndex < 0)
				{
					eventEntityRoleIndex = eventEntityRoleValues.Length - 1;
				}
			}

			if (GUI.Button(new Rect(startLeft + width - 20f, startTop, 20f, 20f), ">"))
			{
				eventEntityRoleIndex++;
				if (eventEntityRoleIndex > eventEntityRoleValues.Length - 1)
				{
					eventEntityRoleIndex = 0;
				}
			}

			if (eventEntityRoleIndex < 0)
			{
				eventEntityRoleIndex = 0;
			}
			else if (eventEntityRoleIndex > eventEntityRoleValues.Length - 1)
			{
				eventEntityRoleIndex = eventEntityRoleValues.Length - 1;
			}

			EncounterEventEntityRole newEventEntityRoleValue = eventEntityRoleValues[eventEntityRoleIndex];
			GUI.Label(new Rect(startLeft + 115 + 25, startTop, width - 50 - startLeft - startLeft, 20f), newEventEntityRoleValue.ToString());
			cameraTargetSelectionMethodDefinition.EventEntityRole = newEventEntityRoleValue;

			startTop += 25f;
		}
		else if (targetFilter.SelectionMethod is CameraTargetSelectionMethodDefinition_Name)
		{
			CameraTargetSelectionMethodDefinition_Name cameraTargetSelectionMethodDefinition = targetFilter.SelectionMethod as CameraTargetSelectionMethodDefinition_Name;

			GUI.Label(new Rect(startLeft, startTop, width - 45, 20f), cameraTargetSelectionMethodDefinition.XmlSerializableName);
			// Edit opens the target selection panel bound to this method object, which receives
			// the name of the static target picked.
			if (GUI.Button(new Rect(startLeft + width - 40f, startTop, 40f, 20f), "Edit"))
			{
				this.SelectTargetSelectionMethod(cameraTargetSelectionMethodDefinition);
			}

			startTop += 25f;
		}

		// Parent entity filter
		if (targetFilter.ParentEntityFilter != null)
		{
			// Add creates an empty filter and opens it in the entity filter panel. X closes that
			// panel if it shows this filter, so the panel does not keep editing a detached object.
			if (GUI.Button(new Rect(startLeft, startTop, width - 25f, 20f), "Edit parent filter"))
			{
				this.SelectEntityFilterToEdit(targetFilter.ParentEntityFilter, "Target to follow parent selection rules");
			}

			GUI.color = Color.red;
			if (GUI.Button(new Rect(startLeft + width - 20f, startTop, 20f, 20f), "X"))
			{
				if (this.selectedEntityFilter == targetFilter.ParentEntityFilter)
				{
					this.SelectEntityFilterToEdit(null);
				}
				targetFilter.ParentEntityFilter = null;
			}
			GUI.color = color;
		}
		else
		{
			if (GUI.Button(new Rect(startLeft, startTop, width, 20f), "Add parent filter"))
			{
				targetFilter.ParentEntityFilter = new EncounterEntityFilterDefinition();
				this.SelectEntityFilterToEdit(targetFilter.ParentEntityFilter, "Target to follow parent selection rules");
			}
		}

		startTop += 25f;

		// Sub entity filter
		if (targetFilter.SubEntityFilter != null)
		{
			// The sub entity wrapper holds its own entity filter, and that inner filter is what
			// the panel edits and compares against.
			if (GUI.Button(new Rect(startLeft, startTop, width - 25f, 20f), "Edit sub entity filter"))
			{
				this.SelectEntityFilterToEdit(targetFilter.SubEntityFilter.SubEntityFilter, "Target to follow sub entity selection rules");
			}

			GUI.color = Color.red;
			if (GUI.Button(new Rect(startLeft + width - 20f, startTop, 20f, 20f), "X"))
			{
				if (this.selectedEntityFilter == targetFilter.SubEntityFilter.SubEntityFilter)
				{
					this.SelectEntityFilterToEdit(null);
				}
				targetFilter.SubEntityFilter = null;
			}
			GUI.color = color;
		}
		else
		{
			if (GUI.Button(new Rect(startLeft, startTop, width, 20f), "Add sub entity filter"))
			{
				targetFilter.SubEntityFilter = new CameraTargetFilterDefinition.SubEntityFilterDefinition();
				targetFilter.SubEntityFilter.SubEntityFilter = new EncounterEntityFilterDefinition();
				this.SelectEntityFilterToEdit(targetFilter.SubEntityFilter.SubEntityFilter, "Target to follow sub entity selection rules");
			}
		}

		startTop += 25f;

		// Target to follow offset
		GUI.Label(new Rect(startLeft, startTop, width - 65, 20f), "Offset: " + targetOffset.ToString());

		// Resetting writes through the ref parameter; the caller copies the result back to the
		// camera controller.
		if (GUI.Button(new Rect(startLeft + width - 60f, startTop, 60f, 20f), "Reset"))
		{
			targetOffset = Vector3.zero;
		}
	}
	#endregion

	#region Save/Load
	private void OnOpenFile()
	{
	}

	private void OpenFile(string openFilePath)
	{
		// A null or empty path throws before any file access.
		if (openFilePath == null || string.IsNullOrEmpty(openFilePath) == true)
		{
			throw new ArgumentException("open file path must be valid.", "openFilePath");
		}

		try
		{
			// The serializer maps the list's elements to CameraShotDefinition and the extra types,
			// reads under a Datatable root with an empty namespace, and is set so no DTD or
			// external resolver is processed.
			XmlAttributeOverrides xmlAttributeOverrides = this.BuildAttributeOverrides(cameraShotDefinitionExtraTypes);
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<CameraShotDefinition>), xmlAttributeOverrides, cameraShotDefinitionExtraTypes, new XmlRootAttribute("Datatable"), string.Empty);

			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
			xmlReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
			xmlReaderSettings.XmlResolver = null;

			using (StreamReader streamReader = new StreamReader(openFilePath, false))
			using (XmlReader xmlReader = XmlReader.Create(streamReader, xmlReaderSettings))
			{
				List<CameraShotDefinition> shotDefinitions = xmlSerializer.Deserialize(xmlReader) as List<CameraShotDefinition>;
				// Add shot
				for(int shotIndex = 0; shotIndex < shotDefinitions.Count; shotIndex++)
				{
					// Each definition gets PostDeserialization and is appended to the existing
					// list, not used to replace it.
					shotDefinitions[shotIndex].PostDeserialization();
					this.availableShotDefinitions.Add(shotDefinitions[shotIndex]);
				}
			}
		}
		catch (Exception exception)
		{
			// A failure is logged and the path is left unchanged. Definitions appended before the
			// exception stay in the list.
			Diagnostics.LogError("Can't open the file {0}.\nException thrown {1}\n{2}", new object[] { openFilePath, exception.Message, exception.StackTrace });
			return;
		}

		this.filePath = openFilePath;
		this.fileName = System.IO.Path.GetFileName(this.filePath);
	}

	private void OnSaveShots()
	{
	}

	private void SaveFile(string saveFilePath)
	{
		// A null or empty path throws before anything is written.
		if (saveFilePath == null || string.IsNullOrEmpty(saveFilePath) == true)
		{
			throw new ArgumentException("save file path must be valid.", "saveFilePath");
		}

		// With overrides
		XmlAttributeOverrides xmlAttributeOverrides = this.BuildAttributeOverrides(cameraShotDefinitionExtraTypes);
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<CameraShotDefinition>), xmlAttributeOverrides, cameraShotDefinitionExtraTypes, new XmlRootAttribute("Datatable"), string.Empty);

		// The file is overwritten. There is no catch here, so a serializer or IO exception reaches
		// the caller.
		using (StreamWriter streamWriter = new StreamWriter(saveFilePath, false))
		{
			xmlSerializer.Serialize(streamWriter, this.availableShotDefinitions);
		}

		this.filePath = saveFilePath;
		this.fileName = System.IO.Path.GetFileName(this.filePath);
	}
	#endregion

	// Shot edition
	private void EditCameraShot(CameraShotDefinition cameraShotDefinition, bool clearPreviousShotControllers = true)
	{
		// Removes controllers backward because RemoveCameraShot shrinks the list, then drops the
		// current selection.
		if (clearPreviousShotControllers == true)
		{
			for (int shotControllerIndex = this.CameraShotControllers.Count - 1; shotControllerIndex >= 0; shotControllerIndex--)
			{
				this.RemoveCameraShot(this.CameraShotControllers[shotControllerIndex]);
			}

			this.CameraShotControllers.Clear();
			this.CurrentCameraShotController = null;
		}

		// Add new existing shot at the time of creation
		CameraShotController cameraShotController = this.CreateCameraShot(cameraShotDefinition);
		if (cameraShotController != null)
		{
			// Moves the cursor to the new shot's start, unless a key edit has locked the timer.
			this.CursorCurrentTime = cameraShotController.ShotStartTime; // go to the new shot
		}
		else
		{
			this.CursorCurrentTime = 0f;
		}
	}

	// Xml Serializer with typename
	private XmlAttributeOverrides BuildAttributeOverrides(Type[] types)
	{
		// Each type becomes an element named by its XmlType TypeName, or else by its class name.
		// For example, a type without XmlType is written as an element named after its class.
		XmlAttributeOverrides attributeOverrides = new XmlAttributeOverrides();
		XmlAttributes attributes = new XmlAttributes();

		string typeName = string.Empty;

		Type type = typeof(CameraShotDefinition);
		XmlTypeAttribute xmlTypeAttribute = System.Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
		if (xmlTypeAttribute != null)
		{
			typeName = xmlTypeAttribute.TypeName;
		}
		else
		{
			typeName = type.Name;
		}

		attributes.XmlElements.Add(new XmlElementAttribute(typeName, type));

		if (types != null)
		{
			for (int typeIndex = 0; typeIndex < types.Length; typeIndex++)
			{
				type = types[typeIndex];

				xmlTypeAttribute = System.Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
				if (xmlTypeAttribute != null)
				{
					typeName = xmlTypeAttribute.TypeName;
				}
				else
				{
					typeName = type.Name;
				}

				attributes.XmlElements.Add(new XmlElementAttribute(typeName, type));
			}
		}

		// All element mappings are attached to the member named Elements of
		// List<CameraShotDefinition>.
		attributeOverrides.Add(typeof(List<CameraShotDefinition>), "Elements", attributes);

		return attributeOverrides;
	}
}
