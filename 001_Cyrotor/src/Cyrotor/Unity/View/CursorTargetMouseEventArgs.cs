/*
 * Adds the button and a pointer position; every caller shown passes Input.mousePosition, in screen
 * pixels, read at the moment the event is raised.
 */
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;

namespace Cyrotor.Unity.View
{
	public class CursorTargetMouseEventArgs : CursorTargetEventArgs
	{
		public CursorTargetMouseEventArgs(CursorTarget[] cursorTargets, CursorAction cursorAction, MouseButton mouseButton, Vector3 mousePosition) : base(cursorTargets, cursorAction)
		{
			this.MouseButton = mouseButton;
			this.MousePosition = mousePosition;
		}

		public MouseButton MouseButton
		{
			get;
			protected set;
		}

		public Vector3 MousePosition
		{
			get;
			protected set;
		}
	}
}
