/*
 * A GUI panel that can only be shown or hidden through its GuiWindowsStack, with lifecycle hooks
 * for loading and for game creation and release. The stack sets Name, OutGame and the owning stack
 * when it instantiates the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    public class GuiWindow : GuiPanel
    {
        public StaticString Name { get; internal set; }

        public bool OutGame { get; protected set; }

        public bool Loaded { get; internal set; }

        public bool GameReady { get; protected internal set; }

        internal GuiWindowsStack GuiWindowsStack { get; private set; }

        /// <summary>
        /// Throws so that showing always goes through the service, where the stack checks Loaded
        /// and GameReady first.
        /// </summary>
        public override void Show(bool instant)
        {
            throw new Diagnostics.Exception("You cannot call Show() on GuiWindow directly, use IGuiService.ShowWindow() instead.");
        }

        public override void Hide(bool instant)
        {
            throw new Diagnostics.Exception("You cannot call Hide() on GuiWindow directly, use IGuiService.HideWindow() instead.");
        }

        /// <summary>
        /// Called by GuiWindowsStack to reach the panel's real Show and Hide, which the public
        /// overrides block.
        /// </summary>
        internal void InternalShow(bool instant = false)
        {
            base.Show(instant);
        }

        internal void InternalHide(bool instant = false)
        {
            base.Hide(instant);
        }

        internal void Initialize(GuiWindowsStack guiWindowsStack, bool outGame)
        {
            this.GuiWindowsStack = guiWindowsStack;
            this.OutGame = outGame;
        }

        /// <summary>
        /// By default waits one frame and does nothing; subclasses override these hooks.
        /// </summary>
        protected internal virtual IEnumerator Load()
        {
            yield return null;
        }

        protected internal virtual void Unload()
        {
        }

        protected internal virtual IEnumerator OnGameCreated()
        {
            yield return null;
        }

        protected internal virtual void OnGameReleasing()
        { }

        protected override void Awake()
        {
            base.Awake();
            // Each window begins its own mesh.
            this.AgeTransform.StartNewMesh = true;
        }
    }
}
