/*
 * Base behaviour for GUI panels: it tracks show and hide transitions and refreshes content on
 * demand. A transition animates through an AgeModifierAlpha if the panel has one, otherwise
 * through an AgeModifierSet, otherwise it completes at once. Beginning a show registers the panel
 * with the GUI service, whose Update then calls Refresh when the panel is dirty and SpecificUpdate
 * every frame while it is visible. SpecificUpdate polls the running animation and calls OnEndShow
 * or OnEndHide once it finishes. OnEndHide then reports back so the service stops updating the
 * panel. Showing, Hiding and Visible together define Shown, which guards Show and Hide against
 * repeated calls.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;
using Behaviour = Cyrotor.Unity.Framework.Behaviour;

namespace Cyrotor.Unity.Gui
{
    public class GuiPanel : Cyrotor.Unity.Framework.Behaviour
    {
        /// <summary>
        /// Only ever true while the transform was visible at the time it was set.
        /// </summary>
        protected bool protectedDirty;

        private AgeModifierAlpha ageModifierAlpha;

        private AgeModifierSet ageModifierSet;

        private bool endShowWhenAnimationFinished;

        private bool endHideWhenAnimationFinished;

        public AgeTransform AgeTransform
        {
            get;
            private set;
        }

        /// <summary>
        /// With the dirty flag enabled, setting true only marks the panel, and the service's Update
        /// refreshes it on the next visible frame. With the flag disabled, setting true refreshes
        /// at once. In both modes nothing happens while the panel is hidden.
        /// </summary>
        public virtual bool Dirty
        {
            get
            {
                return this.protectedDirty;
            }
            set
            {
                if (Gui.GuiService.UseDirtyFlag)
                {
                    if (Gui.GuiService.DebugMode)
                    {
                        if (value)
                        {
                            Gui.LogDebug("Dirty '{0}'", new object[]
                            {
                                base.gameObject.GetPath(string.Empty)
                            });
                        }
                        else
                        {
                            Gui.LogDebug("Undirty '{0}'", new object[]
                            {
                                base.gameObject.GetPath(string.Empty)
                            });
                        }
                    }
                    this.protectedDirty = (value && this.AgeTransform.Visible);
                    return;
                }
                if (value && this.AgeTransform.Visible)
                {
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Treated by the service's Update the same as Dirty, but stored without the visibility
        /// check or the immediate-refresh mode.
        /// </summary>
        public bool DirtyFromAI { get; set; }

        public bool Visible {
            get
            {
                return this.AgeTransform.Visible;
            }
            protected internal set
            {
                this.AgeTransform.Visible = value;
            }
        }

        public bool Showing { get; protected set; }

        public bool Hiding { get; protected set; }

        /// <summary>
        /// A panel that is fading out (Visible, Hiding) counts as not shown, so Show on it starts a
        /// new show. A panel that is fading in counts as shown, so Hide on it starts a hide.
        /// </summary>
        public bool Shown
        {
            get
            {
                return (this.Visible && !this.Hiding) || this.Showing;
            }
        }

        public void Show()
        {
            this.Show(false);
        }

        public void Hide()
        {
            this.Hide(false);
        }

        public virtual void Show(bool instant)
        {
            if (!this.Shown)
            {
                this.OnBeginShow(instant);
            }
        }

        public virtual void Hide(bool instant)
        {
            if (this.Shown)
            {
                this.OnBeginHide(instant);
            }
        }

        public virtual void ShowOrHide(bool show, bool instant = false)
        {
            if (show && !this.Shown)
            {
                this.Show(instant);
                return;
            }
            if (!show && this.Shown)
            {
                this.Hide(instant);
            }
        }

        /// <summary>
        /// Refreshes synchronously whatever the dirty mode or visibility, after clearing the
        /// pending flag.
        /// </summary>
        public virtual void RefreshNow()
        {
            this.Dirty = false;
            if (Gui.GuiService.DebugMode)
            {
                Gui.LogDebug("Refresh '{0}'", new object[]
                {
                    base.gameObject.GetPath(string.Empty)
                });
            }
            this.Refresh();
        }

        /// <summary>
        /// Returns the alpha fade's duration, or else the first modifier item's duration, which
        /// requires the set to have at least one item. Returns 0 when the panel has neither.
        /// </summary>
        public float ShowHideDuration()
        {
            float result = 0f;
            if (this.ageModifierAlpha != null)
            {
                result = this.ageModifierAlpha.Duration;
            }
            else
            {
                if (this.ageModifierSet != null)
                {
                    result = this.ageModifierSet.ModifierItems[0].Duration;
                }
            }
            return result;
        }

        /// <summary>
        /// Override hook for content updates, called by the service's Update, by the Dirty setter
        /// in immediate mode, and by RefreshNow.
        /// </summary>
        protected internal virtual void Refresh()
        {
        }

        /// <summary>
        /// A pending end-of-show is dropped once the panel stops Showing or its animation stops or
        /// turns around, but OnEndShow fires only if the animation finished in the forward
        /// direction. For example, a Hide during a fade-in clears Showing, so the pending show is
        /// dropped without OnEndShow. Because this is an else branch, the pending hide is first
        /// checked on the following frame.
        /// </summary>
        protected internal virtual void SpecificUpdate()
        {
            if (this.endShowWhenAnimationFinished)
            {
                if (this.ageModifierAlpha != null && (!this.Showing || !this.ageModifierAlpha.IsRunning || !this.ageModifierAlpha.IsForward))
                {
                    this.endShowWhenAnimationFinished = false;
                    if (!this.ageModifierAlpha.IsRunning && this.ageModifierAlpha.IsForward)
                    {
                        this.OnEndShow();
                    }
                }
                else
                {
                    if (this.ageModifierSet != null && (!this.Showing || !this.ageModifierSet.ModifiersRunning || this.ageModifierSet.AreModifiersReversed))
                    {
                        this.endShowWhenAnimationFinished = false;
                        if (!this.ageModifierSet.ModifiersRunning && !this.ageModifierSet.AreModifiersReversed)
                        {
                            this.OnEndShow();
                        }
                    }
                }
            }
            else
            {
                if (this.endHideWhenAnimationFinished)
                {
                    if (this.ageModifierAlpha != null && (!this.Hiding || !this.ageModifierAlpha.IsRunning || !this.ageModifierAlpha.IsReverse))
                    {
                        this.endHideWhenAnimationFinished = false;
                        if (!this.ageModifierAlpha.IsRunning && this.ageModifierAlpha.IsReverse)
                        {
                            this.OnEndHide();
                        }
                    }
                    else
                    {
                        if (this.ageModifierSet != null && (!this.Hiding || !this.ageModifierSet.ModifiersRunning || !this.ageModifierSet.AreModifiersReversed))
                        {
                            this.endHideWhenAnimationFinished = false;
                            if (!this.ageModifierSet.ModifiersRunning && this.ageModifierSet.AreModifiersReversed)
                            {
                                this.OnEndHide();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// AgeTransform is required, since Visible and Dirty read it. Both animation components are
        /// optional.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.AgeTransform = base.GetComponent<AgeTransform>();
            this.ageModifierAlpha = base.GetComponent<AgeModifierAlpha>();
            this.ageModifierSet = base.GetComponent<AgeModifierSet>();
            if (!AgeManager.AutoInit)
            {
                this.AgeTransform.SetVisibleUnsafe(false);
            }
        }

        /// <summary>
        /// When a fade-out is still running it is reversed from its current point rather than
        /// restarted. Visible is set true at once so that the fade-in is on screen. In every branch
        /// the panel registers with the service afterwards.
        /// </summary>
        protected virtual void OnBeginShow(bool instant)
        {
            if (this.ageModifierAlpha != null && !instant)
            {
                Gui.LogDebug(base.GetType().Name + ".OnBeginShow", new object[0]);
                if (this.Hiding && this.ageModifierAlpha.IsRunning && this.ageModifierAlpha.IsReverse)
                {
                    Gui.LogDebug(base.GetType().Name + " was hiding, reversing animation.", new object[0]);
                    this.ageModifierAlpha.ReverseAnimation();
                }
                else
                {
                    this.ageModifierAlpha.StartAnimation();
                }
                this.Showing = true;
                this.Hiding = false;
                this.Visible = true;
                this.endShowWhenAnimationFinished = true;
            }
            else
            {
                if (this.ageModifierSet != null && !instant)
                {
                    Gui.LogDebug(base.GetType().Name + ".OnBeginShow", new object[0]);
                    if (this.Hiding && this.ageModifierSet.ModifiersRunning && this.ageModifierSet.AreModifiersReversed)
                    {
                        Gui.LogDebug(base.GetType().Name + " was hiding, reversing animation.", new object[0]);
                        this.ageModifierSet.ReverseModifiers();
                    }
                    else
                    {
                        this.ageModifierSet.StartModifiers(true);
                    }
                    this.Showing = true;
                    this.Hiding = false;
                    this.Visible = true;
                    this.endShowWhenAnimationFinished = true;
                }
                else
                {
                    // Covers an instant request as well as a panel with no animation component.
                    // OnEndShow runs immediately.
                    Gui.LogDebug(base.GetType().Name + ".OnBeginShow (instant)", new object[0]);
                    if (this.ageModifierSet != null)
                    {
                        this.ageModifierSet.ResetModifiers(false, true);
                    }
                    this.Showing = true;
                    this.Hiding = false;
                    this.Visible = true;
                    this.OnEndShow();
                }
            }
            Gui.GuiService.OnGuiPanelBeginShow(this);
        }

        /// <summary>
        /// Re-enables the transform that OnBeginHide disabled, so the panel stays disabled through
        /// the whole hide and any following fade-in until that fade-in completes.
        /// </summary>
        protected virtual void OnEndShow()
        {
            Gui.LogDebug(base.GetType().Name + ".OnEndShow", new object[0]);
            this.Showing = false;
            this.AgeTransform.Enable = true;
        }

        /// <summary>
        /// Disabled before anything else. Visible stays true until OnEndHide, so the fade-out
        /// remains on screen.
        /// </summary>
        protected virtual void OnBeginHide(bool instant)
        {
            this.AgeTransform.Enable = false;
            if (this.ageModifierAlpha != null && !instant)
            {
                Gui.LogDebug(base.GetType().Name + ".OnBeginHide", new object[0]);
                if (this.Showing && this.ageModifierAlpha.IsRunning && this.ageModifierAlpha.IsForward)
                {
                    Gui.LogDebug(base.GetType().Name + " was showing, reversing animation.", new object[0]);
                    this.ageModifierAlpha.ReverseAnimation();
                }
                else
                {
                    this.ageModifierAlpha.StartAnimationReverse();
                }
                this.Showing = false;
                this.Hiding = true;
                this.endHideWhenAnimationFinished = true;
            }
            else
            {
                if (this.ageModifierSet != null && !instant)
                {
                    Gui.LogDebug(base.GetType().Name + ".OnBeginHide", new object[0]);
                    if (this.Showing && this.ageModifierSet.ModifiersRunning && !this.ageModifierSet.AreModifiersReversed)
                    {
                        Gui.LogDebug(base.GetType().Name + " was showing, reversing animation.", new object[0]);
                        this.ageModifierSet.ReverseModifiers();
                    }
                    else
                    {
                        this.ageModifierSet.StartModifiers(false);
                    }
                    this.Showing = false;
                    this.Hiding = true;
                    this.endHideWhenAnimationFinished = true;
                }
                else
                {
                    Gui.LogDebug(base.GetType().Name + ".OnBeginHide (instant)", new object[0]);
                    if (this.ageModifierSet != null)
                    {
                        this.ageModifierSet.ResetModifiers(true, true);
                    }
                    this.Showing = false;
                    this.Hiding = true;
                    this.OnEndHide();
                }
            }
        }

        /// <summary>
        /// Reporting to the service queues the panel for removal from the shown list at the end of
        /// the service's next Update.
        /// </summary>
        protected virtual void OnEndHide()
        {
            Gui.LogDebug(base.GetType().Name + ".OnEndHide", new object[0]);
            this.Visible = false;
            this.Hiding = false;
            Gui.GuiService.OnGuiPanelEndHide(this);
        }

        /// <summary>
        /// Logs the exception and completes the show anyway, so that the panel does not stay in the
        /// showing state.
        /// </summary>
        private void ShowingExceptionCb(object sender, CoroutineExceptionEventArgs e)
        {
            Diagnostics.LogException(Cyrotor.Diagnostics.Flags.GUI, e.Exception);
            this.OnEndShow();
        }

        /// <summary>
        /// Logs the exception and completes the hide anyway, which also deregisters the panel from
        /// the service.
        /// </summary>
        private void HidingExceptionCb(object sender, CoroutineExceptionEventArgs e)
        {
            Gui.LogError("{0}", new object[]
            {
                e.Exception.ToString()
            });
            this.OnEndHide();
        }
    }
}
