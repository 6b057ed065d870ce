/*
 * Base Unity view that shows or hides its GameObject, gives the camera service its controller and
 * culling layer while focused, and tracks the current game. Awake starts a deactivation coroutine.
 * Start waits for the base start, polls every frame until a camera service exists, then runs Load
 * once. Load subscribes to game changes and loads the current game. Game change events later load
 * a newly created game or unload the tracked one when it is released.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Cyrotor.Unity.View
{
    using System;
    using System.Collections;
    using Cyrotor;
    using Cyrotor.Extensions;
    using Cyrotor.Unity.Game;
    using Cyrotor.Unity.Framework;

    using Object = UnityEngine.Object;

    public abstract class View : Behaviour, IView
    {
        /// <summary>
        /// Behaviour that runs this view's coroutines. Awake falls back to the view itself. Unity
        /// stops a behaviour's coroutines when its GameObject is deactivated, so a holder elsewhere
        /// keeps them running while the view is hidden.
        /// </summary>
        [SerializeField]
        protected MonoBehaviour coroutineHolder;

        protected View()
        {
        }

        /// <summary>
        /// Null by default, so focusing a view that does not override this clears the camera
        /// service's controller.
        /// </summary>
        public virtual ICameraController CameraController
        {
            get
            {
                return null;
            }
        }

        public ICameraService CameraService
        {
            get;
            private set;
        }

        public IGame Game
        {
            get;
            private set;
        }

        /// <summary>
        /// Used as a layer index, not a mask: Focus shifts 1 by it. The default of -1 turns off all
        /// culling changes in Focus.
        /// </summary>
        public virtual int CullingMask
        {
            get
            {
                return -1;
            }
        }

        public bool HasBeenLoaded
        {
            get;
            private set;
        }

        public bool HasGameBeenLoaded
        {
            get;
            private set;
        }

        public bool IsActive
        {
            get
            {
                return this.gameObject.activeSelf;
            }

            // Calls SetActive only when the state actually changes.
            private set
            {
                if (this.gameObject.activeSelf != value)
                {
                    this.gameObject.SetActive(value);
                }
            }
        }

        public bool IsFocused
        {
            get;
            private set;
        }

        /// <summary>
        /// An empty name also turns off culling and layer changes in Focus.
        /// </summary>
        public virtual StaticString LayerMaskName
        {
            get
            {
                return string.Empty;
            }
        }

        public object[] Parameters
        {
            get;
            private set;
        }

        public bool Static
        {
            get;
            protected set;
        }

        /// <summary>
        /// Parameters are stored only when the state changes. Focus is dropped before deactivating,
        /// so the camera is updated while the view is still active.
        /// </summary>
        public virtual IEnumerator ActivateAsync(bool active, params object[] parameters)
        {
            if (this.IsActive != active)
            {
                this.Parameters = parameters;
                if (!active)
                {
                    this.Focus(false);
                }
                this.IsActive = active;
            }
            yield return null;
        }

        /// <summary>
        /// Does nothing when the focus state is unchanged. Reads the camera service from Services
        /// each call rather than from the CameraService property.
        /// </summary>
        public virtual void Focus(bool focused)
        {
            if (this.IsFocused != focused)
            {
                this.IsFocused = focused;
                ICameraService cameraService = Services.GetService<ICameraService>();
                if (cameraService != null)
                {
                    cameraService.CameraController = (focused ? this.CameraController : null);
                    if (cameraService.Camera != null && this.CullingMask >= 0 && !string.IsNullOrEmpty(this.LayerMaskName))
                    {
                        // Example: CullingMask 8 gives layerBit 256. Focusing ORs 256 into the
                        // camera mask, unfocusing clears it.
                        int layerBit = 1 << this.CullingMask;
                        if (focused)
                        {
                            cameraService.Camera.cullingMask |= layerBit;
                            // Moves the whole hierarchy onto the named layer. Unfocusing does not
                            // move it back.
                            this.gameObject.SetLayerRecursively(LayerMask.NameToLayer(this.LayerMaskName));
                        }
                        else
                        {
                            cameraService.Camera.cullingMask &= ~layerBit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only replaces Parameters; visibility and focus are left as they are.
        /// </summary>
        public virtual IEnumerator ReactivateAsync(params object[] parameters)
        {
            this.Parameters = parameters;
            yield break;
        }

        protected override void Awake()
        {
            base.Awake();
            if (this.coroutineHolder == null)
            {
                this.coroutineHolder = this;
            }
            // A coroutine runs up to its first yield when started, so the view is already inactive
            // when Awake returns.
            this.coroutineHolder.StartCoroutine(this.ActivateAsync(false, new object[0]));
        }

        /// <summary>
        /// Subscribes before loading, so a game created later is still picked up through
        /// GameService_GameChange.
        /// </summary>
        protected virtual IEnumerator Load()
        {
            IGameService gameService = Services.GetService<IGameService>();
            if (gameService != null)
            {
                gameService.GameChange += new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
                if (gameService.Game != null)
                {
                    yield return this.LoadGame(gameService.Game);
                }
            }
            yield return null;
            yield break;
        }

        /// <summary>
        /// Null throws at once. Passing the game already held is a no-op. A different game unloads
        /// the old one before taking its place.
        /// </summary>
        protected virtual IEnumerator LoadGame(IGame game)
        {
            if (game == null)
            {
                throw new ArgumentNullException();
            }
            if (this.Game != game)
            {
                if (this.Game != null)
                {
                    this.UnloadGame(this.Game);
                }
                this.Game = game;
                yield return null;
            }
            yield break;
        }

        protected override IEnumerator Start()
        {
            yield return this.coroutineHolder.StartCoroutine(base.Start());
            // Polls once per frame until the service is registered. Loading does not start before
            // then.
            while (this.CameraService == null)
            {
                this.CameraService = Services.GetService<ICameraService>();
                yield return null;
            }

            if (!this.HasBeenLoaded)
            {
                this.enabled = true;
                UnityCoroutine coroutine = UnityCoroutine.StartCoroutine(this.coroutineHolder, this.Load(), null);
                yield return coroutine.Coroutine;
                // On a failed load the error is logged and HasBeenLoaded stays false.
                if (coroutine.LastException != null)
                {
                    Diagnostics.LogError("Exception while loading view: {0}. Exception:{1}", new object[] { base.GetType().ToString(), coroutine.LastException.ToString() });
                    yield break;
                }
                this.HasBeenLoaded = true;
                this.enabled = true;
            }
        }

        protected virtual void UnloadGame(IGame game)
        {
        }

        private void GameService_GameChange(object sender, GameChangeEventArgs e)
        {
            switch (e.Action)
            {
                case GameChangeAction.Created:
                    {
                        // Runs LoadGame through RunUntilIsFinished before the handler returns,
                        // rather than across frames.
                        Coroutine coroutine = Coroutine.StartCoroutine(this.LoadGame(e.Game), null);
                        coroutine.RunUntilIsFinished();
                        break;
                    }
                case GameChangeAction.Released:
                case GameChangeAction.Releasing:
                    {
                        // Only the game this view holds is unloaded. When Releasing and then
                        // Released arrive, the second finds Game null and does nothing.
                        if (this.Game != null && this.Game == e.Game)
                        {
                            this.UnloadGame(this.Game);
                            this.Game = null;
                        }
                        break;
                    }
            }
        }
    }
}
