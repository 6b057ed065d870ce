namespace Cyrotor.Unity.View
{
	using System.Collections.Generic;

	using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;

	/// <summary>
	/// What the cursor service tells the current cursor: its activation and the pointer's doings
	/// over the cursor targets.
	/// </summary>
	public interface ICursor
	{
		void OnCursorActivate(bool activate, params object[] parameters);

		void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets);

		void OnCursorDown(MouseButton mouseButton, CursorTarget[] cursorTargets);

		void OnCursorDrag(MouseButton mouseButton, CursorTarget[] cursorTargets);

		void OnCursorEnter(CursorTarget[] cursorTargets);

		void OnCursorExit(CursorTarget[] cursorTargets);

		void OnCursorUp(MouseButton mouseButton, CursorTarget[] cursorTargets);

		void OnHighlightChanged(CursorTarget[] cursorTargets, List<CursorTarget> highlightedCursorTarget);

		void OnSelectionChanged(CursorTarget[] cursorTargets, List<CursorTarget> selectedCursorTarget);
	}
}
