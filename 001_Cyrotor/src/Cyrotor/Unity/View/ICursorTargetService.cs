namespace Cyrotor.Unity.View
{
	using System.Collections.Generic;

	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Keeps the cursor targets that the pointer highlights and selects.
	/// </summary>
	public interface ICursorTargetService : IService
	{
		List<CursorTarget> HighlightedCursorTargets { get; }

		List<CursorTarget> SelectedCursorTargets { get; }

		void Highlight(CursorTarget cursorTarget);

		void Select(CursorTarget cursorTarget);

		void UnselectSilent(CursorTarget cursorTarget);
	}
}
