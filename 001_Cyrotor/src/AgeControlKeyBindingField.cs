/*
 * Captures a keyboard shortcut typed while the field has focus and shows it on a label. On every
 * focused update it scans a shared table of key codes for keys pressed or released this frame. New
 * presses are appended to the current combination up to a fixed limit, and the KeyCombination is
 * rebuilt, which also refreshes the label. Any release clears the pressed keys and sends the
 * validate callback, so the combination held at that moment is the one kept. Focus and hover
 * changes are stored in the interaction state and pushed through NotifyChange.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Input = UnityEngine.Input;

public class AgeControlKeyBindingField : AgeControl
{
	protected override void Awake()
	{
		base.Awake();
		if (Application.isPlaying)
		{
			Age.AssertNotNull(this.Label);
		}
		// The key-code table is static and built once, by the first instance to wake.
		// Enum.GetValues returns values in ascending order, so the loop stops at the first
		// joystick button code. It keeps only the codes below that one, minus the forbidden ones.
		if (AgeControlKeyBindingField.allKeyCodes == null)
		{
			List<KeyCode> list = new List<KeyCode>();
			Array values = Enum.GetValues(typeof(KeyCode));
			for (int i = 0; i < values.Length; i++)
			{
				KeyCode keyCode = (KeyCode)values.GetValue(i);
				if (keyCode >= KeyCode.Joystick1Button0)
				{
					break;
				}
				if (!this.IsForbiddenKeyCode(keyCode))
				{
					list.Add(keyCode);
				}
			}
			AgeControlKeyBindingField.allKeyCodes = list.ToArray();
		}
		this.KeyCombination = KeyCombination.None;
	}

	public KeyCombination KeyCombination
	{
		get
		{
			return this.privateKeyCombination;
		}
		set
		{
			if (this.privateKeyCombination != value)
			{
				// The label is rewritten here only after initialization, because Init sets it from
				// the current value itself.
				this.privateKeyCombination = value;
				if (this.initialized)
				{
					this.Label.Text = this.privateKeyCombination.ToLocalizedString();
				}
			}
		}
	}

	public bool Focused
	{
		get
		{
			return this.interactionState.On;
		}
		private set
		{
			if (this.interactionState.On != value)
			{
				this.interactionState.On = value;
			}
		}
	}

	public bool Hovered
	{
		get
		{
			return this.interactionState.Hover;
		}
		private set
		{
			if (this.interactionState.Hover != value)
			{
				this.interactionState.Hover = value;
			}
		}
	}

	public override bool IsKeyExclusive
	{
		get
		{
			return true;
		}
	}

	public override void Init()
	{
		base.Init();
		if (this.KeyCombination != null)
		{
			this.Label.Text = this.KeyCombination.ToLocalizedString();
		}
	}

	public override void MouseEnter(Vector2 cursor)
	{
		if (!this.Hovered)
		{
			this.Hovered = true;
			this.NotifyChange(this.interactionState);
		}
		base.MouseEnter(cursor);
	}

	public override void MouseLeave(Vector2 cursor)
	{
		if (this.Hovered)
		{
			this.Hovered = false;
			this.NotifyChange(this.interactionState);
		}
		base.MouseLeave(cursor);
	}

	public override void FocusGain()
	{
		base.FocusGain();
		this.Focused = true;
		this.NotifyChange(this.interactionState);
		// With an empty pressed list, the first key typed after focusing begins a new combination.
		// The old combination stays on the label until then.
		this.pressedKeyCodes.Clear();
		if (this.UseGainFocusCallback && this.OnGainFocusObject != null && !string.IsNullOrEmpty(this.OnGainFocusMethod))
		{
			this.OnGainFocusObject.SendMessage(this.OnGainFocusMethod, base.gameObject);
		}
		this.Label.Text = this.KeyCombination.ToLocalizedString();
	}

	public override void FocusLoss()
	{
		base.FocusLoss();
		this.Focused = false;
		this.NotifyChange(this.interactionState);
		this.pressedKeyCodes.Clear();
		// If the manager or this control is not yet initialized, the focus state is still cleared,
		// but the label refresh and lose-focus callback are skipped.
		if (!AgeManager.Instance.Initialized || !this.initialized)
		{
			return;
		}
		this.Label.Text = this.KeyCombination.ToLocalizedString();
		if (this.UseLoseFocusCallback && this.OnLoseFocusObject != null && !string.IsNullOrEmpty(this.OnLoseFocusMethod))
		{
			this.OnLoseFocusObject.SendMessage(this.OnLoseFocusMethod, base.gameObject);
		}
	}

	public override void UpdateFocused()
	{
		base.UpdateFocused();
		this.ScanNewKeysDownAndUp();
		if (this.newKeysDown.Count > 0)
		{
			for (int i = 0; i < this.newKeysDown.Count; i++)
			{
				// Presses past the limit are dropped: with the limit of 2, pressing Ctrl, then A,
				// then B keeps Ctrl+A. The combination is rebuilt from the whole pressed list on
				// each frame that has a new press.
				if (this.pressedKeyCodes.Count >= AgeControlKeyBindingField.MaximumNumberOfKeysByCombination)
				{
					break;
				}
				this.pressedKeyCodes.Add(this.newKeysDown[i]);
			}
			this.KeyCombination = new KeyCombination(this.pressedKeyCodes);
			this.Label.Text = this.KeyCombination.ToLocalizedString();
		}
		if (this.newKeysUp.Count > 0)
		{
			// Releasing any key ends the capture. The pressed list is emptied so the next press
			// starts fresh, while KeyCombination keeps the last value for the validate callback to
			// read.
			this.pressedKeyCodes.Clear();
			if (this.UseValidateCallback && this.OnValidateObject != null && !string.IsNullOrEmpty(this.OnValidateMethod))
			{
				this.OnValidateObject.SendMessage(this.OnValidateMethod, base.gameObject);
			}
		}
	}

	public override void OnResetInteraction()
	{
		// Goes through FocusLoss so that focus, pressed keys and the label are reset the same way
		// as in a real focus loss.
		this.FocusLoss();
		this.NotifyChange(this.interactionState);
	}

	private bool IsForbiddenKeyCode(KeyCode keyCode)
	{
		for (int i = 0; i < AgeControlKeyBindingField.forbiddenKeyCodes.Length; i++)
		{
			if (keyCode == AgeControlKeyBindingField.forbiddenKeyCodes[i])
			{
				return true;
			}
		}
		return false;
	}

	private void ScanNewKeysDownAndUp()
	{
		// GetKeyDown and GetKeyUp are true only in the frame the key changes, so each list holds
		// only this frame's transitions.
		this.newKeysDown.Clear();
		this.newKeysUp.Clear();
		for (int i = 0; i < AgeControlKeyBindingField.allKeyCodes.Length; i++)
		{
			if (Input.GetKeyDown(AgeControlKeyBindingField.allKeyCodes[i]))
			{
				this.newKeysDown.Add(AgeControlKeyBindingField.allKeyCodes[i]);
			}
			if (Input.GetKeyUp(AgeControlKeyBindingField.allKeyCodes[i]))
			{
				this.newKeysUp.Add(AgeControlKeyBindingField.allKeyCodes[i]);
			}
		}
	}

	public AgePrimitiveLabel Label;

	public bool UseValidateCallback;

	public GameObject OnValidateObject;

	public string OnValidateMethod = string.Empty;

	public string OnValidateData = string.Empty;

	public bool UseGainFocusCallback;

	public GameObject OnGainFocusObject;

	public string OnGainFocusMethod = string.Empty;

	public string OnGainFocusData = string.Empty;

	public bool UseLoseFocusCallback;

	public GameObject OnLoseFocusObject;

	public string OnLoseFocusMethod = string.Empty;

	public string OnLoseFocusData = string.Empty;

	/// <summary>
	/// Shared by all instances and null until the first Awake fills it.
	/// </summary>
	private static KeyCode[] allKeyCodes = null;

	/// <summary>
	/// Codes left out of the scan, so a left mouse click on the field never becomes part of a
	/// binding.
	/// </summary>
	private static KeyCode[] forbiddenKeyCodes = new KeyCode[]
	{
		KeyCode.Mouse0
	};

	public static readonly int MaximumNumberOfKeysByCombination = 2;

	private List<KeyCode> pressedKeyCodes = new List<KeyCode>();

	private List<KeyCode> newKeysDown = new List<KeyCode>();

	private List<KeyCode> newKeysUp = new List<KeyCode>();

	private KeyCombination privateKeyCombination;

	private AgeControl.AgeControlInteractionState interactionState;
}
