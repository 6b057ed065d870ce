/*
 * Menu that never hides itself; hiding it only closes its submenus.
 */
using UnityEngine;

public class DebugUIWindow_PersistentMenu : DebugUIWindow_Menu
{
	public override void Setvisible(bool visible, DebugUIWindow parent = null)
	{
		if (visible)
		{
			base.Setvisible(true);
		}
		else
		{
			OnHide();
		}
	}
}
