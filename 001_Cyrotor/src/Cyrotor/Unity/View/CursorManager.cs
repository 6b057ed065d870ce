/*
 * Turns the pointer position and mouse buttons into hover, highlight, selection, press, drag and
 * click notifications for CursorTarget components, and manages which Cursor object interprets
 * them. Each frame, Update raycasts from the camera through the pointer and compares the hits with
 * the hovered list to find entered and exited targets. It keeps at most one automatic highlight,
 * dispatches button presses, and only at the end raises the batched exit, enter, highlight and
 * selection notifications. Notifications go first to the targets, then to the current cursor, then
 * to the manager's C# events. Cursors are created once per type and cached, and Backup pushes the
 * current one onto a stack that ChangeCursorBack pops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;

namespace Cyrotor.Unity.View
{
	// Inside this namespace 'Input' would name Cyrotor.Unity.Input; the pointer is the engine's.
	using Input = UnityEngine.Input;

	public class CursorManager : Manager, ICursorService, ICursorTargetService, IService
	{
		/// <summary>
		/// Pointer travel in screen pixels, measured from the press position, that a held button
		/// must exceed before the press counts as a drag; CursorDrag traces a case.
		/// </summary>
		protected const float DragDelta = 30f;

		private ICameraService cameraService;

		/// <summary>
		/// Press state per mouse button, indexed by (int)MouseButton: whether the press has become
		/// a drag, where it started and which targets were under the pointer then.
		/// </summary>
		private CursorInfo[] cursorInfos;

		public CursorManager()
		{
			HoveredCursorTargets = new List<CursorTarget>();
			HighlightedCursorTargets = new List<CursorTarget>();
			SelectedCursorTargets = new List<CursorTarget>();
			// One slot per MouseButton name; indexing by (int)mouseButton elsewhere relies on the
			// enum values running from 0 to the count minus 1.
			int length = Enum.GetNames(typeof(MouseButton)).Length;
			cursorInfos = new CursorInfo[length];
			for (int i = 0; i < length; i++)
			{
				cursorInfos[i] = new CursorInfo((MouseButton)i);
			}
			IsActive = true;
		}

		/// <summary>
		/// Raised by OnCursorChange with the new cursor and the one it replaced; either may be
		/// null.
		/// </summary>
		public event EventHandler<CursorChangeEventArgs> CursorChanged;

		/// <summary>
		/// The mouse, enter and exit events are raised only after the targets and the current
		/// cursor have handled the same action.
		/// </summary>
		public event EventHandler<CursorTargetMouseEventArgs> CursorTargetClick;

		public event EventHandler<CursorTargetMouseEventArgs> CursorTargetDown;

		public event EventHandler<CursorTargetMouseEventArgs> CursorTargetDrag;

		public event EventHandler<CursorTargetEventArgs> CursorTargetEnter;

		public event EventHandler<CursorTargetEventArgs> CursorTargetExit;

		public event EventHandler<CursorTargetHighlightChangeEventArgs> CursorTargetHighlightChanged;

		public event EventHandler<CursorTargetSelectionChangeEventArgs> CursorTargetSelectionChanged;

		public event EventHandler<CursorTargetMouseEventArgs> CursorTargetUp;

		public bool IsActive
		{
			get;
			set;
		}

		/// <summary>
		/// Null after ResetCursorToNull, after ChangeCursor with a null type, or when the cursor
		/// could not be created; Update then does nothing.
		/// </summary>
		public Cursor CurrentCursor
		{
			get;
			protected set;
		}

		/// <summary>
		/// Update keeps at most one hovered target here at a time, while Highlight sets it
		/// directly; each target's Highlighted flag follows through OnHighlightChanged.
		/// </summary>
		public List<CursorTarget> HighlightedCursorTargets
		{
			get;
			protected set;
		}

		/// <summary>
		/// Targets hit by the latest raycast in first-seen order, updated in place each frame
		/// rather than replaced.
		/// </summary>
		public List<CursorTarget> HoveredCursorTargets
		{
			get;
			protected set;
		}

		/// <summary>
		/// Changed by the Select and Unselect methods and by clicks in OnCursorClick and
		/// OnCursorUp; every change also sets the target's Selected flag.
		/// </summary>
		public List<CursorTarget> SelectedCursorTargets
		{
			get;
			protected set;
		}

		/// <summary>
		/// Saves the current cursor's type and parameters so ChangeCursorBack can bring it back;
		/// nothing is pushed without a cursor. ChangeCursor never pushes by itself, so callers back
		/// up before switching.
		/// </summary>
		public void Backup()
		{
			if (CurrentCursor != null)
			{
				CursorManager.Operation item = new CursorManager.Operation
				{
					CursorType = CurrentCursor.GetType(),
					Parameters = CurrentCursor.Parameters
				};
				stack.Push(item);
			}
		}

		/// <summary>
		/// Registers this object as both cursor services only after the base bindings and the
		/// camera service are available, so consumers cannot obtain it before Update has a camera
		/// to raycast from.
		/// </summary>
		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			base.SetLastError(0, "Waiting for service dependencies...");
			yield return base.BindService<ICameraService>(delegate (ICameraService service)
			{
				this.cameraService = service;
			});
			Services.AddService<ICursorService>(this);
			Services.AddService<ICursorTargetService>(this);
			yield break;
		}

		/// <summary>
		/// Deactivates the current cursor and drops every backup, so a later ChangeCursorBack
		/// returns false; unlike ChangeCursor it raises no CursorChanged.
		/// </summary>
		public void ResetCursorToNull()
		{
			if (CurrentCursor != null)
			{
				(CurrentCursor as ICursor).OnCursorActivate(false, new object[0]);
				CurrentCursor = null;
			}
			stack.Clear();
		}

		/// <summary>
		/// Deactivates the old cursor before activating the new one, then reports both through
		/// OnCursorChange. Instances come from the per-type cache, so returning to a type reuses
		/// its earlier instance and state. When creation fails, CurrentCursor becomes null and the
		/// change is still reported.
		/// </summary>
		public virtual void ChangeCursor(Type cursorType, params object[] parameters)
		{
			Cursor currentCursor = CurrentCursor;
			if (currentCursor != null)
			{
				(currentCursor as ICursor).OnCursorActivate(false, new object[0]);
			}
			if (cursorType != null)
			{
				CurrentCursor = this.RetrieveOrCreateCursor(cursorType);
				if (CurrentCursor != null)
				{
					// A static cursor discards the stack entries down to and including the most
					// recent backup of its own type, so going back cannot land on a state pushed
					// after it.
					if (CurrentCursor.IsStatic)
					{
						this.ChangeCursorBackUntilStaticCursor();
					}
					(CurrentCursor as ICursor).OnCursorActivate(true, parameters);
				}
			}
			else
			{
				Diagnostics.LogWarning("Change cursor to null because cursor type is null.");
				CurrentCursor = null;
			}
			this.OnCursorChange(new CursorChangeEventArgs(CurrentCursor, currentCursor));
		}

		/// <summary>
		/// On an unknown type name the error is logged and the current cursor stays as it is,
		/// unlike passing a null Type, which clears it.
		/// </summary>
		public void ChangeCursor(StaticString cursorClass, params object[] parameters)
		{
			Type type = null;
			try
			{
				// throwOnError set to true sends a missing type into the catch below instead of
				// returning null.
				type = Type.GetType((string)cursorClass, true);
			}
			catch (Exception ex)
			{
				Diagnostics.LogError("Exception raised while retrieveing the cursor type '{0}': {1}", new object[]
				{
					cursorClass,
					ex.Message
				});
				return;
			}
			this.ChangeCursor(type, parameters);
		}

		/// <summary>
		/// Pops the latest backup and reapplies it with its saved parameters. The popped entry is
		/// not pushed again, so repeated calls walk down the stack and then return false without
		/// changing anything.
		/// </summary>
		public bool ChangeCursorBack()
		{
			if (stack.Count > 0)
			{
				CursorManager.Operation operation = stack.Pop();
				this.ChangeCursor(operation.CursorType, operation.Parameters);
				return true;
			}
			return false;
		}

		/// <summary>
		/// With an empty stack it switches to the given fallback cursor and still returns false, so
		/// the result tells whether a backup was used.
		/// </summary>
		public bool ChangeCursorBack(Type cursorType, params object[] parameters)
		{
			if (stack.Count > 0)
			{
				CursorManager.Operation operation = stack.Pop();
				this.ChangeCursor(operation.CursorType, operation.Parameters);
				return true;
			}
			this.ChangeCursor(cursorType, parameters);
			return false;
		}

		/// <summary>
		/// False when there is no cursor; otherwise the cursor decides whether it consumed the
		/// cancel.
		/// </summary>
		public bool HandleCancelRequest()
		{
			return this.CurrentCursor != null && this.CurrentCursor.HandleCancelRequest();
		}

		/// <summary>
		/// Makes cursorTarget the only highlighted target, or clears every highlight when it is
		/// null. Targets that lose the highlight are collected and reported in one
		/// OnHighlightChanged call. The new target is not in that array, so going from no highlight
		/// to one target raises no notification.
		/// </summary>
		public void Highlight(CursorTarget cursorTarget)
		{
			this.highlightedChangedTargets.Clear();
			foreach (CursorTarget highlightedTarget in this.HighlightedCursorTargets)
			{
				if (!(highlightedTarget == cursorTarget))
				{
					highlightedTarget.OnHighlightChanged(highlightedTarget.Highlighted, false);
					this.highlightedChangedTargets.Add(highlightedTarget);
				}
			}
			this.HighlightedCursorTargets.Clear();
			if (cursorTarget != null)
			{
				this.HighlightedCursorTargets.Add(cursorTarget);
				cursorTarget.OnHighlightChanged(cursorTarget.Highlighted, true);
			}
			if (this.highlightedChangedTargets.Count != 0)
			{
				this.OnHighlightChanged(this.highlightedChangedTargets.ToArray());
			}
		}

		/// <summary>
		/// Replaces the whole selection with cursorTarget and is ignored while the current cursor
		/// disallows selection. The target passed in is listed first, so the changed array is never
		/// empty and OnSelectionChanged runs on every call past the guard. The cursor is also asked
		/// to adapt to the target.
		/// </summary>
		public void Select(CursorTarget cursorTarget)
		{
			if (this.CurrentCursor != null && !this.CurrentCursor.AllowSelection)
			{
				return;
			}
			this.selectedChangedTargets.Clear();
			this.selectedChangedTargets.Add(cursorTarget);
			foreach (CursorTarget selectedTarget in this.SelectedCursorTargets)
			{
				if (!(selectedTarget == cursorTarget))
				{
					selectedTarget.OnSelectionChanged(selectedTarget.Selected, false);
					this.selectedChangedTargets.Add(selectedTarget);
				}
			}
			this.SelectedCursorTargets.Clear();
			if (cursorTarget != null)
			{
				this.SelectedCursorTargets.Add(cursorTarget);
				cursorTarget.OnSelectionChanged(cursorTarget.Selected, true);
			}
			if (this.CurrentCursor != null)
			{
				this.CurrentCursor.ChangeCursorForTarget(cursorTarget);
			}
			if (this.selectedChangedTargets.Count != 0)
			{
				this.OnSelectionChanged(this.selectedChangedTargets.ToArray());
			}
		}

		/// <summary>
		/// Example: with [A, B] selected and [B, C] passed, the changed array is [B, C, A]. A is
		/// deselected, the selection becomes [B, C], B and C get OnSelectionChanged(true), and the
		/// cursor adapts to B, the first entry. A null or empty array clears the selection.
		/// </summary>
		public void SelectMultiple(CursorTarget[] cursorTargets)
		{
			if (this.CurrentCursor != null && !this.CurrentCursor.AllowSelection)
			{
				return;
			}
			this.selectedChangedTargets.Clear();
			// AddRange throws on a null array, so a null array is skipped here.
			if (cursorTargets != null)
			{
				this.selectedChangedTargets.AddRange(cursorTargets);
			}
			foreach (CursorTarget cursorTarget in this.SelectedCursorTargets)
			{
				bool stillSelected = false;
				if (cursorTargets != null)
				{
					for (int i = 0; i < cursorTargets.Length; i++)
					{
						if (cursorTarget == cursorTargets[i])
						{
							stillSelected = true;
							break;
						}
					}
				}
				if (stillSelected)
				{
					continue;
				}
				cursorTarget.OnSelectionChanged(cursorTarget.Selected, false);
				this.selectedChangedTargets.Add(cursorTarget);
			}
			this.SelectedCursorTargets.Clear();
			if (cursorTargets != null)
			{
				this.SelectedCursorTargets.AddRange(cursorTargets);
				for (int j = 0; j < cursorTargets.Length; j++)
				{
					cursorTargets[j].OnSelectionChanged(cursorTargets[j].Selected, true);
				}
			}
			if (this.CurrentCursor != null)
			{
				this.CurrentCursor.ChangeCursorForTarget((cursorTargets != null && cursorTargets.Length > 0) ? cursorTargets[0] : null);
			}
			if (this.selectedChangedTargets.Count != 0)
			{
				this.OnSelectionChanged(this.selectedChangedTargets.ToArray());
			}
		}

		/// <summary>
		/// Adds to the existing selection without clearing it and without OnSelectionChanged or
		/// ChangeCursorForTarget, so only the target's own SelectionChanged event fires.
		/// </summary>
		public void SelectSilent(CursorTarget cursorTarget)
		{
			if (this.CurrentCursor != null && !this.CurrentCursor.AllowSelection)
			{
				return;
			}
			if (cursorTarget != null)
			{
				this.SelectedCursorTargets.Add(cursorTarget);
				cursorTarget.OnSelectionChanged(cursorTarget.Selected, true);
			}
		}

		/// <summary>
		/// Removes the target if present and reports it; when it was not selected, nothing is
		/// raised.
		/// </summary>
		public void Unselect(CursorTarget cursorTarget)
		{
			this.selectedChangedTargets.Clear();
			if (this.SelectedCursorTargets.Remove(cursorTarget))
			{
				cursorTarget.OnSelectionChanged(cursorTarget.Selected, false);
				this.selectedChangedTargets.Add(cursorTarget);
			}
			if (this.selectedChangedTargets.Count != 0)
			{
				this.OnSelectionChanged(this.selectedChangedTargets.ToArray());
			}
		}

		/// <summary>
		/// Like Unselect but without OnSelectionChanged; only the target itself is told.
		/// </summary>
		public void UnselectSilent(CursorTarget cursorTarget)
		{
			if (this.SelectedCursorTargets.Remove(cursorTarget))
			{
				cursorTarget.OnSelectionChanged(cursorTarget.Selected, false);
			}
		}

		/// <summary>
		/// Only measures until the pointer has moved more than DragDelta from the press position.
		/// Once HasDrag is set, every later call reports a drag to the targets that were under the
		/// pointer at press time. Example: press at (100, 100) with the pointer now at (120, 125)
		/// gives about 32.0 pixels, over 30, so HasDrag is set and drags are reported from the next
		/// held frame on.
		/// </summary>
		protected virtual void CursorDrag(MouseButton mouseButton)
		{
			if (!this.cursorInfos[(int)mouseButton].HasDrag)
			{
				// While the pointer is covered the threshold is not checked, so no drag can begin
				// there; a drag already begun keeps reporting.
				if (AgeManager.IsMouseCovered)
				{
					return;
				}
				float dragDistance = Vector3.Distance(UnityEngine.Input.mousePosition, this.cursorInfos[(int)mouseButton].MousePositionOnDown);
				if (dragDistance > DragDelta)
				{
					this.cursorInfos[(int)mouseButton].HasDrag = true;
				}
			}
			else
			{
				this.OnCursorDrag(mouseButton, this.cursorInfos[(int)mouseButton].HighlightedTargetsOnDown.ToArray());
			}
		}

		protected virtual void OnCursorChange(CursorChangeEventArgs e)
		{
			if (this.CursorChanged != null)
			{
				this.CursorChanged(this, e);
			}
		}

		/// <summary>
		/// In this class it is reached only through OnCursorUp from Update, which returns early
		/// without a cursor. Each target gets its click first. With the selection button, an
		/// unselected target joins the selection when the manager, the cursor, the cursor's check
		/// against the current selection and the target itself all accept it. The selection grows
		/// inside the loop, so later targets are checked against earlier additions. Additions go
		/// into selectedChangedTargets, which Update reports at the end of the frame.
		/// </summary>
		protected virtual void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
			if (this.CurrentCursor.AllowSelection)
			{
				for (int i = 0; i < cursorTargets.Length; i++)
				{
					CursorTarget cursorTarget = cursorTargets[i];
					cursorTarget.OnCursorClick(mouseButton);
					if (mouseButton == this.CurrentCursor.SelectionButton)
					{
						if (!cursorTarget.Selected)
						{
							if (this.ValidateSelection(cursorTarget) && this.CurrentCursor.ValidateSelection(cursorTarget))
							{
								if (this.CurrentCursor.ValidateSimultaneousSelection(cursorTarget, this.SelectedCursorTargets))
								{
									if (cursorTarget.ValidateSelection())
									{
										this.selectedChangedTargets.Add(cursorTarget);
										this.SelectedCursorTargets.Add(cursorTarget);
										cursorTarget.OnSelectionChanged(cursorTarget.Selected, true);
									}
								}
							}
						}
					}
				}
			}
			(this.CurrentCursor as ICursor).OnCursorClick(mouseButton, cursorTargets);
			if (this.CursorTargetClick != null)
			{
				this.CursorTargetClick(this, new CursorTargetMouseEventArgs(cursorTargets, CursorAction.Click, mouseButton, UnityEngine.Input.mousePosition));
			}
		}

		/// <summary>
		/// Skipped entirely while the pointer is covered, so no press position or targets are
		/// recorded for this button. Otherwise the targets, the cursor and the listeners are told
		/// in that order.
		/// </summary>
		protected virtual void OnCursorDown(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
			if (AgeManager.IsMouseCovered)
			{
				return;
			}
			for (int i = 0; i < cursorTargets.Length; i++)
			{
				cursorTargets[i].OnCursorDown(mouseButton);
			}
			(this.CurrentCursor as ICursor).OnCursorDown(mouseButton, cursorTargets);
			// The list is reused across presses, so it is cleared before storing this press's
			// targets and position for CursorDrag and OnCursorUp.
			this.cursorInfos[(int)mouseButton].HighlightedTargetsOnDown.Clear();
			this.cursorInfos[(int)mouseButton].HighlightedTargetsOnDown.AddRange(cursorTargets);
			this.cursorInfos[(int)mouseButton].MousePositionOnDown = UnityEngine.Input.mousePosition;
			if (this.CursorTargetDown != null)
			{
				this.CursorTargetDown(this, new CursorTargetMouseEventArgs(cursorTargets, CursorAction.Down, mouseButton, UnityEngine.Input.mousePosition));
			}
		}

		/// <summary>
		/// Called on each held frame past the threshold, with the press-time targets rather than
		/// those now under the pointer.
		/// </summary>
		protected virtual void OnCursorDrag(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
			for (int i = 0; i < cursorTargets.Length; i++)
			{
				cursorTargets[i].OnCursorDrag(mouseButton);
			}
			(this.CurrentCursor as ICursor).OnCursorDrag(mouseButton, cursorTargets);
			if (this.CursorTargetDrag != null)
			{
				this.CursorTargetDrag(this, new CursorTargetMouseEventArgs(cursorTargets, CursorAction.Drag, mouseButton, UnityEngine.Input.mousePosition));
			}
		}

		/// <summary>
		/// Called by Update with the targets newly hit this frame; each target also shows its
		/// tooltip.
		/// </summary>
		protected virtual void OnCursorEnter(CursorTarget[] cursorTargets)
		{
			for (int i = 0; i < cursorTargets.Length; i++)
			{
				cursorTargets[i].OnCursorEnter();
			}
			(this.CurrentCursor as ICursor).OnCursorEnter(cursorTargets);
			if (this.CursorTargetEnter != null)
			{
				this.CursorTargetEnter(this, new CursorTargetEventArgs(cursorTargets, CursorAction.Enter));
			}
		}

		/// <summary>
		/// Called by Update with the targets no longer hit; each target also hides its tooltip.
		/// </summary>
		protected virtual void OnCursorExit(CursorTarget[] cursorTargets)
		{
			for (int i = 0; i < cursorTargets.Length; i++)
			{
				cursorTargets[i].OnCursorExit();
			}
			(this.CurrentCursor as ICursor).OnCursorExit(cursorTargets);
			if (this.CursorTargetExit != null)
			{
				this.CursorTargetExit(this, new CursorTargetEventArgs(cursorTargets, CursorAction.Exit));
			}
		}

		/// <summary>
		/// Ends a press. A release that is not a drag is ignored while the pointer is covered.
		/// Otherwise every target under the pointer and the cursor are told, and a release without
		/// a drag also produces a click. Drag state is reset afterwards, and CursorTargetUp carries
		/// the targets now under the pointer.
		/// </summary>
		protected virtual void OnCursorUp(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
			if (!this.cursorInfos[(int)mouseButton].HasDrag && AgeManager.IsMouseCovered)
			{
				return;
			}
			for (int i = 0; i < cursorTargets.Length; i++)
			{
				cursorTargets[i].OnCursorUp(mouseButton);
			}
			(this.CurrentCursor as ICursor).OnCursorUp(mouseButton, cursorTargets);
			if (!this.cursorInfos[(int)mouseButton].HasDrag)
			{
				if (mouseButton == this.CurrentCursor.SelectionButton)
				{
					if (this.CurrentCursor.AllowSelection)
					{
						// On a non-drag release of the selection button, clicking empty space, or
						// over at least one target that could newly be selected, deselects every
						// selected target not under the pointer.
						if (cursorTargets.Length == 0 || Array.Exists<CursorTarget>(cursorTargets, (CursorTarget cursorTarget) => !cursorTarget.Selected && this.ValidateSelection(cursorTarget) && this.CurrentCursor.ValidateSelection(cursorTarget) && cursorTarget.ValidateSelection()))
						{
							// Walks backward because entries are removed from the list being
							// indexed.
							for (int j = this.SelectedCursorTargets.Count - 1; j >= 0; j--)
							{
								CursorTarget cursorTarget = this.SelectedCursorTargets[j];
								bool isUnderPointer = Array.Exists<CursorTarget>(cursorTargets, (CursorTarget item) => item == cursorTarget);
								if (!isUnderPointer)
								{
									this.selectedChangedTargets.Add(cursorTarget);
									this.SelectedCursorTargets.Remove(cursorTarget);
									cursorTarget.OnSelectionChanged(cursorTarget.Selected, false);
								}
							}
						}
					}
				}
				// The click goes only to targets under the pointer at both press and release,
				// ordered by CompareTo. For example, pressing over A and B and releasing over B
				// alone clicks [B].
				List<CursorTarget> highlightedTargetsOnDown = this.cursorInfos[(int)mouseButton].HighlightedTargetsOnDown;
				for (int k = highlightedTargetsOnDown.Count - 1; k >= 0; k--)
				{
					CursorTarget cursorTarget = highlightedTargetsOnDown[k];
					bool isStillUnderPointer = Array.Exists<CursorTarget>(cursorTargets, (CursorTarget item) => item == cursorTarget);
					if (!isStillUnderPointer)
					{
						highlightedTargetsOnDown.Remove(cursorTarget);
					}
				}
				highlightedTargetsOnDown.Sort((CursorTarget a, CursorTarget b) => a.CompareTo(b));
				this.OnCursorClick(mouseButton, highlightedTargetsOnDown.ToArray());
			}
			// Resets for the next press even after a drag, which produces no click.
			this.cursorInfos[(int)mouseButton].HasDrag = false;
			this.cursorInfos[(int)mouseButton].HighlightedTargetsOnDown.Clear();
			if (this.CursorTargetUp != null)
			{
				this.CursorTargetUp(this, new CursorTargetMouseEventArgs(cursorTargets, CursorAction.Up, mouseButton, UnityEngine.Input.mousePosition));
			}
		}

		/// <summary>
		/// Receives only the targets whose highlight changed; the cursor and listeners also get the
		/// full current highlight list.
		/// </summary>
		protected virtual void OnHighlightChanged(CursorTarget[] cursorTargets)
		{
			if (this.CurrentCursor != null)
			{
				(this.CurrentCursor as ICursor).OnHighlightChanged(cursorTargets, this.HighlightedCursorTargets);
			}
			if (this.CursorTargetHighlightChanged != null)
			{
				this.CursorTargetHighlightChanged(this, new CursorTargetHighlightChangeEventArgs(cursorTargets, this.HighlightedCursorTargets));
			}
		}

		/// <summary>
		/// Receives only the targets whose selection changed; the cursor and listeners also get the
		/// full current selection.
		/// </summary>
		protected virtual void OnSelectionChanged(CursorTarget[] cursorTargets)
		{
			if (this.CurrentCursor != null)
			{
				(this.CurrentCursor as ICursor).OnSelectionChanged(cursorTargets, this.SelectedCursorTargets);
			}
			if (this.CursorTargetSelectionChanged != null)
			{
				this.CursorTargetSelectionChanged(this, new CursorTargetSelectionChangeEventArgs(cursorTargets, this.SelectedCursorTargets));
			}
		}

		protected virtual void Update()
		{
			if (!this.IsActive)
			{
				return;
			}
			if (!Cyrotor.Unity.Framework.Application.HasFocus)
			{
				return;
			}
			if (this.CurrentCursor == null || !this.CurrentCursor.IsActive)
			{
				return;
			}
			// While the pointer is over covering UI nothing is hit-tested or dispatched, so hover,
			// highlight and button state stay as they are; the cursor's LateUpdate still runs.
			if (!AgeManager.IsMouseCovered)
			{
				this.highlightedChangedTargets.Clear();
				this.selectedChangedTargets.Clear();
				this.exitedTargets.Clear();
				this.enteredTargets.Clear();
				this.FillHits(this.cameraService.Camera, UnityEngine.Input.mousePosition, this.lastRaycastHit);
				// Hovered targets missing from this frame's hits are exited.
				for (int i = 0; i < this.HoveredCursorTargets.Count; i++)
				{
					CursorTarget cursorTarget = this.HoveredCursorTargets[i];
					bool stillHit = false;
					for (int j = 0; j < this.lastRaycastHit.Count; j++)
					{
						if (this.lastRaycastHit[j].CursorTarget == cursorTarget)
						{
							stillHit = true;
							break;
						}
					}
					if (!stillHit)
					{
						this.exitedTargets.Add(cursorTarget);
						this.HoveredCursorTargets.Remove(cursorTarget);
					}
				}
				// Hits on colliders without a CursorTarget are null and skipped; new targets are
				// appended to the hovered list and noted as entered.
				for (int k = 0; k < this.lastRaycastHit.Count; k++)
				{
					CursorManager.CursorTargetRaycastHit cursorTargetRaycastHit = this.lastRaycastHit[k];
					CursorTarget hitTarget = cursorTargetRaycastHit.CursorTarget;
					if (!(hitTarget == null))
					{
						if (!this.HoveredCursorTargets.Contains(hitTarget))
						{
							this.enteredTargets.Add(hitTarget);
							this.HoveredCursorTargets.Add(hitTarget);
						}
					}
				}
				// Exited targets lose their highlight at once, so no target stays highlighted once
				// it is off the pointer.
				for (int l = 0; l < this.exitedTargets.Count; l++)
				{
					CursorTarget exitedTarget = this.exitedTargets[l];
					if (this.HighlightedCursorTargets.Contains(exitedTarget))
					{
						exitedTarget.OnHighlightChanged(exitedTarget.Highlighted, false);
						this.highlightedChangedTargets.Add(exitedTarget);
						this.HighlightedCursorTargets.Remove(exitedTarget);
					}
				}
				// A new highlight is chosen only when none remains: the first hovered target, in
				// hover order, that is not yet highlighted and passes the manager, cursor and
				// target checks. The break limits the automatic highlight to one target.
				if (this.HighlightedCursorTargets.Count == 0)
				{
					for (int m = 0; m < this.HoveredCursorTargets.Count; m++)
					{
						CursorTarget hoveredTarget = this.HoveredCursorTargets[m];
						if (!hoveredTarget.Highlighted && this.ValidateHighlight(hoveredTarget) && this.CurrentCursor.ValidateHighlight(hoveredTarget) && hoveredTarget.ValidateHighlight())
						{
							hoveredTarget.OnHighlightChanged(hoveredTarget.Highlighted, true);
							this.highlightedChangedTargets.Add(hoveredTarget);
							this.HighlightedCursorTargets.Add(hoveredTarget);
							break;
						}
					}
				}
				// Down and up for the same button are exclusive, so a press and release in one
				// frame handles only the press; every button reads the hovered list as updated
				// above.
				if (UnityEngine.Input.GetMouseButtonDown(0))
				{
					this.OnCursorDown(MouseButton.Left, this.HoveredCursorTargets.ToArray());
				}
				else if (UnityEngine.Input.GetMouseButtonUp(0))
				{
					this.OnCursorUp(MouseButton.Left, this.HoveredCursorTargets.ToArray());
				}
				if (UnityEngine.Input.GetMouseButtonDown(1))
				{
					this.OnCursorDown(MouseButton.Right, this.HoveredCursorTargets.ToArray());
				}
				else if (UnityEngine.Input.GetMouseButtonUp(1))
				{
					this.OnCursorUp(MouseButton.Right, this.HoveredCursorTargets.ToArray());
				}
				if (UnityEngine.Input.GetMouseButtonDown(2))
				{
					this.OnCursorDown(MouseButton.Middle, this.HoveredCursorTargets.ToArray());
				}
				else if (UnityEngine.Input.GetMouseButtonUp(2))
				{
					this.OnCursorUp(MouseButton.Middle, this.HoveredCursorTargets.ToArray());
				}
				// Only one held button drives a drag per frame, checked in the order left, right,
				// middle.
				if (UnityEngine.Input.GetMouseButton(0))
				{
					this.CursorDrag(MouseButton.Left);
				}
				else if (UnityEngine.Input.GetMouseButton(1))
				{
					this.CursorDrag(MouseButton.Right);
				}
				else if (UnityEngine.Input.GetMouseButton(2))
				{
					this.CursorDrag(MouseButton.Middle);
				}
				// These notifications come after button handling, so a target entered this frame
				// gets its press before its enter notice, and selection changes from clicks are
				// reported here.
				if (this.exitedTargets.Count > 0)
				{
					this.OnCursorExit(this.exitedTargets.ToArray());
				}
				if (this.enteredTargets.Count > 0)
				{
					this.OnCursorEnter(this.enteredTargets.ToArray());
				}
				if (this.highlightedChangedTargets.Count > 0)
				{
					this.OnHighlightChanged(this.highlightedChangedTargets.ToArray());
				}
				if (this.selectedChangedTargets.Count > 0)
				{
					this.OnSelectionChanged(this.selectedChangedTargets.ToArray());
				}
			}
			// Runs every frame that passes the guards, whether or not the pointer is covered.
			this.CurrentCursor.LateUpdate();
		}

		/// <summary>
		/// Clears the hits first and adds none while the pointer is covered. With TraverseAll,
		/// every collider in LayerMask along the ray is added, otherwise only the nearest one; the
		/// ray has unlimited length.
		/// </summary>
		protected virtual void FillHits(Camera unityCamera, Vector3 mousePosition, List<CursorManager.CursorTargetRaycastHit> hits)
		{
			hits.Clear();
			Ray ray = unityCamera.ScreenPointToRay(mousePosition);
			if (!AgeManager.IsMouseCovered)
			{
				if (this.CurrentCursor.TraverseAll)
				{
					RaycastHit[] array = Physics.RaycastAll(ray, float.PositiveInfinity, this.CurrentCursor.LayerMask);
					for (int i = 0; i < array.Length; i++)
					{
						hits.Add(new CursorManager.CursorTargetRaycastHit(array[i]));
					}
				}
				else
				{
					RaycastHit raycastHit;
					if (Physics.Raycast(ray, out raycastHit, float.PositiveInfinity, this.CurrentCursor.LayerMask))
					{
						hits.Add(new CursorManager.CursorTargetRaycastHit(raycastHit));
					}
				}
			}
		}

		/// <summary>
		/// Extension points for subclasses; the base accepts every target, so the cursor and target
		/// checks decide.
		/// </summary>
		protected virtual bool ValidateHighlight(CursorTarget cursorTarget)
		{
			return true;
		}

		protected virtual bool ValidateSelection(CursorTarget cursorTarget)
		{
			return true;
		}

		/// <summary>
		/// Caches instances by type. If construction throws, the error is logged and nothing is
		/// cached, so the next request tries again. A type that constructs but is not a Cursor
		/// yields null, which is cached and logged on every later request.
		/// </summary>
		private Cursor RetrieveOrCreateCursor(Type cursorType)
		{
			Cursor cursor = null;
			if (this.cursors.ContainsKey(cursorType))
			{
				cursor = this.cursors[cursorType];
			}
			else
			{
				try
				{
					cursor = (Activator.CreateInstance(cursorType) as Cursor);
					this.cursors.Add(cursorType, cursor);
				}
				catch (Exception ex)
				{
					Diagnostics.LogError("Exception raised while creating an instance of cursor type '{0}': {1}", new object[]
					{
						cursorType,
						ex.Message
					});
				}
			}
			if (cursor == null)
			{
				Diagnostics.LogError("Failed to retrieve or instantiate cursor type '{0}'.", new object[]
				{
					cursorType
				});
			}
			return cursor;
		}

		/// <summary>
		/// Walks the stack from top to bottom. When it finds an entry of the current cursor's type
		/// it pops that entry and everything above it. Example: with 4 entries and a match at depth
		/// 1 (entriesAbove 1), the loop pops down to 3 entries and the final Pop leaves 2.
		/// </summary>
		private void ChangeCursorBackUntilStaticCursor()
		{
			int entriesAbove = 0;
			// Enumeration runs from the top of the stack down, and the break right after popping
			// ends it before the changed stack is enumerated again.
			foreach (CursorManager.Operation operation in this.stack)
			{
				if (operation.CursorType == this.CurrentCursor.GetType())
				{
					for (int i = 0; i < entriesAbove; i++)
					{
						this.stack.Pop();
					}
					Diagnostics.Log("Popping back to static cursor type '{0}'...", new object[]
					{
						operation.CursorType.ToString()
					});
					this.stack.Pop();
					break;
				}
				entriesAbove++;
			}
		}

		/// <summary>
		/// Cursor instances by type; entries are never removed, so each cursor keeps its state
		/// across switches.
		/// </summary>
		private Dictionary<Type, Cursor> cursors = new Dictionary<Type, Cursor>();

		/// <summary>
		/// Per-frame scratch lists that Update clears before filling and reports at the end of the
		/// frame.
		/// </summary>
		private List<CursorTarget> enteredTargets = new List<CursorTarget>();

		private List<CursorTarget> exitedTargets = new List<CursorTarget>();

		private List<CursorTarget> highlightedChangedTargets = new List<CursorTarget>();

		/// <summary>
		/// Also used by Select, SelectMultiple and Unselect, which clear it first, and by
		/// OnCursorClick and OnCursorUp, which add to it so that Update reports their changes.
		/// </summary>
		private List<CursorTarget> selectedChangedTargets = new List<CursorTarget>();

		private List<CursorManager.CursorTargetRaycastHit> lastRaycastHit = new List<CursorManager.CursorTargetRaycastHit>();

		/// <summary>
		/// Backups from Backup, newest on top; popped by ChangeCursorBack and trimmed when a static
		/// cursor activates.
		/// </summary>
		private Stack<CursorManager.Operation> stack = new Stack<CursorManager.Operation>();

		/// <summary>
		/// A raycast hit reduced to its target, point and distance; the second constructor builds
		/// one without a physics hit.
		/// </summary>
		public struct CursorTargetRaycastHit
		{
			public CursorTargetRaycastHit(RaycastHit unityHit)
			{
				this.Distance = unityHit.distance;
				this.Position = unityHit.point;
				// Null when the collider's object has no CursorTarget; Update skips such hits.
				this.CursorTarget = unityHit.collider.GetComponent<CursorTarget>();
			}

			public CursorTargetRaycastHit(CursorTarget cursorTarget, Vector3 position, float distance)
			{
				this.CursorTarget = cursorTarget;
				this.Position = position;
				this.Distance = distance;
			}

			public CursorTarget CursorTarget;

			public float Distance;

			public Vector3 Position;
		}

		/// <summary>
		/// Snapshot pushed by Backup and replayed by ChangeCursorBack.
		/// </summary>
		private class Operation
		{
			public Type CursorType;

			public object[] Parameters;
		}
	}
}
