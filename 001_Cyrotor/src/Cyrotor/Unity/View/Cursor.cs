/*
 * Base cursor that turns calls made through ICursor into overridable hooks and events. Each
 * explicit interface method forwards to a protected virtual hook. By default that hook raises the
 * matching event, adding the current mouse position for button actions. The first call that
 * activates the cursor also runs a one-time initialization. Validation methods accept every target
 * and the other virtual methods do nothing, so subclasses change behaviour by overriding them and
 * the defaults set in the constructor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;

namespace Cyrotor.Unity.View
{
    // Inside this namespace 'Input' would name Cyrotor.Unity.Input; the pointer is the engine's.
    using Input = UnityEngine.Input;

    public class Cursor : ICursor
    {
        // Events
        public event EventHandler<CursorActivateEventArgs> Activate;
        public event EventHandler<CursorTargetMouseEventArgs> Click;
        public event EventHandler<CursorTargetMouseEventArgs> Down;
        public event EventHandler<CursorTargetMouseEventArgs> Drag;
        public event EventHandler<CursorTargetEventArgs> Enter;
        public event EventHandler<CursorTargetEventArgs> Exit;
        public event EventHandler<CursorTargetMouseEventArgs> Up;
        public event EventHandler<CursorTargetHighlightChangeEventArgs> HighlightChanged;
        public event EventHandler<CursorTargetSelectionChangeEventArgs> SelectionChanged;

        // Constructors
        public Cursor()
        {
            // The default mask has every layer bit set, so targets on any layer can be hit.
            LayerMask = ~0;
            // By default the left button selects, the cursor is not static, traversal is off and
            // selection is allowed. Subclasses can change these through the protected setters.
            SelectionButton = MouseButton.Left;
            IsStatic = false;
            TraverseAll = false;
            AllowSelection = true;
        }

        // Properties
        public bool AllowSelection { get; protected set; }

        /// <summary>
        /// Set only by OnCursorActivate.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Becomes true after the first activation's initialization and is not reset anywhere in
        /// this class.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public bool IsStatic { get; protected set; }

        public int LayerMask { get; protected set; }

        /// <summary>
        /// Holds the parameters from the latest activate or deactivate call.
        /// </summary>
        public object[] Parameters { get; private set; }

        public MouseButton SelectionButton { get; protected set; }

        public bool TraverseAll { get; protected set; }


        // Methods
        public virtual bool HandleCancelRequest()
        {
            return false;
        }

        public virtual void LateUpdate()
        {
            // Intentionally left blank
        }

        public virtual void ChangeCursorForTarget(CursorTarget cursorTarget)
        {
            // Intentionally left blank
        }

        /// <summary>
        /// The default accepts every target for highlighting; an override returns false to reject
        /// one.
        /// </summary>
        public virtual bool ValidateHighlight(CursorTarget cursorTarget)
        {
            // Virtual class method intentionally left blank
            return true;
        }

        public virtual bool ValidateSelection(CursorTarget cursorTarget)
        {
            // Virtual class method intentionally left blank
            return true;
        }

        /// <summary>
        /// The default allows any target to be selected alongside those already selected.
        /// </summary>
        public virtual bool ValidateSimultaneousSelection(CursorTarget cursorTarget, List<CursorTarget> alreadySelectedCursorTargets)
        {
            return true;
        }

        void ICursor.OnCursorActivate(bool activate, params object[] parameters)
        {
            // Parameters are replaced on every call, deactivation included, so OnCursorInitialize
            // can already read them.
            this.Parameters = parameters;
            // Initialization waits for the first activation, and deactivating an uninitialized
            // cursor skips it. The flag is set only after the hook returns, so if the hook throws,
            // the next activation tries again.
            if (!this.IsInitialized && activate)
            {
                this.OnCursorInitialize();
                this.IsInitialized = true;
            }
            // This hook runs after initialization, so the first activation always sees an
            // initialized cursor.
            this.OnCursorActivate(activate, parameters);
        }

        /// <summary>
        /// Calls made through ICursor arrive here, and subclasses override the protected hook
        /// rather than these forwarding methods.
        /// </summary>
        void ICursor.OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
            this.OnCursorClick(mouseButton, cursorTargets);
        }

        void ICursor.OnCursorDown(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
            this.OnCursorDown(mouseButton, cursorTargets);
        }

        void ICursor.OnCursorDrag(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
            this.OnCursorDrag(mouseButton, cursorTargets);
        }

        void ICursor.OnCursorEnter(CursorTarget[] cursorTargets)
        {
            this.OnCursorEnter(cursorTargets);
        }

        void ICursor.OnCursorExit(CursorTarget[] cursorTargets)
        {
            this.OnCursorExit(cursorTargets);
        }

        void ICursor.OnCursorUp(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
            this.OnCursorUp(mouseButton, cursorTargets);
        }

        void ICursor.OnHighlightChanged(CursorTarget[] cursorTargets, List<CursorTarget> highlightedCursorTarget)
        {
            this.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
        }

        void ICursor.OnSelectionChanged(CursorTarget[] cursorTargets, List<CursorTarget> selectedCursorTarget)
        {
            this.OnSelectionChanged(cursorTargets, selectedCursorTarget);
        }

        protected virtual void OnCursorInitialize()
        {
            // Intentionally left blank
        }

        protected virtual void OnCursorActivate(bool activate, params object[] parameters)
        {
            // IsActive changes before handlers run, so they see the new value.
            this.IsActive = activate;
            if (this.Activate != null)
            {
                this.Activate(this, new CursorActivateEventArgs(activate));
            }
        }

        protected virtual void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
            if (this.Click != null)
            {
                // The position is read when the event is raised, not when the button changed. No
                // argument object is built when nobody has subscribed.
                this.Click(this, new CursorTargetMouseEventArgs(cursorTargets, CursorAction.Click, mouseButton, UnityEngine.Input.mousePosition));
            }
        }

        protected virtual void OnCursorDown(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
            if (this.Down != null)
            {
                this.Down(this, new CursorTargetMouseEventArgs(cursorTargets, CursorAction.Down, mouseButton, UnityEngine.Input.mousePosition));
            }
        }

        protected virtual void OnCursorDrag(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
            if (this.Drag != null)
            {
                this.Drag(this, new CursorTargetMouseEventArgs(cursorTargets, CursorAction.Drag, mouseButton, UnityEngine.Input.mousePosition));
            }
        }

        /// <summary>
        /// Enter and Exit carry only the targets and the action, with no button or position.
        /// </summary>
        protected virtual void OnCursorEnter(CursorTarget[] cursorTargets)
        {
            if (this.Enter != null)
            {
                this.Enter(this, new CursorTargetEventArgs(cursorTargets, CursorAction.Enter));
            }
        }

        protected virtual void OnCursorExit(CursorTarget[] cursorTargets)
        {
            if (this.Exit != null)
            {
                this.Exit(this, new CursorTargetEventArgs(cursorTargets, CursorAction.Exit));
            }
        }

        protected virtual void OnCursorUp(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
            if (this.Up != null)
            {
                this.Up(this, new CursorTargetMouseEventArgs(cursorTargets, CursorAction.Up, mouseButton, UnityEngine.Input.mousePosition));
            }
        }

        /// <summary>
        /// Handlers receive the full target array and the highlighted list as given.
        /// </summary>
        protected virtual void OnHighlightChanged(CursorTarget[] cursorTargets, List<CursorTarget> highlightedCursorTarget)
        {
            if (this.HighlightChanged != null)
            {
                this.HighlightChanged(this, new CursorTargetHighlightChangeEventArgs(cursorTargets, highlightedCursorTarget));
            }
        }

        protected virtual void OnSelectionChanged(CursorTarget[] cursorTargets, List<CursorTarget> selectedCursorTarget)
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, new CursorTargetSelectionChangeEventArgs(cursorTargets, selectedCursorTarget));
            }
        }
    }
}
