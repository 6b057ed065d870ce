/*
 * Adds the manager's full highlight list to the targets whose highlight changed, storing the list
 * instance it is given, so readers see later changes to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cyrotor.Unity.View
{
	public class CursorTargetHighlightChangeEventArgs : CursorTargetEventArgs
	{
		public CursorTargetHighlightChangeEventArgs(CursorTarget[] cursorTargets, List<CursorTarget> highlightedCursorTargets) : base(cursorTargets, CursorAction.HighlightChanged)
		{
			this.HighlightedCursorTargets = highlightedCursorTargets;
		}

		public List<CursorTarget> HighlightedCursorTargets
		{
			get;
			protected set;
		}
	}
}
