/*
 * Maps input actions to key and mouse bindings. Each action has a property whose getter returns
 * what GetInputBinding gives or, when that is null, a binding built from a default string. Its
 * setter applies a new binding and, except for the debug actions, saves it to the registry under
 * the property's own name. Startup goes through BindServices, which lets the base bind first, then
 * registers this object as the options service and gives every option its saved or current value.
 * ResetToDefaultBindings empties the held bindings and re-applies every option. HandleInput runs
 * ahead of the base dispatch and, while a key-exclusive control has focus, lets only cancel-like
 * actions through.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Options;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Adds a table of binding properties, the options-service registration and a focus filter to the
/// base manager. GetInputBinding, SetInputBinding, the registry helpers and the inputBindings
/// collection are not declared in this class and are used as inherited.
/// </summary>
public class InputManager : Cyrotor.Unity.Input.InputManager, IInputOptionsService, IInputService, Cyrotor.Unity.Input.IInputHandler, Cyrotor.Unity.Framework.IService
{
	/// <summary>
	/// Every binding property below has the same shape. The getter asks GetInputBinding for the
	/// binding of its own InputAction and falls back to a default string when the answer is null.
	/// The setter applies the value and, for non-debug actions, saves it under a registry key
	/// spelled exactly like the property.
	/// </summary>
	public InputBinding InputBindingsValidate
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.Validate);
			if (inputBinding == null)
			{
				// The fallback is built on every read and is never passed to SetInputBinding, so
				// reading a property records nothing, and two reads with nothing stored return two
				// separate objects. The string is the action name, a colon, then the key
				// combinations.
				inputBinding = new InputBinding("Validate:Return");
			}
			return inputBinding;
		}
		set
		{
			// SetInputBinding runs before SaveToRegistry, so the running session already uses the
			// new binding when the registry write happens. The key string must stay identical to
			// the option name read back in BindServices_IInputOptionsService, or the saved value
			// will not be found at the next start.
			SetInputBinding(value);
			SaveToRegistry("InputBindingsValidate", value);
		}
	}

	public InputBinding InputBindingsExit
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.Exit);
			if (inputBinding == null)
			{
				// Escape is Exit's default. HandleInput treats any action whose binding holds
				// Escape in either combination as a cancel while a key-exclusive control has
				// focus.
				inputBinding = new InputBinding("Exit:Escape");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsExit", value);
		}
	}

	public InputBinding InputBindingsLeftClick
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.LeftClick);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("LeftClick:Mouse0");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsLeftClick", value);
		}
	}

	public InputBinding InputBindingsRightClick
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.RightClick);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("RightClick:Mouse1");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsRightClick", value);
		}
	}

	public InputBinding InputBindingsForceFreeMovement
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.ForceFreeMovement);
			if (inputBinding == null)
			{
				// A modifier is written before its key with a plus sign. Here the primary
				// combination is Ctrl held with Mouse1. Mouse1 alone is RightClick's default, so
				// the two defaults differ only by Ctrl.
				inputBinding = new InputBinding("ForceFreeMovement:Ctrl+Mouse1");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsForceFreeMovement", value);
		}
	}

	public InputBinding InputBindingsUp
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.Up);
			if (inputBinding == null)
			{
				// Nothing follows the comma, so this default names just one combination.
				// StartChatting below fills both sides of the comma.
				inputBinding = new InputBinding("Up:UpArrow,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsUp", value);
		}
	}

	public InputBinding InputBindingsDown
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.Down);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("Down:DownArrow,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsDown", value);
		}
	}

	public InputBinding InputBindingsNext
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.Next);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("Next:RightArrow,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsNext", value);
		}
	}

	public InputBinding InputBindingsPrevious
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.Previous);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("Previous:LeftArrow,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsPrevious", value);
		}
	}

	public InputBinding InputBindingsZoomIn
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.ZoomIn);
			if (inputBinding == null)
			{
				// PageUp also opens EncounterCameraElevationUp's default, and PageDown below
				// likewise repeats in EncounterCameraElevationDown.
				inputBinding = new InputBinding("ZoomIn:PageUp,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsZoomIn", value);
		}
	}

	public InputBinding InputBindingsZoomOut
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.ZoomOut);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("ZoomOut:PageDown,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsZoomOut", value);
		}
	}

	public InputBinding InputBindingsEndTurn
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EndTurn);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("EndTurn:KeypadEnter,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEndTurn", value);
		}
	}

	public InputBinding InputBindingsToggleScanView
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.ToggleScanView);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("ToggleScanView:Space,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsToggleScanView", value);
		}
	}

	public InputBinding InputBindingsShowHideInterface
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.ShowHideInterface);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("ShowHideInterface:Shift+F10,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsShowHideInterface", value);
		}
	}

	public InputBinding InputBindingsStartChatting
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.StartChatting);
			if (inputBinding == null)
			{
				// Two combinations, Return and Tab. Return is also Validate's default, so with
				// nothing stored both actions start on the same key.
				inputBinding = new InputBinding("StartChatting:Return,Tab");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsStartChatting", value);
		}
	}

	public InputBinding InputBindingsQuickSave
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.QuickSave);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("QuickSave:Ctrl+F5,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsQuickSave", value);
		}
	}

	public InputBinding InputBindingsQuickLoad
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.QuickLoad);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("QuickLoad:Ctrl+F8,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsQuickLoad", value);
		}
	}

	public InputBinding InputBindingsEmpireScreen
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EmpireScreen);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("EmpireScreen:F1,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEmpireScreen", value);
		}
	}

	public InputBinding InputBindingsSenateScreen
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.SenateScreen);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("SenateScreen:F2,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsSenateScreen", value);
		}
	}

	public InputBinding InputBindingsEconomyScreen
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EconomyScreen);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("EconomyScreen:F3,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEconomyScreen", value);
		}
	}

	public InputBinding InputBindingsTechnologyScreen
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.TechnologyScreen);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("TechnologyScreen:F4,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsTechnologyScreen", value);
		}
	}

	public InputBinding InputBindingsMilitaryScreen
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.MilitaryScreen);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("MilitaryScreen:F5,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsMilitaryScreen", value);
		}
	}

	public InputBinding InputBindingsAcademyScreen
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.AcademyScreen);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("AcademyScreen:F6,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsAcademyScreen", value);
		}
	}

	public InputBinding InputBindingsNarrativeScreen
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.NarrativeScreen);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("NarrativeScreen:F7,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsNarrativeScreen", value);
		}
	}

	public InputBinding InputBindingsDiplomacyScreen
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DiplomacyScreen);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DiplomacyScreen:F8,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsDiplomacyScreen", value);
		}
	}

	public InputBinding InputBindingsSleepForThisTurn
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.SleepForThisTurn);
			if (inputBinding == null)
			{
				// KeypadMinus is also the second combination of EncounterSlowDown's default, so
				// the two actions share that key until one is rebound.
				inputBinding = new InputBinding("SleepForThisTurn:KeypadMinus,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsSleepForThisTurn", value);
		}
	}

	public InputBinding InputBindingsGalaxyCameraUp
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.GalaxyCameraUp);
			if (inputBinding == null)
			{
				// UpArrow is also Up's default. The Down, Previous/Left and Next/Right arrows
				// repeat in the same way for the galaxy camera, so the defaults alone do not keep
				// these actions on separate keys.
				inputBinding = new InputBinding("GalaxyCameraUp:UpArrow,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsGalaxyCameraUp", value);
		}
	}

	public InputBinding InputBindingsGalaxyCameraDown
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.GalaxyCameraDown);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("GalaxyCameraDown:DownArrow,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsGalaxyCameraDown", value);
		}
	}

	public InputBinding InputBindingsGalaxyCameraLeft
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.GalaxyCameraLeft);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("GalaxyCameraLeft:LeftArrow,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsGalaxyCameraLeft", value);
		}
	}

	public InputBinding InputBindingsGalaxyCameraRight
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.GalaxyCameraRight);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("GalaxyCameraRight:RightArrow,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsGalaxyCameraRight", value);
		}
	}

	public InputBinding InputBindingsEncounterCameraUp
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EncounterCameraUp);
			if (inputBinding == null)
			{
				// Encounter camera movement pairs an arrow key with a letter as the second
				// combination: W here, then S, A and D for down, left and right.
				inputBinding = new InputBinding("EncounterCameraUp:UpArrow,W");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEncounterCameraUp", value);
		}
	}

	public InputBinding InputBindingsEncounterCameraDown
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EncounterCameraDown);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("EncounterCameraDown:DownArrow,S");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEncounterCameraDown", value);
		}
	}

	public InputBinding InputBindingsEncounterCameraLeft
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EncounterCameraLeft);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("EncounterCameraLeft:LeftArrow,A");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEncounterCameraLeft", value);
		}
	}

	public InputBinding InputBindingsEncounterCameraRight
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EncounterCameraRight);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("EncounterCameraRight:RightArrow,D");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEncounterCameraRight", value);
		}
	}

	public InputBinding InputBindingsEncounterCameraElevationUp
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EncounterCameraElevationUp);
			if (inputBinding == null)
			{
				// The elevation pair follows the same pattern as the movement keys: PageUp with E
				// here, and PageDown with Q for going down.
				inputBinding = new InputBinding("EncounterCameraElevationUp:PageUp,E");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEncounterCameraElevationUp", value);
		}
	}

	public InputBinding InputBindingsEncounterCameraElevationDown
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EncounterCameraElevationDown);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("EncounterCameraElevationDown:PageDown,Q");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEncounterCameraElevationDown", value);
		}
	}

	public InputBinding InputBindingsEncounterCameraSpeedUp
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EncounterCameraSpeedUp);
			if (inputBinding == null)
			{
				// Each Shift key is its own combination, so left and right Shift are bound
				// separately to the one action.
				inputBinding = new InputBinding("EncounterCameraSpeedUp:LeftShift,RightShift");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEncounterCameraSpeedUp", value);
		}
	}

	public InputBinding InputBindingsEncounterSpeedUp
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EncounterSpeedUp);
			if (inputBinding == null)
			{
				// The main-row key and the keypad key form the two combinations. SlowDown and
				// ResetSpeed below use the same pairing with Minus/KeypadMinus and
				// Asterisk/KeypadMultiply.
				inputBinding = new InputBinding("EncounterSpeedUp:Plus,KeypadPlus");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEncounterSpeedUp", value);
		}
	}

	public InputBinding InputBindingsEncounterSlowDown
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EncounterSlowDown);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("EncounterSlowDown:Minus,KeypadMinus");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEncounterSlowDown", value);
		}
	}

	public InputBinding InputBindingsEncounterResetSpeed
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EncounterResetSpeed);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("EncounterResetSpeed:Asterisk,KeypadMultiply");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEncounterResetSpeed", value);
		}
	}

	public InputBinding InputBindingsEncounterPause
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.EncounterPause);
			if (inputBinding == null)
			{
				// Pause is the only combination; nothing follows the comma.
				inputBinding = new InputBinding("EncounterPause:Pause,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
			SaveToRegistry("InputBindingsEncounterPause", value);
		}
	}

	public InputBinding InputBindingsDebugRefreshShownWindows
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugRefreshShownWindows);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugRefreshShownWindows:Ctrl+Shift+R,");
			}
			return inputBinding;
		}
		// From here to the end of the property list, the debug setters call SetInputBinding and
		// nothing else. A change to one of them is applied for the session but not written to the
		// registry by this class.
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchHighDefinition
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchHighDefinition);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugSwitchHighDefinition:Ctrl+H,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugGiveResources
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugGiveResources);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugGiveResources:Shift+F2,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugUserAction
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugUserAction);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugUserAction:Shift+F4,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugTestLocKey
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugTestLocKey);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugTestLocKey:Ctrl+Alt+V,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugRevealWholeGalaxy
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugRevealWholeGalaxy);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugRevealWholeGalaxy:Shift+F3,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugRevealHomeSystems
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugRevealHomeSystems);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugRevealHomeSystems:Ctrl+Shift+F3,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugRefreshCurrentEmpire
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugRefreshCurrentEmpire);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugRefreshCurrentEmpire:Shift+F5,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugToggleFullControl
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugToggleFullControl);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugToggleFullControl:Shift+F6,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugFavorOfTheEndless
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugFavorOfTheEndless);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugFavorOfTheEndless:Alt+F1,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire0
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire0);
			if (inputBinding == null)
			{
				// Empire index n defaults to the digit key one higher. Empire0 uses Alpha1 and
				// Empire8 uses Alpha9. Empire9 uses Alpha0, and Empire10 and Empire11 reuse Alpha1
				// and Alpha2 with Shift held.
				inputBinding = new InputBinding("DebugSwitchToEmpire0:Alpha1,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire1
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire1);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugSwitchToEmpire1:Alpha2,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire2
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire2);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugSwitchToEmpire2:Alpha3,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire3
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire3);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugSwitchToEmpire3:Alpha4,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire4
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire4);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugSwitchToEmpire4:Alpha5,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire5
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire5);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugSwitchToEmpire5:Alpha6,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire6
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire6);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugSwitchToEmpire6:Alpha7,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire7
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire7);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugSwitchToEmpire7:Alpha8,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire8
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire8);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugSwitchToEmpire8:Alpha9,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire9
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire9);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugSwitchToEmpire9:Alpha0,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire10
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire10);
			if (inputBinding == null)
			{
				// This default differs from DebugSwitchToEmpire0's Alpha1 only by the Shift
				// modifier; Empire11 and Empire1 pair up the same way on Alpha2.
				inputBinding = new InputBinding("DebugSwitchToEmpire10:Shift+Alpha1,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	public InputBinding InputBindingsDebugSwitchToEmpire11
	{
		get
		{
			InputBinding inputBinding = GetInputBinding(InputAction.DebugSwitchToEmpire11);
			if (inputBinding == null)
			{
				inputBinding = new InputBinding("DebugSwitchToEmpire11:Shift+Alpha2,");
			}
			return inputBinding;
		}
		set
		{
			SetInputBinding(value);
		}
	}

	/// <summary>
	/// Registers this object as IInputOptionsService, then gives every option declared for that
	/// interface a value. The value is the binding saved under the option's attribute name if one
	/// exists, otherwise the option's own current value passed back to SetValue. Being an iterator,
	/// nothing here runs until the caller enumerates it; BindServices does that only after the
	/// base's binding has finished.
	/// </summary>
	public IEnumerator BindServices_IInputOptionsService()
	{
		// The service is added before any option value is set, so the registration is already in
		// place while the loop writes values.
		Cyrotor.Unity.Framework.Services.AddService<IInputOptionsService>(this);
		Cyrotor.Unity.Options.Option[] inputOptions = Cyrotor.Unity.Options.Option.GetOptions<IInputOptionsService>();
		foreach (Cyrotor.Unity.Options.Option option in inputOptions)
		{
			// The lookup key is the option's attribute name. It must equal the string the matching
			// setter passes to SaveToRegistry, for example InputBindingsQuickSave, for a saved
			// binding to come back. A null result sends the option to the else branch.
			InputBinding fromRegistry = GetFromRegistry(option.OptionTypeAttribute.Name);
			if (fromRegistry != null)
			{
				option.SetValue(fromRegistry);
			}
			else
			{
				// With nothing saved, the value is read and written straight back, so SetValue
				// still runs once for every option. Where GetValue reads one of the properties
				// above and no binding is held, that value is the one built from the default
				// string.
				option.SetValue(option.GetValue());
			}
		}
		// A single yield after the loop; every option has been set by the time the caller resumes.
		yield return null;
	}

	/// <summary>
	/// Empties the held bindings, then writes each option's current value back through SetValue.
	/// Where the getters' GetInputBinding reads that emptied collection, the values read are the
	/// defaults from the property strings. Where SetValue goes through the setters above, the
	/// non-debug ones also overwrite their registry entries with those defaults.
	/// </summary>
	public void ResetToDefaultBindings()
	{
		// Clearing has to come first; clearing after the loop would drop any bindings the loop had
		// just placed in that collection.
		inputBindings.Clear();
		Cyrotor.Unity.Options.Option[] inputOptions = Cyrotor.Unity.Options.Option.GetOptions<IInputOptionsService>();
		foreach (Cyrotor.Unity.Options.Option option in inputOptions)
		{
			option.SetValue(option.GetValue());
		}
	}

	private OptionTypeConstrainedResult CheckReadOnlyInput()
	{
		// Returns Visible with no condition checked and reads no state.
		return OptionTypeConstrainedResult.Visible;
	}

	private OptionTypeConstrainedResult CheckDebugInput()
	{
		// Returns Editable with no condition checked; like CheckReadOnlyInput, the result never
		// varies.
		return OptionTypeConstrainedResult.Editable;
	}

	public override IEnumerator BindServices()
	{
		// The base registers IInputService; the saved bindings are applied last.
		yield return base.BindServices();
		yield return BindServices_IInputOptionsService();
	}

	public bool CanHandleInput()
	{
		// Always true, so this handler never declines input; any filtering is done in HandleInput.
		return true;
	}

	/// <summary>
	/// Decides whether an action reaches the base handler. With no AgeManager instance, no focused
	/// control, or a focused control that is not key-exclusive, the action goes straight to the
	/// base. Under key-exclusive focus, only RightClick and actions whose binding holds Escape get
	/// any treatment; every other action returns true without reaching the base.
	/// </summary>
	public override bool HandleInput(StaticString inputAction)
	{
		// The && checks stop at the first failure, so FocusedControl is read only after Instance
		// is known to exist, and IsKeyExclusive only after FocusedControl is non-null.
		if (AgeManager.Instance != null && AgeManager.Instance.FocusedControl != null && AgeManager.Instance.FocusedControl.IsKeyExclusive)
		{
			// A standard-cancel control gets cancelled here by clearing the focus, and the action
			// is consumed without reaching the base. Example: with Exit on its default Escape,
			// triggering Exit sets FocusedControl to null and returns true.
			if (AgeManager.Instance.FocusedControl.StandardCancel)
			{
				if (inputAction == InputAction.RightClick)
				{
					AgeManager.Instance.FocusedControl = null;
					return true;
				}
				InputBinding inputBinding = GetInputBinding(inputAction);
				// Both the primary and the secondary combination are searched, so Escape counts as
				// a cancel in either slot, for example as the second key of a rebound action.
				if (inputBinding.PrimaryKeyCombination.KeyCodes.Contains(KeyCode.Escape) || inputBinding.SecondaryKeyCombination.KeyCodes.Contains(KeyCode.Escape))
				{
					AgeManager.Instance.FocusedControl = null;
					return true;
				}
			}
			else
			{
				// Without standard cancel the focus is kept, and the cancel-like actions are
				// passed on to the base, which then decides what right click or Escape does.
				if (inputAction == InputAction.RightClick)
				{
					return base.HandleInput(inputAction);
				}
				InputBinding inputBinding = GetInputBinding(inputAction);
				if (inputBinding.PrimaryKeyCombination.KeyCodes.Contains(KeyCode.Escape) || inputBinding.SecondaryKeyCombination.KeyCodes.Contains(KeyCode.Escape))
				{
					return base.HandleInput(inputAction);
				}
			}
			// Reached by every other action under key-exclusive focus. Returning true marks the
			// action handled without reaching the base: for example, Validate on Return or a
			// galaxy camera arrow key is swallowed while such a control has focus.
			return true;
		}
		return base.HandleInput(inputAction);
	}

	/// <summary>
	/// Explicit interface implementation: callers holding IInputOptionsService get the base binding
	/// as it is, null included, with none of the default strings the properties above supply.
	/// </summary>
	InputBinding IInputOptionsService.GetInputBinding(StaticString inputAction)
	{
		return base.GetInputBinding(inputAction);
	}
}
