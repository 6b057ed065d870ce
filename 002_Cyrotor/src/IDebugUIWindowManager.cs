/*
 * Gets, shows and hides debug UI windows by window type; one show overload also takes a Vector2
 * position and a pinned flag that defaults to false.
 */
using UnityEngine;

public interface IDebugUIWindowManager
{
	DebugUIWindow GetWindow<TWindow>() where TWindow : DebugUIWindow;
	void HideWindow<TWindow>() where TWindow : DebugUIWindow;
	void ShowWindow<TWindow>() where TWindow : DebugUIWindow;
	void ShowWindow<TWindow>(Vector2 position, bool pinned = false) where TWindow : DebugUIWindow;
}
