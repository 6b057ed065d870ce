/*
 * Collects circles from hooked renderers and draws them on each camera pre-cull pass. Circles are
 * pooled through CreateCircle and ReleaseCircle. ShowCircle and HideCircle keep the visible ones
 * in a dense list, and each circle remembers its slot in it. With instancing on, each visible
 * circle is packed into texels of a lookup texture and added as an instance to a per-layer block
 * of the instancing service; otherwise it is drawn with Graphics.DrawMesh and per-circle material
 * properties. Load relies on the hook handler and instancing service found by BindServices;
 * without them no hook is added and materials keep mesh index -1.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Video;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;


/// <summary>
/// Registers itself as ICircleRendererService for its renderer context only after its dependencies
/// are bound.
/// </summary>
public class CircleRendererManager : GalaxyViewTechniqueAncillary, ICircleRendererService, IGraphicsService
{
    /// <summary>
    /// True from the end of Load until the start of Unload.
    /// </summary>
    public bool Loaded
    {
        get
        {
            return this.loaded;
        }
    }
    /// <summary>
    /// Context index used for every service lookup and registration made by this manager.
    /// </summary>
    public int RendererContextIndex
    {
        get
        {
            return this.rendererContextIndex;
        }
    }

    /// <summary>
    /// A linear search returns the existing index for a material seen before, so the value a circle
    /// stores as MaterialType stays stable. A new material is appended, giving indices 0, 1, 2 in
    /// insertion order. It is registered with the instancing service at once; if that service isn't
    /// bound yet, the entry keeps mesh index -1 and Load registers it later.
    /// </summary>
    public int GetOrAddMaterialType(Material material)
    {
        for (int i = 0; i < this.materialAndInstanciedMeshHolderMeshIndexs.Count; i++)
        {
            if (this.materialAndInstanciedMeshHolderMeshIndexs[i].Material == material)
            {
                return i;
            }
        }
        int meshIndex = this.RegisterMaterialReturnMeshIndex(material);
        this.materialAndInstanciedMeshHolderMeshIndexs.Add(new CircleRendererManager.MaterialAndInstanciedMeshHolderMeshIndex(material, meshIndex));
        return this.materialAndInstanciedMeshHolderMeshIndexs.Count - 1;
    }

    /// <summary>
    /// A set matches only with the same length and the same material at each position, so order
    /// matters. Results are offset by BaseIndexForMultipleMaterial: the third distinct set returns
    /// 1000 + 2 = 1002, which is how the draw code tells sets from single materials.
    /// </summary>
    public int GetOrAddMaterialType(Material[] materials)
    {
        for (int i = 0; i < this.materialArrayAndInstanciedMeshHolderMeshIndexs.Count; i++)
        {
            CircleRendererManager.MaterialArrayAndInstanciedMeshHolderMeshIndex materialArrayAndInstanciedMeshHolderMeshIndex = this.materialArrayAndInstanciedMeshHolderMeshIndexs[i];
            if (materialArrayAndInstanciedMeshHolderMeshIndex.Materials.Length == materials.Length)
            {
                bool materialsMatch = true;
                for (int j = 0; j < materials.Length; j++)
                {
                    if (materials[j] != materialArrayAndInstanciedMeshHolderMeshIndex.Materials[j])
                    {
                        materialsMatch = false;
                        break;
                    }
                }
                if (materialsMatch)
                {
                    return CircleRendererManager.BaseIndexForMultipleMaterial + i;
                }
            }
        }
        // Each material in the set gets its own mesh index, so a circle using the set becomes one
        // instance per material.
        int[] array = new int[materials.Length];
        for (int k = 0; k < materials.Length; k++)
        {
            array[k] = this.RegisterMaterialReturnMeshIndex(materials[k]);
        }
        // The entry keeps the caller's array itself, so later changes to that array change this
        // entry.
        this.materialArrayAndInstanciedMeshHolderMeshIndexs.Add(new CircleRendererManager.MaterialArrayAndInstanciedMeshHolderMeshIndex(materials, array));
        return CircleRendererManager.BaseIndexForMultipleMaterial + this.materialArrayAndInstanciedMeshHolderMeshIndexs.Count - 1;
    }

    /// <summary>
    /// Hooked renderers get OnPreRender(camera) on every pre-cull pass that passes the layer test,
    /// before any circle is encoded or drawn.
    /// </summary>
    public void AddHook(ICircleRenderer hookedObject)
    {
        this.circleRenderers.Register(hookedObject, true);
    }

    public void RemoveHook(ICircleRenderer hookedObject)
    {
        this.circleRenderers.Unregister(hookedObject);
    }

    /// <summary>
    /// Polls once per frame (yield null) until the camera pre-render hook handler exists for this
    /// context, then does the same for the instancing service unless instancing is disabled, then
    /// binds the video state service. Only after that is the manager published, so whoever finds
    /// ICircleRendererService finds these dependencies set.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        while (this.cameraPreRenderHookHandler == null)
        {
            this.cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(this.rendererContextIndex);
            if (this.cameraPreRenderHookHandler == null)
            {
                yield return null;
            }
        }
        if (!this.disableInstancing)
        {
            while (null == this.instancingRendererService)
            {
                this.instancingRendererService = Cyrotor.Unity.Graphics.Services.GetService<IInstancingRendererService>(this.rendererContextIndex);
                if (null == this.instancingRendererService)
                {
                    yield return null;
                }
            }
        }
        // The video state service is passed to the lookup texture update on each instanced frame.
        yield return this.BindService<IVideoStateService>(delegate (IVideoStateService service)
        {
            this.videoStateService = service;
        });
        Cyrotor.Unity.Graphics.Services.AddService<ICircleRendererService>(this.rendererContextIndex, this);
    }

    /// <summary>
    /// Only withdraws the registration; the bound references are cleared in Unload.
    /// </summary>
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        Cyrotor.Unity.Graphics.Services.RemoveService<ICircleRendererService>(this.rendererContextIndex, this);
    }

    /// <summary>
    /// The hook goes on the handler found by BindServices, and that handler is remembered
    /// separately so Unload removes the hook from the same object it was added to.
    /// </summary>
    public override IEnumerator Load()
    {
        yield return base.Load();
        if (this.cameraPreRenderHookHandler != null)
        {
            this.cameraPreRenderHookHandler.OnPreCullHook += new CameraPreRenderHookHandler.OnRenderHookDelegate(this.OnPreCullHook);
            this.cameraPreRenderHookHandlerWhereHookIsRegistered = this.cameraPreRenderHookHandler;
        }
        // Shader property IDs used by the non-instanced draw path.
        InitMaterialPropertyId();
        // One block slot per primitive layer, filled lazily on the first instanced frame.
        this.instanciedMeshBlocks = new InstanciedMeshBlock[PrimitiveLayer.Count];
        {
            // 256 / 8 gives 32 circles per texture row.
            int submeshWidthPixel = 256;
            this.encodedCirclePerLine = submeshWidthPixel / EncodedCirclePixelCount;
        }
        {
            // The width is 32 × 8 = 256 texels, so a circle's eight texels never straddle two
            // rows. The height is maxCircleCount / 32 rounded up: the default 10000 gives 312 with
            // 16 left over, so 313 rows.
            int submeshWidthPixel = this.encodedCirclePerLine * EncodedCirclePixelCount;
            int submeshHeightPixel = this.maxCircleCount / this.encodedCirclePerLine;
            if (submeshHeightPixel * this.encodedCirclePerLine < this.maxCircleCount)
            {
                submeshHeightPixel++;
            }
            this.encodedCircleDataLookupTextureHandler = new LookupTextureHandler(string.Empty, submeshWidthPixel, submeshHeightPixel, TextureWrapMode.Repeat, FilterMode.Point);
        }
        // With the defaults (radius 100, width 10), the factors are (655.35, 6553.5, 2.55, 25.5).
        // EncodeCircle uses x for the 16-bit radius and w for the 8-bit width, so radius 50
        // encodes as 32767 and width 5 as 127.
        this.maxCircleValues = new Vector4(this.maxCircleRadius, this.maxCircleWidth, 0f, 0f);
        this.max16And8BitValueOverCircleValues = new Vector4(ushort.MaxValue / this.maxCircleValues.x, ushort.MaxValue / this.maxCircleValues.y, byte.MaxValue / this.maxCircleValues.x, byte.MaxValue / this.maxCircleValues.y);
        // The mesh, maxCircleValues and the lookup texture must exist before the loops below,
        // because RegisterMaterialReturnMeshIndex hands them to the instancing material and the
        // mesh holder.
        this.InitUnityMesh();
        // Materials added before the instancing service was bound still hold mesh index -1 and are
        // registered now. The struct fields are readonly, so the list slot is replaced.
        for(int i = 0; i < this.materialAndInstanciedMeshHolderMeshIndexs.Count; i++)
        {
            if(this.materialAndInstanciedMeshHolderMeshIndexs[i].MeshIndex == -1)
            {
                Material matToLoad = this.materialAndInstanciedMeshHolderMeshIndexs[i].Material;
                int meshIndex = this.RegisterMaterialReturnMeshIndex(matToLoad);
                this.materialAndInstanciedMeshHolderMeshIndexs[i] = new CircleRendererManager.MaterialAndInstanciedMeshHolderMeshIndex(matToLoad, meshIndex);
            }
        }
        // Each set's MeshIndices array is a reference held by the stored entry, so filling its -1
        // slots updates the entry in place.
        for (int i = 0; i < this.materialArrayAndInstanciedMeshHolderMeshIndexs.Count; i++)
        {
            CircleRendererManager.MaterialArrayAndInstanciedMeshHolderMeshIndex materialArrayToLoad = this.materialArrayAndInstanciedMeshHolderMeshIndexs[i];
            for (int j = 0; j < materialArrayToLoad.MeshIndices.Length; j++)
            {
                if (materialArrayToLoad.MeshIndices[j] == -1)
                {
                    materialArrayToLoad.MeshIndices[j] = this.RegisterMaterialReturnMeshIndex(materialArrayToLoad.Materials[j]);
                }
            }
        }
        this.loaded = true;
        yield break;
    }

    /// <summary>
    /// Clears loaded before teardown. The mesh is destroyed immediately and the property block
    /// dropped; the next Load builds both again.
    /// </summary>
    public override void Unload()
    {
        this.loaded = false;
        base.Unload();
        if (this.circleMesh != null)
        {
            UnityEngine.Object.DestroyImmediate(this.circleMesh);
            this.circleMesh = null;
            this.materialPropertyBlock = null;
        }

        if (this.cameraPreRenderHookHandlerWhereHookIsRegistered != null)
        {
            // Removes the hook from the handler it was actually added to, which may differ from
            // the current cameraPreRenderHookHandler.
            this.cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= new CameraPreRenderHookHandler.OnRenderHookDelegate(this.OnPreCullHook);
        }
        this.cameraPreRenderHookHandlerWhereHookIsRegistered = null;
        this.cameraPreRenderHookHandler = null;
        // Every non-null per-layer block goes back to the instancing service's holders before the
        // block array and service reference are dropped.
        if (this.instanciedMeshBlocks != null && this.instancingRendererService != null)
        {
            InstanciedMeshHolders instanciedMeshHolders = this.instancingRendererService.GetInstanciedMeshHolders();
            if (instanciedMeshHolders != null)
            {
                for (int i = 0; i < this.instanciedMeshBlocks.Length; i++)
                {
                    if (this.instanciedMeshBlocks[i] != null)
                    {
                        instanciedMeshHolders.ReleaseInstanciedMeshBlock(this.instanciedMeshBlocks[i]);
                    }
                }
            }
            this.instanciedMeshBlocks = null;
            this.instancingRendererService = null;
        }
        if (this.encodedCircleDataLookupTextureHandler != null)
        {
            this.encodedCircleDataLookupTextureHandler.Unload();
            this.encodedCircleDataLookupTextureHandler = null;
        }
        // Dropped so OnPreCullHook looks the filter service up again after the next Load.
        this.primitiveMaskFilterService = null;
    }

    /// <summary>
    /// The first five property names are set per circle on the non-instanced path; the encoded
    /// texture and max values are set on instancing materials.
    /// </summary>
    private static readonly string RadiusMaterialPropertyName = "_Radius";

    private static readonly string AxisMaterialPropertyName = "_Axis";

    private static readonly string OrthogonalAxisMaterialPropertyName = "_OrthogonalAxis";

    private static readonly string WidthMaterialPropertyName = "_Width";

    private static readonly string ColorMaterialPropertyName = "_Color";

    private static readonly string EncodedCircleTextureMaterialPropertyName = "_EncodedCircleTexture";

    private static readonly string MaxCircleValueMaterialPropertyName = "_MaxCircleValues";

    /// <summary>
    /// MaterialType values at or above this index into the material-set list (value − 1000); values
    /// below it index the single-material list.
    /// </summary>
    private static readonly int BaseIndexForMultipleMaterial = 1000;

    /// <summary>
    /// Texels reserved per circle in the lookup texture; EncodeCircle fills seven of them (0–6).
    /// </summary>
    private static readonly int EncodedCirclePixelCount = 8;

    [SerializeField]
    [HideInInspector]
    private int rendererContextIndex;

    /// <summary>
    /// Sets the lookup texture height in Load, so a change takes effect only on the next Load.
    /// </summary>
    [SerializeField]
    private int maxCircleCount = 10000;

    /// <summary>
    /// Largest radius the 16-bit encoding can hold; larger radii clamp to 65535. It is also written
    /// to _MaxCircleValues.
    /// </summary>
    [SerializeField]
    private float maxCircleRadius = 100f;

    /// <summary>
    /// Largest width the 8-bit encoding can hold; wider circles clamp to 255.
    /// </summary>
    [SerializeField]
    private float maxCircleWidth = 10f;

    /// <summary>
    /// When set, the instancing service is never looked up and every circle is drawn with
    /// Graphics.DrawMesh.
    /// </summary>
    [SerializeField]
    private bool disableInstancing;

    private IVideoStateService videoStateService;

    private IPrimitiveMaskFilterService primitiveMaskFilterService;

    private Mesh circleMesh;

    private MaterialPropertyBlock materialPropertyBlock;

    /// <summary>
    /// Single materials; a circle's MaterialType is its position in this list.
    /// </summary>
    private List<CircleRendererManager.MaterialAndInstanciedMeshHolderMeshIndex> materialAndInstanciedMeshHolderMeshIndexs = new List<MaterialAndInstanciedMeshHolderMeshIndex>();

    /// <summary>
    /// Material sets; a circle's MaterialType minus 1000 is its position in this list.
    /// </summary>
    private List<CircleRendererManager.MaterialArrayAndInstanciedMeshHolderMeshIndex> materialArrayAndInstanciedMeshHolderMeshIndexs = new List<MaterialArrayAndInstanciedMeshHolderMeshIndex>();

    private CameraPreRenderHookHandler cameraPreRenderHookHandler;

    /// <summary>
    /// The handler OnPreCullHook was added to, kept for removal in Unload.
    /// </summary>
    private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;

    private IInstancingRendererService instancingRendererService;

    /// <summary>
    /// Lookup texture holding the packed data of every visible circle for the instancing shader.
    /// </summary>
    private LookupTextureHandler encodedCircleDataLookupTextureHandler;

    private int encodedCirclePerLine;

    /// <summary>
    /// (maxCircleRadius, maxCircleWidth, 0, 0), written to each instancing material.
    /// </summary>
    private Vector4 maxCircleValues;

    /// <summary>
    /// Factors that turn a radius or width into its 16-bit or 8-bit encoded value.
    /// </summary>
    private Vector4 max16And8BitValueOverCircleValues;

    /// <summary>
    /// Visible circles; each circle's InternalIndex is its position here.
    /// </summary>
    private List<CircleToRender> circleToRenders = new List<CircleToRender>();

    /// <summary>
    /// Released circles awaiting reuse, taken from the end.
    /// </summary>
    private List<CircleToRender> unusedCircleToRenders = new List<CircleToRender>();

    /// <summary>
    /// Instanced blocks indexed by PrimitiveLayer.Index.
    /// </summary>
    private InstanciedMeshBlock[] instanciedMeshBlocks;

    private bool loaded;

    /// <summary>
    /// Union of every layer ever passed to CreateCircle and never cleared, so OnPreCullHook can
    /// skip passes where none of those layers is enabled.
    /// </summary>
    private int allCirclesLayerIndexMask;
    
    /// <summary>
    /// -1 means the IDs haven't been looked up yet; static, so they are shared by all instances.
    /// </summary>
    private static int radiusMaterialPropertyId = -1;
    private static int axisMaterialPropertyId = -1;
    private static int orthogonalAxisMaterialPropertyId = -1;
    private static int widthMaterialPropertyId = -1;
    private static int colorMaterialPropertyId = -1;
    private InplaceLinkedList<ICircleRenderer> circleRenderers = new InplaceLinkedList<ICircleRenderer>();

    /// <summary>
    /// Reuses the most recently released circle when one is pooled, otherwise allocates a new one.
    /// Either way the circle is not drawn until ShowCircle is called.
    /// </summary>
    public CircleToRender CreateCircle(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, float radius, float width, Color32 color, int materialType, PrimitiveLayer.Index layerIndex)
    {
        this.allCirclesLayerIndexMask = (this.allCirclesLayerIndexMask | (int)PrimitiveLayer.IndexToMask(layerIndex));
        if (this.unusedCircleToRenders.Count > 0)
        {
            CircleToRender circleToRender = this.unusedCircleToRenders[this.unusedCircleToRenders.Count - 1];
            this.unusedCircleToRenders.RemoveAt(this.unusedCircleToRenders.Count - 1);
            circleToRender.SetLayerIndex(layerIndex);
            circleToRender.Init(position, axis, orthogonalAxis, radius, width, color, materialType);
            return circleToRender;
        }
        return new CircleToRender(position, axis, orthogonalAxis, radius, width, color, materialType, layerIndex);
    }

    /// <summary>
    /// Hides the circle first if needed, so the visible list never holds a pooled circle.
    /// </summary>
    public void ReleaseCircle(CircleToRender circleToRender)
    {
        if (circleToRender.Visible)
        {
            this.HideCircle(circleToRender);
        }
        this.unusedCircleToRenders.Add(circleToRender);
    }

    /// <summary>
    /// Appends the circle and records its slot so HideCircle can remove it without a search.
    /// </summary>
    public void ShowCircle(CircleToRender circleToRender)
    {
        this.circleToRenders.Add(circleToRender);
        circleToRender.InternalIndex = this.circleToRenders.Count - 1;
        circleToRender.Visible = true;
    }

    /// <summary>
    /// Removes in constant time by moving the last visible circle into the freed slot, which
    /// changes draw order.
    /// </summary>
    public void HideCircle(CircleToRender circleToRender)
    {
        int internalIndex = circleToRender.InternalIndex;
        // Example: with [A, B, C], hiding A copies C to slot 0 and sets its index to 0, leaving
        // [C, B]. Hiding the last circle copies it onto itself and then removes it.
        this.circleToRenders[internalIndex] = this.circleToRenders[this.circleToRenders.Count - 1];
        this.circleToRenders[internalIndex].InternalIndex = internalIndex;
        this.circleToRenders.RemoveAt(this.circleToRenders.Count - 1);
        circleToRender.InternalIndex = -1;
        circleToRender.Visible = false;
    }

    protected void OnPreCullHook(Camera camera)
    {
        // Enabled layers are the preference mask, narrowed by the filter service's current mask
        // when that service exists.
        ulong layerMask = GameManager.Preferences.GameGraphicSettings.PrimitiveLayerMask;
        // Looked up on each pass until found, since the filter service may be registered after
        // this manager.
        if (this.primitiveMaskFilterService == null)
        {
            this.primitiveMaskFilterService = Cyrotor.Unity.Graphics.Services.GetService<IPrimitiveMaskFilterService>(this.rendererContextIndex);
        }
        if (this.primitiveMaskFilterService != null)
        {
            layerMask &= this.primitiveMaskFilterService.GetCurrentPrimitiveMask();
        }
        // Skips the pass, including the OnPreRender calls, when no layer any circle was created on
        // is enabled.
        if (((long)layerMask & this.allCirclesLayerIndexMask) == 0L)
        {
            return;
        }
        int drawLayer = 0;
        if (camera.cullingMask == 0)
        {
            if (drawLayer == -1)
            {
                Diagnostics.LogError("The camera used {0} has a null culling mask, the particle will not be visible", new object[]
                {
                    camera.name
                });
            }
        }
        else
        {
            // Picks the lowest layer the camera renders: a culling mask of 0b1100 gives draw layer
            // 2.
            for (int i = 0; i < 32; i++)
            {
                if ((camera.cullingMask & 1 << i) != 0)
                {
                    drawLayer = i;
                    break;
                }
            }
        }
        // Hooked renderers run first, so circles they create, show or hide this pass are included.
        this.circleRenderers.Start();
        ICircleRenderer circleRenderer;
        while ((circleRenderer = this.circleRenderers.Next()) != null)
        {
            circleRenderer.OnPreRender(camera);
        }
        this.circleRenderers.End();
        if (GameManager.Preferences.GameGraphicSettings.UseInstancingForCircle && !this.disableInstancing)
        {
            InstanciedMeshHolders instanciedMeshHolders = this.instancingRendererService.GetInstanciedMeshHolders();
            // Blocks are created lazily per layer; blocks inserted last pass are taken out and
            // cleared so they can be rebuilt from scratch.
            for (int j = 0; j < this.instanciedMeshBlocks.Length; j++)
            {
                if (this.instanciedMeshBlocks[j] == null)
                {
                    this.instanciedMeshBlocks[j] = this.instancingRendererService.GetInstanciedMeshHolders().GetOrCreateInstanciedMeshBlock(0, PrimitiveLayer.IndexToMask((PrimitiveLayer.Index)j), 1);
                }
                if (this.instanciedMeshBlocks[j].Inserted)
                {
                    instanciedMeshHolders.RemoveInstanciedMeshBlock(this.instanciedMeshBlocks[j]);
                    this.instanciedMeshBlocks[j].Clear();
                }
            }
            // Positions are quantised against the holders' bounding box and scale.
            Vector4 bboxMin = instanciedMeshHolders.BBoxMin;
            Vector4 max24BitValueOverBBoxExtent = instanciedMeshHolders.Max24BitValueOverBBoxExtent;
            Color32[] colorBuffer = this.encodedCircleDataLookupTextureHandler.ColorBuffer;
            for (int k = 0; k < this.circleToRenders.Count; k++)
            {
                CircleToRender circleToRender = this.circleToRenders[k];
                // A single-material circle is encoded only when its MaterialType indexes the
                // single-material list and its layer is enabled.
                if (circleToRender.MaterialType < this.materialAndInstanciedMeshHolderMeshIndexs.Count && circleToRender.MaterialType < CircleRendererManager.BaseIndexForMultipleMaterial && ((ulong)circleToRender.LayerMask & layerMask) != 0UL)
                {
                    InstanciedMeshBlock instanciedMeshBlock = this.instanciedMeshBlocks[(int)circleToRender.LayerIndex];
                    // Indices start at 1, so texels 0–7 stay unused and the circle in slot 0
                    // writes texels 8–14. The instance color carries the same index back to these
                    // texels.
                    int circleIndex = k + 1;
                    EncodeCircle(bboxMin, max24BitValueOverBBoxExtent, this.max16And8BitValueOverCircleValues, colorBuffer, circleToRender, circleIndex);
                    int meshIndex = this.materialAndInstanciedMeshHolderMeshIndexs[circleToRender.MaterialType].MeshIndex;
                    AddCircleInstance(instanciedMeshHolders, instanciedMeshBlock, circleIndex, meshIndex);
                }
                // A set circle is encoded once and gets one instance per material, all pointing at
                // the same texels.
                if (circleToRender.MaterialType >= CircleRendererManager.BaseIndexForMultipleMaterial && ((ulong)circleToRender.LayerMask & layerMask) != 0UL)
                {
                    InstanciedMeshBlock multiMaterialMeshBlock = this.instanciedMeshBlocks[(int)circleToRender.LayerIndex];
                    int multiMaterialCircleIndex = k + 1;
                    EncodeCircle(bboxMin, max24BitValueOverBBoxExtent, this.max16And8BitValueOverCircleValues, colorBuffer, circleToRender, multiMaterialCircleIndex);
                    CircleRendererManager.MaterialArrayAndInstanciedMeshHolderMeshIndex materialArrayAndInstanciedMeshHolderMeshIndex = this.materialArrayAndInstanciedMeshHolderMeshIndexs[circleToRender.MaterialType - CircleRendererManager.BaseIndexForMultipleMaterial];
                    for (int l = 0; l < materialArrayAndInstanciedMeshHolderMeshIndex.MeshIndices.Length; l++)
                    {
                        int setMeshIndex = materialArrayAndInstanciedMeshHolderMeshIndex.MeshIndices[l];
                        AddCircleInstance(instanciedMeshHolders, multiMaterialMeshBlock, multiMaterialCircleIndex, setMeshIndex);
                    }
                }
            }
            // Only blocks that received instances are sorted and handed back to the holders.
            for (int m = 0; m < this.instanciedMeshBlocks.Length; m++)
            {
                if (!this.instanciedMeshBlocks[m].Empty)
                {
                    this.instanciedMeshBlocks[m].CloseAndSort();
                    instanciedMeshHolders.AddInstanciedMeshBlock(this.instanciedMeshBlocks[m]);
                }
            }
            // Uploads the rewritten color buffer to the lookup texture after all circles are
            // packed.
            this.encodedCircleDataLookupTextureHandler.MarkAsDirty();
            this.encodedCircleDataLookupTextureHandler.Update(this.videoStateService, true);
        }
        else if (this.instancingRendererService != null && this.instanciedMeshBlocks != null)
        {
            // When instancing is switched off, the blocks are released so the holders stop drawing
            // them. If it is switched back on, they are recreated lazily.
            InstanciedMeshHolders releasedMeshHolders = this.instancingRendererService.GetInstanciedMeshHolders();
            for (int n = 0; n < this.instanciedMeshBlocks.Length; n++)
            {
                if (this.instanciedMeshBlocks[n] != null)
                {
                    releasedMeshHolders.ReleaseInstanciedMeshBlock(this.instanciedMeshBlocks[n]);
                    this.instanciedMeshBlocks[n] = null;
                }
            }
        }
        if (!GameManager.Preferences.GameGraphicSettings.UseInstancingForCircle || this.disableInstancing)
        {
            Camera drawCamera = camera;
            if (GameManager.Preferences.GameGraphicSettings.ShowInstancingMeshInScene)
            {
                // A null camera makes Graphics.DrawMesh draw in every camera, including the scene
                // view.
                drawCamera = null;
            }
            for (int renderIndex = 0; renderIndex < this.circleToRenders.Count; renderIndex++)
            {
                CircleToRender drawnCircle = this.circleToRenders[renderIndex];
                Matrix4x4 circleMatrix = Matrix4x4.identity;
                // The matrix only translates; radius, axes, width and color reach the shader as
                // material properties.
                circleMatrix = Matrix4x4.TRS(drawnCircle.Position, Quaternion.identity, Vector3.one);
                this.materialPropertyBlock.SetFloat(CircleRendererManager.radiusMaterialPropertyId, drawnCircle.Radius);
                this.materialPropertyBlock.SetVector(CircleRendererManager.axisMaterialPropertyId, drawnCircle.Axis);
                this.materialPropertyBlock.SetVector(CircleRendererManager.orthogonalAxisMaterialPropertyId, drawnCircle.OrthogonalAxis);
                this.materialPropertyBlock.SetFloat(CircleRendererManager.widthMaterialPropertyId, drawnCircle.Width);
                this.materialPropertyBlock.SetColor(CircleRendererManager.colorMaterialPropertyId, drawnCircle.Color);
                // The property block is filled before this layer test, so circles on disabled
                // layers still overwrite it.
                if (((ulong)drawnCircle.LayerMask & layerMask) != 0UL)
                {
                    if (drawnCircle.MaterialType < CircleRendererManager.BaseIndexForMultipleMaterial)
                    {
                        Material material = this.materialAndInstanciedMeshHolderMeshIndexs[drawnCircle.MaterialType].Material;
                        Graphics.DrawMesh(this.circleMesh, circleMatrix, material, drawLayer, drawCamera, 0, this.materialPropertyBlock);
                    }
                    else
                    {
                        CircleRendererManager.MaterialArrayAndInstanciedMeshHolderMeshIndex drawnMaterialSet = this.materialArrayAndInstanciedMeshHolderMeshIndexs[drawnCircle.MaterialType - CircleRendererManager.BaseIndexForMultipleMaterial];
                        // MeshIndices and Materials were built with equal lengths, so the bound is
                        // safe for both arrays.
                        for (int materialIndex = 0; materialIndex < drawnMaterialSet.MeshIndices.Length; materialIndex++)
                        {
                            Material setMaterial = drawnMaterialSet.Materials[materialIndex];
                            Graphics.DrawMesh(this.circleMesh, circleMatrix, setMaterial, drawLayer, drawCamera, 0, this.materialPropertyBlock);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Resolved once per process; the radius ID doubles as the flag for all five.
    /// </summary>
    private static void InitMaterialPropertyId()
    {
        if (CircleRendererManager.radiusMaterialPropertyId == -1)
        {
            CircleRendererManager.radiusMaterialPropertyId = Shader.PropertyToID(RadiusMaterialPropertyName);
            CircleRendererManager.axisMaterialPropertyId = Shader.PropertyToID(AxisMaterialPropertyName);
            CircleRendererManager.orthogonalAxisMaterialPropertyId = Shader.PropertyToID(OrthogonalAxisMaterialPropertyName);
            CircleRendererManager.widthMaterialPropertyId = Shader.PropertyToID(WidthMaterialPropertyName);
            CircleRendererManager.colorMaterialPropertyId = Shader.PropertyToID(ColorMaterialPropertyName);
        }
    }

    /// <summary>
    /// Builds a ring strip of 8 segments in the XZ plane. There are two vertices per ring point at
    /// the same position, told apart by uv.x (1 and 0); uv.y is the fraction of the way around.
    /// </summary>
    private static void InitUnityMesh(Mesh circleMesh)
    {
        int segmentCount = 8;
        // 9 ring points (the last closes the loop) × 2 = 18 vertices.
        int vertexCount = 2 * (segmentCount + 1);
        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uvs = new Vector2[vertexCount];
        int[] indices = new int[6 * segmentCount];
        // 2π / 8, a 45° step; each point is rotated from the previous one rather than computed
        // from its angle.
        float angleStep = 6.28318548f / segmentCount;
        float sinStep = (float)Math.Sin((double)angleStep);
        float cosStep = (float)Math.Cos((double)angleStep);
        Vector3 point = new Vector3(1f, 0f, 0f);
        for (int i = 0; i <= segmentCount; i++)
        {
            Vector3 nextPoint = new Vector3(point.x * cosStep - point.z * sinStep, 0f, point.z * cosStep + point.x * sinStep);
            vertices[i * 2] = point;
            vertices[i * 2 + 1] = point;
            float vCoordinate = i / (float)segmentCount;
            uvs[i * 2] = new Vector2(1f, vCoordinate);
            uvs[i * 2 + 1] = new Vector2(0f, vCoordinate);
            // Two triangles per segment joining the pair at point i to the pair at i + 1. The
            // modulo never wraps, since the highest index is 2·7 + 3 = 17 < 18.
            if (i < segmentCount)
            {
                indices[i * 6] = i * 2 % vertexCount;
                indices[i * 6 + 1] = (i * 2 + 3) % vertexCount;
                indices[i * 6 + 2] = (i * 2 + 1) % vertexCount;
                indices[i * 6 + 3] = i * 2 % vertexCount;
                indices[i * 6 + 4] = (i * 2 + 2) % vertexCount;
                indices[i * 6 + 5] = (i * 2 + 3) % vertexCount;
            }
            point = nextPoint;
        }
        circleMesh.name = "CircleMesh";
        circleMesh.vertices = vertices;
        circleMesh.uv = uvs;
        circleMesh.SetIndices(indices, MeshTopology.Triangles, 0);
        // The bounds are set to a 1000-unit cube at the origin instead of the unit ring's own
        // bounds.
        circleMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000f);
    }

    /// <summary>
    /// Packs the circle index into red and green and the mesh index into blue and alpha, keeping
    /// the low 16 bits of each. Example: circle index 300 becomes (44, 1).
    /// </summary>
    private static void AddCircleInstance(InstanciedMeshHolders instanciedMeshHolders, InstanciedMeshBlock meshBlock, int circleIndex, int meshIndex)
    {
        int lowByteMask = 255;
        int highByteMask = 65280;
        meshBlock.MeshColors.Add(new Color32((byte)(circleIndex & lowByteMask), (byte)((circleIndex & highByteMask) >> 8), (byte)(meshIndex & lowByteMask), (byte)((meshIndex & highByteMask) >> 8)));
        meshBlock.MeshIndices.Add(meshIndex);
    }

    /// <summary>
    /// Packs one circle into texels circleIndex·8 through circleIndex·8 + 6 of the color buffer.
    /// Values are clamped, not wrapped, when out of range.
    /// </summary>
    private static void EncodeCircle(Vector4 posBBoxMin, Vector4 max24BitValueOverPosBBoxExtent, Vector4 max16And8BitValueOverPosRadiusWidthBBoxExtent, Color32[] colorBuffer, CircleToRender circleToRender, int circleIndex)
    {
        int max8BitValue = 255;
        int max16BitValue = 65535;
        float max16BitValueFloat = 65535f;
        int max24BitValue = 16777215;
        // Position is measured from the bounding box minimum and scaled to 24 bits; points outside
        // the box clamp to 0 or 16777215.
        int encodedX = Math.Max(0, Math.Min(max24BitValue, (int)((circleToRender.Position.x - posBBoxMin.x) * max24BitValueOverPosBBoxExtent.x)));
        int encodedY = Math.Max(0, Math.Min(max24BitValue, (int)((circleToRender.Position.y - posBBoxMin.y) * max24BitValueOverPosBBoxExtent.y)));
        int encodedZ = Math.Max(0, Math.Min(max24BitValue, (int)((circleToRender.Position.z - posBBoxMin.z) * max24BitValueOverPosBBoxExtent.z)));
        int encodedRadius = Math.Max(0, Math.Min(max16BitValue, (int)(circleToRender.Radius * max16And8BitValueOverPosRadiusWidthBBoxExtent.x)));
        int encodedWidth = Math.Max(0, Math.Min(max8BitValue, (int)(circleToRender.Width * max16And8BitValueOverPosRadiusWidthBBoxExtent.w)));
        // Axis components move from [-1, 1] to [0, 1] before being scaled to 16 bits: 0 becomes
        // 0.5, which encodes as 32767.
        Vector3 scaledAxis = (circleToRender.Axis + Vector3.one) * 0.5f;
        Vector3 scaledOrthogonalAxis = (circleToRender.OrthogonalAxis + Vector3.one) * 0.5f;
        int encodedAxisX = Math.Max(0, Math.Min(max16BitValue, (int)(scaledAxis.x * max16BitValueFloat)));
        int encodedAxisY = Math.Max(0, Math.Min(max16BitValue, (int)(scaledAxis.y * max16BitValueFloat)));
        int encodedAxisZ = Math.Max(0, Math.Min(max16BitValue, (int)(scaledAxis.z * max16BitValueFloat)));
        int encodedOrthogonalAxisX = Math.Max(0, Math.Min(max16BitValue, (int)(scaledOrthogonalAxis.x * max16BitValueFloat)));
        int encodedOrthogonalAxisY = Math.Max(0, Math.Min(max16BitValue, (int)(scaledOrthogonalAxis.y * max16BitValueFloat)));
        int encodedOrthogonalAxisZ = Math.Max(0, Math.Min(max16BitValue, (int)(scaledOrthogonalAxis.z * max16BitValueFloat)));
        int byte0Mask = 255;
        int byte1Mask = 65280;
        int byte2Mask = 16711680;
        int firstTexel = circleIndex * EncodedCirclePixelCount;
        // Layout: texels 0–2 hold X, Y, Z in RGB, with the alphas holding axis Y (low, high) and
        // width. Texel 3 holds radius and orthogonal axis Y, texel 4 holds axis X and Z, texel 5
        // holds orthogonal axis X and Z, and texel 6 holds the color.
        colorBuffer[firstTexel] = new Color32((byte)(encodedX & byte0Mask), (byte)((encodedX & byte1Mask) >> 8), (byte)((encodedX & byte2Mask) >> 16), (byte)(encodedAxisY & byte0Mask));
        colorBuffer[firstTexel + 1] = new Color32((byte)(encodedY & byte0Mask), (byte)((encodedY & byte1Mask) >> 8), (byte)((encodedY & byte2Mask) >> 16), (byte)((encodedAxisY & byte1Mask) >> 8));
        colorBuffer[firstTexel + 2] = new Color32((byte)(encodedZ & byte0Mask), (byte)((encodedZ & byte1Mask) >> 8), (byte)((encodedZ & byte2Mask) >> 16), (byte)encodedWidth);
        colorBuffer[firstTexel + 3] = new Color32((byte)(encodedRadius & byte0Mask), (byte)((encodedRadius & byte1Mask) >> 8), (byte)(encodedOrthogonalAxisY & byte0Mask), (byte)((encodedOrthogonalAxisY & byte1Mask) >> 8));
        colorBuffer[firstTexel + 4] = new Color32((byte)(encodedAxisX & byte0Mask), (byte)((encodedAxisX & byte1Mask) >> 8), (byte)(encodedAxisZ & byte0Mask), (byte)((encodedAxisZ & byte1Mask) >> 8));
        colorBuffer[firstTexel + 5] = new Color32((byte)(encodedOrthogonalAxisX & byte0Mask), (byte)((encodedOrthogonalAxisX & byte1Mask) >> 8), (byte)(encodedOrthogonalAxisZ & byte0Mask), (byte)((encodedOrthogonalAxisZ & byte1Mask) >> 8));
        colorBuffer[firstTexel + 6] = circleToRender.Color;
    }

    /// <summary>
    /// Constructs a UnityGraphicObjectPool when its Singleton is null, then creates the mesh and
    /// property block used by both draw paths.
    /// </summary>
    private void InitUnityMesh()
    {
        if(UnityGraphicObjectPool.Singleton == null)
        {
            new UnityGraphicObjectPool();
        }

        this.circleMesh = new Mesh();
        this.materialPropertyBlock = new MaterialPropertyBlock();
        InitUnityMesh(this.circleMesh);
        
    }

    /// <summary>
    /// Needs circleMesh, maxCircleValues and the lookup texture, which Load creates. It gets the
    /// instancing variant of the material, gives it the max values and lookup texture (logging an
    /// error for each missing property), and registers submesh 0 of the circle mesh with the
    /// original material. The returned index is the mesh index.
    /// </summary>
    private int RegisterMaterialReturnMeshIndex(Material material)
    {
        if (this.instancingRendererService != null)
        {
            InstanciedMeshHolders instanciedMeshHolders = this.instancingRendererService.GetInstanciedMeshHolders();
            int meshGenerationOption = 0;
            Material instancingMaterial = instanciedMeshHolders.GetOrCreateInstancingMaterialFromMaterial(material, 1, out meshGenerationOption, "CircleRendererManager");
            if (instancingMaterial.HasProperty(CircleRendererManager.MaxCircleValueMaterialPropertyName))
            {
                instancingMaterial.SetVector(CircleRendererManager.MaxCircleValueMaterialPropertyName, this.maxCircleValues);
            }
            else
            {
                Diagnostics.LogError("Material {0} doesn't have a property [{1}] in [{2}]", new object[]
                {
                    material.name,
                    CircleRendererManager.MaxCircleValueMaterialPropertyName,
                    "CircleRendererManager"
                });
            }
            if (instancingMaterial.HasProperty(CircleRendererManager.EncodedCircleTextureMaterialPropertyName))
            {
                instancingMaterial.SetTexture(CircleRendererManager.EncodedCircleTextureMaterialPropertyName, this.encodedCircleDataLookupTextureHandler.Texture);
            }
            else
            {
                Diagnostics.LogError("Material {0} doesn't have a property [{1}] in [{2}]", new object[]
                {
                    material.name,
                    CircleRendererManager.EncodedCircleTextureMaterialPropertyName,
                    "CircleRendererManager"
                });
            }
            return instanciedMeshHolders.AddOrRetrieveSmallMesh(new InstanciedMeshHolders.MeshAndSubMeshIndex(this.circleMesh, 0), 1, Matrix4x4.identity, material, 256);
        }
        // Without the instancing service the material stays unregistered; Load retries entries
        // holding -1.
        return -1;
    }

    /// <summary>
    /// MeshIndex -1 marks a material not yet registered with the instancing service.
    /// </summary>
    private struct MaterialAndInstanciedMeshHolderMeshIndex
    {
        public MaterialAndInstanciedMeshHolderMeshIndex(Material material, int meshIndex)
        {
            this.Material = material;
            this.MeshIndex = meshIndex;
        }

        public readonly Material Material;

        public readonly int MeshIndex;
    }

    /// <summary>
    /// Materials and MeshIndices are parallel arrays of equal length.
    /// </summary>
    private struct MaterialArrayAndInstanciedMeshHolderMeshIndex
    {
        public MaterialArrayAndInstanciedMeshHolderMeshIndex(Material[] materials, int[] meshIndices)
        {
            this.Materials = materials;
            this.MeshIndices = meshIndices;
        }

        public readonly Material[] Materials;

        public readonly int[] MeshIndices;
    }
}
