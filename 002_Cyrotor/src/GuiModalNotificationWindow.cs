/*
 * Modal window that carries one GuiNotification and exposes its transform and visibility states
 * through explicit INotificationWindow members that forward to the base window.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiModalNotificationWindow : GuiModalWindow, INotificationWindow
{
	public GuiNotification GuiNotification { get; set; }

	public bool FirstShow { get; set; }

	public bool IsBoundTo(GuiNotification tested)
	{
		// Compares with ==, so a window is bound only to the notification it holds.
		return this.GuiNotification == tested;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
	}

	AgeTransform INotificationWindow.AgeTransform
	{
		get
		{
			return base.AgeTransform;
		}
	}

	bool INotificationWindow.Visible
	{
		get
		{
			return base.Visible;
		}
	}

	bool INotificationWindow.Showing
	{
		get
		{
			return base.Showing;
		}
	}

	bool INotificationWindow.Hiding
	{
		get
		{
			return base.Hiding;
		}
	}
}
