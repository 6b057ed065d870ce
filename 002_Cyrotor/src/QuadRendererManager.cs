/*
 * Draws every visible quad of one renderer context with a single shared unit-square mesh, issuing
 * one Graphics.DrawMesh per quad in the camera's pre-cull hook. Quads are pooled: CreateQuad
 * reuses released ones, and ShowQuad and HideQuad keep a densely packed list of visible quads
 * through each quad's InternalIndex. Materials are referenced by index into a list that only
 * grows, and each quad's size, axes, color and atlas data go through one reused
 * MaterialPropertyBlock. BindServices waits for the context's CameraPreRenderHookHandler before
 * publishing the manager as IQuadRendererService. Load then subscribes the hook, registers the
 * default materials and builds the mesh.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuadRendererManager : GalaxyViewTechniqueAncillary, IQuadRendererService, IGraphicsService, IService
{
    /// <summary>
    /// Shader property names that the per-quad property block fills. The matching ids below stay at
    /// -1 until InitMaterialPropertyId resolves them.
    /// </summary>
    private static readonly string AtlasPropertyName = "_MainTex";
    private static readonly string AtlasCoordinatesPropertyName = "_MainTexCoords";
    private static readonly string AtlasDistanceFieldSizePropertyName = "_DistanceFieldSizeInPixel";

    private static readonly string SizeMaterialPropertyName = "_Size";
    private static readonly string AxisMaterialPropertyName = "_Axis";
    private static readonly string OrthogonalAxisMaterialPropertyName = "_OrthogonalAxis";
    private static readonly string ColorMaterialPropertyName = "_Color";



    private static int atlasPropertyId = -1;
    private static int atlasCoordinatesPropertyId = -1;

    private static int sizeMaterialPropertyId = -1;
    private static int axisMaterialPropertyId = -1;
    private static int orthogonalAxisMaterialPropertyId = -1;
    private static int colorMaterialPropertyId = -1;

    private static int atlasDistanceFieldSizePropertyId = -1;

    [Cyrotor.Unity.Graphics.RendererContext.RendererContextAttribute]
    [SerializeField]
    private int rendererContextIndex;

    [SerializeField]
    private Material[] defaultMaterials = new Material[0];

    /// <summary>
    /// Visible quads are kept densely packed, and each quad stores its own slot in InternalIndex.
    /// Released quads wait in the unused list until CreateQuad reuses them.
    /// </summary>
    private List<QuadToRender> quadToRenders = new List<QuadToRender>();
    private List<QuadToRender> unusedQuadToRenders = new List<QuadToRender>();

    private Mesh quadMesh;
    private MaterialPropertyBlock materialPropertyBlock;

    /// <summary>
    /// Material types are indices into this list. The list only grows, so an index that has been
    /// handed out stays valid.
    /// </summary>
    private List<Material> materials = new List<Material>();

    private Cyrotor.Collections.InplaceLinkedList<IQuadRenderer> quadRenderers = new Cyrotor.Collections.InplaceLinkedList<IQuadRenderer>();

    private CameraPreRenderHookHandler cameraPreRenderHookHandler;
    /// <summary>
    /// The handler the pre-cull hook was actually added to, kept so that Unload unsubscribes from
    /// that same object.
    /// </summary>
    private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;
    private IPrimitiveMaskFilterService primitiveMaskFilterService;
    private bool loaded;
    /// <summary>
    /// Union of the layer masks of every quad ever created. It is only widened, never narrowed, and
    /// lets OnPreCullHook skip the whole pass when none of these layers is enabled.
    /// </summary>
    private int allQuadsLayerIndexMask = 0;

    public bool Loaded
    {
        get
        {
            return loaded;
        }
    }

    public int RendererContextIndex
    {
        get
        {
            return rendererContextIndex;
        }
    }

    /// <summary>
    /// Searches by ==. A material already in the list keeps its index; otherwise it is appended.
    /// For example, with defaults A and B loaded first, A is 0, B is 1, and a new material C gets
    /// 2.
    /// </summary>
    public int GetOrAddMaterialType(Material material)
    {
        for (int indexMaterial = 0; indexMaterial < materials.Count; indexMaterial++)
        {
            if (materials[indexMaterial] == material)
            {
                return indexMaterial;
            }
        }
        materials.Add(material);
        return materials.Count - 1;
    }

    /// <summary>
    /// Hooked renderers receive OnPreRender in each pre-cull pass, before the quads are drawn.
    /// </summary>
    public void AddHook(IQuadRenderer hookedObject)
    {
        quadRenderers.Register(hookedObject, true);
    }

    public void RemoveHook(IQuadRenderer hookedObject)
    {
        quadRenderers.Unregister(hookedObject);
    }

    /// <summary>
    /// Polls every frame until the context's camera hook handler exists, so IQuadRendererService is
    /// published only once Load can subscribe to that handler.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        while (cameraPreRenderHookHandler == null)
        {
            cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(rendererContextIndex);
            if (cameraPreRenderHookHandler == null)
            {
                yield return null;
            }
        }
        Cyrotor.Unity.Graphics.Services.AddService<IQuadRendererService>(rendererContextIndex, this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        Cyrotor.Unity.Graphics.Services.RemoveService<IQuadRendererService>(rendererContextIndex);
    }

    public override IEnumerator Load()
    {
        yield return base.Load();

        if (cameraPreRenderHookHandler != null)
        {
            cameraPreRenderHookHandler.OnPreCullHook += OnPreCullHook;
            cameraPreRenderHookHandlerWhereHookIsRegistered = cameraPreRenderHookHandler;
        }

        // Default materials are registered first, so they take the lowest type indices in array
        // order.
        int defaultMaterialCount = defaultMaterials != null ? defaultMaterials.Length : 0;
        for (int indexDefaultMaterial = 0; indexDefaultMaterial < defaultMaterialCount; indexDefaultMaterial++)
        {
            int materialType = GetOrAddMaterialType(defaultMaterials[indexDefaultMaterial]);
        }

        InitMaterialPropertyId();

        InitUnityMesh();


        loaded = true;
    }

    public override void Unload()
    {
        loaded = false;
        base.Unload();

        if (quadMesh != null)
        {
            UnityGraphicObjectPool.Singleton.Release(quadMesh, PrimitiveLayer.Index.PlanetOrbit);
            quadMesh = null;
            materialPropertyBlock = null;
        }
        if (cameraPreRenderHookHandlerWhereHookIsRegistered != null)
        {
            cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= OnPreCullHook;
        }
        cameraPreRenderHookHandlerWhereHookIsRegistered = null;
        cameraPreRenderHookHandler = null;
        primitiveMaskFilterService = null;
    }

    public QuadToRender CreateQuad(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, Vector2 size, Color32 color, int materialType, IAtlasElement atlasElement, PrimitiveLayer.Index layerIndex)
    {
        allQuadsLayerIndexMask |= (int)PrimitiveLayer.IndexToMask(layerIndex);
        // Reuses the most recently released quad, resetting its layer and data, before allocating
        // a new one.
        if (unusedQuadToRenders.Count > 0)
        {
            QuadToRender quad = unusedQuadToRenders[unusedQuadToRenders.Count - 1];
            unusedQuadToRenders.RemoveAt(unusedQuadToRenders.Count - 1);
            quad.SetLayerIndex(layerIndex);
            quad.Init(position, axis, orthogonalAxis, size, color, materialType, atlasElement);
            return quad;
        }
        else
        {
            return new QuadToRender(position, axis, orthogonalAxis, size, color, materialType, atlasElement, layerIndex);
        }
    }

    /// <summary>
    /// A quad's owner must stop using it after release, because CreateQuad can hand it out again.
    /// </summary>
    public void ReleaseQuad(QuadToRender quadToRender)
    {
        if (quadToRender.Visible)
        {
            HideQuad(quadToRender);
        }
        unusedQuadToRenders.Add(quadToRender);
    }

    /// <summary>
    /// Appends the quad to the end and records its slot. The quad must not already be visible, or
    /// it would appear in the list twice.
    /// </summary>
    public void ShowQuad(QuadToRender quadToRender)
    {
        quadToRenders.Add(quadToRender);
        quadToRender.InternalIndex = quadToRenders.Count - 1;
        quadToRender.Visible = true;
    }

    /// <summary>
    /// Removes in constant time by swapping: the last visible quad moves into the freed slot and
    /// takes its index. For example, hiding A in [A, B, C] gives [C, B] with C at 0. The quad must
    /// be visible, since a hidden quad's index is -1.
    /// </summary>
    public void HideQuad(QuadToRender quadToRender)
    {
        int internalIndex = quadToRender.InternalIndex;
        quadToRenders[internalIndex] = quadToRenders[quadToRenders.Count - 1];
        quadToRenders[internalIndex].InternalIndex = internalIndex;
        quadToRenders.RemoveAt(quadToRenders.Count - 1);
        quadToRender.InternalIndex = -1;
        quadToRender.Visible = false;
    }

    protected void OnPreCullHook(Camera camera)
    {
        // Starts from the global preference mask, narrowed by the context's filter service when
        // one exists. The filter service is looked up again each pass until it is found.
        ulong primitiveLayerMask = GameManager.Preferences.GameGraphicSettings.PrimitiveLayerMask;

        if (primitiveMaskFilterService == null)
        {
            primitiveMaskFilterService = Cyrotor.Unity.Graphics.Services.GetService<IPrimitiveMaskFilterService>(rendererContextIndex);
        }
        if (primitiveMaskFilterService != null)
        {
            primitiveLayerMask &= primitiveMaskFilterService.GetCurrentPrimitiveMask();
        }

        if (((long)primitiveLayerMask & allQuadsLayerIndexMask) == 0)
        {
            return;
        }

        // Quads are drawn on the lowest layer in the camera's culling mask so that this camera
        // renders them. For example, a mask of 0b10100000 gives layer 5; an empty mask leaves
        // layer 0.
        int cameraLayer = 0;
        if (camera.cullingMask == 0)
        {
            if (cameraLayer == -1)
            {
                Cyrotor.Diagnostics.LogError("The camera used {0} has a null culling mask, the particle will not be visible", camera.name);
            }
        }
        else
        {
            for (int i = 0; i < 32; i++)
            {
                if ((camera.cullingMask & (1 << i)) != 0)
                {
                    cameraLayer = i;
                    break;
                }
            }
        }

        // Hooked renderers refresh their quads before drawing, so positions follow transforms
        // moved this frame.
        quadRenderers.Start();
        while (true)
        {
            IQuadRenderer quadRenderer = quadRenderers.Next();
            if (quadRenderer != null)
            {
                quadRenderer.OnPreRender(camera);
            }
            else
            {
                break;
            }
        }
        quadRenderers.End();

        // With ShowInstancingMeshInScene set, a null camera is passed, so Unity draws the quads in
        // all cameras.
        Camera cameraForDrawMesh = camera;
        if (GameManager.Preferences.GameGraphicSettings.ShowInstancingMeshInScene)
        {
            cameraForDrawMesh = null;
        }
        int numQuadToRenders = quadToRenders.Count;
        for (int iQuad = 0; iQuad < numQuadToRenders; iQuad++)
        {
            QuadToRender quad = quadToRenders[iQuad];
            if ((primitiveLayerMask & (ulong)quad.LayerMask) == 0)
            {
                continue;
            }
            Matrix4x4 quadMatrix = Matrix4x4.identity;
            // The matrix holds only the translation; size and both axes reach the shader as
            // properties.
            quadMatrix = Matrix4x4.TRS(quad.Position, Quaternion.identity, Vector3.one);

            // Cleared for every quad so that atlas values set for a previous quad are not kept for
            // a quad without an atlas element.
            materialPropertyBlock.Clear();
            materialPropertyBlock.SetVector(sizeMaterialPropertyId, quad.Size);
            materialPropertyBlock.SetVector(axisMaterialPropertyId, quad.Axis);
            materialPropertyBlock.SetVector(orthogonalAxisMaterialPropertyId, quad.OrthogonalAxis);
            materialPropertyBlock.SetColor(colorMaterialPropertyId, quad.Color);

            if (quad.AtlasElement != null)
            {
                materialPropertyBlock.SetTexture(atlasPropertyId, quad.AtlasElement.Atlas.Texture);
                materialPropertyBlock.SetFloat(atlasDistanceFieldSizePropertyId, quad.AtlasElement.Atlas.DistanceFieldSizeInPixel);
                materialPropertyBlock.SetVector(atlasCoordinatesPropertyId, quad.AtlasElement.Coordinates);
            }
            // MaterialType must be an index obtained from GetOrAddMaterialType.
            Material material = materials[quad.MaterialType];

            Graphics.DrawMesh(quadMesh, quadMatrix, material, cameraLayer, cameraForDrawMesh, 0, materialPropertyBlock);
        }
    }

    /// <summary>
    /// The ids are static and shared by all instances; sizeMaterialPropertyId being -1 marks them
    /// as not yet resolved.
    /// </summary>
    private static void InitMaterialPropertyId()
    {
        if (sizeMaterialPropertyId == -1)
        {
            atlasPropertyId = Shader.PropertyToID(AtlasPropertyName);
            atlasCoordinatesPropertyId = Shader.PropertyToID(AtlasCoordinatesPropertyName);
            atlasDistanceFieldSizePropertyId = Shader.PropertyToID(AtlasDistanceFieldSizePropertyName);

            sizeMaterialPropertyId = Shader.PropertyToID(SizeMaterialPropertyName);
            axisMaterialPropertyId = Shader.PropertyToID(AxisMaterialPropertyName);
            orthogonalAxisMaterialPropertyId = Shader.PropertyToID(OrthogonalAxisMaterialPropertyName);
            colorMaterialPropertyId = Shader.PropertyToID(ColorMaterialPropertyName);
        }
    }

    /// <summary>
    /// Builds a unit square in the XY plane, with vertex index x + 2y: 0 is (0,0), 1 is (1,0), 2 is
    /// (0,1) and 3 is (1,1). The square is split into triangles 0-3-1 and 0-2-3.
    /// </summary>
    private static void InitUnityMesh(Mesh quadMesh)
    {
        quadMesh.name = "QuadRendererManager.quadMesh";
        int count = 4;
        Vector3[] vertices = new Vector3[count];
        Vector2[] uvs = new Vector2[count];
        int[] indices = new int[6];
        for (int y = 0; y < 2; y++)
        {
            for (int x = 0; x < 2; x++)
            {
                vertices[x + (y * 2)] = new Vector3(x, y);
                uvs[x + (y * 2)] = new Vector2(x, y);
            }
        }
        indices[0] = 0;
        indices[1] = 3;
        indices[2] = 1;
        indices[3] = 0;
        indices[4] = 2;
        indices[5] = 3;
        quadMesh.vertices = vertices;
        quadMesh.uv = uvs;
        quadMesh.SetIndices(indices, MeshTopology.Triangles, 0);
        // The bounds span 1000 units around the origin instead of the unit square the vertices
        // cover, leaving room for quads resized by the size and axis properties.
        quadMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000f);
    }

    /// <summary>
    /// Packs the low 16 bits of each index into a color: quadIndex goes into red and green, and
    /// meshIndex into blue and alpha. For example, quadIndex 300 gives red 44 and green 1.
    /// </summary>
    private static void AddQuadInstance(InstanciedMeshHolders instanciedMeshHolders, InstanciedMeshBlock meshBlock, int quadIndex, int meshIndex)
    {
        const int Mask0x000000FF = 255;
        const int Mask0x0000FF00 = 255 << 8;

        meshBlock.MeshColors.Add(new Color32((byte)(quadIndex & Mask0x000000FF), (byte)((quadIndex & Mask0x0000FF00) >> 8), (byte)(meshIndex & Mask0x000000FF), (byte)((meshIndex & Mask0x0000FF00) >> 8)));
        meshBlock.MeshIndices.Add(meshIndex);
    }

    /// <summary>
    /// Constructs the pool when Singleton is null, then takes the mesh from it under the
    /// PlanetOrbit slot, the same slot Unload releases it to.
    /// </summary>
    private void InitUnityMesh()
    {
        if (UnityGraphicObjectPool.Singleton == null)
        {
            new UnityGraphicObjectPool();
        }
        quadMesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayer.Index.PlanetOrbit);
        materialPropertyBlock = new MaterialPropertyBlock();

        InitUnityMesh(quadMesh);
    }
}
