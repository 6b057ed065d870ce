/*
 * Menu window that draws a fixed-width column of buttons, one per DebugUIWindow component on its
 * direct children, and opens the clicked entry beside itself. Nested menus form a chain through
 * the parent passed to Setvisible. Opening a non-menu window closes the chain of submenus below
 * the root.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugUIWindow_Menu : DebugUIWindow
{
	private DebugUIWindow currentWindow;

	private readonly List<DebugUIWindow> menuItems = new List<DebugUIWindow>();

	protected override System.Collections.IEnumerator Start()
	{
		RetrieveMenuItems();

		return base.Start();
	}

	protected override void OnHide()
	{
		base.OnHide();

		foreach (DebugUIWindow debugUIWindow in menuItems)
		{
			// Only submenus are hidden along with this menu; other windows it opened stay visible.
			if (debugUIWindow is DebugUIWindow_Menu)
			{
				debugUIWindow.Setvisible(false);
			}
		}
	}

	protected override void Render()
	{
		const int width = 125;
		const int height = 1000;

		GUILayout.BeginArea(new Rect(Anchor.x, Anchor.y, width, height), DebugUIController.SharedSkin.GetStyle("MenuArea"));
		GUILayout.BeginVertical();

		GUILayout.Label(Title, DebugUIController.SharedSkin.GetStyle("MenuTitle"));

		foreach (DebugUIWindow debugUIWindow in menuItems)
		{
			// A window whose context cannot be built gets a disabled button. Hidden draggable
			// windows are skipped entirely.
			GUI.enabled = debugUIWindow.BuildContext();

			DebugUIWindow_Draggable draggableItem = debugUIWindow as DebugUIWindow_Draggable;
			if (draggableItem != null && (draggableItem.Hidden == true))
			{
				continue;
			}

			// The style name is built from parts. For example, a visible submenu uses
			// MenuItemFolderVisible and a closed window uses MenuItemButton.
			string style = "MenuItem";
			style += debugUIWindow is DebugUIWindow_Menu ? "Folder" : "Button";
			style += debugUIWindow.IsVisible ? "Visible" : string.Empty;

			if (GUILayout.Button(debugUIWindow.Title, DebugUIController.SharedSkin.GetStyle(style)))
			{
				OnMenuItemClick(debugUIWindow);
			}

			GUI.enabled = true;
		}

		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	private void RetrieveMenuItems()
	{
		for (int i = 0; i < this.transform.childCount; i++)
		{
			this.menuItems.AddRange(this.transform.GetChild(i).GetComponents<DebugUIWindow>());
		}
	}

	private void OnMenuItemClick(DebugUIWindow menuItem)
	{
		if (this.currentWindow is DebugUIWindow_Menu)
		{
			this.currentWindow.Setvisible(false);
		}

		this.currentWindow = menuItem;

		if (this.currentWindow != null)
		{
			// Placed 130 pixels to the right, just past this menu's 125-pixel-wide area.
			this.currentWindow.Anchor = this.Anchor + new Vector2(130, 0);
			this.currentWindow.Setvisible(true, this); // sets the parent of that window to this one
		}

		if (!(this.currentWindow is DebugUIWindow_Menu))
		{
			HideRecursively();
		}
	}

	private void HideRecursively()
	{
		if (Parent == null)
		{
			return;
		}

		DebugUIWindow trueParent = this;
		// Walks up to the ancestor just below the root. For root, A, B with this being B, it stops
		// at A and hides A, leaving the root menu open.
		while (trueParent.Parent != null && trueParent.Parent.Parent != null)
		{
			trueParent = trueParent.Parent;
		}

		trueParent.Setvisible(false);
	}
}
