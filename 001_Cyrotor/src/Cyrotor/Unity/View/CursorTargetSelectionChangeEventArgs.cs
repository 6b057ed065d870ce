/*
 * Adds the manager's full selection list to the targets whose selection changed, storing the list
 * instance it is given, so readers see later changes to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cyrotor.Unity.View
{
	public class CursorTargetSelectionChangeEventArgs : CursorTargetEventArgs
	{
		public CursorTargetSelectionChangeEventArgs(CursorTarget[] cursorTargets, List<CursorTarget> selectedCursorTargets) : base(cursorTargets, CursorAction.SelectionChanged)
		{
			this.SelectedCursorTargets = selectedCursorTargets;
		}

		public List<CursorTarget> SelectedCursorTargets
		{
			get;
			protected set;
		}
	}
}
