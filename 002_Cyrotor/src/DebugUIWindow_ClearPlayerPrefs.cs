/*
 * Deletes every PlayerPrefs entry when shown, then hides itself and logs the deletion.
 */
using Cyrotor;
using UnityEngine;

public class DebugUIWindow_ClearPlayerPrefs : DebugUIWindow
{
	protected override void OnShow()
	{
		base.OnShow();
		PlayerPrefs.DeleteAll();
		base.Setvisible(false, null);
		Diagnostics.Log("[Cheats] PlayerPrefs.DeleteAll();");
	}

	protected override void Render()
	{
	}
}
