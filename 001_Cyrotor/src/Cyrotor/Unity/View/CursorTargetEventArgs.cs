/*
 * Base payload for cursor target events: the targets involved and the action that occurred; its
 * properties can be set only by derived types.
 */
using System;
using UnityEngine;

namespace Cyrotor.Unity.View
{
	public class CursorTargetEventArgs : EventArgs
	{
		public CursorTargetEventArgs(CursorTarget[] cursorTargets, CursorAction cursorAction)
		{
			this.CursorTargets = cursorTargets;
			this.CursorAction = cursorAction;
		}

		public CursorTarget[] CursorTargets
		{
			get;
			protected set;
		}

		public CursorAction CursorAction
		{
			get;
			protected set;
		}
	}
}
