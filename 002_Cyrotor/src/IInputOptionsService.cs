/*
 * Declares the game's rebindable input actions as InputBinding properties. Each carries an
 * OptionTypeKeyMapping attribute whose first argument repeats the property's own name, followed by
 * a boolean and a Priority number. Some bindings also carry OptionTypeConstrained, which names
 * either CheckReadOnlyInput or CheckDebugInput. Besides the properties, GetInputBinding looks a
 * binding up from a StaticString action, and ResetToDefaultBindings takes no arguments. Every key
 * string matches its property name exactly, so a rename has to change both to keep that match.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Options;
using UnityEngine;

public interface IInputOptionsService : IService
{
    /// <summary>
    /// Validate and Exit open the list at Priority 1 and carry no constraint. Of the five Priority
    /// 1 entries, only ForceFreeMovement passes true.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsValidate", false, Priority = 1)]
    InputBinding InputBindingsValidate { get; set; }

    [OptionTypeKeyMapping("InputBindingsExit", false, Priority = 1)]
    InputBinding InputBindingsExit { get; set; }

    /// <summary>
    /// LeftClick, RightClick and ForceFreeMovement are the only bindings constrained by
    /// CheckReadOnlyInput. The constraint is named by a string, so the compiler does not check a
    /// misspelt name.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsLeftClick", false, Priority = 1)]
    [OptionTypeConstrained("CheckReadOnlyInput")]
    InputBinding InputBindingsLeftClick { get; set; }

    [OptionTypeKeyMapping("InputBindingsRightClick", false, Priority = 1)]
    [OptionTypeConstrained("CheckReadOnlyInput")]
    InputBinding InputBindingsRightClick { get; set; }

    [OptionTypeKeyMapping("InputBindingsForceFreeMovement", true, Priority = 1)]
    [OptionTypeConstrained("CheckReadOnlyInput")]
    InputBinding InputBindingsForceFreeMovement { get; set; }

    /// <summary>
    /// Priority climbs one step per entry (2, 3, 4) until Previous, ZoomIn and ZoomOut share 5. All
    /// six of these navigation and zoom bindings pass true.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsUp", true, Priority = 2)]
    InputBinding InputBindingsUp { get; set; }

    [OptionTypeKeyMapping("InputBindingsDown", true, Priority = 3)]
    InputBinding InputBindingsDown { get; set; }

    [OptionTypeKeyMapping("InputBindingsNext", true, Priority = 4)]
    InputBinding InputBindingsNext { get; set; }

    [OptionTypeKeyMapping("InputBindingsPrevious", true, Priority = 5)]
    InputBinding InputBindingsPrevious { get; set; }

    [OptionTypeKeyMapping("InputBindingsZoomIn", true, Priority = 5)]
    InputBinding InputBindingsZoomIn { get; set; }

    [OptionTypeKeyMapping("InputBindingsZoomOut", true, Priority = 5)]
    InputBinding InputBindingsZoomOut { get; set; }

    /// <summary>
    /// EndTurn through SleepForThisTurn use Priorities 6 to 20, one each with no gaps or repeats,
    /// and all pass false.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsEndTurn", false, Priority = 6)]
    InputBinding InputBindingsEndTurn { get; set; }

    [OptionTypeKeyMapping("InputBindingsToggleScanView", false, Priority = 7)]
    InputBinding InputBindingsToggleScanView { get; set; }

    [OptionTypeKeyMapping("InputBindingsShowHideInterface", false, Priority = 8)]
    InputBinding InputBindingsShowHideInterface { get; set; }

    [OptionTypeKeyMapping("InputBindingsStartChatting", false, Priority = 9)]
    InputBinding InputBindingsStartChatting { get; set; }

    /// <summary>
    /// These are bindings only. IGuiService declares DoQuickSave and DoQuickLoad, but nothing in
    /// this interface ties the two together.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsQuickSave", false, Priority = 10)]
    InputBinding InputBindingsQuickSave { get; set; }

    [OptionTypeKeyMapping("InputBindingsQuickLoad", false, Priority = 11)]
    InputBinding InputBindingsQuickLoad { get; set; }

    /// <summary>
    /// The eight screen bindings run Empire, Senate, Economy, Technology, Military, Academy,
    /// Narrative and Diplomacy at Priorities 12 to 19.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsEmpireScreen", false, Priority = 12)]
    InputBinding InputBindingsEmpireScreen { get; set; }

    [OptionTypeKeyMapping("InputBindingsSenateScreen", false, Priority = 13)]
    InputBinding InputBindingsSenateScreen { get; set; }

    [OptionTypeKeyMapping("InputBindingsEconomyScreen", false, Priority = 14)]
    InputBinding InputBindingsEconomyScreen { get; set; }

    [OptionTypeKeyMapping("InputBindingsTechnologyScreen", false, Priority = 15)]
    InputBinding InputBindingsTechnologyScreen { get; set; }

    [OptionTypeKeyMapping("InputBindingsMilitaryScreen", false, Priority = 16)]
    InputBinding InputBindingsMilitaryScreen { get; set; }

    [OptionTypeKeyMapping("InputBindingsAcademyScreen", false, Priority = 17)]
    InputBinding InputBindingsAcademyScreen { get; set; }

    [OptionTypeKeyMapping("InputBindingsNarrativeScreen", false, Priority = 18)]
    InputBinding InputBindingsNarrativeScreen { get; set; }

    [OptionTypeKeyMapping("InputBindingsDiplomacyScreen", false, Priority = 19)]
    InputBinding InputBindingsDiplomacyScreen { get; set; }

    [OptionTypeKeyMapping("InputBindingsSleepForThisTurn", false, Priority = 20)]
    InputBinding InputBindingsSleepForThisTurn { get; set; }

    /// <summary>
    /// Every camera and encounter binding from here to EncounterPause shares Priority 21, so
    /// Priority alone does not order them. The directional moves and the two elevation bindings
    /// pass true, and the speed and pause bindings pass false.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsGalaxyCameraUp", true, Priority = 21)]
    InputBinding InputBindingsGalaxyCameraUp { get; set; }

    [OptionTypeKeyMapping("InputBindingsGalaxyCameraDown", true, Priority = 21)]
    InputBinding InputBindingsGalaxyCameraDown { get; set; }

    [OptionTypeKeyMapping("InputBindingsGalaxyCameraLeft", true, Priority = 21)]
    InputBinding InputBindingsGalaxyCameraLeft { get; set; }

    [OptionTypeKeyMapping("InputBindingsGalaxyCameraRight", true, Priority = 21)]
    InputBinding InputBindingsGalaxyCameraRight { get; set; }

    [OptionTypeKeyMapping("InputBindingsEncounterCameraUp", true, Priority = 21)]
    InputBinding InputBindingsEncounterCameraUp { get; set; }

    [OptionTypeKeyMapping("InputBindingsEncounterCameraDown", true, Priority = 21)]
    InputBinding InputBindingsEncounterCameraDown { get; set; }

    [OptionTypeKeyMapping("InputBindingsEncounterCameraLeft", true, Priority = 21)]
    InputBinding InputBindingsEncounterCameraLeft { get; set; }

    [OptionTypeKeyMapping("InputBindingsEncounterCameraRight", true, Priority = 21)]
    InputBinding InputBindingsEncounterCameraRight { get; set; }

    [OptionTypeKeyMapping("InputBindingsEncounterCameraElevationUp", true, Priority = 21)]
    InputBinding InputBindingsEncounterCameraElevationUp { get; set; }

    [OptionTypeKeyMapping("InputBindingsEncounterCameraElevationDown", true, Priority = 21)]
    InputBinding InputBindingsEncounterCameraElevationDown { get; set; }

    /// <summary>
    /// Despite its camera prefix, EncounterCameraSpeedUp passes false like the encounter speed
    /// controls below it, not true like the camera moves above it.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsEncounterCameraSpeedUp", false, Priority = 21)]
    InputBinding InputBindingsEncounterCameraSpeedUp { get; set; }

    [OptionTypeKeyMapping("InputBindingsEncounterSpeedUp", false, Priority = 21)]
    InputBinding InputBindingsEncounterSpeedUp { get; set; }

    [OptionTypeKeyMapping("InputBindingsEncounterSlowDown", false, Priority = 21)]
    InputBinding InputBindingsEncounterSlowDown { get; set; }

    [OptionTypeKeyMapping("InputBindingsEncounterResetSpeed", false, Priority = 21)]
    InputBinding InputBindingsEncounterResetSpeed { get; set; }

    [OptionTypeKeyMapping("InputBindingsEncounterPause", false, Priority = 21)]
    InputBinding InputBindingsEncounterPause { get; set; }

    /// <summary>
    /// Every binding from here to the end carries CheckDebugInput and passes false. Their
    /// Priorities start at 102, leaving 22 to 101 unused.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsDebugRefreshShownWindows", false, Priority = 102)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugRefreshShownWindows { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchHighDefinition", false, Priority = 102)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchHighDefinition { get; set; }

    /// <summary>
    /// RefreshShownWindows and SwitchHighDefinition share 102, and the two Reveal bindings share
    /// 103. Priorities 104 to 107 are then used once each.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsDebugRevealWholeGalaxy", false, Priority = 103)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugRevealWholeGalaxy { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugRevealHomeSystems", false, Priority = 103)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugRevealHomeSystems { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugRefreshCurrentEmpire", false, Priority = 104)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugRefreshCurrentEmpire { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugToggleFullControl", false, Priority = 105)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugToggleFullControl { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugFavorOfTheEndless", false, Priority = 106)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugFavorOfTheEndless { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugGiveResources", false, Priority = 107)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugGiveResources { get; set; }

    /// <summary>
    /// The twelve empire switches are numbered 0 to 11, and each Priority is 200 plus that number;
    /// for example, SwitchToEmpire7 sits at 207.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire0", false, Priority = 200)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire0 { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire1", false, Priority = 201)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire1 { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire2", false, Priority = 202)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire2 { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire3", false, Priority = 203)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire3 { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire4", false, Priority = 204)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire4 { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire5", false, Priority = 205)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire5 { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire6", false, Priority = 206)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire6 { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire7", false, Priority = 207)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire7 { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire8", false, Priority = 208)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire8 { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire9", false, Priority = 209)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire9 { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire10", false, Priority = 210)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire10 { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugSwitchToEmpire11", false, Priority = 211)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugSwitchToEmpire11 { get; set; }

    /// <summary>
    /// UserAction and TestLocKey close the list at 300 and 301, above the 2xx empire switches.
    /// </summary>
    [OptionTypeKeyMapping("InputBindingsDebugUserAction", false, Priority = 300)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugUserAction { get; set; }

    [OptionTypeKeyMapping("InputBindingsDebugTestLocKey", false, Priority = 301)]
    [OptionTypeConstrained("CheckDebugInput")]
    InputBinding InputBindingsDebugTestLocKey { get; set; }

    /// <summary>
    /// Takes the action as a StaticString instead of going through one of the typed properties, so
    /// a caller can choose the binding by name at run time.
    /// </summary>
    InputBinding GetInputBinding(StaticString inputAction);

    /// <summary>
    /// Takes no arguments, so it cannot target a single binding.
    /// </summary>
    void ResetToDefaultBindings();
}
