/*
 * Keyboard and mouse toggle for the debug UI, active when the version accessibility value is 1 or
 * lower or modding tools are enabled. Shift+F1 flips between show and hide requests, and a right
 * click requests hide while the UI is visible.
 */
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;
using Behaviour = Cyrotor.Unity.Framework.Behaviour;
using Input = Cyrotor.Unity.Input.Input;

public class DebugUIToggle : Cyrotor.Unity.Framework.Behaviour
{
	public DebugUIController Controller;

	public DebugUIToggle()
	{
	}

	private void Update()
	{
		if ((int)Cyrotor.Unity.Framework.Application.Version.Accessibility <= 1 || Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools)
		{
			if (UnityEngine.Input.GetKeyDown(KeyCode.F1) && Input.IsShiftKeyDown())
			{
				if (DebugUIController.IsVisible)
				{
					DebugUIController.RequestShow = false;
					DebugUIController.RequestHide = true;
				}
				else
				{
					// The controller's GameObject may have been deactivated on hide. It is
					// reactivated first because its Update, which consumes RequestShow, does not
					// run while it is inactive.
					if (this.Controller != null)
					{
						this.Controller.gameObject.SetActive(true);
					}
					DebugUIController.RequestShow = true;
					DebugUIController.RequestHide = false;
				}
			}
			else if (UnityEngine.Input.GetMouseButtonDown(1) && DebugUIController.IsVisible)
			{
				DebugUIController.RequestShow = false;
				DebugUIController.RequestHide = true;
			}
		}
	}
}
