/*
 * Declares the input action names as public static StaticString fields, each initialised from a
 * literal equal to its field name. Regions group them into mouse, confirm and cancel, navigation,
 * quick commands, screens, galaxy and encounter cameras, and debug shortcuts. The class has no
 * methods or instance state, so callers refer to an action through one of these fields instead of
 * repeating its literal.
 */
using Cyrotor;


public class InputAction
{
	#region None

    /// <summary>
    /// The fields are static but not readonly, so an assignment anywhere replaces the value every
    /// later reader sees; None is an ordinary entry here and nothing in this class treats it
    /// specially.
    /// </summary>
    public static StaticString None = "None";

	#endregion

	#region Mouse interfaces

	/// <summary>
	/// Initialising from a string literal relies on an implicit conversion from string to
	/// StaticString, and each literal repeats its field name exactly, so a new action should follow
	/// the same pattern.
	/// </summary>
	public static StaticString LeftClick = "LeftClick";

	public static StaticString RightClick = "RightClick";

	public static StaticString ForceFreeMovement = "ForceFreeMovement";

	#endregion

  	#region Confirm / cancel

	public static StaticString Validate = "Validate";

	public static StaticString Exit = "Exit";

    #endregion

    #region Navigation

	public static StaticString Up = "Up";

	public static StaticString Down = "Down";

	public static StaticString Next = "Next";

	public static StaticString Previous = "Previous";

	public static StaticString ZoomIn = "ZoomIn";

	public static StaticString ZoomOut = "ZoomOut";

    public static StaticString EndTurn = "EndTurn";

	public static StaticString ToggleScanView = "ToggleScanView";

    public static StaticString ShowHideInterface = "ShowHideInterface";

    #endregion

	/// <summary>
	/// StartChatting and SleepForThisTurn sit outside any region; regions only group source lines
	/// and have no effect on the values.
	/// </summary>
	public static StaticString StartChatting = "StartChatting";

	#region Quick Commands

	public static StaticString QuickSave = "QuickSave";

	public static StaticString QuickLoad = "QuickLoad";

    #endregion

	#region Screens

	public static StaticString EmpireScreen = "EmpireScreen";

    public static StaticString SenateScreen = "SenateScreen";

    public static StaticString EconomyScreen = "EconomyScreen";

    public static StaticString TechnologyScreen = "TechnologyScreen";

    public static StaticString MilitaryScreen = "MilitaryScreen";

    public static StaticString NarrativeScreen = "NarrativeScreen";

    public static StaticString AcademyScreen = "AcademyScreen";

    public static StaticString DiplomacyScreen = "DiplomacyScreen";

	#endregion

	public static StaticString SleepForThisTurn = "SleepForThisTurn";

    #region Camera movement

	/// <summary>
	/// The galaxy camera has only four directional actions, while the encounter camera below adds
	/// elevation, two pan variants, zoom and a speed modifier.
	/// </summary>
	public static StaticString GalaxyCameraUp = "GalaxyCameraUp";

	public static StaticString GalaxyCameraDown = "GalaxyCameraDown";

	public static StaticString GalaxyCameraLeft = "GalaxyCameraLeft";

	public static StaticString GalaxyCameraRight = "GalaxyCameraRight";

	#endregion

	#region Encounter camera movement

	public static StaticString EncounterCameraUp = "EncounterCameraUp";

	public static StaticString EncounterCameraDown = "EncounterCameraDown";

	public static StaticString EncounterCameraLeft = "EncounterCameraLeft";

	public static StaticString EncounterCameraRight = "EncounterCameraRight";

	public static StaticString EncounterCameraElevationUp = "EncounterCameraElevationUp";

	public static StaticString EncounterCameraElevationDown = "EncounterCameraElevationDown";

	/// <summary>
	/// Pan and AltPan are distinct values, so each can be bound separately.
	/// </summary>
	public static StaticString EncounterCameraPan = "EncounterCameraPan";

	public static StaticString EncounterCameraAltPan = "EncounterCameraAltPan";

	public static StaticString EncounterCameraZoomIn = "EncounterCameraZoomIn";

	public static StaticString EncounterCameraZoomOut = "EncounterCameraZoomOut";

	/// <summary>
	/// EncounterCameraSpeedUp and EncounterSpeedUp are different strings, hence separate actions
	/// despite their similar names.
	/// </summary>
	public static StaticString EncounterCameraSpeedUp = "EncounterCameraSpeedUp";

	public static StaticString EncounterSpeedUp = "EncounterSpeedUp";

	public static StaticString EncounterSlowDown = "EncounterSlowDown";

	public static StaticString EncounterResetSpeed = "EncounterResetSpeed";

	public static StaticString EncounterPause = "EncounterPause";

	#endregion

	#region Debug shortcuts

	public static StaticString DebugSwitchHighDefinition = "DebugSwitchHighDefinition";

    public static StaticString DebugRefreshShownWindows = "DebugRefreshShownWindows";

    public static StaticString DebugRevealWholeGalaxy = "DebugRevealWholeGalaxy";
    
    public static StaticString DebugRevealHomeSystems = "DebugRevealHomeSystems";

    public static StaticString DebugRefreshCurrentEmpire = "DebugRefreshCurrentEmpire";

    public static StaticString DebugToggleFullControl = "DebugToggleFullControl";

    public static StaticString DebugFavorOfTheEndless = "DebugFavorOfTheEndless";

    public static StaticString DebugGiveResources = "DebugGiveResources";

    /// <summary>
    /// The empire switch actions run from 0 to 11, twelve separate fields whose suffix appears in
    /// both name and literal; a further slot needs its own field, since nothing here builds these
    /// names from a number.
    /// </summary>
    public static StaticString DebugSwitchToEmpire0 = "DebugSwitchToEmpire0";

    public static StaticString DebugSwitchToEmpire1 = "DebugSwitchToEmpire1";

    public static StaticString DebugSwitchToEmpire2 = "DebugSwitchToEmpire2";

    public static StaticString DebugSwitchToEmpire3 = "DebugSwitchToEmpire3";

    public static StaticString DebugSwitchToEmpire4 = "DebugSwitchToEmpire4";

    public static StaticString DebugSwitchToEmpire5 = "DebugSwitchToEmpire5";

    public static StaticString DebugSwitchToEmpire6 = "DebugSwitchToEmpire6";

    public static StaticString DebugSwitchToEmpire7 = "DebugSwitchToEmpire7";

    public static StaticString DebugSwitchToEmpire8 = "DebugSwitchToEmpire8";

    public static StaticString DebugSwitchToEmpire9 = "DebugSwitchToEmpire9";

    public static StaticString DebugSwitchToEmpire10 = "DebugSwitchToEmpire10";

    public static StaticString DebugSwitchToEmpire11 = "DebugSwitchToEmpire11";

    public static StaticString DebugUserAction = "DebugUserAction";

    public static StaticString DebugTestLocKey = "DebugTestLocKey";
	
    #endregion
}
