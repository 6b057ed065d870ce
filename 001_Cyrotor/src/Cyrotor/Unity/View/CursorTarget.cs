/*
 * Component on a collider's object that the cursor manager finds through a raycast hit. It holds
 * the Highlighted and Selected flags and turns each manager call into a C# event carrying a
 * one-element array of itself and, for mouse actions, the current pointer position. Subclasses
 * override the Validate methods to veto highlight or selection, CompareTo to order clicked
 * targets, and the tooltip hooks that run on enter and exit.
 */
using System;
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;

namespace Cyrotor.Unity.View
{
	// Inside this namespace 'Input' would name Cyrotor.Unity.Input; the pointer is the engine's.
	using Input = UnityEngine.Input;

	public class CursorTarget : Cyrotor.Unity.Framework.Behaviour, IComparable
	{
		public CursorTarget()
		{
			this.Highlighted = false;
			this.Selected = false;
		}

		public event EventHandler<CursorTargetMouseEventArgs> Click;

		public event EventHandler<CursorTargetMouseEventArgs> Down;

		public event EventHandler<CursorTargetMouseEventArgs> Drag;

		public event EventHandler<CursorTargetEventArgs> Enter;

		public event EventHandler<CursorTargetEventArgs> Exit;

		public event EventHandler<CursorTargetMouseEventArgs> Up;

		public event EventHandler<CursorTargetEventArgs> HighlightChanged;

		public event EventHandler<CursorTargetEventArgs> SelectionChanged;

		/// <summary>
		/// Set only through OnHighlightChanged; the manager reads it to skip targets that are
		/// already highlighted, so an override of that method has to keep it current.
		/// </summary>
		public bool Highlighted
		{
			get;
			protected set;
		}

		/// <summary>
		/// Set only through OnSelectionChanged; the manager reads it to skip targets that are
		/// already selected.
		/// </summary>
		public bool Selected
		{
			get;
			protected set;
		}

		public virtual StaticString TooltipClass
		{
			get
			{
				return StaticString.Empty;
			}
		}

		public virtual string TooltipContent
		{
			get
			{
				return string.Empty;
			}
		}

		public virtual object TooltipContext
		{
			get
			{
				return null;
			}
		}

		public virtual bool ValidateSelection()
		{
			return true;
		}

		public virtual bool ValidateHighlight()
		{
			return true;
		}

		/// <summary>
		/// Returning 0 makes all targets equal, so the order of a click's targets is defined only
		/// when a subclass overrides this.
		/// </summary>
		public virtual int CompareTo(object other)
		{
			return 0;
		}

		protected internal virtual void OnCursorClick(MouseButton mouseButton)
		{
			if (this.Click != null)
			{
				this.Click(this, new CursorTargetMouseEventArgs(new CursorTarget[]
				{
					this
				}, CursorAction.Click, mouseButton, UnityEngine.Input.mousePosition));
			}
		}

		protected internal virtual void OnCursorDown(MouseButton mouseButton)
		{
			if (this.Down != null)
			{
				this.Down(this, new CursorTargetMouseEventArgs(new CursorTarget[]
				{
					this
				}, CursorAction.Down, mouseButton, UnityEngine.Input.mousePosition));
			}
		}

		protected internal virtual void OnCursorDrag(MouseButton mouseButton)
		{
			if (this.Drag != null)
			{
				this.Drag(this, new CursorTargetMouseEventArgs(new CursorTarget[]
				{
					this
				}, CursorAction.Drag, mouseButton, UnityEngine.Input.mousePosition));
			}
		}

		protected internal virtual void OnCursorEnter()
		{
			if (this.Enter != null)
			{
				this.Enter(this, new CursorTargetEventArgs(new CursorTarget[]
				{
					this
				}, CursorAction.Enter));
			}
			// The tooltip is shown after the Enter listeners have run.
			this.OnShowTooltip();
		}

		protected internal virtual void OnCursorExit()
		{
			if (this.Exit != null)
			{
				this.Exit(this, new CursorTargetEventArgs(new CursorTarget[]
				{
					this
				}, CursorAction.Exit));
			}
			this.OnHideTooltip();
		}

		protected internal virtual void OnCursorUp(MouseButton mouseButton)
		{
			if (this.Up != null)
			{
				this.Up(this, new CursorTargetMouseEventArgs(new CursorTarget[]
				{
					this
				}, CursorAction.Up, mouseButton, UnityEngine.Input.mousePosition));
			}
		}

		protected internal virtual void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
		{
			// The flag changes before listeners run, so they see the new value;
			// previouslyHighlighted is not used here.
			this.Highlighted = highlighted;
			if (this.HighlightChanged != null)
			{
				this.HighlightChanged(this, new CursorTargetEventArgs(new CursorTarget[]
				{
					this
				}, CursorAction.HighlightChanged));
			}
		}

		protected internal virtual void OnSelectionChanged(bool previouslySelected, bool selected)
		{
			// The flag changes before listeners run, so they see the new value; previouslySelected
			// is not used here.
			this.Selected = selected;
			if (this.SelectionChanged != null)
			{
				this.SelectionChanged(this, new CursorTargetEventArgs(new CursorTarget[]
				{
					this
				}, CursorAction.SelectionChanged));
			}
		}

		protected virtual void OnHideTooltip()
		{
		}

		protected virtual void OnShowTooltip()
		{
		}
	}
}
