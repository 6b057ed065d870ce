/*
 * Describes one particle output layer as a ScriptableObject: the compute passes and settings used
 * to sort its particles, the mesh topology used to draw them, and an array of RenderOutput entries
 * that each own a command buffer on a camera. Load places the layer in two shared pixel ranges. It
 * aligns the visual start to VisualParticlePixelCount and advances both ref cursors past
 * maxParticleCount particles. It then loads the sort passes and, unless the layer is deactivated,
 * every RenderOutput. AddDrawCommand on a RenderOutput clears and re-records that output's draw.
 * Unload releases the outputs and resets the indices to -1, and OnDestroy calls it when the layer
 * is still loaded.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using UnityEngine.Rendering;

namespace Cyrotor.Unity.Graphics
{
    using System;

    public class HxFxOutputLayer : HxFxScriptableObject
    {
        public enum DrawModeEnum
        {
            CommandBufferDrawProcedural = 0,
            CommandBufferDrawProceduralIndirect = 1
        }

        #region SerializedFields

        /// <summary>
        /// This and the following EvolvePart fields are sorting passes. Unity serializes them but
        /// hides them in the Inspector, LoadSort loads all of them together, and the read-only
        /// properties below hand them out.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        HxFxSystemManager.EvolvePart preSortDispatchIndirectPass;

        [SerializeField]
        [HideInInspector]
        HxFxSystemManager.EvolvePart firstPreSortPass;

        [SerializeField]
        [HideInInspector]
        HxFxSystemManager.EvolvePart secondPreSortPass;

        [SerializeField]
        [HideInInspector]
        HxFxSystemManager.EvolvePart repackPrefixSumPass;

        [SerializeField]
        [HideInInspector]
        HxFxSystemManager.EvolvePart firstRepackPass;

        [SerializeField]
        [HideInInspector]
        HxFxSystemManager.EvolvePart quickSortPass;

        /// <summary>
        /// Exposed through the SortPass property rather than a property with its own name.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        HxFxSystemManager.EvolvePart parallelMergeSortPass;

        [SerializeField]
        [HideInInspector]
        HxFxSystemManager.EvolvePart firstSortMergedPass;

        [SerializeField]
        [HideInInspector]
        HxFxSystemManager.EvolvePart checkSortPass;

        [SerializeField]
        [HideInInspector]
        HxFxSystemManager.EvolvePart dispatchIndirectPass;

        // Pre sorting settings
        [NonSerialized]
        [HideInInspector]
        bool doRepackPass;
        /// <summary>
        /// These two pre-sorting switches are not serialized, so they start false each time the
        /// asset loads and are set at runtime through DoRepackPass and DoFirstSortMergedPass.
        /// </summary>
        [NonSerialized]
        [HideInInspector]
        bool doFirstSortMergedPass;

        [SerializeField]
        [HideInInspector]
        bool doSort = true;

        [SerializeField]
        [HideInInspector]
        int skipSortPassCount;

        /// <summary>
        /// Pixels reserved per particle in the sort range. Load advances sortFirstPixelIndex by
        /// maxParticleCount times this value, so 1000 particles at 2 use 2000 pixels.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        int sortParticlePixelCount = 2;

        /// <summary>
        /// Handed to shaders as _repackPassSubPart in AddDebugRenderParameters.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        int repackPassSubPart = 4096;

        [SerializeField]
        [HideInInspector]
        bool useTextureAtlas;

        [SerializeField]
        [HideInInspector]
        int firstSortMergedPassCount = 3;

        [SerializeField]
        [HideInInspector]
        bool useDispatchIndirectForSort = true; // default is true.

        [SerializeField]
        [HideInInspector]
        string tagName = string.Empty;

        [SerializeField]
        [HideInInspector]
        string globalExportMaterialPropertyName = string.Empty;
        #endregion

        #region SerializableClass

        /// <summary>
        /// One render target of the layer. It draws through a private copy of renderMaterial,
        /// recorded into a command buffer attached to the world camera of its renderer context.
        /// Load must run before AddDrawCommand, because Load creates the property block and reads
        /// the pass count.
        /// </summary>
        [System.Serializable]
        public class RenderOutput
        {
            #region NonSerializedFields

            // Camera and command buffer
            [NonSerialized]
            private Material renderMaterialCopy;

            /// <summary>
            /// Stays null when Load returns at the culling-layer check. AddDrawCommand repeats that
            /// check before touching the block.
            /// </summary>
            [NonSerialized]
            private MaterialPropertyBlock renderMaterialPropertyBlock;

            [NonSerialized]
            private CommandBuffer commandBuffer;

            /// <summary>
            /// World camera of the CameraPreRenderHookHandler registered for rendererContextIndex.
            /// It is null when no handler is registered, and after Unload.
            /// </summary>
            [NonSerialized]
            private Camera usedCamera;
            [NonSerialized]
            private CameraEvent usedCameraEventIndex;
            /// <summary>
            /// True only after AddCommandBuffer succeeded, so Unload removes the buffer from a
            /// camera only when it was actually attached.
            /// </summary>
            [NonSerialized]
            private bool commandBufferRegistered;

            /// <summary>
            /// Set only when Load runs to its end. While it is true, SetRenderMaterial refreshes
            /// the live copy instead of just storing the field.
            /// </summary>
            [NonSerialized]
            private bool loaded;

            /// <summary>
            /// Lowest layer index whose bit is set in the camera's culling mask, found in Load; -1
            /// after Unload.
            /// </summary>
            [NonSerialized]
            private int cameraLayer;

            [NonSerialized]
            string[] materialKeywords;
            #endregion

            #region SerializedFields
            /// <summary>
            /// Source material. Draws never use it directly; they use renderMaterialCopy, which
            /// Load builds from it.
            /// </summary>
            [SerializeField]
            private Material renderMaterial;

            /// <summary>
            /// Selects which renderer context's CameraPreRenderHookHandler supplies the camera.
            /// </summary>
            [SerializeField]
            [RendererContext.RendererContextAttribute]
            private int rendererContextIndex;
            #endregion

            #region NonSerializedProperties

            /// <summary>
            /// Has no setter in this class. When false, AddDrawCommand clears the buffer and
            /// records nothing.
            /// </summary>
            private bool doRender = true;

            /// <summary>
            /// -1 means no material is available. After the guard the pass index is at least 0, so
            /// a count of -1 makes AddDrawCommand skip every draw.
            /// </summary>
            [System.NonSerialized]
            private int renderMaterialPassCount = -1;
            #endregion

            #region SerializedProperties
            /// <summary>
            /// Camera event where Load attaches the command buffer.
            /// </summary>
            [SerializeField]
            CameraEvent cameraEventIndex = CameraEvent.AfterForwardOpaque;
            /// <summary>
            /// A negative value disables the culling test. Otherwise the output draws only while
            /// the camera's culling mask includes this layer; for example, 8 tests bit 1 &lt;&lt;
            /// 8.
            /// </summary>
            [SerializeField]
            int cameraCullingLayer = -1;
            #endregion

            #region Properties
            public Camera UsedCamera
            {
                get
                {
                    return this.usedCamera;
                }
            }

            public Material RenderMaterialCopy
            {
                get
                {
                    return this.renderMaterialCopy;
                }
            }

            public MaterialPropertyBlock RenderMaterialPropertyBlock
            {
                get
                {
                    return this.renderMaterialPropertyBlock;
                }
            }
            #endregion

            #region LoadUnload
            /// <summary>
            /// Looks up the camera, copies the material, creates the command buffer and attaches
            /// it. With no handler registered it logs an error and continues without a camera. If
            /// the camera culls cameraCullingLayer, it returns early with the buffer created but
            /// unattached, no property block, and loaded still false.
            /// </summary>
            public void Load(string outputLayerName, int outputIndex)
            {
                var preRenderHookHandler = Services.GetService<CameraPreRenderHookHandler>(rendererContextIndex);

                if (preRenderHookHandler != null)
                {
                    usedCamera = preRenderHookHandler.WorldCamera;
                    this.cameraLayer = 0;
                    // Finds the lowest set bit of the culling mask; shift binds tighter than &. A
                    // mask with bits 3 and 5 set gives 3, and an empty mask stops the loop at 32.
                    while ((1 << this.cameraLayer & this.usedCamera.cullingMask) == 0 && this.cameraLayer < 32)
                    {
                        this.cameraLayer++;
                    }
                }
                else
                {
                    Diagnostics.LogError("In {0} Unable to find camera with context {1}", outputLayerName, RendererContext.ToString(rendererContextIndex));
                }

                if (renderMaterial != null)
                {
                    // A per-output copy, so keyword and property changes do not reach the shared
                    // asset. Unload destroys it.
                    renderMaterialCopy = new Material(renderMaterial);
                    renderMaterialPassCount = this.renderMaterialCopy.passCount;

                    materialKeywords = renderMaterial.shaderKeywords;
                    renderMaterialCopy.shaderKeywords = materialKeywords;
                }

                // Named after the layer and output index, e.g. "HxRenderLayer.Smoke 0 Draw", so
                // the buffer can be told apart from others.
                this.commandBuffer = new CommandBuffer();
                this.commandBuffer.name = string.Format("HxRenderLayer.{0} {1} Draw", outputLayerName, outputIndex);

                // Returning here skips the property block and the registration. Unload still
                // releases the buffer because it checks for null.
                if (cameraCullingLayer >= 0)
                {
                    if (usedCamera != null)
                    {
                        int cullingMask = (1 << cameraCullingLayer);
                        if ((cullingMask & usedCamera.cullingMask) == 0)
                        {
                            return;
                        }
                    }
                }

                this.renderMaterialPropertyBlock = new MaterialPropertyBlock();
                this.usedCameraEventIndex = cameraEventIndex;

                // Without a camera the buffer exists but is not attached, and loaded still becomes
                // true.
                if (usedCamera != null)
                {
                    this.usedCamera.AddCommandBuffer(this.usedCameraEventIndex, this.commandBuffer);
                    this.commandBufferRegistered = true;
                }

                this.loaded = true;
            }

            /// <summary>
            /// Reverses Load. Each step checks what exists, so it also handles a Load that returned
            /// early or never found a camera.
            /// </summary>
            public void Unload()
            {
                this.loaded = false;

                if (renderMaterialCopy != null)
                {
                    // DestroyImmediate frees the copy at once rather than at the end of the frame.
                    UnityEngine.Object.DestroyImmediate(renderMaterialCopy);
                    renderMaterialCopy = null;
                }

                if (this.commandBuffer != null)
                {
                    // The event used for removal is re-read from cameraEventIndex at this point.
                    this.usedCameraEventIndex = cameraEventIndex;
                    if (this.commandBufferRegistered)
                    {
                        // Do not remove commandBuffer if unity already cleared it.
                        try
                        {
                            this.usedCamera.RemoveCommandBuffer(this.usedCameraEventIndex, this.commandBuffer);
                        }
                        catch (MissingReferenceException)
                        {
                            // Removing from a destroyed camera throws MissingReferenceException.
                            // The reference is dropped, and the buffer is still released below.
                            this.usedCamera = null;
                        }
                        this.commandBufferRegistered = false;
                    }
                    this.commandBuffer.Release();
                    this.commandBuffer = null;
                }

                this.renderMaterialPassCount = -1;

                this.renderMaterialPropertyBlock = null;

                this.commandBufferRegistered = false;
                this.usedCamera = null;

                // -1 marks the layer search from Load as no longer valid.
                this.cameraLayer = -1;
            }

            /// <summary>
            /// Re-records this output's draw for the frame. The buffer is cleared first, so every
            /// early return leaves the camera with nothing to draw. The material pass is renderMode
            /// minus one, after RenderModeEnum.None is excluded: a mode with value 2 uses pass 1,
            /// which must be below the copied material's pass count. The draw uses either a fixed
            /// vertex count or per-layer indirect arguments, depending on drawProceduralModeEnum.
            /// </summary>
            public void AddDrawCommand(int layerIndex, IHxFxSystem hxFxSystemManager, HxFxRWBuffer<int> drawProceduralIndirectCB, int layerMaxPrimitiveCount, int primitiveCount, HxFxSystemComponentRenderer.RenderModeEnum renderMode, MeshTopology meshTopology, HxFxSystemComponentRenderer.DrawProceduralModeEnum drawProceduralModeEnum, int visualFirstPixelIndex)
            {

                if (this.commandBuffer != null)
                {
                    this.commandBuffer.Clear();
                }

                if (!doRender || renderMode == HxFxSystemComponentRenderer.RenderModeEnum.None)
                {
                    return;
                }

                // Example: a mode with value 1 uses pass 0. With renderMaterialPassCount at -1 (no
                // material), every mode returns here.
                int renderModePassIndex = (int)renderMode - 1;
                if (renderModePassIndex < 0 || renderModePassIndex >= renderMaterialPassCount)
                {
                    return;
                }
                if (cameraCullingLayer >= 0)
                {
                    if (usedCamera != null)
                    {
                        int cullingMask = (1 << cameraCullingLayer);
                        if ((cullingMask & usedCamera.cullingMask) == 0)
                        {
                            return;
                        }
                    }
                }

                // Per-draw shader inputs: the layer index, where the layer's visual pixels start,
                // a base index that is always 0, and the layer's primitive capacity.
                this.renderMaterialPropertyBlock.SetFloat("_VisualLayer", layerIndex);
                this.renderMaterialPropertyBlock.SetFloat("_StartPixel", visualFirstPixelIndex);
                this.renderMaterialPropertyBlock.SetFloat("_BaseIndex", 0);
                this.renderMaterialPropertyBlock.SetFloat("_MaxIndex", layerMaxPrimitiveCount);

                // The direct path passes layerMaxPrimitiveCount as the vertex count and draws one
                // instance.
                if (drawProceduralModeEnum == HxFxSystemComponentRenderer.DrawProceduralModeEnum.CommandBufferDrawProcedural)
                {
                    this.commandBuffer.DrawProcedural(Matrix4x4.identity,
                                                 this.renderMaterialCopy,
                                                 renderModePassIndex,
                                                 meshTopology,
                                                 layerMaxPrimitiveCount,
                                                 1,
                                                 this.renderMaterialPropertyBlock);
                }

                if (drawProceduralModeEnum == HxFxSystemComponentRenderer.DrawProceduralModeEnum.CommandBufferDrawProceduralIndirect)
                {
                    // Byte offset of this layer's argument block: the int count per layer times
                    // layerIndex times 4 bytes per int. With 4 ints per layer, layer 2 starts at
                    // byte 32, which is array index 8.
                    int argsOffset = HxFxSystemComponentRenderer.IntCountPerDrawProceduralIndirect * layerIndex * 4;

                    // When the plugin flag is set, the arguments are read on the CPU from
                    // ReadContentForDrawIndirect and issued as a plain DrawProcedural. Otherwise
                    // the GPU reads them from the buffer.
                    if (HxFxPlugin.DefaultSupportHxFxPlugin)
                    {
                        int[] array = drawProceduralIndirectCB.ReadContentForDrawIndirect;
                        // Converts the byte offset back to an int index by dividing by 4.
                        int argsOffset_AsIndex = argsOffset >> 2;

                        int vertexCountPerInstance = array[argsOffset_AsIndex + 0];
                        int instanceCount = array[argsOffset_AsIndex + 1];
                        int startVertex = array[argsOffset_AsIndex + 2];
                        int startInstance = array[argsOffset_AsIndex + 3];

                        this.commandBuffer.DrawProcedural(Matrix4x4.identity,
                                                     this.renderMaterialCopy,
                                                     renderModePassIndex,
                                                     meshTopology,
                                                     vertexCountPerInstance,
                                                     instanceCount,
                                                     this.renderMaterialPropertyBlock);
                    }
                    else
                    {
                        // The GPU reads the draw counts from the front buffer at argsOffset when
                        // the command buffer executes.
                        this.commandBuffer.DrawProceduralIndirect(Matrix4x4.identity,
                                                             this.renderMaterialCopy,
                                                             renderModePassIndex,
                                                             meshTopology,
                                                             drawProceduralIndirectCB.FrontCBForDrawIndirect,
                                                             argsOffset,
                                                             this.renderMaterialPropertyBlock);
                    }
                }

            }

            /// <summary>
            /// Empties the buffer so its camera draws nothing for this output. The buffer stays
            /// attached.
            /// </summary>
            public void ClearMeshCommand()
            {
                if (this.commandBuffer != null)
                {
                    this.commandBuffer.Clear();
                }
            }
            #endregion

            #region Properties

            /// <summary>
            /// Swaps the source material. Before Load only the field changes, and Load builds the
            /// copy later. After Load the existing copy is reused: its shader, properties, pass
            /// count and keywords are refreshed from the new material. Setting null keeps the old
            /// copy but sets the pass count to -1, so AddDrawCommand draws nothing.
            /// </summary>
            void SetRenderMaterial(Material material)
            {
                if (this.renderMaterial != material)
                {
                    this.renderMaterial = material;
                    if (this.loaded)
                    {
                        // Recycle the material created if it was already loaded.
                        // renderMaterialCopy instance allow modifying of the shader keywords and such.
                        if (this.renderMaterial == null)
                        {
                            this.renderMaterialPassCount = -1;
                            return;
                        }
                        if (this.renderMaterialCopy == null)
                        {
                            this.renderMaterialCopy = new Material(this.renderMaterial);
                        }
                        if (this.renderMaterialCopy.shader != this.renderMaterial.shader)
                        {
                            this.renderMaterialCopy.shader = this.renderMaterial.shader;
                        }
                        this.renderMaterialCopy.CopyPropertiesFromMaterial(this.renderMaterial);
                        this.renderMaterialPassCount = this.renderMaterialCopy.passCount;
                        this.renderMaterialCopy.shaderKeywords = this.renderMaterial.shaderKeywords;
                    }
                }
            }

            public bool DoRender
            {
                get
                {
                    return this.doRender;
                }
            }

            public Material RenderMaterial
            {
                get
                {
                    return this.renderMaterial;
                }
                set
                {
                    SetRenderMaterial(value);
                }
            }

            public int RendererContextIndex
            {
                get { return this.rendererContextIndex; }
            }
            #endregion
        }
        #endregion

        #region NonSerializedFields

        /// <summary>
        /// Assigned by LoadRuntime during Load; -1 while unloaded.
        /// </summary>
        [System.NonSerialized]
        int layerIndex = -1;

        #endregion

        #region SerializedFields
        /// <summary>
        /// Each entry is loaded and unloaded with the layer. Its array position becomes the
        /// outputIndex used in the command buffer name.
        /// </summary>
        [SerializeField]
        RenderOutput[] renderOutputs = new RenderOutput[0];
        #endregion

        #region NonSerializedProperties

        #region NonSerialized buffers details

        /// <summary>
        /// Not serialized and has no setter here, so it is 8 on every load. It is both the pixel
        /// count per particle in the visual range and the alignment of the layer's visual start.
        /// </summary>
        [System.NonSerialized]
        int visualParticlePixelCount = 8;

        /// <summary>
        /// Start of this layer in the visual pixel range, set by Load. It, sortFirstPixelIndex and
        /// maxParticleCount are all -1 while unloaded.
        /// </summary>
        [System.NonSerialized]
        int visualFirstPixelIndex = -1;

        [System.NonSerialized]
        int sortFirstPixelIndex = -1;

        [System.NonSerialized]
        int maxParticleCount = -1;

        #endregion
        #endregion

        #region SerializedProperties

        [SerializeField]
        bool doRender = true;

        [SerializeField]
        [RendererContext.RendererContextAttribute]
        int rendererContextIndex;

        /// <summary>
        /// FormerlySerializedAs lets Unity fill this field from data saved under the name
        /// trianglePerParticleCount.
        /// </summary>
        [FormerlySerializedAs("trianglePerParticleCount")]
        [SerializeField]
        int primitivePerParticleCount = 1;

        /// <summary>
        /// When true, Load skips the RenderOutputs but still loads the sort passes, assigns the
        /// layer index and reserves the pixel ranges. Unload still unloads every output.
        /// </summary>
        [SerializeField]
        bool deactivated = false;

        [SerializeField]
        int particleCountUpperBound = 0;

        /// <summary>
        /// Topology for every render mode except Pass1, which always draws lines.
        /// </summary>
        [SerializeField]
        MeshTopology meshTopology;

        /// <summary>
        /// Vertices per primitive when the topology is Triangles, and below, when it is Lines;
        /// VertexCountPerPrimitive returns these.
        /// </summary>
        [SerializeField]
        int vertexPerPrimitiveTopologyTriangle = 6;

        [SerializeField]
        int vertexPerPrimitiveTopologyLine = 8;

        #endregion

        #region Properties
        public int LayerIndex
        {
            get
            {
                return this.layerIndex;
            }
        }

        /// <summary>
        /// The loop index is passed to each output as its outputIndex.
        /// </summary>
        void LoadRuntime(int layerIndex)
        {
            if (!this.deactivated)
            {
                int renderOutputCount = this.renderOutputs != null ? this.renderOutputs.Length : 0;
                for (int cameraIndex = 0; cameraIndex < renderOutputCount; cameraIndex++)
                {
                    this.renderOutputs[cameraIndex].Load(this.name, cameraIndex);
                }
            }

            // Assigned even for a deactivated layer, so LayerIndex is valid after any Load.
            this.layerIndex = layerIndex;
        }

        void UnloadRuntime()
        {
            int renderOutputCount = this.renderOutputs != null ? this.renderOutputs.Length : 0;
            for (int cameraIndex = 0; cameraIndex < renderOutputCount; cameraIndex++)
            {
                this.renderOutputs[cameraIndex].Unload();
            }

            this.layerIndex = -1;
        }

        public bool DoSort
        {
            get
            {
                return doSort;
            }
        }

        public int SortParticlePixelCount
        {
            get
            {
                return sortParticlePixelCount;
            }
        }

        public HxFxSystemManager.EvolvePart PreSortDispatchIndirectPass
        {
            get
            {
                return preSortDispatchIndirectPass;
            }
        }

        public HxFxSystemManager.EvolvePart FirstPreSortPass
        {
            get
            {
                return firstPreSortPass;
            }
        }

        public HxFxSystemManager.EvolvePart SecondPreSortPass
        {
            get
            {
                return secondPreSortPass;
            }
        }

        public HxFxSystemManager.EvolvePart FirstRepackPass
        {
            get
            {
                return firstRepackPass;
            }
        }

        public HxFxSystemManager.EvolvePart RepackPrefixSumPass
        {
            get
            {
                return repackPrefixSumPass;
            }
        }

        /// <summary>
        /// Returns parallelMergeSortPass.
        /// </summary>
        public HxFxSystemManager.EvolvePart SortPass
        {
            get
            {
                return parallelMergeSortPass;
            }
        }

        public HxFxSystemManager.EvolvePart QuickSortPass
        {
            get
            {
                return quickSortPass;
            }
        }

        public HxFxSystemManager.EvolvePart DispatchIndirectPass
        {
            get
            {
                return dispatchIndirectPass;
            }
        }

        public int RepackPassSubPart
        {
            get
            {
                return repackPassSubPart;
            }
        }

        public HxFxSystemManager.EvolvePart FirstSortMergedPass
        {
            get
            {
                return firstSortMergedPass;
            }
        }

        public int FirstSortMergedPassCount
        {
            get
            {
                return firstSortMergedPassCount;
            }
        }

        public HxFxSystemManager.EvolvePart CheckSortPass
        {
            get
            {
                return checkSortPass;
            }
        }

        public int SkipSortPassCount
        {
            get
            {
                return skipSortPassCount;
            }
        }

        public bool DoRepackPass
        {
            get
            {
                return doRepackPass;
            }
            set
            {
                this.doRepackPass = value;
            }
        }

        public bool DoFirstSortMergedPass
        {
            get
            {
                return doFirstSortMergedPass;
            }
            set
            {
                this.doFirstSortMergedPass = value;
            }
        }

        public bool UseDispatchIndirectForSort
        {
            get
            {
                return useDispatchIndirectForSort;
            }
        }

        /// <summary>
        /// Loads all ten sorting passes through EvolvePart.LoadIFP, each with the same false
        /// argument. Load calls this before loading the outputs.
        /// </summary>
        void LoadSort()
        {
            {
                HxFxSystemManager.EvolvePart.LoadIFP(this.preSortDispatchIndirectPass, false);
                HxFxSystemManager.EvolvePart.LoadIFP(this.firstPreSortPass, false);
                HxFxSystemManager.EvolvePart.LoadIFP(this.secondPreSortPass, false);

                HxFxSystemManager.EvolvePart.LoadIFP(this.repackPrefixSumPass, false);
                HxFxSystemManager.EvolvePart.LoadIFP(this.firstRepackPass, false);

                HxFxSystemManager.EvolvePart.LoadIFP(this.parallelMergeSortPass, false);
                HxFxSystemManager.EvolvePart.LoadIFP(this.quickSortPass, false);
                HxFxSystemManager.EvolvePart.LoadIFP(this.firstSortMergedPass, false);
                HxFxSystemManager.EvolvePart.LoadIFP(this.checkSortPass, false);
                HxFxSystemManager.EvolvePart.LoadIFP(this.dispatchIndirectPass, false);
            }
        }

        public bool UseTextureAtlas
        {
            get
            {
                return useTextureAtlas;
            }
        }


        public string TagName
        {
            get
            {
                return tagName;
            }
        }

        public string GlobalExportMaterialPropertyName
        {
            get
            {
                return globalExportMaterialPropertyName;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public bool DoRender
        {
            get
            {
                return this.doRender;
            }
        }

        public bool Deactivated
        {
            get { return this.deactivated; }
            set { this.deactivated = value; }
        }

        public RenderOutput[] RenderOutputs
        {
            get
            {
                return this.renderOutputs;
            }
        }

        public int ParticleCountUpperBound
        {
            get
            {
                return this.particleCountUpperBound;
            }
        }

        public int VisualParticlePixelCount
        {
            get
            {
                return this.visualParticlePixelCount;
            }
        }

        public int VisualFirstPixelIndex
        {
            get { return this.visualFirstPixelIndex; }
        }

        public int SortFirstPixelIndex
        {
            get { return this.sortFirstPixelIndex; }
        }

        public int MaxParticleCount
        {
            get { return this.maxParticleCount; }
        }

        public int PrimitivePerParticleCount
        {
            get
            {
                return this.primitivePerParticleCount;
            }
        }

        /// <summary>
        /// Returns the layer's renderer context index, not a camera layer.
        /// </summary>
        public int CameraLayerIndex
        {
            get
            {
                return this.rendererContextIndex;
            }
        }

        /// <summary>
        /// Pass1 always uses lines; every other mode uses the serialized meshTopology.
        /// </summary>
        public MeshTopology TopologyToUse(HxFxSystemComponentRenderer.RenderModeEnum renderMode)
        {
            MeshTopology meshTopologyToUse = renderMode == HxFxSystemComponentRenderer.RenderModeEnum.Pass1 ? MeshTopology.Lines : meshTopology;
            return meshTopologyToUse;
        }

        /// <summary>
        /// Example: Pass1 maps to Lines and returns vertexPerPrimitiveTopologyLine (8 by default),
        /// Triangles returns 6 by default and Points returns 1. Any other topology, such as Quads,
        /// returns 0.
        /// </summary>
        public int VertexCountPerPrimitive(HxFxSystemComponentRenderer.RenderModeEnum renderMode)
        {
            MeshTopology meshTopologyToUse = TopologyToUse(renderMode);
            switch (meshTopologyToUse)
            {
                case MeshTopology.Lines:
                    return vertexPerPrimitiveTopologyLine;
                case MeshTopology.Triangles:
                    return vertexPerPrimitiveTopologyTriangle;
                case MeshTopology.Points:
                    return 1;
                default:
                    return 0;
            }
        }

        #endregion

        #region LoadLifecycle

        /// <summary>
        /// Reserves this layer's slices of two pixel ranges whose cursors the caller threads
        /// through successive layers by ref. Example: VisualParticlePixelCount 8,
        /// visualFirstPixelIndex 20, maxParticleCount 100. Since 20 % 8 = 4, the start rounds up to
        /// (1 + 2) * 8 = 24 and the caller's cursor becomes 24 + 800 = 824. With
        /// SortParticlePixelCount 2 and a sort start of 50, the layer keeps 50 and passes 250 on.
        /// The sort start is not aligned.
        /// </summary>
        public void Load(int layerIndex, int maxParticleCount, ref int visualFirstPixelIndex, ref int sortFirstPixelIndex)
        {
            // Already-aligned starts, and negative ones whose remainder is not above zero, are
            // kept unchanged.
            if ((visualFirstPixelIndex % this.VisualParticlePixelCount) > 0)
            {
                visualFirstPixelIndex = (1 + (visualFirstPixelIndex / this.VisualParticlePixelCount)) * this.VisualParticlePixelCount;
            }

            this.visualFirstPixelIndex = visualFirstPixelIndex;
            this.sortFirstPixelIndex = sortFirstPixelIndex;
            this.maxParticleCount = maxParticleCount;

            this.LoadSort();
            this.LoadRuntime(layerIndex);

            visualFirstPixelIndex += maxParticleCount * this.VisualParticlePixelCount;
            sortFirstPixelIndex += maxParticleCount * this.SortParticlePixelCount;
            
            // Sets the loaded flag inherited from HxFxScriptableObject, which OnDestroy checks.
            this.loaded = true;
        }

        /// <summary>
        /// Unloads every RenderOutput and resets the layer index, both pixel starts and the
        /// particle count to -1.
        /// </summary>
        public void Unload()
        {
            this.loaded = false;

            this.UnloadRuntime();

            this.visualFirstPixelIndex = -1;
            this.sortFirstPixelIndex = -1;
            this.maxParticleCount = -1;
        }

        /// <summary>
        /// Unity calls OnDestroy when the asset is destroyed. Unloading here releases the command
        /// buffers and material copies the outputs still hold.
        /// </summary>
        public void OnDestroy()
        {
            if (this.loaded)
            {
                this.Unload();
            }
        }
        #endregion

        /// <summary>
        /// Sets only _repackPassSubPart on the given property block.
        /// </summary>
        public void AddDebugRenderParameters(IHxFxSystem hxFxSystemManager, int rendererContextIndex, int renderLayerIndex, Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
        {
            materialPropertyBlock.SetFloat("_repackPassSubPart", this.repackPassSubPart);
        }
    }
}
