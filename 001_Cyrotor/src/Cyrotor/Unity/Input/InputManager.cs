/*
 * Turns key presses into game actions. On frames with a new key press, Update walks the bindings
 * in list order and uses InputsMatch to test each binding's primary or secondary combination.
 * HandleInput then offers the matching action to the registered handlers in ascending slot order
 * until one accepts it. Bindings are kept one per action and can be saved to or read back from the
 * application registry under a shared prefix.
 */
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using UnityEngine;


namespace Cyrotor.Unity.Input
{
	public class InputManager : Manager, IInputService, IService
	{
		protected static readonly StaticString RegistryPathPrefix = (StaticString)"Settings/Input/";

		/// <summary>
		/// The slot index is the priority, and slot 0 is asked first. Ten slots hold priorities 0
		/// to 9 without growing.
		/// </summary>
		protected IInputHandler[] inputHandlers = new IInputHandler[10u];

		protected List<InputBinding> inputBindings = new List<InputBinding>();

		public override System.Collections.IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<IInputService>(this);
		}

		/// <summary>
		/// Stores the handler in slot priority and replaces any handler already there. For priority
		/// 12 the array grows to 13 slots, keeps slots 0 to 9 and leaves 10 and 11 empty.
		/// </summary>
		public void RegisterInputHandler(IInputHandler inputHandler, uint priority)
		{
			if (inputHandlers.Length - 1 < priority)
			{
				IInputHandler[] array = inputHandlers;
				inputHandlers = new IInputHandler[priority + 1u];
				for (int i = 0; i < array.Length; i++)
				{
					inputHandlers[i] = array[i];
				}
			}
			inputHandlers[(int)priority] = inputHandler;
		}

		/// <summary>
		/// Returns true at the first non-null handler that can handle input and accepts the action;
		/// handlers in later slots are not asked.
		/// </summary>
		public virtual bool HandleInput(StaticString inputAction)
		{
			for (int i = 0; i < inputHandlers.Length; i++)
			{
				if (inputHandlers[i] != null && inputHandlers[i].CanHandleInput() && inputHandlers[i].HandleInput(inputAction))
				{
					return true;
				}
			}
			return false;
		}

		public InputBinding GetInputBinding(StaticString inputAction)
		{
			for (int i = 0; i < inputBindings.Count; i++)
			{
				if (inputBindings[i].InputAction == inputAction)
				{
					return inputBindings[i];
				}
			}
			return null;
		}

		/// <summary>
		/// A binding with the same InputAction is replaced in place; otherwise the new binding is
		/// appended, which also sets its position in the Update scan.
		/// </summary>
		protected void SetInputBinding(InputBinding newInputBinding)
		{
			for (int i = 0; i < inputBindings.Count; i++)
			{
				if (inputBindings[i].InputAction == newInputBinding.InputAction)
				{
					inputBindings[i] = newInputBinding;
					return;
				}
			}
			inputBindings.Add(newInputBinding);
		}

		protected void SaveToRegistry(string optionName, InputBinding inputBinding)
		{
			if (inputBinding != null)
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue((StaticString)((string)RegistryPathPrefix + optionName), inputBinding.ToRegistryString());
			}
		}

		/// <summary>
		/// Returns null when the key is absent.
		/// </summary>
		protected InputBinding GetFromRegistry(string optionName)
		{
			string value;
			if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue((StaticString)((string)RegistryPathPrefix + optionName), out value))
			{
				return new InputBinding(value);
			}
			return null;
		}

		protected void Update()
		{
			// Skips the scan on frames where no key went down.
			if (!UnityEngine.Input.anyKeyDown)
			{
				return;
			}
			for (int i = 0; i < inputBindings.Count; i++)
			{
				// If no handler accepts a binding's action, later bindings still get a turn; the
				// first accepted action ends the scan.
				if ((InputsMatch(inputBindings[i].PrimaryKeyCombination) || InputsMatch(inputBindings[i].SecondaryKeyCombination)) && HandleInput(inputBindings[i].InputAction))
				{
					break;
				}
			}
		}

		private bool InputsMatch(KeyCombination keyCombination)
		{
			// A combination without an ordinary key never matches, so a modifier-only combination
			// cannot fire.
			if (keyCombination == null || keyCombination.KeyCodes.Count == 0)
			{
				return false;
			}
			// Modifiers must match exactly: each flag in the combination must be held and each
			// missing flag must not be held. A Ctrl+S binding therefore does not fire while Shift
			// is also down.
			if ((keyCombination.Modifiers & Input.KeyModifier.Ctrl) != 0)
			{
				if (!Input.IsControlKeyDown())
				{
					return false;
				}
			}
			else if (Input.IsControlKeyDown())
			{
				return false;
			}
			if ((keyCombination.Modifiers & Input.KeyModifier.Shift) != 0)
			{
				if (!Input.IsShiftKeyDown())
				{
					return false;
				}
			}
			else if (Input.IsShiftKeyDown())
			{
				return false;
			}
			if ((keyCombination.Modifiers & Input.KeyModifier.Alt) != 0)
			{
				if (!Input.IsAltKeyDown())
				{
					return false;
				}
			}
			else if (Input.IsAltKeyDown())
			{
				return false;
			}
			if ((keyCombination.Modifiers & Input.KeyModifier.WindowsOrApple) != 0)
			{
				if (!Input.IsWindowsAppleKeyDown())
				{
					return false;
				}
			}
			else if (Input.IsWindowsAppleKeyDown())
			{
				return false;
			}
			// Every key must go down in this same frame; a key held down from an earlier frame
			// fails the match.
			for (int i = 0; i < keyCombination.KeyCodes.Count; i++)
			{
				if (!UnityEngine.Input.GetKeyDown(keyCombination.KeyCodes[i]))
				{
					return false;
				}
			}
			return true;
		}
	}
}
