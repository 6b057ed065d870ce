/*
 * Shows and positions a tooltip window for whatever element the AgeManager reports under the
 * cursor. Initialize must run first, since Update does nothing until it has. Each frame, Update
 * compares the hovered transform with the one it remembers. A change hides the current window and
 * restarts the delay. An unchanged hover counts the delay down; once it goes below zero,
 * ReadTooltipInformation picks the window and offsets, ShowTooltip binds and shows it, and
 * UpdateTooltipPosition places it. UpdateTooltipPosition then runs again on every later frame of
 * the same hover.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
	using Time = UnityEngine.Time;
	public class GuiTooltipController : Framework.Behaviour
	{
		/// <summary>
		/// Used in anchored modes as the anchor for a tooltip that sets none;
		/// ReadTooltipInformation writes it into that tooltip's Anchor.
		/// </summary>
		public AgeTransform DefaultAnchor;
        /// <summary>
        /// The hovered transform as last seen by Update; comparing it with
        /// AgeManager.Instance.OverrolledTransform is how a change of hover is detected.
        /// </summary>
        public AgeTransform OverrolledAgeTransform { get; set; }
        public AgeTooltip OverrolledAgeTooltip
        {
            get
            {
                if (OverrolledAgeTransform == null)
                {
                    return null;
                }
                return OverrolledAgeTransform.AgeTooltip;
            }
        }
		public GuiWindow CurrentTooltipWindow { get; set; }
		/// <summary>
		/// Set by ReadTooltipInformation from the description's FreeOffset or AnchorOffset,
		/// depending on the tooltip's anchor mode.
		/// </summary>
		public UnityEngine.Vector2 Offset { get; set; }

        /// <summary>
        /// Class used when a tooltip's own Class is null or empty; the string converts implicitly
        /// to StaticString.
        /// </summary>
        private static StaticString DefaultTooltipClass
        {
            get
            {
                return "Simple";
            }
        }

        private GuiTooltipDescription TooltipDescription { get; set; }
        private Cyrotor.Unity.Framework.IDatabase<GuiTooltipDescription> tooltipDescriptionsDatabase;
        /// <summary>
        /// Seconds of unchanged hover still to wait before showing; reloaded from the delay
        /// provider on each change of hover.
        /// </summary>
        private float timeBeforeShowingTooltip;
		private Boolean initialized = false;
        private IGuiTooltipDelayProvider guiTooltipDelayProvider;

        /// <summary>
        /// Initializes the tooltip controller
        /// </summary>
        public void Initialize(IGuiTooltipDelayProvider tooltipDelayProvider)
        {
            // Asserts that the AgeManager singleton exists, because Update and
            // UpdateTooltipPosition read its OverrolledTransform and Cursor without null checks.
            Gui.AssertNotNull(AgeManager.Instance);
            this.guiTooltipDelayProvider = tooltipDelayProvider;
            this.tooltipDescriptionsDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<GuiTooltipDescription>(false);
            Gui.AssertNotNull(this.tooltipDescriptionsDatabase);
            GuiTooltipDescription guiTooltipDescription;
            // A missing default description only logs a warning; initialization still completes,
            // and tooltips without a class then fail later in ReadTooltipInformation.
            if (!this.tooltipDescriptionsDatabase.TryGetValue(DefaultTooltipClass, out guiTooltipDescription))
            {
                Gui.LogWarning("Cannot find any GuiTooltipDescription for the default tooltip class '{0}', AgeTooltip without class will not be shown", DefaultTooltipClass);
            }
            this.initialized = true;
        }

		protected void Update()
		{
            if (!this.initialized)
            {
                return;
            }

            // making sure we don't bother with dying tooltip sources
            if (AgeManager.Instance.OverrolledTransform != null && OverrolledAgeTooltip != null && OverrolledAgeTooltip.DirtyTarget)
            {
                OverrolledAgeTooltip.DirtyTarget = false;
                OverrolledAgeTransform = null;
            }

            // moving over a different object
			if (this.OverrolledAgeTransform != AgeManager.Instance.OverrolledTransform)
			{
                // hide the current tooltip
                if (this.CurrentTooltipWindow != null)
                {
                    this.HideTooltip();
                }

                // get the new tooltip
                this.OverrolledAgeTransform = AgeManager.Instance.OverrolledTransform;

                // and maybe show it
                if (OverrolledAgeTooltip != null)
                {
                    // The delay is only armed when the new element carries a tooltip; hovering
                    // nothing or an element without one leaves the countdown untouched.
                    this.timeBeforeShowingTooltip = this.guiTooltipDelayProvider.TooltipDelay;
                }
			}
            else if (OverrolledAgeTooltip != null)
            {
                this.timeBeforeShowingTooltip -= Time.deltaTime;
                // Once the delay has run out, this branch runs on every frame of the same hover,
                // which keeps the window following the cursor in free modes.
                if (this.timeBeforeShowingTooltip < 0f)
                {
                    // time, for real, to show the tooltip!
                    if (this.CurrentTooltipWindow == null)
                    {
                        // get the tooltip window according to the tooltip class
                        if (this.ReadTooltipInformation())
                        {
                            // load and show tooltip
                            this.ShowTooltip();
                            this.UpdateTooltipPosition();
                        }
                        else
                        {
                            // cannot show a tooltip, wait for another 
                            this.timeBeforeShowingTooltip = 999;
                        }
                    }
                    else
                    {
                        // only update the window location
                        this.UpdateTooltipPosition();
                    }
                }
            }
		}

        /// <summary>
        /// Returns false, with CurrentTooltipWindow left unset, when the tooltip has no content and
        /// no target, or when its class has no usable description or window; on success it sets the
        /// window, the description and Offset.
        /// </summary>
        private bool ReadTooltipInformation()
        {
            // A tooltip needs either text or a target to be bound to the window; with neither
            // there is nothing to show, so nothing is logged.
            if (string.IsNullOrEmpty(OverrolledAgeTooltip.Content) && OverrolledAgeTooltip.Target == null)
            {
                //Error: the tooltip had neither text nor an instanciable target window. Do nothing. 
                return false;
            }

            var tooltipClass = (StaticString)OverrolledAgeTooltip.Class;
            if (StaticString.IsNullOrEmpty(tooltipClass))
            {
                tooltipClass = DefaultTooltipClass;
            }
            this.TooltipDescription = this.tooltipDescriptionsDatabase.GetValue(tooltipClass);
            
            if (TooltipDescription == null)
            {
                // no class description, can't show it
                Gui.LogWarning("Trying to show a tooltip of class '{0}', which doesn't have any GuiTooltipDescription", OverrolledAgeTooltip.Class);
                return false;
            }

            if (string.IsNullOrEmpty(TooltipDescription.TooltipWindow))
            {
                // no window description, can't show it
                Gui.LogWarning("Trying to show a tooltip of class '{0}', which doesn't have any TooltipWindow", OverrolledAgeTooltip.Class);
                return false;
            }

            // The window is looked up by the name given in the description, so each tooltip class
            // can use its own window.
            this.CurrentTooltipWindow = Gui.GuiService.GetWindow(TooltipDescription.TooltipWindow);
            if (this.CurrentTooltipWindow == null)
            {
                // no window to show
                Gui.LogWarning("Could not find the TooltipWindow '{0}'", TooltipDescription.TooltipWindow);
                return false;
            }

            // get offsets
            if (OverrolledAgeTooltip.AnchorMode == AgeTooltipAnchorMode.FREE)
            {
                Offset = new Vector2(this.TooltipDescription.FreeOffset.X, this.TooltipDescription.FreeOffset.Y);
            }
            else
            {
                Offset = new Vector2(this.TooltipDescription.AnchorOffset.X, this.TooltipDescription.AnchorOffset.Y);

                // if there is no anchor: set the default one
                if (OverrolledAgeTooltip.Anchor == null)
                {
                    // This changes the hovered tooltip itself, so UpdateTooltipPosition finds an
                    // Anchor and only falls back to the hovered transform when DefaultAnchor is
                    // null.
                    OverrolledAgeTooltip.Anchor = DefaultAnchor;
                }
            }
            return true;
        }

        /// <summary>
        /// Casts the window to IGuiTooltipWindow, so a description must name a window that
        /// implements it. Binding happens before showing so the window has its content when it
        /// appears.
        /// </summary>
        private void ShowTooltip()
        {
            ((IGuiTooltipWindow)this.CurrentTooltipWindow).Bind(OverrolledAgeTooltip, this.TooltipDescription, this.gameObject);

            // Show it silently
            Gui.GuiService.ShowWindow(this.CurrentTooltipWindow);
        }

        /// <summary>
        /// Clearing the window and description makes the next show go through
        /// ReadTooltipInformation again instead of reusing a window chosen for another tooltip.
        /// </summary>
        private void HideTooltip()
        {
            Gui.GuiService.HideWindow(this.CurrentTooltipWindow);

            this.CurrentTooltipWindow = null;
            this.TooltipDescription = null;
        }

        /// <summary>
        /// Repositions only while a tooltip is hovered and its window is shown, because
        /// UpdateTooltipPosition reads both without null checks.
        /// </summary>
        private void OnTooltipWindowModifier()
        {
            if (OverrolledAgeTooltip != null && this.CurrentTooltipWindow != null)
            {
                this.UpdateTooltipPosition();
            }
        }

		/// <summary>
		/// Places CurrentTooltipWindow, then keeps it within the screen, and only then calls
		/// OnPositionChanged, so the window is told its final position. Free mode puts the window
		/// at cursor plus Offset. Anchored modes pick a handle point on the anchor's rectangle and
		/// convert it from the anchor's screen space into the window's screen space. They then
		/// shift by the window's size and Offset, and finally add offsets the window computes
		/// itself.
		/// </summary>
		private void UpdateTooltipPosition()
		{
            if (OverrolledAgeTooltip.AnchorMode == AgeTooltipAnchorMode.FREE)
            {
                this.CurrentTooltipWindow.AgeTransform.X = AgeManager.Instance.Cursor.x + Offset.x;
                this.CurrentTooltipWindow.AgeTransform.Y = AgeManager.Instance.Cursor.y + Offset.y;
            }
            else
            {
                // determine the anchor element
                AgeTransform anchorTransform;
                if (OverrolledAgeTooltip.Anchor != null)
                {
                    anchorTransform = OverrolledAgeTooltip.Anchor;
                }
                else
                {
                    anchorTransform = OverrolledAgeTransform;
                }

                // The anchor and both screens must exist, because the handle is converted between
                // two screens, which may differ.
                Age.AssertNotNull(anchorTransform);
                Age.AssertNotNull(anchorTransform.Screen);
                Age.AssertNotNull(this.CurrentTooltipWindow.AgeTransform.Screen);

                // get the anchor local position
                Rect localAnchorPosition = anchorTransform.GetGlobalPosition();

                // Test the horizontal handle by handle
                Vector2 handle = Vector2.zero;
                // Horizontal handle: LEFT modes and the left-hand corners use the rect's left
                // edge, RIGHT modes its right edge, centered modes its middle, and TOP_FREE or
                // BOTTOM_FREE the cursor x. For example, with x 100 and width 40 these give 100,
                // 140 and 120.
                switch (OverrolledAgeTooltip.AnchorMode)
                {
                    case AgeTooltipAnchorMode.TOP_LEFT:
                    case AgeTooltipAnchorMode.LEFT_FREE:
                    case AgeTooltipAnchorMode.LEFT_TOP:
                    case AgeTooltipAnchorMode.LEFT_CENTER:
                    case AgeTooltipAnchorMode.LEFT_BOTTOM:
                    case AgeTooltipAnchorMode.BOTTOM_LEFT:
                        handle.x = localAnchorPosition.x;
                        break;

                    case AgeTooltipAnchorMode.TOP_RIGHT:
                    case AgeTooltipAnchorMode.RIGHT_FREE:
                    case AgeTooltipAnchorMode.RIGHT_TOP:
                    case AgeTooltipAnchorMode.RIGHT_CENTER:
                    case AgeTooltipAnchorMode.RIGHT_BOTTOM:
                    case AgeTooltipAnchorMode.BOTTOM_RIGHT:
                        handle.x = localAnchorPosition.x + localAnchorPosition.width;
                        break;

                    case AgeTooltipAnchorMode.TOP_CENTER:
                    case AgeTooltipAnchorMode.BOTTOM_CENTER:
                        handle.x = localAnchorPosition.x + 0.5f * localAnchorPosition.width;
                        break;

                    case AgeTooltipAnchorMode.TOP_FREE:
                    case AgeTooltipAnchorMode.BOTTOM_FREE:
                        handle.x = anchorTransform.Screen.Cursor.x;
                        break;

                    default:
                        System.Diagnostics.Debug.Assert(false);
                        break;
                }

                // Test the vertical handle by handle
                switch (OverrolledAgeTooltip.AnchorMode)
                {
                    case AgeTooltipAnchorMode.TOP_FREE:
                    case AgeTooltipAnchorMode.TOP_LEFT:
                    case AgeTooltipAnchorMode.TOP_CENTER:
                    case AgeTooltipAnchorMode.TOP_RIGHT:
                    case AgeTooltipAnchorMode.LEFT_TOP:
                    case AgeTooltipAnchorMode.RIGHT_TOP:
                        handle.y = localAnchorPosition.y;
                        break;

                    case AgeTooltipAnchorMode.LEFT_BOTTOM:
                    case AgeTooltipAnchorMode.RIGHT_BOTTOM:
                    case AgeTooltipAnchorMode.BOTTOM_FREE:
                    case AgeTooltipAnchorMode.BOTTOM_LEFT:
                    case AgeTooltipAnchorMode.BOTTOM_CENTER:
                    case AgeTooltipAnchorMode.BOTTOM_RIGHT:
                        handle.y = localAnchorPosition.y + localAnchorPosition.height;
                        break;

                    case AgeTooltipAnchorMode.LEFT_CENTER:
                    case AgeTooltipAnchorMode.RIGHT_CENTER:
                        handle.y = localAnchorPosition.y + 0.5f * localAnchorPosition.height;
                        break;

                    case AgeTooltipAnchorMode.LEFT_FREE:
                    case AgeTooltipAnchorMode.RIGHT_FREE:
                        handle.y = anchorTransform.Screen.Cursor.y;
                        break;

                    default:
                        System.Diagnostics.Debug.Assert(false);
                        break;
                }

                //screenPosition correspond to the reference position of the GuiElement which asks for a tooltip in scree space coordinates
                Vector2 screenPosition = anchorTransform.Screen.LocalToCameraPoint(handle);
                // The window must receive values that are in its parent's local space.
                Vector2 localPosition = this.CurrentTooltipWindow.AgeTransform.Screen.CameraToLocalPoint(screenPosition);

                // create dummy vector that we will tweak for positionning
                Vector2 global = localPosition;

                // test the horizontal remainders
                switch (OverrolledAgeTooltip.AnchorMode)
                {
                    case AgeTooltipAnchorMode.TOP_FREE:
                    case AgeTooltipAnchorMode.BOTTOM_FREE:
                        global.x -= 0.5f * this.CurrentTooltipWindow.AgeTransform.Width;
                        break;

                    case AgeTooltipAnchorMode.TOP_LEFT:
                    case AgeTooltipAnchorMode.RIGHT_FREE:
                    case AgeTooltipAnchorMode.RIGHT_TOP:
                    case AgeTooltipAnchorMode.RIGHT_CENTER:
                    case AgeTooltipAnchorMode.RIGHT_BOTTOM:
                    case AgeTooltipAnchorMode.BOTTOM_LEFT:
                        global.x += Offset.x;
                        break;

                    case AgeTooltipAnchorMode.TOP_CENTER:
                    case AgeTooltipAnchorMode.BOTTOM_CENTER:
                        global.x -= 0.5f * (this.CurrentTooltipWindow.AgeTransform.Width + Offset.x);
                        break;

                    case AgeTooltipAnchorMode.TOP_RIGHT:
                    case AgeTooltipAnchorMode.BOTTOM_RIGHT:
                        global.x -= this.CurrentTooltipWindow.AgeTransform.Width;
                        break;

                    case AgeTooltipAnchorMode.LEFT_FREE:
                    case AgeTooltipAnchorMode.LEFT_TOP:
                    case AgeTooltipAnchorMode.LEFT_CENTER:
                    case AgeTooltipAnchorMode.LEFT_BOTTOM:
                        global.x -= this.CurrentTooltipWindow.AgeTransform.Width + Offset.x;
                        break;

                    default:
                        System.Diagnostics.Debug.Assert(false);
                        break;
                }

                // test the vertical remainders
                switch (OverrolledAgeTooltip.AnchorMode)
                {
                    case AgeTooltipAnchorMode.TOP_FREE:
                    case AgeTooltipAnchorMode.TOP_LEFT:
                    case AgeTooltipAnchorMode.TOP_CENTER:
                    case AgeTooltipAnchorMode.TOP_RIGHT:
                    case AgeTooltipAnchorMode.LEFT_BOTTOM:
                    case AgeTooltipAnchorMode.RIGHT_BOTTOM:
                        global.y -= this.CurrentTooltipWindow.AgeTransform.Height + Offset.y;
                        break;

                    case AgeTooltipAnchorMode.LEFT_TOP:
                    case AgeTooltipAnchorMode.RIGHT_TOP:
                    case AgeTooltipAnchorMode.BOTTOM_FREE:
                    case AgeTooltipAnchorMode.BOTTOM_LEFT:
                    case AgeTooltipAnchorMode.BOTTOM_CENTER:
                    case AgeTooltipAnchorMode.BOTTOM_RIGHT:
                        global.y += Offset.y;
                        break;

                    case AgeTooltipAnchorMode.LEFT_FREE:
                    case AgeTooltipAnchorMode.LEFT_CENTER:
                    case AgeTooltipAnchorMode.RIGHT_FREE:
                    case AgeTooltipAnchorMode.RIGHT_CENTER:
                        global.y -= 0.5f * this.CurrentTooltipWindow.AgeTransform.Height;
                        break;

                    default:
                        System.Diagnostics.Debug.Assert(false);
                        break;
                }

                this.CurrentTooltipWindow.AgeTransform.X = global.x;
                this.CurrentTooltipWindow.AgeTransform.Y = global.y;

                // Window-specific corrections are added after the anchor placement and before the
                // screen clamp, so they cannot push the window off screen.
                this.CurrentTooltipWindow.AgeTransform.Y += ((IGuiTooltipWindow) this.CurrentTooltipWindow).ComputeVerticalOffset();
                this.CurrentTooltipWindow.AgeTransform.X += ((IGuiTooltipWindow) this.CurrentTooltipWindow).ComputeHorizontalOffset();
            }

            // Make sure the tooltip is fully on the screen
            this.EnsureWholeTooltipIsOnScreen();

            //Notify that the position has changed.
            ((IGuiTooltipWindow) this.CurrentTooltipWindow).OnPositionChanged();
		}

        /// <summary>
        /// Clamps the window to x and y of at least 0 and to a right and bottom edge no greater
        /// than the screen width and height. For example, a computed X of -110 becomes 0.
        /// </summary>
        private void EnsureWholeTooltipIsOnScreen()
        {
            if (this.CurrentTooltipWindow.AgeTransform.X < 0)
            {
                this.CurrentTooltipWindow.AgeTransform.X = 0f;
            }
            if (this.CurrentTooltipWindow.AgeTransform.Y < 0)
            {
                this.CurrentTooltipWindow.AgeTransform.Y = 0f;
            }
            if (this.CurrentTooltipWindow.AgeTransform.Bottom > Screen.height)
            {
                this.CurrentTooltipWindow.AgeTransform.Bottom = Screen.height;
            }
            if (this.CurrentTooltipWindow.AgeTransform.Right > Screen.width)
            {
                this.CurrentTooltipWindow.AgeTransform.Right = Screen.width;
            }
        }
	}
}
