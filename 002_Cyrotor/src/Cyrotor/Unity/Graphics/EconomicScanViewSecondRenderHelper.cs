/*
 * Drives a second camera from a source camera. Once both camera hook handlers can be fetched from
 * the graphics services, it subscribes to the source handler's pre-render hook. On each call it
 * copies aspect and field of view to the destination camera and fits its viewport to a 1/gridSize
 * share of the source's pixel size. If the handlers are missing, a coroutine retries each frame
 * until they appear.
 */
namespace Cyrotor.Unity.Graphics
{
    using UnityEngine;
    using static Cyrotor.Unity.Graphics.RendererContext;
    using System.Collections;

    public class EconomicScanViewSecondRenderHelper : HxFxBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// Indexes passed to the service lookup to pick the source and destination renderer
        /// contexts.
        /// </summary>
        [RendererContext]
        [SerializeField]
        private int srcRendererContextIndex = 0;

        [RendererContext]
        [SerializeField]
        private int destRendererContextIndex = 4;

        /// <summary>
        /// Divisor for the destination resolution; must be positive, as zero makes the integer
        /// division in OnPreCullEvent throw.
        /// </summary>
        [SerializeField]
        private int gridSize = 20;

        #endregion

        #region Members Fields

        /// <summary>
        /// Set once a load has been requested, so repeated LoadIFN calls start at most one waiting
        /// coroutine; Unload clears it so a pending wait will not load.
        /// </summary>
        private bool loadCalled = false;

        private CameraPreRenderHookHandler srcCameraPreRenderHookHandler = null;
        private CameraPreRenderHookHandler destCameraPreRenderHookHandler = null;

        #endregion

        #region Public Methods

        /// <summary>
        /// Load this components only if not already loaded.
        /// </summary>
        public void LoadIFN()
        {
            if (!this.loaded)
            {
                if (ExtractRendererService())
                {
                    this.loadCalled = true;
                    Load();
                }
                else if (!loadCalled)
                {
                    // Handlers are not ready yet, so poll for them each frame instead of giving
                    // up.
                    this.loadCalled = true;
                    StartCoroutine(WaitForRendererService());
                }
            }
        }

        /// <summary>
        /// Unload this component and reset it.
        /// </summary>
        public void Unload()
        {
            if (this.loaded)
            {
                if (this.srcCameraPreRenderHookHandler != null)
                {
                    // Detach from the source hook before dropping the references so the event
                    // stops calling into this component.
                    this.srcCameraPreRenderHookHandler.OnPreRenderHook -= OnPreCullEvent;
                }

                this.destCameraPreRenderHookHandler = null;
                this.srcCameraPreRenderHookHandler = null;
            }
            this.loaded = false;
            this.loadCalled = false;
        }

        #endregion

        #region HxFx

        protected void Start()
        {
            LoadIFN();
        }

        protected void OnDestroy()
        {
            Unload();
        }

        #endregion

        #region Camera arrange

        protected void OnPreCullEvent(Camera camera)
        {
            Camera srcCamera = this.srcCameraPreRenderHookHandler.WorldCamera;
            Camera destCamera = this.destCameraPreRenderHookHandler.WorldCamera;
            if (destCamera.targetTexture != null)
            {
                // Example: a 1920x1080 source with gridSize 20 gives 96x54.
                int newW = srcCamera.pixelWidth / gridSize;
                int newH = srcCamera.pixelHeight / gridSize;

                // The texture only grows: it is reallocated when smaller than needed and otherwise
                // reused even if larger.
                if (destCamera.targetTexture.width < newW || destCamera.targetTexture.height < newH)
                {
                    RenderTexture rt = destCamera.targetTexture;
                    destCamera.targetTexture = null;
                    int w = 64;
                    int h = 64;

                    // Sizes are powers of two from 64 upward, so 96x54 becomes 128x64.
                    while (w < newW)
                        w *= 2;
                    while (h < newH)
                        h *= 2;
                    rt.Release();
                    rt.width = w;
                    rt.height = h;
                    rt.Create();
                    destCamera.targetTexture = rt;
                }

                // The viewport covers only the used part of the texture: 96/128 = 0.75 wide, 54/64
                // = 0.84375 high.
                destCamera.rect = new Rect(0, 0, (float)newW / destCamera.targetTexture.width, (float)newH / destCamera.targetTexture.height);
            }

            destCamera.aspect = srcCamera.aspect;
            destCamera.fieldOfView = srcCamera.fieldOfView;
        }

        private void Load()
        {
            this.srcCameraPreRenderHookHandler.OnPreRenderHook += OnPreCullEvent;
            this.loaded = true;
        }

        private bool ExtractRendererService()
        {
            this.srcCameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(this.srcRendererContextIndex);
            this.destCameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(this.destRendererContextIndex);
            return this.srcCameraPreRenderHookHandler != null && this.destCameraPreRenderHookHandler != null;
        }

        private IEnumerator WaitForRendererService()
        {
            int warnIndex = 0;
            int warnLoopWarning = 100;
            while (!ExtractRendererService())
            {
                warnIndex++;
                // The threshold doubles after each warning, so warnings come at 100, 200, 400 and
                // so on, with one iteration per frame.
                if (warnIndex % warnLoopWarning == 0)
                {
                    warnLoopWarning *= 2;
                    Diagnostics.LogWarning("Still waiting service by component {0} in {1} for {2} iterations.", this.GetType().ToString(), this.gameObject.name, warnIndex);
                }
                yield return null;
            }

            // Skipped if already loaded, or if Unload reset loadCalled during the wait.
            if (!this.loaded && this.loadCalled)
            {
                Load();
            }
        }
        #endregion
    }
}
