/*
 * Runs the in-game debug UI. One scene instance publishes itself and its skins through static
 * members. Other code asks it to show or hide by setting the RequestShow and RequestHide flags,
 * and its Update applies those requests on the next frame. While visible it draws a full-screen
 * background and a full-screen back button, and it finds windows among its child components by
 * type. Hiding also deactivates the whole GameObject unless some window under the main menu is
 * pinned.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;
using Behaviour = Cyrotor.Unity.Framework.Behaviour;

public class DebugUIController : Cyrotor.Unity.Framework.Behaviour, IDebugUIWindowManager
{
	/// <summary>
	/// Set in Awake to this instance, so it is assigned even when Awake deactivates the GameObject.
	/// </summary>
	public static IDebugUIWindowManager WindowManager { get; private set; }

	public static bool IsVisible { get; private set; }

	public static GUISkin SharedSkin;

	public static GUISkin ContentSkin;

	/// <summary>
	/// Starts true, so the first Update calls SetVisible(false). IsVisible is already false, so
	/// nothing toggles, but the GameObject is deactivated unless a window under MainMenu is pinned.
	/// </summary>
	public static bool RequestHide = true;

	public static bool RequestShow;

	public DebugUIWindow MainMenu;

	public Texture Background;

	public GUIStyle BackButtonStyle;

	[SerializeField]
	private GUISkin sharedSkin;

	[SerializeField]
	private GUISkin contentSkin;

	public DebugUIController()
	{
	}

	/// <summary>
	/// Returns the first TWindow on this object or its children. Unity's GetComponentInChildren
	/// without arguments skips inactive GameObjects, so the result can be null.
	/// </summary>
	DebugUIWindow IDebugUIWindowManager.GetWindow<TWindow>()
	{
		return base.GetComponentInChildren<TWindow>();
	}

	/// <summary>
	/// Hides every TWindow instance under this object, not only the first.
	/// </summary>
	void IDebugUIWindowManager.HideWindow<TWindow>()
	{
		TWindow[] windows = base.GetComponentsInChildren<TWindow>();
		for (int i = 0; i < windows.Length; i++)
		{
			TWindow tWindow = windows[i];
			tWindow.Setvisible(false, null);
		}
	}

	/// <summary>
	/// Same as the two-argument overload with the anchor at the origin and the window unpinned.
	/// </summary>
	void IDebugUIWindowManager.ShowWindow<TDebugUIWindow>()
	{
		((IDebugUIWindowManager)this).ShowWindow<TDebugUIWindow>(Vector2.zero, false);
	}

	/// <summary>
	/// Every matching window gets the same anchor and is shown. The pinned flag only applies to
	/// draggable windows, and it is set after Setvisible(true) so that it overrides any pin state
	/// OnShow restores from PlayerPrefs.
	/// </summary>
	void IDebugUIWindowManager.ShowWindow<TWindow>(Vector2 position, bool pinned)
	{
		TWindow[] windows = base.GetComponentsInChildren<TWindow>();
		for (int i = 0; i < windows.Length; i++)
		{
			TWindow tWindow = windows[i];
			tWindow.Anchor = position;
			tWindow.Setvisible(true, null);
			DebugUIWindow_Draggable debugUIWindowDraggable = tWindow as DebugUIWindow_Draggable;
			if (debugUIWindowDraggable != null)
			{
				debugUIWindowDraggable.SetPinned(pinned);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// The static members below are still assigned when the object is deactivated here.
		if (!Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools)
		{
			base.gameObject.SetActive(false);
		}
		DebugUIController.WindowManager = this;
		DebugUIController.SharedSkin = this.sharedSkin;
		DebugUIController.ContentSkin = this.contentSkin;
	}

	protected override IEnumerator Start()
	{
		this.MainMenu.Anchor = new Vector2(5f, 5f);
		return base.Start();
	}

	private void Update()
	{
		// Hide is handled before show, so when both flags are set in the same frame the UI ends up
		// visible.
		if (DebugUIController.RequestHide)
		{
			DebugUIController.RequestHide = false;
			this.SetVisible(false);
		}
		if (DebugUIController.RequestShow)
		{
			DebugUIController.RequestShow = false;
			this.SetVisible(true);
		}
	}

	private void OnGUI()
	{
		if (DebugUIController.IsVisible)
		{
			if (this.Background != null)
			{
				GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), this.Background);
			}
			// A click on this full-screen button hides and then reshows the main menu, which runs
			// its OnHide and OnShow, and then clears keyboard focus.
			if (GUI.Button(new Rect(0f, 0f, Screen.width, Screen.height), string.Empty, this.BackButtonStyle))
			{
				this.MainMenu.Setvisible(false, null);
				this.MainMenu.Setvisible(true, null);
				GUI.FocusControl(null);
			}
		}
	}

	private void SetVisible(bool visible)
	{
		// Only a real change toggles the main menu and the global button window.
		if (DebugUIController.IsVisible != visible)
		{
			DebugUIController.IsVisible = visible;
			this.MainMenu.Setvisible(visible, null);
			if (visible)
			{
                Gui.GuiService.ShowWindow<DebugUIGlobalButtonWindow>(false);
			}
			else
			{
                Gui.GuiService.HideWindow<DebugUIGlobalButtonWindow>(false);
			}
		}
		// This check runs even when the state did not change, so a repeated hide request still
		// deactivates the object once no pinned window remains. Pinned windows keep it active
		// because they are its children and must keep drawing.
		if (!visible && !this.AtLeastOnePinnedWindowInHierarchy(this.MainMenu))
		{
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Depth-first search from the given window. GetComponentsInChildren(true) includes inactive
	/// objects and the window itself, which is skipped so the call does not recurse on itself
	/// forever.
	/// </summary>
	private bool AtLeastOnePinnedWindowInHierarchy(DebugUIWindow window)
	{
		DebugUIWindow_Draggable debugUIWindowDraggable = window as DebugUIWindow_Draggable;
		if (debugUIWindowDraggable != null && debugUIWindowDraggable.IsPinned)
		{
			return true;
		}
		DebugUIWindow[] childWindows = window.GetComponentsInChildren<DebugUIWindow>(true);
		for (int i = 0; i < childWindows.Length; i++)
		{
			DebugUIWindow debugUIWindow = childWindows[i];
			if (!(debugUIWindow == window))
			{
				if (this.AtLeastOnePinnedWindowInHierarchy(debugUIWindow))
				{
					return true;
				}
			}
		}
		return false;
	}
}
