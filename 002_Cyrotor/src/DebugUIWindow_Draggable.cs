/*
 * Movable debug window with a title bar holding align, fullscreen, pin and close buttons. Its
 * visibility, position, pin state and alignment persist in PlayerPrefs under keys built from the
 * GameObject name. Unpinned, it is drawn through GUI.Window and can be dragged, and each move is
 * saved. Pinned, it is drawn in place at its anchor without a window frame. Subclasses supply the
 * content through RenderWindowBody, which runs inside the layout area this class opens.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class DebugUIWindow_Draggable : DebugUIWindow
{
	public bool AllowFullscreen;

	public bool AllowPin = true;

	public bool AllowAlign = true;

	public bool HideMenuBarWhenPinned;

	public bool Hidden;

	/// <summary>
	/// Read as the window size whenever fullscreen is off; this class never assigns it.
	/// </summary>
	protected Vector2 size;

	private const bool FullMenuBarWhenPinned = false;

	private Rect windowRect;

	/// <summary>
	/// 0 puts the title on the left and the buttons on the right; 1 mirrors that order.
	/// </summary>
	private int align;

	private bool isFullScreen;

	private Vector2 currentSize;

	private Vector2 currentAnchor;

	protected DebugUIWindow_Draggable()
	{
	}

	/// <summary>
	/// Writes to PlayerPrefs only when the value changes, storing 1 for pinned and 0 otherwise.
	/// </summary>
	public void SetPinned(bool pinned)
	{
		if (this.IsPinned != pinned)
		{
			this.IsPinned = pinned;
			PlayerPrefs.SetInt(this.GetPlayerPrefKey("IsPinned"), (!pinned) ? 0 : 1);
		}
	}

	/// <summary>
	/// Persists the new alignment only when it differs from the current one.
	/// </summary>
	public void SetAlign(int align)
	{
		if (this.align != align)
		{
			this.align = align;
			PlayerPrefs.SetInt(this.GetPlayerPrefKey("Align"), align);
		}
	}

	protected override IEnumerator Start()
	{
		// Restores the saved visibility before the base Start. A stored 1 shows the window and
		// runs OnShow; any other value hides it.
		if (PlayerPrefs.HasKey(this.GetPlayerPrefKey("IsVisible")))
		{
			int visible = PlayerPrefs.GetInt(this.GetPlayerPrefKey("IsVisible"));
			this.Setvisible(visible == 1, null);
		}
		return base.Start();
	}

	protected override void OnShow()
	{
		base.OnShow();
		// A saved position overrides the Anchor given by the caller. With no saved position, the
		// current Anchor is stored so later shows reuse it.
		if (PlayerPrefs.HasKey(this.GetPlayerPrefKey("Position_X")) && PlayerPrefs.HasKey(this.GetPlayerPrefKey("Position_Y")))
		{
			base.Anchor = new Vector2(PlayerPrefs.GetFloat(this.GetPlayerPrefKey("Position_X")), PlayerPrefs.GetFloat(this.GetPlayerPrefKey("Position_Y")));
		}
		else
		{
			PlayerPrefs.SetFloat(this.GetPlayerPrefKey("Position_X"), base.Anchor.x);
			PlayerPrefs.SetFloat(this.GetPlayerPrefKey("Position_Y"), base.Anchor.y);
		}
		// Pin state and alignment are read back directly, without being written again.
		if (PlayerPrefs.HasKey(this.GetPlayerPrefKey("IsPinned")))
		{
			this.IsPinned = (PlayerPrefs.GetInt(this.GetPlayerPrefKey("IsPinned")) == 1);
		}
		if (PlayerPrefs.HasKey(this.GetPlayerPrefKey("Align")))
		{
			this.align = PlayerPrefs.GetInt(this.GetPlayerPrefKey("Align"));
		}
		PlayerPrefs.SetInt(this.GetPlayerPrefKey("IsVisible"), 1);
	}

	protected override void OnHide()
	{
		base.OnHide();
		PlayerPrefs.SetInt(this.GetPlayerPrefKey("IsVisible"), 0);
	}

	protected override void Render()
	{
		// Pinned windows are drawn directly at their anchor and cannot be dragged. The instance id
		// serves as the GUI.Window id, so each window gets a distinct one.
		if (this.IsPinned)
		{
			this.RenderWindow(base.GetInstanceID());
		}
		else
		{
			Rect rect = GUI.Window(base.GetInstanceID(), this.windowRect, new GUI.WindowFunction(this.RenderWindow), string.Empty);
			// GUI.Window returns the dragged rectangle. Any difference means the window moved, so
			// the new corner becomes the anchor and is saved.
			if (!rect.Equals(this.windowRect))
			{
				base.Anchor = new Vector2(rect.x, rect.y);
				this.windowRect = rect;
				PlayerPrefs.SetFloat(this.GetPlayerPrefKey("Position_X"), base.Anchor.x);
				PlayerPrefs.SetFloat(this.GetPlayerPrefKey("Position_Y"), base.Anchor.y);
			}
		}
	}

	protected string GetPlayerPrefKey(string suffix)
	{
		// For example, a GameObject named Console gives the key DebugUI_Console_IsPinned; windows
		// with the same name share saved state.
		return string.Format("DebugUI_{0}_{1}", base.name, suffix);
	}

	private void RenderWindow(int windowID)
	{
		// Fullscreen covers the whole screen from the origin and ignores the anchor and size.
		if (this.isFullScreen)
		{
			this.currentSize = new Vector2(Screen.width, Screen.height);
			this.currentAnchor = new Vector2(0f, 0f);
		}
		else
		{
			this.currentSize = this.size;
			this.currentAnchor = base.Anchor;
		}
		this.windowRect = new Rect(this.currentAnchor.x, this.currentAnchor.y, this.currentSize.x, this.currentSize.y);
		// Button clicks change only this local copy. The pin state is applied at the end so every
		// branch of this pass sees the same IsPinned.
		bool requestedPinned = this.IsPinned;
		// Inside GUI.Window, coordinates are relative to the window, so unpinned or fullscreen
		// windows lay out from (0,0). A pinned window is not inside GUI.Window and uses its screen
		// rectangle instead.
		Rect screenRect = (!this.IsPinned || this.isFullScreen) ? new Rect(0f, 0f, this.currentSize.x, this.currentSize.y) : this.windowRect;
		GUILayout.BeginArea(screenRect, DebugUIController.SharedSkin.GetStyle((!this.IsPinned) ? "DraggableWindowArea" : "DraggableWindowAreaPinned"));
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		// With HideMenuBarWhenPinned, a pinned window's bar loses its title-bar style and title
		// label, but the pin button still shows when AllowPin is set.
		if (this.IsPinned && this.HideMenuBarWhenPinned)
		{
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		}
		else
		{
			GUILayout.BeginHorizontal(DebugUIController.SharedSkin.GetStyle("WindowTitleBar"), new GUILayoutOption[0]);
		}
		if (this.align == 0)
		{
			if (!this.IsPinned || !this.HideMenuBarWhenPinned)
			{
				GUILayout.Label(this.Title, DebugUIController.SharedSkin.GetStyle("WindowTitle"), new GUILayoutOption[0]);
			}
			GUILayout.FlexibleSpace();
			if (this.AllowAlign && !this.IsPinned)
			{
				if (GUILayout.Button("<", DebugUIController.SharedSkin.GetStyle("WindowControlButton"), new GUILayoutOption[]
				{
					GUILayout.Width(24f)
				}))
				{
					this.SetAlign(1);
				}
			}
			if (this.AllowFullscreen)
			{
				string text = (!this.isFullScreen) ? "F" : "M";
				if (GUILayout.Button(text, DebugUIController.SharedSkin.GetStyle("WindowControlButton"), new GUILayoutOption[]
				{
					GUILayout.Width(24f)
				}))
				{
					this.isFullScreen = !this.isFullScreen;
				}
			}
			if (this.AllowPin && GUILayout.Button("P", DebugUIController.SharedSkin.GetStyle("WindowControlButton"), new GUILayoutOption[]
			{
				GUILayout.Width(24f)
			}))
			{
				requestedPinned = !this.IsPinned;
			}
			if (!this.IsPinned)
			{
				if (GUILayout.Button("X", DebugUIController.SharedSkin.GetStyle("WindowControlButton"), new GUILayoutOption[]
				{
					GUILayout.Width(24f)
				}))
				{
					// Closing also cancels any pin requested in the same pass.
					requestedPinned = false;
					base.Setvisible(false, null);
				}
			}
		}
		else if (this.align == 1)
		{
			if (this.AllowAlign && !this.IsPinned)
			{
				// In this layout the close button also depends on AllowAlign.
				if (GUILayout.Button("X", DebugUIController.SharedSkin.GetStyle("WindowControlButton"), new GUILayoutOption[]
				{
					GUILayout.Width(24f)
				}))
				{
					requestedPinned = false;
					base.Setvisible(false, null);
				}
			}
			if (this.AllowPin && GUILayout.Button("P", DebugUIController.SharedSkin.GetStyle("WindowControlButton"), new GUILayoutOption[]
			{
				GUILayout.Width(24f)
			}))
			{
				requestedPinned = !this.IsPinned;
			}
			if (!this.IsPinned)
			{
				if (GUILayout.Button(">", DebugUIController.SharedSkin.GetStyle("WindowControlButton"), new GUILayoutOption[]
				{
					GUILayout.Width(24f)
				}))
				{
					this.SetAlign(0);
				}
			}
			GUILayout.FlexibleSpace();
			if (!this.IsPinned || !this.HideMenuBarWhenPinned)
			{
				GUILayout.Label(this.Title, DebugUIController.SharedSkin.GetStyle("WindowTitle"), new GUILayoutOption[0]);
			}
		}
		GUILayout.EndHorizontal();
		this.RenderWindowBody();
		GUILayout.EndVertical();
		GUILayout.EndArea();
		// GUI.DragWindow only works inside a GUI.Window callback, so it is skipped on the pinned
		// path, which calls this method directly.
		if (!this.IsPinned)
		{
			GUI.DragWindow();
		}
		if (this.IsPinned != requestedPinned)
		{
			this.SetPinned(requestedPinned);
		}
	}

	protected abstract void RenderWindowBody();
}
