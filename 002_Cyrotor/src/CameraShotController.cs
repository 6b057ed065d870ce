/*
 * Edits one camera shot through Unity's immediate-mode GUI: a duration field, optional
 * encounter-event prerequisite controls, a time slider that drives the director controller's
 * cursor, a timeline of keys or alterations, and a panel for the selected key, transition layer or
 * alteration. Awake finds the DirectorController, and SetShotDefinition builds the CameraShot;
 * OnCameraShotGUI, called on each GUI event, needs both. The selected key, layer and alteration
 * live in private fields that the Select methods update together. Switching between key and
 * alteration mode clears the other selection. Release disposes the shot and drops the director
 * controller.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Cinematic;
using UnityEngine;

/// <summary>
/// Camera shot controller class - Support a camera shot edition from the Unity GUI
/// </summary>
public class CameraShotController : MonoBehaviour
{
	/// <summary>
	/// Option - Shake alteration available
	/// </summary>
	public static readonly int AlterationShakeAvailableMask = 1;

	/// <summary>
	/// Option - Damping alteration available
	/// </summary>
	public static readonly int AlterationDampingAvailableMask = 2;

	/// <summary>
	/// Option - Focus alteration available
	/// </summary>
	public static readonly int AlterationFocusAvailableMask = 4;

	/// <summary>
	/// Option - Audio alteration available
	/// </summary>
	public static readonly int AlterationAudioAvailableMask = 8;

	/// <summary>
	/// Option - Display alteration and key timeline together
	/// </summary>
	public static readonly int DisplayAlterationAndKeyTimelineTogether = 16;

	/// <summary>
	/// Option - Event alteration available
	/// </summary>
	public static readonly int AlterationEventAvailableMask = 32;

	/// <summary>
	/// Option - PlanetDestruction alteration available
	/// </summary>
	public static readonly int AlterationPlanetDestructionAvailableMask = 64;

	/// <summary>
	/// Key code - Snap
	/// </summary>
	public static KeyCode KeyCodeSnap = KeyCode.LeftShift;

	/// <summary>
	/// Key code - Select next key
	/// </summary>
	public static KeyCode KeyCodeSelectNext = KeyCode.PageUp;

	/// <summary>
	/// Key code - Select previous key
	/// </summary>
	public static KeyCode KeyCodeSelectPrevious = KeyCode.PageDown;

	/// <summary>
	/// Shot
	/// </summary>
	public CameraShot Shot { get; private set; }

	/// <summary>
	/// Shot definition 
	/// </summary>
	public CameraShotDefinition ShotDefinition
	{
		get
		{
			// There is no null check, so reading this needs a Shot already built by
			// SetShotDefinition.
			return this.Shot.Definition;
		}
	}

	/// <summary>
	/// Shot start time
	/// </summary>
	public double ShotStartTime
	{
		get
		{
			// This is asked of the director on every read rather than cached. Shot-relative times
			// in this class become absolute cursor times by adding this value, e.g. shot time 2
			// with a start of 10 gives cursor time 12.
			return this.directorController.Director.GetCameraShotStartTime(this.Shot);
		}
	}

	/// <summary>
	/// Indicates whether we are currently dragging a key
	/// </summary>
	public bool IsDraggingKey
	{
		// This is set on a mouse-down over any key except the first in list order. Mouse-drag
		// events move the selected key only while it is true.
		get;
		set;
	}

	/// <summary>
	/// Indicates whether we are editing selected key camera targets with editor camera controller
	/// </summary>
	public bool IsEditingSelectedKey
	{
		// While this is true, SelectKey moves the cursor to each newly selected key and reloads
		// the editor camera controller from it. Selecting nothing switches that controller off.
		get;
		set;
	}

	/// <summary>
	/// Layout key rect width
	/// </summary>
	public float LayoutKeyRectWidth
	{
		get
		{
			// This is read once per OnTimelineWithKeysGUI call as the pixel width of every key
			// marker and as the spacing used to keep transition bars clear of the markers.
			return this.layoutKeyRectWidth;
		}
		set
		{
			this.layoutKeyRectWidth = value;
		}
	}

	/// <summary>
	/// Cursor current time - Access director method
	/// </summary>
	public double CursorCurrentTime
	{
		get
		{
			// The cursor is stored in the DirectorController, so it is shared with the director.
			// OnCameraShotGUI writes it back from the slider on every call.
			return this.directorController.CursorCurrentTime;
		}
		set
		{
			this.directorController.CursorCurrentTime = value;
		}
	}

	/// <summary>
	/// Selected real key transition curve - From editor scriptable object database
	/// </summary>
	public AnimationCurve SelectedKeyTransitionCurve;

	/// <summary>
	/// Selected key
	/// </summary>
	private CameraShotKey selectedKey;

	/// <summary>
	/// Selected transition layer
	/// </summary>
	private CameraShotKeyLayerTransitionDefinition selectedTransitionLayer;

	/// <summary>
	/// Selected alteration
	/// </summary>
	private CameraAlterationDefinition selectedAlteration;

	/// <summary>
	/// Director controller
	/// </summary>
	private DirectorController directorController;

	/// <summary>
	/// Selected realization event index in the available list
	/// </summary>
	private int selectedRealizationEventIndex;

	/// <summary>
	/// Indicates whether the keys are displayed in the timeline (Alt are here if displayed)
	/// </summary>
	private bool keysAreDisplayedInTheTimeline = true;

	/// <summary>
	/// Layout key rect width
	/// </summary>
	private float layoutKeyRectWidth = 6f;

	/// <summary>
	/// Layout key rect height
	/// </summary>
	private float layoutKeyRectHeight = 26f;

	/// <summary>
	/// Current options
	/// </summary>
	private int optionMask = 0;

	/// <summary>
	/// Predefined audio start event name list - Found in editor scriptable object database
	/// </summary>
	private string[] predefinedAudioStartEventName = null;

	/// <summary>
	/// Predefined audio end event name list - Found in editor scriptable object database
	/// </summary>
	private string[] predefinedAudioEndEventName = null;

	/// <summary>
	/// Define the new camera shot to edit
	/// </summary>
	/// <param name="definition">Camera shot definition</param>
	public void SetShotDefinition(CameraShotDefinition definition)
	{
		// A null definition leaves the current Shot, and every selection pointing into it, as it
		// was.
		if (definition == null)
		{
			return;
		}

		// Key lists, BaseDuration and Duration used by the GUI are read from this runtime shot.
		// Edits go to the definition, and in places to both.
		this.Shot = new CameraShot(definition);
	}

	/// <summary>
	/// Define alteration authorization
	/// </summary>
	/// <param name="optionMask">Options</param>
	public void SetOptionMask(int optionMask)
	{
		// The whole mask is replaced. Its bits are the Alteration...Mask constants plus
		// DisplayAlterationAndKeyTimelineTogether; e.g. 1 | 4 | 16 = 21 offers the Shake and Focus
		// add buttons and stacks both timelines.
		this.optionMask = optionMask;
	}

	/// <summary>
	/// Set predefined audio events
	/// </summary>
	/// <param name="predefinedAudioStartEventName">Predefined audio start event name list - Found in editor scriptable object database</param>
	/// <param name="predefinedAudioEndEventName">Predefined audio end event name list - Found in editor scriptable object database</param>
	public void SetPredefinedAudioEventName(string[] predefinedAudioStartEventName, string[] predefinedAudioEndEventName)
	{
		// Both arrays are kept by reference. The audio alteration's +/- buttons cycle through
		// them, and a null or empty array makes those buttons do nothing.
		this.predefinedAudioStartEventName = predefinedAudioStartEventName;
		this.predefinedAudioEndEventName = predefinedAudioEndEventName;
	}

	/// <summary>
	/// Release camera shot editor
	/// Dispose the shot
	/// Stop editing key
	/// Release director controller
	/// </summary>
	public void Release()
	{
		// The shot is disposed first. Then the editing flag is cleared before SelectKey(null), so
		// SelectKey skips its editing branch and makes no camera controller call. The director
		// controller reference is dropped last, and OnCameraShotGUI cannot run again until a
		// controller and shot are back in place.
		if (this.Shot != null)
		{
			this.Shot.Dispose();
			this.Shot = null;
		}

		// Stop editing key
		this.IsEditingSelectedKey = false;

		// Remove current key
		this.SelectKey(null);

		// Release director controller
		this.directorController = null;
	}

	/// <summary>
	/// Remove current selected key
	/// </summary>
	public void RemoveSelectedKey()
	{
		// The selection is cleared only when the shot reports that the key was removed, so a
		// failed removal keeps the key selected and its panel shown.
		if (this.selectedKey != null && this.Shot.RemoveKey(this.selectedKey))
		{
			this.SelectKey(null);
		}
	}

	/// <summary>
	/// Remove selected alteration
	/// </summary>
	public void RemoveSelectedAlteration()
	{
		// The alteration is removed from the definition rather than from Shot. The director then
		// clears its alterations, the same step that follows every add in OnSelectedAlterationGUI.
		if (this.selectedAlteration != null && this.Shot.Definition.RemoveAlteration(this.selectedAlteration))
		{
			this.SelectAlteration(null);
			this.directorController.Director.ClearAlterations();
		}
	}

	/// <summary>
	/// On Select
	/// </summary>
	/// <param name="selected">Is selected</param>
	public void OnSelect(bool selected)
	{
		// The selected argument is not read. Every call drops the key selection and asks the
		// director to refresh the current shot's keys, passing the active realization event when
		// an event controller exists.
		this.SelectKey(null);

		if (this.directorController.RealizationEventController != null)
		{
			this.directorController.RefreshCurrentShotKeysParameters(this.directorController.RealizationEventController.RealizationEvent);
		}
		else
		{
			this.directorController.RefreshCurrentShotKeysParameters();
		}
	}

	/// <summary>
	/// On Camera Shot editor GUI
	/// </summary>
	/// <param name="startLeft">Start left area which can be used</param>
	/// <param name="width">Width which can be used</param>
	/// <param name="startTop">Start top area which can be used</param>
	/// <param name="height">Height which can be used</param>
	public void OnCameraShotGUI(float startLeft, float width, float startTop, float height)
	{
		// Prepare shot player
		float shotCurrentTime = (float)(this.CursorCurrentTime - this.ShotStartTime);
		// The ratio is measured against BaseDuration, e.g. cursor 12 with shot start 10 and base
		// duration 4 gives time 2 and ratio 0.5. The slider and the Edit camera parameters button
		// convert back with the same BaseDuration.
		float shotCurrentRatio = shotCurrentTime / (float)this.Shot.BaseDuration;

		// Current shot description
		GUI.Label(new Rect(startLeft, startTop, width - 75f, 20f), "Shot duration:");
		double duration = this.Shot.Duration;
		// The field shows Duration on every call and is parsed back. Text that does not parse, or
		// a value of zero or less, is ignored, so the shot keeps its last valid duration.
		string shotDurationString = GUI.TextField(new Rect(startLeft + width - 50f, startTop, 50f, 20f), duration.ToString());
		if (double.TryParse(shotDurationString, out duration) && duration > 0d)
		{
			// The definition and the runtime shot both get the new value, so the stored data and
			// what the timeline shows stay in step.
			this.ShotDefinition.Duration = duration;
			this.Shot.SetDuration(duration);
		}
		startTop += 35f;

		// Event specific controls for encounter event
		CameraShotDefinition_EncounterEvent encounterEventShotDefinition = this.ShotDefinition as CameraShotDefinition_EncounterEvent;
		// This section needs an encounter-event definition and a realization event controller with
		// a definition list. Otherwise it is skipped and takes no vertical space.
		if (encounterEventShotDefinition != null && this.directorController.RealizationEventController != null && this.directorController.RealizationEventController.RealizationEventDefinitions != null)
		{
			GUI.Label(new Rect(startLeft, startTop, width, 20f), "Realization event prerequisite:", "SubTitle");
			// The section title takes a 25-pixel row; the selector, filter buttons and ratio
			// button follow, each 25 pixels apart, with 35 after the last.
			startTop += 25f;

			// Control event selection
			RealizationEventDefinition[] realizationEventDefinitions = this.directorController.RealizationEventController.RealizationEventDefinitions;
			// The index is derived again on every call from the stored prerequisite name, so the
			// arrows step from the saved event. A name with no match leaves the previous index in
			// place.
			if (encounterEventShotDefinition.EventPrerequisite != null)
			{
				for (int i = 0; i < realizationEventDefinitions.Length; i++)
				{
					if (encounterEventShotDefinition.EventPrerequisite.RealizationEventName == realizationEventDefinitions[i].Name)
					{
						this.selectedRealizationEventIndex = i;
						break;
					}
				}
			}

			// Previous GUI
			if (GUI.Button(new Rect(startLeft, startTop, 20f, 20f), "<"))
			{
				// Select previous realization event
				selectedRealizationEventIndex--;
				// Stepping back wraps, e.g. with 3 definitions index 0 becomes 2.
				if (this.selectedRealizationEventIndex < 0)
				{
					this.selectedRealizationEventIndex = realizationEventDefinitions.Length - 1;
				}
			}

			// Next GUI
			if (GUI.Button(new Rect(startLeft + width - 20f, startTop, 20f, 20f), ">"))
			{
				// Select next realization event
				selectedRealizationEventIndex++;
				// Stepping forward wraps, e.g. with 3 definitions index 2 becomes 0.
				if (this.selectedRealizationEventIndex > realizationEventDefinitions.Length - 1)
				{
					this.selectedRealizationEventIndex = 0;
				}
			}

			// Verify index validity
			if (this.selectedRealizationEventIndex < 0)
			{
				// This clamps an index left over from a longer list, e.g. index 5 with only 3
				// definitions becomes 2.
				this.selectedRealizationEventIndex = 0;
			}
			else if (this.selectedRealizationEventIndex > realizationEventDefinitions.Length - 1)
			{
				this.selectedRealizationEventIndex = realizationEventDefinitions.Length - 1;
			}

			// Selected event name GUI
			RealizationEventDefinition selectedRealizationEvent = realizationEventDefinitions[this.selectedRealizationEventIndex];
			GUI.Label(new Rect(startLeft + 25f, startTop, width - 50f - startLeft - startLeft, 20f), selectedRealizationEvent.Name);

			// Prepare new prerequisite
			if (encounterEventShotDefinition.EventPrerequisite == null)
			{
				// A missing prerequisite is created with new initiator and target filters, so the
				// Edit filter buttons below have objects to hand to the director controller.
				encounterEventShotDefinition.EventPrerequisite = new EncounterRealizationEventPrerequisiteDefinition();
				encounterEventShotDefinition.EventPrerequisite.EventInitiatorFilter = new EncounterEntityFilterDefinition();
				encounterEventShotDefinition.EventPrerequisite.EventTargetFilter = new EncounterEntityFilterDefinition();
			}
			// The shown event's name is written on every GUI call, so opening an encounter shot
			// without a prerequisite assigns whichever event the index currently shows.
			encounterEventShotDefinition.EventPrerequisite.XmlSerializableRealizationEventName = selectedRealizationEvent.Name;

			startTop += 25f;

			// Edit prerequisite filters
			float controlWidth = width / 2f - 2f;
			// Two half-width buttons leave a 4-pixel gap between them. Each passes the
			// prerequisite's own filter object and a title to the director controller.
			if (GUI.Button(new Rect(startLeft, startTop, controlWidth, 20f), "Edit initiator filter"))
			{
				// Open editor
				this.directorController.SelectEntityFilterToEdit(encounterEventShotDefinition.EventPrerequisite.EventInitiatorFilter, "Event initiator filter");
			}
			if (GUI.Button(new Rect(startLeft + width - controlWidth, startTop, controlWidth, 20f), "Edit target filter"))
			{
				// Open editor
				this.directorController.SelectEntityFilterToEdit(encounterEventShotDefinition.EventPrerequisite.EventTargetFilter, "Event target filter");
			}
			// The filter row is followed by the ratio button row.
			startTop += 25f;

			if (GUI.Button(new Rect(startLeft, startTop, width, 20f), "Set event start time ratio"))
			{
				// The cursor's current shot ratio is stored here. The 2-pixel marker in each
				// timeline container shows this value.
				encounterEventShotDefinition.EventStartTimeRatio = shotCurrentRatio;
			}
			startTop += 35f;
		}

		// Key rect container
		if (this.keysAreDisplayedInTheTimeline)
		{
			// Current time
			var currentTime = this.directorController.CursorCurrentTime;
			// In key mode the header shows the cursor time with [keys]. Its button clears the key
			// selection before switching, so no key panel stays bound to a hidden timeline.
			GUI.Label(new Rect(startLeft, startTop, 145f, 20f), string.Format("Timeline: {0:0.00} [keys]", currentTime), "SubTitle");
			if (GUI.Button(new Rect(startLeft + 150f, startTop, width - 150f, 20f), "Edit alterations"))
			{
				// Change mode
				this.SelectKey(null);
				this.keysAreDisplayedInTheTimeline = false;
			}
		}
		else
		{
			// Current time
			var currentTime = this.directorController.CursorCurrentTime;
			GUI.Label(new Rect(startLeft, startTop, 145f, 20f), string.Format("Timeline: {0:0.00} [alt]", currentTime), "SubTitle");
			// In alteration mode the button clears the alteration selection before switching back
			// to keys.
			if (GUI.Button(new Rect(startLeft + 150f, startTop, width - 150f, 20f), "Edit keys"))
			{
				// Change mode
				this.SelectAlteration(null);
				this.keysAreDisplayedInTheTimeline = true;
			}
		}
		startTop += 25f;

		// Time graduation
		int secondCount = Mathf.RoundToInt((float)this.Shot.Duration);
		// The ticks span width minus 10 pixels while the slider spans the full width, so the
		// graduation and the slider do not share the same scale exactly.
		float trackWidth = width - 10f;
		float controlWidthForLabel = 2f;
		float controlHeightForLabel = 13f;
		// There is one tick per rounded whole second plus one for the end. E.g. Duration 4.6
		// rounds to 5 and gives 6 ticks spaced trackWidth / 5 apart, each centred on its x by
		// subtracting half its 2-pixel width.
		for (int i = 0; i < secondCount + 1; i++)
		{
			GUI.Box(
				new Rect(
					startLeft + i * (trackWidth / secondCount) - controlWidthForLabel * 0.5f,
					startTop + 5f - controlHeightForLabel * 0.5f,
					controlWidthForLabel,
					controlHeightForLabel),
					string.Empty,
					GUI.skin.customStyles[6]);
		}

		// Time choice
		shotCurrentRatio = GUI.HorizontalSlider(new Rect(startLeft - 1f, startTop, width + 2f, 20f), shotCurrentRatio, 0.00001f, 0.99999f);
		// The slider is limited to 0.00001 to 0.99999, so the cursor never sits exactly on the
		// shot's start or end. Its value goes back to absolute time and to the director on every
		// call, even with no user input.
		shotCurrentTime = shotCurrentRatio * (float)this.Shot.BaseDuration;
		this.CursorCurrentTime = shotCurrentTime + this.ShotStartTime;

		// The slider row takes 20 pixels before the timeline containers begin.
		startTop += 20f;

		// Without the flag, one container shows either keys or alterations, depending on the mode.
		// With the flag, a key container and an alteration container are stacked, and both are
		// live at once.
		if ((this.optionMask & CameraShotController.DisplayAlterationAndKeyTimelineTogether) == 0)
		{
			// Compute container height
			int containerHeight = 34;

			// Additional height management
			if (!this.keysAreDisplayedInTheTimeline)
			{
				int alterationCount = this.Shot.Definition.Alterations == null ? 0 : this.Shot.Definition.Alterations.Count;
				// The alteration container grows by 4 pixels for each alteration beyond five, e.g.
				// 8 alterations give 34 + 3 * 4 = 46 pixels. The key view stays at 34.
				containerHeight += Math.Max(0, alterationCount - 5) * 4;
			}

			// Key container
			Rect keysContainerRect = new Rect(startLeft + 4f, startTop, width - 8f, containerHeight);
			// BeginGroup makes coordinates inside it local to the container. The timeline methods
			// and cursors therefore start x at 0 and use the rect only for its width and height.
			GUI.BeginGroup(keysContainerRect, GUI.skin.customStyles[7]);
			if (this.keysAreDisplayedInTheTimeline)
			{
				this.OnTimelineWithKeysGUI(keysContainerRect);
			}
			else
			{
				this.OnTimelineWithAlterationsGUI(keysContainerRect);
			}

			// Draw cursor
			float cursorStartPos = Mathf.Clamp(keysContainerRect.width * shotCurrentRatio - 1f, 0, keysContainerRect.width);
			// The cursor x is the container width times the ratio, minus 1, clamped to the
			// container; e.g. width 392 and ratio 0.5 give x 195. It is drawn after the timeline
			// content, so it paints over it.
			GUI.Button(new Rect(cursorStartPos, 0f, 1f, 34f), string.Empty, GUI.skin.customStyles[8]);

			// Draw event start time cursor
			if (encounterEventShotDefinition != null)
			{
				// The encounter event start ratio uses the same mapping. It is drawn 2 pixels wide
				// in a separate style.
				float eventStartTimeCursorStartPos = Mathf.Clamp(keysContainerRect.width * encounterEventShotDefinition.EventStartTimeRatio - 1f, 0, keysContainerRect.width);
				GUI.Button(new Rect(eventStartTimeCursorStartPos, 0f, 2f, 34f), string.Empty, GUI.skin.customStyles[9]);
			}

			GUI.EndGroup();
			// The next section starts below the container plus a 5-pixel gap.
			startTop += containerHeight + 5;
		}
		else
		{
			// Key container
			Rect keysContainerRect = new Rect(startLeft + 4f, startTop, width - 8f, 34f);
			// In stacked layout the key container is fixed at 34 pixels, and the alteration
			// container starts 39 pixels lower (34 + a 5-pixel gap).
			GUI.BeginGroup(keysContainerRect, GUI.skin.customStyles[7]);
			this.OnTimelineWithKeysGUI(keysContainerRect);

			// Draw cursor
			float cursorStartPos = Mathf.Clamp(keysContainerRect.width * shotCurrentRatio - 1f, 0, keysContainerRect.width);
			GUI.Button(new Rect(cursorStartPos, 0f, 1f, 34f), string.Empty, GUI.skin.customStyles[8]);

			// Draw event start time cursor
			if (encounterEventShotDefinition != null)
			{
				float eventStartTimeCursorStartPos = Mathf.Clamp(keysContainerRect.width * encounterEventShotDefinition.EventStartTimeRatio - 1f, 0, keysContainerRect.width);
				GUI.Button(new Rect(eventStartTimeCursorStartPos, 0f, 2f, 34f), string.Empty, GUI.skin.customStyles[9]);
			}

			GUI.EndGroup();
			// This is the fixed 34-pixel key container plus its 5-pixel gap.
			startTop += 39f;

			// Compute container height
			int alterationCount = this.Shot.Definition.Alterations == null ? 0 : this.Shot.Definition.Alterations.Count;
			// The same growth rule as the single-container layout applies: 4 pixels for each
			// alteration beyond five.
			int containerHeight = 34 + Math.Max(0, alterationCount - 5) * 4;

			// Alteration container
			keysContainerRect = new Rect(startLeft + 4f, startTop, width - 8f, containerHeight);
			GUI.BeginGroup(keysContainerRect, GUI.skin.customStyles[7]);
			// The cursor and event marker are drawn again inside this second group, so both
			// timelines show them.
			this.OnTimelineWithAlterationsGUI(keysContainerRect);

			// Draw cursor
			cursorStartPos = Mathf.Clamp(keysContainerRect.width * shotCurrentRatio - 1f, 0, keysContainerRect.width);
			GUI.Button(new Rect(cursorStartPos, 0f, 1f, 34f), string.Empty, GUI.skin.customStyles[8]);

			// Draw event start time cursor
			if (encounterEventShotDefinition != null)
			{
				float eventStartTimeCursorStartPos = Mathf.Clamp(keysContainerRect.width * encounterEventShotDefinition.EventStartTimeRatio - 1f, 0, keysContainerRect.width);
				GUI.Button(new Rect(eventStartTimeCursorStartPos, 0f, 2f, 34f), string.Empty, GUI.skin.customStyles[9]);
			}

			GUI.EndGroup();
			// The edit panel below starts after this container and its gap.
			startTop += containerHeight + 5;
		}

		// Camera shot key edit area
		var contentRect = new Rect(startLeft + 4f, startTop, width - 8f, height - startTop - 5f);
		// The edit panel fills whatever height is left. Because startTop has been advanced past
		// every section above, the panel shrinks as more sections appear.
		GUI.BeginGroup(contentRect, string.Empty, "SubArea");

		// Camera parameters edition
		if (this.keysAreDisplayedInTheTimeline)
		{
			// Only the panel for the current mode is drawn, inset 4 pixels on each side inside the
			// group.
			this.OnSelectedKeyGUI(4f, 4f, contentRect.width - 8f, contentRect.height - 8f);
		}
		else
		{
			this.OnSelectedAlterationGUI(4f, 4f, contentRect.width - 8f, contentRect.height - 8f);
		}

		GUI.EndGroup();
	}

	/// <summary>
	/// On Selected alteration GUI
	/// </summary>
	/// <param name="keysContainerRect">Alterations container rect</param>
	private void OnTimelineWithAlterationsGUI(Rect keysContainerRect)
	{
		// Nothing is drawn for a null or empty alteration list. This also keeps the count out of
		// the divisions below when it is zero.
		if (this.Shot.Definition.Alterations == null || this.Shot.Definition.Alterations.Count == 0)
		{
			return;
		}

		// Prepare alteration rect
		float containerTopMargin = 2f;
		if (this.Shot.Definition.Alterations.Count > 3)
		{
			// Rows are separated by 2 pixels, or by 1 pixel once there are more than three
			// alterations.
			containerTopMargin = 1f;
		}
		float containerAvailableRectHeight = keysContainerRect.height - containerTopMargin * 2f;
		// Row height is the space left after the margins, shared between rows and capped at 14.
		// E.g. container 34 with 2 alterations gives (30 - 2) / 2 = 14, and with 4 alterations it
		// gives (32 - 3) / 4 = 7.25.
		float controlRectHeight = Mathf.Min(14f, (containerAvailableRectHeight - (this.Shot.Definition.Alterations.Count - 1) * containerTopMargin) / this.Shot.Definition.Alterations.Count);
		float controlRectTop = containerTopMargin;
		if (this.Shot.Definition.Alterations.Count == 1)
		{
			// A single row is centred, e.g. available height 30 and row height 14 give top
			// round(8) = 8.
			controlRectTop = (float)Math.Round((containerAvailableRectHeight - controlRectHeight) * 0.5f);
		}

		// Display each key and transition layer
		for (int alterationIndex = 0; alterationIndex < this.Shot.Definition.Alterations.Count; alterationIndex++)
		{
			// Get alteration
			CameraAlterationDefinition alteration = this.Shot.Definition.Alterations[alterationIndex];

			// Alteration rect
			float controlRectStartPos = alteration.StartTimeRatio;
			// Ratios map straight onto the container width, e.g. 0.25 to 0.75 in a 392-pixel
			// container spans x 98 to 294.
			float controlWidth = alteration.EndTimeRatio - alteration.StartTimeRatio;
			GUIStyle alterationStyle = GUI.skin.customStyles[10];

			// Selected
			if (alteration == this.selectedAlteration)
			{
				alterationStyle = GUI.skin.customStyles[9];
			}

			float controlRectPos = keysContainerRect.width * controlRectStartPos;
			float controlRectWidth = keysContainerRect.width * controlWidth;
			// Clicking a bar selects that alteration, clears any key and transition layer
			// selection and stays in alteration mode.
			if (GUI.Button(new Rect(controlRectPos, controlRectTop, controlRectWidth, controlRectHeight), string.Empty, alterationStyle))
			{
				this.SelectAlteration(alteration);
				this.SelectKey(null);
				this.SelectTransitionLayer(null);
				this.keysAreDisplayedInTheTimeline = false;
			}
			// Each following alteration gets its own row below the previous one, in list order.
			controlRectTop += controlRectHeight + containerTopMargin;
		}
	}

	/// <summary>
	/// On Timeline with keys GUI
	/// </summary>
	/// <param name="keysContainerRect">Rect containing the keys</param>
	private void OnTimelineWithKeysGUI(Rect keysContainerRect)
	{
		// Reset selected key (detect deselection if no key is displayed)
		if (Event.current.type == EventType.mouseDown)
		{
			// Any mouse-down event seen while this method runs first clears the selection. The key
			// loop then reselects the key under the pointer, so a click on empty timeline
			// deselects.
			this.SelectKey(null);
		}

		// Display key
		float layoutKeyRectWidth = this.layoutKeyRectWidth;
		for (int i = 0; i < this.Shot.Keys.Count; i++)
		{
			// Get key
			CameraShotKey key = this.Shot.Keys[i];

			// Default layout position
			float layoutKeyRectPos = (keysContainerRect.width - layoutKeyRectWidth / 2f) * key.StartTimeRatio;

			// Last position controller
			if (layoutKeyRectPos + layoutKeyRectWidth > keysContainerRect.width)
			{
				// Keys are placed at (width - keyWidth / 2) * ratio and pushed left if they would
				// overflow. E.g. width 400, key width 6 and ratio 1 give 397, which overflows and
				// becomes 394.
				layoutKeyRectPos = keysContainerRect.width - layoutKeyRectWidth;
			}

			// Layout default position
			float layoutKeyRectTop = 4f;
			float layoutKeyRectHeight = this.layoutKeyRectHeight;

			// Check defined position with a key before or after
			CameraShotKey beforeKey = null;
			CameraShotKey afterKey = null;
			if (i + 1 < this.Shot.Keys.Count)
			{
				afterKey = this.Shot.Keys[i + 1];
			}

			if (i - 1 >= 0)
			{
				beforeKey = this.Shot.Keys[i - 1];
			}

			// Two keys closer than 0.025 in ratio share a column. The later key is halved into the
			// upper half, with a 5-pixel connector on its right; with the default height 26 it
			// gets height 13 at top 4.
			if (beforeKey != null && (key.StartTimeRatio - beforeKey.StartTimeRatio) < 0.025f)
			{
				layoutKeyRectHeight = this.layoutKeyRectHeight * 0.5f;
				GUI.Box(new Rect(layoutKeyRectPos + layoutKeyRectWidth, layoutKeyRectTop + layoutKeyRectHeight * 0.5f - 1f, 5f, 2f), string.Empty, GUI.skin.customStyles[6]);
			}
			else if (afterKey != null && (afterKey.StartTimeRatio - key.StartTimeRatio) < 0.025f)
			{
				// The earlier key of such a pair moves to the lower half, at top 4 + 13 + 4 = 21
				// with height 11 for the default 26, and its connector sits on its left. The
				// before check runs first, so a key close to both neighbours takes the upper slot.
				layoutKeyRectTop += this.layoutKeyRectHeight * 0.5f + 4f;
				layoutKeyRectHeight = this.layoutKeyRectHeight * 0.5f - 2f;
				GUI.Box(new Rect(layoutKeyRectPos - 5f, layoutKeyRectTop + layoutKeyRectHeight * 0.5f - 1f, 5f, 2f), string.Empty, GUI.skin.customStyles[6]);
			}

			// Display transition if defined
			if (key.Transition != null && i < this.Shot.Keys.Count - 1)
			{
				// Get next key
				CameraShotKey nextKey = this.Shot.Keys[i + 1];
				// A transition is drawn only toward the next key in list order, so a transition on
				// the last key is never shown. The span is the ratio gap between the two keys.
				float transitionDurationRatio = nextKey.StartTimeRatio - key.StartTimeRatio;

				// If stucked in a layer, display layers
				if (key.Transition.LayerTransitions != null && key.Transition.LayerTransitions.Count > 0)
				{
					// Each transition layer
					int transitionLayerTopMargin = 2;
					// The layer rows share 22 pixels with 2-pixel gaps. The division is between
					// ints, e.g. 3 layers give (22 - 4) / 3 = 6 and 5 layers give 14 / 5 = 2.
					float transitionLayerRectHeight = (22 - (key.Transition.LayerTransitions.Count - 1) * transitionLayerTopMargin) / key.Transition.LayerTransitions.Count;
					float transitionLayerRectTop = 6f;
					for (int transitionLayerIndex = 0; transitionLayerIndex < key.Transition.LayerTransitions.Count; transitionLayerIndex++)
					{
						// Each layer starts part-way into the span by its own StartTimeRatio and
						// runs to the next key. E.g. keys at 0.2 and 0.6 with a layer start of 0.5
						// put the layer at 0.4.
						float controlRectStartPos = key.StartTimeRatio + transitionDurationRatio * key.Transition.LayerTransitions[transitionLayerIndex].StartTimeRatio;
						float controlWidth = nextKey.StartTimeRatio - controlRectStartPos;
						GUIStyle transitionLayerStyle = GUI.skin.customStyles[10];

						// Selected
						if (key.Transition.LayerTransitions[transitionLayerIndex] == this.selectedTransitionLayer)
						{
							transitionLayerStyle = GUI.skin.customStyles[9];
						}

						// Control rect
						float controlRectPos = keysContainerRect.width * controlRectStartPos;
						// The bar starts to the right of this key's marker and is cut off where
						// the next key's marker is placed. It uses the same placement formula as
						// the markers, so the bars stay between them.
						if (controlRectPos < layoutKeyRectPos + layoutKeyRectWidth)
						{
							controlRectPos = layoutKeyRectPos + layoutKeyRectWidth;
						}

						// Control end
						float controlEndRectPos = (keysContainerRect.width - layoutKeyRectWidth / 2f) * nextKey.StartTimeRatio;
						if (controlEndRectPos + layoutKeyRectWidth > keysContainerRect.width)
						{
							controlEndRectPos = keysContainerRect.width - layoutKeyRectWidth;
						}

						float controlRectWidth = keysContainerRect.width * controlWidth;
						if (controlRectPos + controlRectWidth > controlEndRectPos)
						{
							controlRectWidth = controlEndRectPos - controlRectPos;
						}
						// Clicking a layer first selects its key if needed and switches to key
						// mode, then selects the layer. The order matters because SelectKey clears
						// the layer selection.
						if (GUI.Button(new Rect(controlRectPos, transitionLayerRectTop, controlRectWidth, transitionLayerRectHeight), string.Empty, transitionLayerStyle))
						{
							if (this.selectedKey != key)
							{
								this.SelectKey(key);
								this.SelectAlteration(null);
								this.keysAreDisplayedInTheTimeline = true;
							}

							// Select transition layer
							this.SelectTransitionLayer(key.Transition.LayerTransitions[transitionLayerIndex]);
						}
						// Layer rows stack downwards inside the key's 22-pixel band, starting 6
						// pixels from the container top.
						transitionLayerRectTop += transitionLayerRectHeight + transitionLayerTopMargin;
					}
				}
			}

			// Display current key
			Rect keyRect = new Rect(layoutKeyRectPos, layoutKeyRectTop, layoutKeyRectWidth, layoutKeyRectHeight);
			// The key rect is handled by event type rather than through a GUI.Button result:
			// Repaint draws it, mouseDown selects it and mouseDrag moves it.
			switch (Event.current.type)
			{
				case EventType.Repaint:
					if (this.selectedKey == key)
					{
						GUI.Button(keyRect, string.Empty, GUI.skin.customStyles[9]);
					}
					else
					{
						GUI.Button(keyRect, string.Empty, GUI.skin.customStyles[6]);
					}
					break;

				case EventType.mouseDown:
					if (keyRect.Contains(Event.current.mousePosition))
					{
						this.SelectKey(key);
						this.SelectAlteration(null);
						this.keysAreDisplayedInTheTimeline = true;
						// The first key in list order can be selected but is never marked for
						// dragging.
						if (i > 0)
						{
							this.IsDraggingKey = true;
						}
					}
					break;

				case EventType.mouseDrag:
					if (this.selectedKey != null && this.IsDraggingKey)
					{
						// The pointer x is clamped to the container, so the ratio stays within 0
						// to 1. Moves are written to the key definition's StartTimeRatio.
						float dragPos = Mathf.Clamp(Event.current.mousePosition.x, 0f, keysContainerRect.width);
						float DragRatio = dragPos / keysContainerRect.width;

						// While the snap key is held, the dragged key jumps next to another key
						// near the pointer instead of following the pointer.
						if (Input.GetKey(CameraShotController.KeyCodeSnap))
						{
							float origine = this.selectedKey.Definition.StartTimeRatio;
							int selectedIndex = this.Shot.Keys.IndexOf(this.selectedKey);

							int unselectedIndex = -1;
							for (int keyIndex = 0; keyIndex < this.Shot.Keys.Count; keyIndex++)
							{
								if (keyIndex == selectedIndex)
								{
									continue;
								}

								// The first other key within 0.05 of the pointer is taken, in list
								// order, which is not necessarily the nearest one.
								if (Mathf.Abs(this.Shot.Keys[keyIndex].StartTimeRatio - DragRatio) < 0.05f)
								{
									// Get closest key
									unselectedIndex = keyIndex;
									break;
								}
							}

							if (selectedIndex != -1 && unselectedIndex != -1)
							{
								float foundRatio = this.Shot.Keys[unselectedIndex].StartTimeRatio;
								float selectedRatio = this.selectedKey.Definition.StartTimeRatio;
								// The key lands 0.00001 on the side of the found key it was
								// already on, e.g. found 0.50 and selected 0.45 give 0.49999,
								// which keeps their order. With no key within 0.05, the snapped
								// key stays where it is.
								this.selectedKey.Definition.StartTimeRatio = foundRatio + Mathf.Sign(selectedRatio - foundRatio) * 0.00001f;
							}
						}
						else
						{
							// No snap
							this.selectedKey.Definition.StartTimeRatio = DragRatio;
						}
					}
					break;
			}
		}

		// Add key if secondary button defined
		if (Event.current.type == EventType.mouseDown && Event.current.button == 1)
		{
			// Right mouse button (button 1) adds a key at the click ratio, seeded from the
			// definition of the key found at that ratio, or with no previous definition when the
			// index is negative. Every other event, repaint included, calls SortKeys instead; the
			// before and after neighbour checks above index Keys directly and rely on that order.
			float dragPos = Mathf.Clamp(Event.current.mousePosition.x, 0f, keysContainerRect.width);
			float DragRatio = dragPos / keysContainerRect.width;

			int index = this.Shot.GetKeyIndexAtTime(DragRatio);
			CameraShotKeyDefinition targetDefinition = null;
			CameraShotKeyDefinition previousDefinition = null;
			if (index >= 0)
			{
				previousDefinition = this.Shot.Keys[index].Definition;
			}
			targetDefinition = this.directorController.CreateCameraShotKey(DragRatio, previousDefinition);

			// Insert new key
			this.Shot.AddKeyFromDefinition(targetDefinition);
		}
		else
		{
			// Sort keys
			this.Shot.SortKeys();
		}
	}

	/// <summary>
	/// On Camera Shot editor alteration GUI
	/// </summary>
	/// <param name="startLeft">Start left area which can be used</param>
	/// <param name="width">Width which can be used</param>
	/// <param name="startTop">Start top area which can be used</param>
	/// <param name="height">Height which can be used</param>
	private void OnSelectedAlterationGUI(float startLeft, float startTop, float width, float height)
	{
		// These are the layout constants for the alteration panel. Each row advances by
		// controlHeight plus verticalControlMargin, which is 25 pixels.
		float horizontalControlMargin = 3f;
		float verticalControlMargin = 5f;
		float controlHeight = 20f;
		float labelWidth = 50f;

		// Get items count
		int buttonCount = ((this.optionMask & CameraShotController.AlterationShakeAvailableMask) > 0 ? 1 : 0)
							+ ((this.optionMask & CameraShotController.AlterationDampingAvailableMask) > 0 ? 1 : 0)
							+ ((this.optionMask & CameraShotController.AlterationFocusAvailableMask) > 0 ? 1 : 0)
							+ ((this.optionMask & CameraShotController.AlterationAudioAvailableMask) > 0 ? 1 : 0)
							+ ((this.optionMask & CameraShotController.AlterationEventAvailableMask) > 0 ? 1 : 0)
							+ ((this.optionMask & CameraShotController.AlterationPlanetDestructionAvailableMask) > 0 ? 1 : 0);
		// One slot is kept for Refresh on top of the enabled add buttons. E.g. width 300 with 3
		// enabled buttons gives (300 - 9) / 4 = 72.75 pixels each.
		float buttonWidth = (width - buttonCount * horizontalControlMargin) / (buttonCount + 1f);

		// Camera parameter editor
		float currentControlLeft = startLeft;

		// Shake/Damping
		if ((this.optionMask & CameraShotController.AlterationShakeAvailableMask) > 0)
		{
			// The first add button uses startLeft, which equals currentControlLeft at this point.
			if (GUI.Button(new Rect(startLeft, startTop, buttonWidth, controlHeight), "+ Shake"))
			{
				CameraAlterationDefinition_Shake alteration = new CameraAlterationDefinition_Shake();
				// Every add button follows the same steps: add to the definition, have the
				// director clear its alterations, then select the new alteration in alteration
				// mode with no key or layer selected.
				this.ShotDefinition.AddAlteration(alteration);
				this.directorController.Director.ClearAlterations();
				this.SelectAlteration(alteration);
				this.SelectKey(null);
				this.SelectTransitionLayer(null);
				this.keysAreDisplayedInTheTimeline = false;
			}
			// Each enabled button shifts the next one right by its width and margin, so disabled
			// kinds leave no gap.
			currentControlLeft += buttonWidth + horizontalControlMargin;
		}

		if ((this.optionMask & CameraShotController.AlterationDampingAvailableMask) > 0)
		{
			if (GUI.Button(new Rect(currentControlLeft, startTop, buttonWidth, controlHeight), "+ Damping"))
			{
				CameraAlterationDefinition_Damping alteration = new CameraAlterationDefinition_Damping();
				this.ShotDefinition.AddAlteration(alteration);
				this.directorController.Director.ClearAlterations();
				this.SelectAlteration(alteration);
				this.SelectKey(null);
				this.SelectTransitionLayer(null);
				this.keysAreDisplayedInTheTimeline = false;
			}
			currentControlLeft += buttonWidth + horizontalControlMargin;
		}

		if ((this.optionMask & CameraShotController.AlterationFocusAvailableMask) > 0)
		{
			if (GUI.Button(new Rect(currentControlLeft, startTop, buttonWidth, controlHeight), "+ Focus"))
			{
				CameraAlterationDefinition_Focus alteration = new CameraAlterationDefinition_Focus();
				this.ShotDefinition.AddAlteration(alteration);
				this.directorController.Director.ClearAlterations();
				this.SelectAlteration(alteration);
				this.SelectKey(null);
				this.SelectTransitionLayer(null);
				this.keysAreDisplayedInTheTimeline = false;
			}
			currentControlLeft += buttonWidth + horizontalControlMargin;
		}

		if ((this.optionMask & CameraShotController.AlterationAudioAvailableMask) > 0)
		{
			if (GUI.Button(new Rect(currentControlLeft, startTop, buttonWidth, controlHeight), "+ Audio"))
			{
				CameraAlterationDefinition_Audio alteration = new CameraAlterationDefinition_Audio();
				this.ShotDefinition.AddAlteration(alteration);
				this.directorController.Director.ClearAlterations();
				this.SelectAlteration(alteration);
				this.SelectKey(null);
				this.SelectTransitionLayer(null);
				this.keysAreDisplayedInTheTimeline = false;
			}
			currentControlLeft += buttonWidth + horizontalControlMargin;
		}

		if ((this.optionMask & CameraShotController.AlterationEventAvailableMask) > 0)
		{
			if (GUI.Button(new Rect(currentControlLeft, startTop, buttonWidth, controlHeight), "+ Event"))
			{
				CameraAlterationDefinition_Event alteration = new CameraAlterationDefinition_Event();
				this.ShotDefinition.AddAlteration(alteration);
				this.directorController.Director.ClearAlterations();
				this.SelectAlteration(alteration);
				this.SelectKey(null);
				this.SelectTransitionLayer(null);
				this.keysAreDisplayedInTheTimeline = false;
			}
			currentControlLeft += buttonWidth + horizontalControlMargin;
		}

		if ((this.optionMask & CameraShotController.AlterationPlanetDestructionAvailableMask) > 0)
		{
			if (GUI.Button(new Rect(currentControlLeft, startTop, buttonWidth, controlHeight), "+ PlanetDest"))
			{
				CameraAlterationDefinition_PlanetDestruction alteration = new CameraAlterationDefinition_PlanetDestruction();
				this.ShotDefinition.AddAlteration(alteration);
				this.directorController.Director.ClearAlterations();
				this.SelectAlteration(alteration);
				this.SelectKey(null);
				this.SelectTransitionLayer(null);
				this.keysAreDisplayedInTheTimeline = false;
			}
			currentControlLeft += buttonWidth + horizontalControlMargin;
		}

		// Refresh is drawn after the enabled add buttons whatever the mask, and it only clears the
		// director's alterations.
		if (GUI.Button(new Rect(currentControlLeft, startTop, buttonWidth, controlHeight), "Refresh"))
		{
			this.directorController.Director.ClearAlterations();
		}

		// Next line
		startTop += controlHeight + verticalControlMargin;

		// Without a selected alteration, only the button row is drawn.
		if (this.selectedAlteration == null)
		{
			return;
		}

		GUI.Label(new Rect(startLeft, startTop, width - 25f, controlHeight), "Selected alteration parameters:", "SubTitle");

		// GUI.color is saved and restored around the red X, so the rest of the panel keeps its
		// normal tint.
		Color previousColor = GUI.color;
		GUI.color = Color.red;
		// The flag starts true and is set false when X is clicked. False ends the panel early, so
		// no parameters of the removed alteration are drawn.
		bool wasDeleted = true;
		if (GUI.Button(new Rect(startLeft + width - 20f, startTop, 20f, controlHeight), "X"))
		{
			// Delete alteration
			this.RemoveSelectedAlteration();
			wasDeleted = false;
		}
		GUI.color = previousColor;
		if (!wasDeleted)
		{
			return;
		}

		startTop += controlHeight + verticalControlMargin;

		// Selected alteration parameters edition
		// Priority
		float priorityTextFieldWidth = 20f;
		// The row holds a label, two 20-pixel buttons and a 50-pixel text field on the right. E.g.
		// width 300 leaves 300 - 50 - 9 - 40 = 201 pixels for the label.
		float priorityTextWidth = width - labelWidth - 3f * horizontalControlMargin - priorityTextFieldWidth * 2f;
		// Priority label
		GUI.Label(new Rect(startLeft, startTop, priorityTextWidth, controlHeight), "Priority:");

		if (GUI.Button(new Rect(startLeft + priorityTextWidth + horizontalControlMargin, startTop, priorityTextFieldWidth, controlHeight), "+"))
		{
			// Plus and minus change Priority by one, with no bounds.
			this.selectedAlteration.Priority++;
		}
		if (GUI.Button(new Rect(startLeft + priorityTextWidth + 2f * horizontalControlMargin + priorityTextFieldWidth, startTop, priorityTextFieldWidth, controlHeight), "-"))
		{
			this.selectedAlteration.Priority--;
		}

		int priority = this.selectedAlteration.Priority;
		string priorityString = GUI.TextField(new Rect(startLeft + width - labelWidth, startTop, labelWidth, controlHeight), priority.ToString());
		// Text that does not parse as an int leaves Priority unchanged. Parsed values are stored
		// as they are.
		if (int.TryParse(priorityString, out priority))
		{
			this.selectedAlteration.Priority = priority;
		}

		startTop += controlHeight + verticalControlMargin;

		// Alteration start/end
		// Start label
		int labelStartEndWidth = 40;
		// Start and End each take one half of the row, split at the rounded half width, e.g. width
		// 300 splits at 150.
		float halfWidth = (float)Math.Round(width / 2.0);
		GUI.Label(new Rect(startLeft, startTop, labelStartEndWidth, controlHeight), "Start:");
		// Start value
		float sliderStartLeft = startLeft + labelStartEndWidth + horizontalControlMargin;
		float startValue = GUI.HorizontalSlider(new Rect(sliderStartLeft, startTop + 3f, halfWidth - sliderStartLeft - horizontalControlMargin, controlHeight), this.selectedAlteration.StartTimeRatio, 0f, 1f);

		// end label
		GUI.Label(new Rect(halfWidth, startTop, labelStartEndWidth, controlHeight), "End:");
		float sliderEndLeft = halfWidth + labelStartEndWidth + horizontalControlMargin;
		float endValue = GUI.HorizontalSlider(new Rect(sliderEndLeft, startTop + 3f, width - sliderEndLeft - horizontalControlMargin, controlHeight), this.selectedAlteration.EndTimeRatio, 0f, 1f);
		// The slider that was moved is held back. If Start was dragged past End, Start stops at
		// End; otherwise End was dragged below Start and stops at Start. E.g. start 0.3, end 0.5,
		// start dragged to 0.7 gives both 0.5.
		if (startValue > endValue)
		{
			float difference = Mathf.Abs(startValue - this.selectedAlteration.StartTimeRatio);
			if (difference > 0f)
			{
				startValue = endValue;
			}
			else
			{
				endValue = startValue;
			}
		}

		this.selectedAlteration.StartTimeRatio = startValue;
		this.selectedAlteration.EndTimeRatio = endValue;

		// The toggle row follows the Start and End row.
		startTop += controlHeight + verticalControlMargin;

		this.selectedAlteration.TimeRatiosBasedOnTheoreticalDuration = GUI.Toggle(new Rect(startLeft, startTop, width, controlHeight), this.selectedAlteration.TimeRatiosBasedOnTheoreticalDuration, "Timers based on theoretical duration");

		startTop += controlHeight + verticalControlMargin;

		if (this.selectedAlteration is CameraAlterationDefinition_Shake)
		{
			GUI.Label(new Rect(startLeft, startTop, width, controlHeight), "Shake");
			startTop += controlHeight + verticalControlMargin;

			// Get shake alteration
			CameraAlterationDefinition_Shake shakeAlteration = this.selectedAlteration as CameraAlterationDefinition_Shake;

			// Cyrotor
			GUI.Label(new Rect(startLeft, startTop, width - 160f, controlHeight), "Cyrotor:");
			float maxLabelWidth = 75f;
			float minValue = GUI.HorizontalSlider(new Rect(startLeft + width - 155f, startTop + 3f, maxLabelWidth, controlHeight), shakeAlteration.CyrotorMin, 0f, 1f);
			float maxValue = GUI.HorizontalSlider(new Rect(startLeft + width - maxLabelWidth, startTop + 3f, maxLabelWidth, controlHeight), shakeAlteration.CyrotorMax, 0f, 1f);
			// The slider that was moved pushes the other one. E.g. min 0.4, max 0.6, min dragged
			// to 0.7 gives both 0.7. This is the opposite of the Start and End rule above.
			if (minValue > maxValue)
			{
				float difference = Mathf.Abs(minValue - shakeAlteration.CyrotorMin);
				if (difference > 0f)
				{
					maxValue = minValue;
				}
				else
				{
					minValue = maxValue;
				}
			}

			shakeAlteration.CyrotorMin = minValue;
			shakeAlteration.CyrotorMax = maxValue;
			startTop += controlHeight + verticalControlMargin;

			// Smoothness
			GUI.Label(new Rect(startLeft, startTop, width - 160f, controlHeight), "Smoothness:");
			// Smoothness ranges from 0 to 5, while the cyrotor and frequency sliders range from 0
			// to 1.
			shakeAlteration.Smoothness = GUI.HorizontalSlider(new Rect(startLeft + width - 155f, startTop + 3f, 155f, controlHeight), shakeAlteration.Smoothness, 0f, 5f);
			startTop += controlHeight + verticalControlMargin;

			// Frequency
			GUI.Label(new Rect(startLeft, startTop, width - 160f, controlHeight), "Frequency:");
			minValue = GUI.HorizontalSlider(new Rect(startLeft + width - 155f, startTop + 3f, maxLabelWidth, controlHeight), shakeAlteration.FrequencyMin, 0f, 1f);
			maxValue = GUI.HorizontalSlider(new Rect(startLeft + width - maxLabelWidth, startTop + 3f, maxLabelWidth, controlHeight), shakeAlteration.FrequencyMax, 0f, 1f);
			// Same rule as cyrotor: the moved slider pushes the other one to its value.
			if (minValue > maxValue)
			{
				float difference = Mathf.Abs(minValue - shakeAlteration.FrequencyMin);
				if (difference > 0f)
				{
					maxValue = minValue;
				}
				else
				{
					minValue = maxValue;
				}
			}

			shakeAlteration.FrequencyMin = minValue;
			shakeAlteration.FrequencyMax = maxValue;
		}
		else if (this.selectedAlteration is CameraAlterationDefinition_Damping)
		{
			GUI.Label(new Rect(startLeft, startTop, width, controlHeight), "Damping");
			startTop += controlHeight + verticalControlMargin;

			// Get damping alteration
			CameraAlterationDefinition_Damping dampingAlteration = this.selectedAlteration as CameraAlterationDefinition_Damping;

			// Damping duration
			GUI.Label(new Rect(startLeft, startTop, width - 160f, controlHeight), "Smoothness:");
			// DampingDuration is edited under the Smoothness label, in the range 0 to 5.
			dampingAlteration.DampingDuration = GUI.HorizontalSlider(new Rect(startLeft + width - 155f, startTop + 3f, 155f, controlHeight), dampingAlteration.DampingDuration, 0f, 5f);
			startTop += controlHeight + verticalControlMargin;

			// Amplification time end
			float dampingParamWidth = 160f;
			GUI.Label(new Rect(startLeft, startTop, dampingParamWidth, controlHeight), "Amplification end:");
			// Amplification end and reduction start are separate 0 to 1 sliders. Nothing in this
			// panel keeps one before the other.
			dampingAlteration.AmplificationEndTimeRatio = GUI.HorizontalSlider(new Rect(startLeft + dampingParamWidth + 5f, startTop + 3f, width - dampingParamWidth - 5f, controlHeight), dampingAlteration.AmplificationEndTimeRatio, 0, 1);
			startTop += controlHeight + verticalControlMargin;

			// Reduction time start
			GUI.Label(new Rect(startLeft, startTop, dampingParamWidth, controlHeight), "Reduction start:");
			dampingAlteration.ReductionStartTimeRatio = GUI.HorizontalSlider(new Rect(startLeft + dampingParamWidth + 5f, startTop + 3f, width - dampingParamWidth - 5f, controlHeight), dampingAlteration.ReductionStartTimeRatio, 0, 1);
		}
		else if (this.selectedAlteration is CameraAlterationDefinition_Focus)
		{
			GUI.Label(new Rect(startLeft, startTop, width, controlHeight), "Focus");
			startTop += controlHeight + verticalControlMargin;

			CameraAlterationDefinition_Focus focusAlteration = this.selectedAlteration as CameraAlterationDefinition_Focus;
			float indexTextFieldWidth = 20f;
			float indexTextWidth = width - labelWidth - 3f * horizontalControlMargin - indexTextFieldWidth * 2f;
			GUI.Label(new Rect(startLeft, startTop, indexTextWidth, controlHeight), "Index:");

			if (GUI.Button(new Rect(startLeft + indexTextWidth + horizontalControlMargin, startTop, indexTextFieldWidth, controlHeight), "+"))
			{
				// Index has no bounds here; the buttons and the text field accept any int.
				focusAlteration.Index++;
			}
			if (GUI.Button(new Rect(startLeft + indexTextWidth + 2f * horizontalControlMargin + indexTextFieldWidth, startTop, indexTextFieldWidth, controlHeight), "-"))
			{
				focusAlteration.Index--;
			}

			int index = focusAlteration.Index;
			string indexString = GUI.TextField(new Rect(startLeft + width - labelWidth, startTop, labelWidth, controlHeight), index.ToString());
			if (int.TryParse(indexString, out index))
			{
				focusAlteration.Index = index;
			}
		}
		else if (this.selectedAlteration is CameraAlterationDefinition_Audio)
		{
			GUI.Label(new Rect(startLeft, startTop, width, controlHeight), "Audio");
			startTop += controlHeight + verticalControlMargin;

			CameraAlterationDefinition_Audio audioAlteration = this.selectedAlteration as CameraAlterationDefinition_Audio;
			float indexTextFieldWidth = 20f;
			float indexTextWidth = labelStartEndWidth;

			// Start
			GUI.Label(new Rect(startLeft, startTop, labelStartEndWidth, controlHeight), "Start:");

			if (GUI.Button(new Rect(startLeft + labelStartEndWidth + horizontalControlMargin, startTop, indexTextFieldWidth, controlHeight), "+"))
			{
				int currentIndex = -1;
				// The plus button steps forward through the predefined start names and does
				// nothing when there are none.
				int availableLength = this.predefinedAudioStartEventName == null ? 0 : this.predefinedAudioStartEventName.Length;
				if (availableLength > 0)
				{
					for (int i = 0; i < availableLength; i++)
					{
						if (audioAlteration.StartEventName == this.predefinedAudioStartEventName[i])
						{
							currentIndex = i;
							break;
						}
					}

					// Next index
					currentIndex = (currentIndex + 1) % availableLength;
					audioAlteration.StartEventName = this.predefinedAudioStartEventName[currentIndex];
				}
			}
			if (GUI.Button(new Rect(startLeft + labelStartEndWidth + 2f * horizontalControlMargin + indexTextFieldWidth, startTop, indexTextFieldWidth, controlHeight), "-"))
			{
				int currentIndex = -1;
				// The minus button steps backward through the same list.
				int availableLength = this.predefinedAudioStartEventName == null ? 0 : this.predefinedAudioStartEventName.Length;
				if (availableLength > 0)
				{
					for (int i = 0; i < availableLength; i++)
					{
						if (audioAlteration.StartEventName == this.predefinedAudioStartEventName[i])
						{
							currentIndex = i;
							break;
						}
					}

					// Previous index
					currentIndex = (currentIndex + availableLength - 1) % availableLength;
					// Adding the length keeps the modulo non-negative, e.g. index 0 of 4 goes to
					// 3. An unmatched name (-1) goes to length - 2, or to 0 when the list has one
					// entry.
					audioAlteration.StartEventName = this.predefinedAudioStartEventName[currentIndex];
				}
			}

			float indexTextPos = startLeft + labelStartEndWidth + 3f * horizontalControlMargin + 2f * indexTextFieldWidth;
			// The text field accepts any name. The buttons still work from a typed name that is
			// not in the list, treating it as unmatched.
			audioAlteration.StartEventName = GUI.TextField(new Rect(indexTextPos, startTop, width - indexTextPos, controlHeight), audioAlteration.StartEventName);
			startTop += controlHeight + verticalControlMargin;

			// End
			if (GUI.Button(new Rect(startLeft + labelStartEndWidth + horizontalControlMargin, startTop, indexTextFieldWidth, controlHeight), "+"))
			{
				int currentIndex = -1;
				int availableLength = this.predefinedAudioEndEventName == null ? 0 : this.predefinedAudioEndEventName.Length;
				if (availableLength > 0)
				{
					for (int i = 0; i < availableLength; i++)
					{
						if (audioAlteration.EndEventName == this.predefinedAudioEndEventName[i])
						{
							currentIndex = i;
							break;
						}
					}

					// Next index
					currentIndex = (currentIndex + 1) % availableLength;
					audioAlteration.EndEventName = this.predefinedAudioEndEventName[currentIndex];
				}
			}
			if (GUI.Button(new Rect(startLeft + labelStartEndWidth + 2f * horizontalControlMargin + indexTextFieldWidth, startTop, indexTextFieldWidth, controlHeight), "-"))
			{
				int currentIndex = -1;
				int availableLength = this.predefinedAudioEndEventName == null ? 0 : this.predefinedAudioEndEventName.Length;
				if (availableLength > 0)
				{
					for (int i = 0; i < availableLength; i++)
					{
						if (audioAlteration.EndEventName == this.predefinedAudioEndEventName[i])
						{
							currentIndex = i;
							break;
						}
					}

					// Previous index
					currentIndex = (currentIndex + availableLength - 1) % availableLength;
					audioAlteration.EndEventName = this.predefinedAudioEndEventName[currentIndex];
				}
			}

			// The End label uses the width of the Start label and shares the text position
			// computed for the Start row.
			GUI.Label(new Rect(startLeft, startTop, indexTextWidth, controlHeight), "End:");
			audioAlteration.EndEventName = GUI.TextField(new Rect(indexTextPos, startTop, width - indexTextPos, controlHeight), audioAlteration.EndEventName);
		}
		else if (this.selectedAlteration is CameraAlterationDefinition_Event)
		{
			GUI.Label(new Rect(startLeft, startTop, width, controlHeight), "Event");
			startTop += controlHeight + verticalControlMargin;

			CameraAlterationDefinition_Event eventAlteration = this.selectedAlteration as CameraAlterationDefinition_Event;
			float indexTextFieldWidth = 20f;
			float indexTextWidth = labelStartEndWidth;
			// Names and values come from the same enum. The name shown is looked up by using the
			// stored int as a position in the name list.
			string[] eventIndexName = Enum.GetNames(typeof(CameraAlterationDefinition_Event.EventIndex));
			CameraAlterationDefinition_Event.EventIndex[] eventIndices = Enum.GetValues(typeof(CameraAlterationDefinition_Event.EventIndex)) as CameraAlterationDefinition_Event.EventIndex[];
			int eventIndexCount = eventIndices == null ? 0 : eventIndices.Length;

			// Start
			GUI.Label(new Rect(startLeft, startTop, labelStartEndWidth, controlHeight), "Start:");

			// The buttons are created only when the enum has values, so the modulo below never
			// divides by a zero count.
			if (eventIndexCount > 0 && GUI.Button(new Rect(startLeft + labelStartEndWidth + horizontalControlMargin, startTop, indexTextFieldWidth, controlHeight), "+"))
			{
				int currentIndex = -1;
				for (int i = 0; i < eventIndexCount; i++)
				{
					if (eventAlteration.StartEventIndex == (int)eventIndices[i])
					{
						currentIndex = i;
						break;
					}
				}

				// Next index
				currentIndex = (currentIndex + 1) % eventIndexCount;
				eventAlteration.StartEventIndex = (int)eventIndices[currentIndex];
			}

			// The minus button wraps backward in the same way as the audio list, e.g. position 0
			// of 4 goes to 3.
			if (eventIndexCount > 0 && GUI.Button(new Rect(startLeft + labelStartEndWidth + 2f * horizontalControlMargin + indexTextFieldWidth, startTop, indexTextFieldWidth, controlHeight), "-"))
			{
				int currentIndex = -1;
				for (int i = 0; i < eventIndexCount; i++)
				{
					if (eventAlteration.StartEventIndex == (int)eventIndices[i])
					{
						currentIndex = i;
						break;
					}
				}

				// Previous index
				currentIndex = (currentIndex + eventIndexCount - 1) % eventIndexCount;
				eventAlteration.StartEventIndex = (int)eventIndices[currentIndex];
			}

			float indexTextPos = startLeft + labelStartEndWidth + 3f * horizontalControlMargin + 2f * indexTextFieldWidth;
			// The returned text is discarded, so this field only displays the value, which changes
			// only through the buttons.
			GUI.TextField(new Rect(indexTextPos, startTop, width - indexTextPos, controlHeight), eventIndexName[eventAlteration.StartEventIndex]);
			startTop += controlHeight + verticalControlMargin;

			// End
			if (eventIndexCount > 0 && GUI.Button(new Rect(startLeft + labelStartEndWidth + horizontalControlMargin, startTop, indexTextFieldWidth, controlHeight), "+"))
			{
				// The End row repeats the Start cycling for EndEventIndex.
				int idx = -1;
				for (int i = 0; i < eventIndexCount; i++)
				{
					if (eventAlteration.EndEventIndex == (int)eventIndices[i])
					{
						idx = i;
						break;
					}
				}

				// Next index
				idx = (idx + 1) % eventIndexCount;
				eventAlteration.EndEventIndex = (int)eventIndices[idx];
			}

			if (eventIndexCount > 0 && GUI.Button(new Rect(startLeft + labelStartEndWidth + 2f * horizontalControlMargin + indexTextFieldWidth, startTop, indexTextFieldWidth, controlHeight), "-"))
			{
				int idx = -1;
				for (int i = 0; i < eventIndexCount; i++)
				{
					if (eventAlteration.EndEventIndex == (int)eventIndices[i])
					{
						idx = i;
						break;
					}
				}

				// Previous index
				idx = (idx + eventIndexCount - 1) % eventIndexCount;
				eventAlteration.EndEventIndex = (int)eventIndices[idx];
			}

			GUI.Label(new Rect(startLeft, startTop, indexTextWidth, controlHeight), "End:");
			GUI.TextField(new Rect(indexTextPos, startTop, width - indexTextPos, controlHeight), eventIndexName[eventAlteration.EndEventIndex]);
		}
		else if (this.selectedAlteration is CameraAlterationDefinition_PlanetDestruction)
		{
			GUI.Label(new Rect(startLeft, startTop, width, controlHeight), "Planet Destruction");
			startTop += controlHeight + verticalControlMargin;

			CameraAlterationDefinition_PlanetDestruction pdAlteration = this.selectedAlteration as CameraAlterationDefinition_PlanetDestruction;
			float indexTextFieldWidth = 20f;
			float indexTextWidth = labelStartEndWidth;
			// The cycling works as in the event rows, but the enum value is compared and stored
			// directly and shown with ToString.
			CameraAlterationDefinition_PlanetDestruction.Type[] eventIndices = Enum.GetValues(typeof(CameraAlterationDefinition_PlanetDestruction.Type)) as CameraAlterationDefinition_PlanetDestruction.Type[];
			int eventIndexCount = eventIndices == null ? 0 : eventIndices.Length;

			// Type
			GUI.Label(new Rect(startLeft, startTop, labelStartEndWidth, controlHeight), "Type:");

			if (eventIndexCount > 0 && GUI.Button(new Rect(startLeft + labelStartEndWidth + horizontalControlMargin, startTop, indexTextFieldWidth, controlHeight), "+"))
			{
				int currentIndex = -1;
				for (int i = 0; i < eventIndexCount; i++)
				{
					if (pdAlteration.EventType == eventIndices[i])
					{
						currentIndex = i;
						break;
					}
				}

				// Next index
				currentIndex = (currentIndex + 1) % eventIndexCount;
				pdAlteration.EventType = eventIndices[currentIndex];
			}

			if (eventIndexCount > 0 && GUI.Button(new Rect(startLeft + labelStartEndWidth + 2f * horizontalControlMargin + indexTextFieldWidth, startTop, indexTextFieldWidth, controlHeight), "-"))
			{
				int currentIndex = -1;
				for (int i = 0; i < eventIndexCount; i++)
				{
					if (pdAlteration.EventType == eventIndices[i])
					{
						currentIndex = i;
						break;
					}
				}

				// Previous index
				currentIndex = (currentIndex + eventIndexCount - 1) % eventIndexCount;
				pdAlteration.EventType = eventIndices[currentIndex];
			}

			float indexTextPos = startLeft + labelStartEndWidth + 3f * horizontalControlMargin + 2f * indexTextFieldWidth;
			// This text field is also display-only; its returned text is not stored.
			GUI.TextField(new Rect(indexTextPos, startTop, width - indexTextPos, controlHeight), pdAlteration.EventType.ToString());
		}
	}

	/// <summary>
	/// On Selected key GUI
	/// </summary>
	/// <param name="startLeft">Start left area which can be used</param>
	/// <param name="width">Width which can be used</param>
	/// <param name="startTop">Start top area which can be used</param>
	/// <param name="height">Height which can be used</param>
	private void OnSelectedKeyGUI(float startLeft, float startTop, float width, float height)
	{
		// With no selected key, the panel stays empty.
		if (this.selectedKey == null)
		{
			return;
		}

		GUI.Label(new Rect(startLeft, startTop, width - 25f, 20f), "Selected key parameters:", "SubTitle");

		// Delete control
		Color previousColor = GUI.color;
		GUI.color = Color.red;
		bool canDisplayOtherControl = true;
		// After a delete, the panel stops for this call, so nothing else is drawn for a key that
		// may have been removed.
		if (GUI.Button(new Rect(startLeft + width - 20f, startTop, 20f, 20f), "X"))
		{
			// Delete key
			this.RemoveSelectedKey();

			canDisplayOtherControl = false;
		}
		GUI.color = previousColor;
		if (!canDisplayOtherControl)
		{
			return;
		}

		startTop += 25f;

		if (this.IsEditingSelectedKey)
		{
			// The save button is shown only while editing and while a camera controller exists.
			if (this.directorController.CameraController != null)
			{
				GUI.color = Color.green;
				if (GUI.Button(new Rect(startLeft, startTop, width, 20f), "Save camera parameters"))
				{
					this.selectedKey.Definition.CameraPosition = this.directorController.CameraController.CameraPosition;
					this.selectedKey.Definition.CameraRotation = this.directorController.CameraController.CameraRotation;
					// UpVector is derived from the saved rotation rather than read from the
					// controller, e.g. an identity rotation gives world up.
					this.selectedKey.Definition.UpVector = this.selectedKey.Definition.CameraRotation * Vector3.up;
					this.selectedKey.Definition.FieldOfView = this.directorController.CameraController.FieldOfView;
					this.selectedKey.Definition.TargetOffset = this.directorController.CameraController.TargetOffset;
					this.selectedKey.Definition.TargetToFollowOffset = this.directorController.CameraController.TargetToFollowOffset;
					this.selectedKey.Definition.CameraLocalOffset = this.directorController.CameraController.CameraLocalOffset;
					if (this.directorController.CameraController.TargetFilter != null)
					{
						// Filters are stored as the result of the controller filter's Clone, and a
						// null filter on the controller clears the key's filter.
						this.selectedKey.Definition.TargetFilter = this.directorController.CameraController.TargetFilter.Clone() as CameraTargetFilterDefinition;
					}
					else
					{
						this.selectedKey.Definition.TargetFilter = null;
					}
					if (this.directorController.CameraController.TargetToFollowFilter != null)
					{
						this.selectedKey.Definition.TargetToFollowFilter = this.directorController.CameraController.TargetToFollowFilter.Clone() as CameraTargetFilterDefinition;
					}
					else
					{
						this.selectedKey.Definition.TargetToFollowFilter = null;
					}

					// Reset key data
					this.selectedKey.ResetDataFromDefinition();

					// Deactivate editor camera controller
					this.directorController.ActivateCameraController(false, true);

					// Start event if required
					if (this.directorController.RealizationEventController != null && this.directorController.RealizationEventController.RealizationEvent != null)
					{
						// After saving, the controller is switched off, then the realization
						// event, if any, is applied again before the keys are refreshed with it.
						this.directorController.ApplyRealizationEvent(this.directorController.RealizationEventController.RealizationEvent);

						// Refresh current key if needed
						this.directorController.RefreshCurrentShotKeysParameters(this.directorController.RealizationEventController.RealizationEvent);
					}
					else
					{
						// Refresh current key if needed
						this.directorController.RefreshCurrentShotKeysParameters();
					}
				}
				// The tint is restored inside the controller check because it was set to green
				// only inside that check.
				GUI.color = previousColor;
			}
		}
		else
		{
			if (GUI.Button(new Rect(startLeft, startTop, width, 20f), "Edit camera parameters"))
			{
				// The cursor moves to the key's time, e.g. ratio 0.25 of a 4-second base gives
				// shot time 1, which plus the shot start is the cursor time.
				float keyRatio = this.selectedKey.StartTimeRatio;
				float currentTime = keyRatio * (float)this.Shot.BaseDuration;
				this.CursorCurrentTime = currentTime + this.ShotStartTime;

				// Camera controller configuration
				// Prepare start position for the editor camera controller
				if (this.selectedKey.StartTimeRatio == 0f)
				{
					// A key at ratio 0 or 1 is nudged 0.00001 into the shot, matching the slider's
					// range.
					this.CursorCurrentTime += 0.00001f;
				}
				else if (this.selectedKey.StartTimeRatio == 1f)
				{
					this.CursorCurrentTime -= 0.00001f;
				}
				this.IsEditingSelectedKey = true;

				if (this.directorController.CameraController != null)
				{
					// Activate editor controller
					this.directorController.ActivateCameraController(true, true);

					// Set start camera parameter for editor
					this.directorController.CameraController.InitParameters(this.selectedKey.Definition.CameraPosition, this.selectedKey.Definition.CameraRotation,
																			null, this.selectedKey.Definition.TargetOffset, null, this.selectedKey.Definition.TargetToFollowOffset, this.selectedKey.Definition.FieldOfView,
																			this.selectedKey.Definition.CameraLocalOffset);
					// Target filters are loaded after the parameters and before the targets are
					// resolved at the key time.
					this.directorController.CameraController.InitTargetFilters(this.selectedKey.Definition.TargetFilter, this.selectedKey.Definition.TargetToFollowFilter);
					if (this.directorController.RealizationEventController != null)
					{
						// Targets are initialised at the shot-relative time, not the absolute
						// cursor time.
						this.directorController.CameraController.InitTargetsAtTime(currentTime, this.directorController.CameraTargets, this.directorController.RealizationEventController.RealizationEvent);
					}
					else
					{
						this.directorController.CameraController.InitTargetsAtTime(currentTime, this.directorController.CameraTargets);
					}
				}
			}
		}

		// Check last key
		if (this.Shot.GetKeyIndex(this.selectedKey) >= this.Shot.Keys.Count - 1)
		{
			// End of key layout here for last key
			return;
		}

		// Only keys before the last one get transition controls. The last key returned above
		// because transitions are drawn toward the next key.
		startTop += 35f;

		// Transition settings
		GUI.Label(new Rect(startLeft, startTop, width - 25f, 20f), "Transition:", "SubTitle");
		if (this.selectedKey.Transition != null)
		{
			GUI.color = Color.red;
			canDisplayOtherControl = true;
			if (GUI.Button(new Rect(startLeft + width - 20f, startTop, 20f, 20f), "X"))
			{
				// Delete transition
				this.selectedKey.Definition.SetTransition(null);
				// Deleting the transition also clears the layer selection, which could refer to
				// one of the removed transition's layers.
				this.SelectTransitionLayer(null);

				canDisplayOtherControl = false;
			}
			GUI.color = previousColor;
			if (!canDisplayOtherControl)
			{
				return;
			}
			startTop += 25f;

			// A new layer is a curve layer with no tags. It is selected at once, so its curve is
			// exposed through SelectedKeyTransitionCurve.
			if (GUI.Button(new Rect(startLeft, startTop, width, 20f), "Add transition layer"))
			{
				CameraShotKeyLayerTransitionDefinition_Curve newTransitionLayer = new CameraShotKeyLayerTransitionDefinition_Curve(CameraShotKeyTransitionLayerTags.None);
				this.selectedKey.Transition.AddLayerTransition(newTransitionLayer);
				this.SelectTransitionLayer(newTransitionLayer);
			}
		}
		else
		{
			startTop += 25f;

			// The simple and splitted buttons differ only in which Init method prepares the new
			// transition before it is set on the key definition.
			if (GUI.Button(new Rect(startLeft, startTop, width, 20f), "Add simple transition"))
			{
				// Prepare creation transition
				CameraShotKeyTransitionDefinition newTransition = new CameraShotKeyTransitionDefinition();
				newTransition.InitWithUniqueLayerTransition();

				// Affect new transition to the key
				this.selectedKey.Definition.SetTransition(newTransition);
			}

			startTop += 25f;

			if (GUI.Button(new Rect(startLeft, startTop, width, 20f), "Add splitted transition"))
			{
				// Prepare creation transition
				CameraShotKeyTransitionDefinition newTransition = new CameraShotKeyTransitionDefinition();
				newTransition.InitWithSeparateLayerTransitions();

				// Affect new transition to the key
				this.selectedKey.Definition.SetTransition(newTransition);
			}
		}

		startTop += 35f;

		// Transition parameters
		if (this.selectedTransitionLayer != null)
		{
			GUI.Label(new Rect(startLeft, startTop, width - 25f, 20f), "Selected layer parameters:", "SubTitle");

			// Delete control
			GUI.color = Color.red;
			canDisplayOtherControl = true;
			if (GUI.Button(new Rect(startLeft + width - 20f, startTop, 20f, 20f), "X"))
			{
				// Delete transition layer
				this.selectedKey.Transition.RemoveLayerTransition(this.selectedTransitionLayer);
				// Removing a layer clears the selection and ends the panel for this call.
				this.SelectTransitionLayer(null);

				canDisplayOtherControl = false;
			}
			GUI.color = previousColor;
			if (!canDisplayOtherControl)
			{
				return;
			}

			startTop += 25f;

			// Start time ratio
			float labelWidth = 125f;
			GUI.Label(new Rect(startLeft, startTop, width - labelWidth, 20f), "Start time ratio:");
			// The slider writes back on every call, and the timeline moves the layer bar to the
			// new start inside the key span.
			this.selectedTransitionLayer.StartTimeRatio = GUI.HorizontalSlider(new Rect(startLeft + width - labelWidth, startTop + 3f, labelWidth, 20f), this.selectedTransitionLayer.StartTimeRatio, 0f, 1f);

			startTop += 20f;

			// Tags
			for (int tagIndex = 0; tagIndex < DirectorController.AvailableTags.Length; tagIndex++)
			{
				// A tag counts as assigned only if all of its bits are set, so a tag value made of
				// two bits needs both.
				bool tagAssigned = (this.selectedTransitionLayer.LayerTags & DirectorController.AvailableTags[tagIndex]) == DirectorController.AvailableTags[tagIndex];
				bool assignTag = GUI.Toggle(new Rect(startLeft, startTop, width, 20f), tagAssigned, DirectorController.AvailableTags[tagIndex].ToString());
				if (assignTag != tagAssigned)
				{
					if (assignTag)
					{
						// Assign tag
						this.selectedTransitionLayer.LayerTags = this.selectedTransitionLayer.LayerTags | DirectorController.AvailableTags[tagIndex];
					}
					else
					{
						// Unassign tag
						this.selectedTransitionLayer.LayerTags = this.selectedTransitionLayer.LayerTags & (~DirectorController.AvailableTags[tagIndex]);
					}
				}
				// Each tag takes a 20-pixel row, whether it is set or not.
				startTop += 20f;
			}

			startTop += 5f;

			// Options
			float optionLeft = 10f;
			for (int optionIndex = 0; optionIndex < DirectorController.AvailableOptions.Length; optionIndex++)
			{
				// An option is offered when the layer has any bit of its condition tags.
				// AvailableOptions and AvailableOptionTagConditions are read with the same index,
				// so the conditions array must be at least as long.
				bool optionAvailable = (this.selectedTransitionLayer.LayerTags & DirectorController.AvailableOptionTagConditions[optionIndex]) != 0;
				if (optionAvailable)
				{
					// Option can be chosen for this layer
					bool optionAssigned = (this.selectedTransitionLayer.LayerOptions & DirectorController.AvailableOptions[optionIndex]) == DirectorController.AvailableOptions[optionIndex];
					// Offered options are indented 10 pixels under the tags, and assigned means
					// all of the option's bits are set.
					bool assignOption = GUI.Toggle(new Rect(startLeft + optionLeft, startTop, width - optionLeft, 20f), optionAssigned, DirectorController.AvailableOptions[optionIndex].ToString());
					if (assignOption != optionAssigned)
					{
						if (assignOption)
						{
							// Assign option
							this.selectedTransitionLayer.LayerOptions = this.selectedTransitionLayer.LayerOptions | DirectorController.AvailableOptions[optionIndex];
						}
						else
						{
							// Unassign option
							this.selectedTransitionLayer.LayerOptions = this.selectedTransitionLayer.LayerOptions & (~DirectorController.AvailableOptions[optionIndex]);
						}
					}

					// Only offered options take a row, so hidden options leave no gap.
					startTop += 20f;
				}
			}
		}
	}

	/// <summary>
	/// Awake method
	/// </summary>
	private void Awake()
	{
		// Grab comonents
		this.directorController = base.GetComponentInParent<DirectorController>();
	}

	/// <summary>
	/// Update method
	/// </summary>
	private void Update()
	{
		// Key selection
		if (Input.GetKeyDown(CameraShotController.KeyCodeSelectPrevious))
		{
			// The select previous key steps back in list order and wraps from the first key to the
			// last. With no selected key, it picks the first key.
			int index = this.Shot.Keys.IndexOf(this.selectedKey);
			if (index != -1)
			{
				if ((index - 1) < 0)
				{
					// When index is 0, (index - 1) + Count is Count - 1. The field is set directly
					// rather than through SelectKey, so the layer selection and the editor camera
					// are left as they were.
					this.selectedKey = this.Shot.Keys[(index - 1) + this.Shot.Keys.Count];
				}
				else
				{
					this.selectedKey = this.Shot.Keys[index - 1];
				}
			}
			else
			{
				// With an empty key list, nothing is selected.
				if (this.Shot.Keys.Count > 0)
				{
					this.selectedKey = this.Shot.Keys[0];
				}
			}
		}
		if (Input.GetKeyDown(CameraShotController.KeyCodeSelectNext))
		{
			int index = this.Shot.Keys.IndexOf(this.selectedKey);
			if (index != -1)
			{
				// The modulo wraps the last key to the first, e.g. index 3 of 4 goes to 0.
				this.selectedKey = this.Shot.Keys[(index + 1) % this.Shot.Keys.Count];
			}
			else
			{
				if (this.Shot.Keys.Count > 0)
				{
					this.selectedKey = this.Shot.Keys[0];
				}
			}
		}
	}

	/// <summary>
	/// Select key
	/// </summary>
	/// <param name="key">Key to select</param>
	private void SelectKey(CameraShotKey key)
	{
		this.selectedKey = key;
		// Any call, even one that reselects the same key, drops the transition layer selection.
		this.SelectTransitionLayer(null);

		// While editing, selecting a key moves the cursor to it and reloads the camera controller
		// from its definition. Selecting null switches the editor camera controller off.
		if (this.IsEditingSelectedKey)
		{
			// Update editing
			if (this.selectedKey != null)
			{
				// Prepare camera controller start at current selected key
				// Get current time which correspond to the key ratio (editor camera controller is not activated yet)
				float keyRatio = this.selectedKey.StartTimeRatio;
				// The cursor time is computed from the key ratio against BaseDuration, e.g. ratio
				// 0.5 of 4 seconds gives 2 plus the shot start.
				float currentTime = keyRatio * (float)this.Shot.BaseDuration;
				this.CursorCurrentTime = currentTime + this.ShotStartTime;
				if (this.selectedKey.StartTimeRatio == 0f)
				{
					// Here only ratio 0 is nudged forward; a key at ratio 1 keeps the exact end
					// time.
					this.CursorCurrentTime += 0.00001f;
				}

				// Reset camera controller parameters if needed
				if (this.directorController.CameraController != null)
				{
					this.directorController.CameraController.InitParameters(this.selectedKey.Definition.CameraPosition, this.selectedKey.Definition.CameraRotation,
																			null, this.selectedKey.Definition.TargetOffset, null, this.selectedKey.Definition.TargetToFollowOffset, this.selectedKey.Definition.FieldOfView,
																			this.selectedKey.Definition.CameraLocalOffset);
					// Filters and targets are loaded in the same order as in the Edit camera
					// parameters button.
					this.directorController.CameraController.InitTargetFilters(this.selectedKey.Definition.TargetFilter, this.selectedKey.Definition.TargetToFollowFilter);
					if (this.directorController.RealizationEventController != null)
					{
						this.directorController.CameraController.InitTargetsAtTime(currentTime, this.directorController.CameraTargets, this.directorController.RealizationEventController.RealizationEvent);
					}
					else
					{
						this.directorController.CameraController.InitTargetsAtTime(currentTime, this.directorController.CameraTargets);
					}
				}
			}
			else
			{
				// Disable editor camera controller - No key selected
				this.directorController.ActivateCameraController(false, true);
			}
		}
	}

	/// <summary>
	/// Select transition layer
	/// </summary>
	/// <param name="transition">Transition layer</param>
	private void SelectTransitionLayer(CameraShotKeyLayerTransitionDefinition transition)
	{
		this.selectedTransitionLayer = transition;

		// Update editor curve widget
		this.SelectedKeyTransitionCurve = null;
		// The curve is cleared first, so it is null for any layer that is not a curve layer. For a
		// curve layer the field refers to that layer's own Curve object.
		if (this.selectedTransitionLayer != null && this.selectedTransitionLayer is CameraShotKeyLayerTransitionDefinition_Curve)
		{
			this.SelectedKeyTransitionCurve = (this.selectedTransitionLayer as CameraShotKeyLayerTransitionDefinition_Curve).Curve;
		}
	}

	/// <summary>
	/// Select alteration
	/// </summary>
	/// <param name="alteration">Alteration</param>
	private void SelectAlteration(CameraAlterationDefinition alteration)
	{
		// Only the field is stored. Callers clear the key and layer selections themselves.
		this.selectedAlteration = alteration;
	}
}
