namespace Cyrotor.Unity.View
{
	using System;

	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Holds the current cursor, which decides what the pointer may highlight and select.
	/// </summary>
	public interface ICursorService : IService
	{
		event EventHandler<CursorChangeEventArgs> CursorChanged;

		Cursor CurrentCursor { get; }

		bool IsActive { get; set; }

		void ChangeCursor(Type cursorType, params object[] parameters);

		void ChangeCursor(StaticString cursorClass, params object[] parameters);

		void Highlight(CursorTarget cursorTarget);

		void ResetCursorToNull();

		void Select(CursorTarget cursorTarget);

		void SelectMultiple(CursorTarget[] cursorTargets);
	}
}
