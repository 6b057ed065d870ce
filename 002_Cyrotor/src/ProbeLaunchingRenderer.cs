/*
 * Draws probe-launch effects in the galaxy content pass. Each live ProbeLaunchingInstance is drawn
 * with one shared grid mesh, once per render material, using a reused MaterialPropertyBlock that
 * carries its start and end positions, radius, lifetime, speed and packed color indices. Creating
 * an instance takes a slot from the GPU color evolution service and starts fading it in. Releasing
 * starts a fade-out and schedules removal deathDelay seconds later. At each pre-cull the hook
 * first destroys instances whose delay has passed, freeing their color slot, then draws the rest.
 * Load must run before instances are created, since it fetches the color service and builds the
 * mesh and block.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class ProbeLaunchingRenderer : GalaxyViewTechniqueAncillary, IService
{
    #region Nested Types
    /// <summary>
    /// Per-probe draw data. InternalIndex is the instance's position in the renderer's list, kept
    /// current by the swap-and-remove in DestroyProbLaunchingInstance, and set to -1 once
    /// destroyed.
    /// </summary>
    public class ProbeLaunchingInstance
    {
        public Vector3 StartPos;
        public Vector3 EndPos;
        /// <summary>
        /// Radius, LifeTime and Speed go into the _ProbeInfo vector at each draw. The constructor
        /// does not set LifeTime or Speed, so they stay 0 unless a caller assigns them.
        /// </summary>
        public float Radius;
        public float LifeTime;
        public float Speed;

        /// <summary>
        /// This index comes from the caller and is sent packed into the red and green bytes of
        /// _Color. This class neither registers nor frees it.
        /// </summary>
        private int starSystemDockingColorIndex = -1;
        /// <summary>
        /// This slot comes from the color evolution service in CreateProbeLaunchingInstance and is
        /// freed when the instance is destroyed.
        /// </summary>
        private int statusColorIndex = -1;

        private int internalIndex = -1;

        public ProbeLaunchingInstance(Vector3 startPos, Vector3 endPos, float radius, int starSystemDockingColorIndex, int statusColorIndex)
        {
            this.StartPos = startPos;
            this.EndPos = endPos;
            this.Radius = radius;
            this.starSystemDockingColorIndex = starSystemDockingColorIndex;
            this.statusColorIndex = statusColorIndex;
        }

        public int StarSystemDockingColorIndex { get { return starSystemDockingColorIndex; } }
        public int StatusColorIndex { get { return statusColorIndex; } }

        public int InternalIndex
        {
            get
            {
                return internalIndex;
            }
            set
            {
                internalIndex = value;
            }
        }
    }
    #endregion

    #region serialized variables
    [SerializeField]
	private Material[] renderMaterials;

    [SerializeField]
    private float deathDelay = 5f;

    [SerializeField]
    private float fadeInSpeed = 0.03f;

    [SerializeField]
    private float fadeOutSpeed = 0.03f;
    #endregion

    #region private variables
    private bool loaded = false;
    private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;

    /// <summary>
    /// Holds the instances drawn each pre-cull. Their order is not kept, because a removal moves
    /// the last element into the freed position.
    /// </summary>
    private List<ProbeLaunchingInstance> probeLaunchingInstances = new List<ProbeLaunchingInstance>();
    private Mesh unityMesh;
    private MaterialPropertyBlock materialPropertyBlock;

    private IGPUColorEvolutionService colorEvolutionService;

    /// <summary>
    /// Pending removals, each paired with the time after which that instance is destroyed.
    /// </summary>
    private List<KeyValuePair<float, ProbeLaunchingInstance>> deathDateAndProbeLaunchingInstances = new List<KeyValuePair<float, ProbeLaunchingInstance>>();

    private static readonly string ProbeInfoMaterialPropertyName = "_ProbeInfo";
    private static readonly string StartPosPropertyName = "_StartPos";
    private static readonly string EndPosPropertyName = "_EndPos";
    private static readonly string ColorPropertyName = "_Color";

    /// <summary>
    /// -1 marks ids not yet resolved. Since the ids are static, Load resolves them once for all
    /// renderers.
    /// </summary>
    private static int probeInfoMaterialPropertyId = -1;
    private static int startPosPropertyId = -1;
    private static int endPosPropertyId = -1;
    private static int colorPropertyId = -1;
    #endregion

    #region Public 
    /// <summary>
    /// The color must NOT change during the life time.
    /// </summary>
    public ProbeLaunchingInstance CreateProbeLaunchingInstance(Vector3 startPos, Vector3 endPos, float radius, int probDockingColorIndex, Color fadeInColor)
    {
        // The slot starts black and evolves toward fadeInColor at fadeInSpeed, which produces the
        // fade-in.
        int startColorIndex = colorEvolutionService.RegisterColorSlot(Color.black);

        // Start FADE IN based on given fadeInColor
        colorEvolutionService.ChangeColorSlot(startColorIndex, fadeInColor, fadeInSpeed);

        ProbeLaunchingInstance instance = new ProbeLaunchingInstance(startPos, endPos, radius, probDockingColorIndex, startColorIndex);

        // Count before Add is exactly the position the instance takes in the list.
        instance.InternalIndex = this.probeLaunchingInstances.Count;
        this.probeLaunchingInstances.Add(instance);
        return instance;
    }

    /// <summary>
    /// The end Color we want to fade to.
    /// </summary>
    public void ReleaseProbeLaunchingInstance(ProbeLaunchingInstance instance, Color fadeOutColor)
    {
        int colorIndex = instance.StatusColorIndex;
        // Start the fade out. We do this to be sure it's destroyed after the fade, and not simply at destruction time
        colorEvolutionService.ChangeColorSlot(colorIndex, fadeOutColor, fadeOutSpeed);

        // The probe outro should be delayed until the fade out is completed.
        deathDateAndProbeLaunchingInstances.Add(new KeyValuePair<float, ProbeLaunchingInstance>(Time.time + deathDelay, instance));
    }
    #endregion

    #region protected primitiveLayerMaskServices methods
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        // Lets other code look up this renderer by its concrete type to create and release probe
        // instances.
        serviceContainer.AddService<ProbeLaunchingRenderer>(this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);

        serviceContainer.RemoveService<ProbeLaunchingRenderer>();
    }
    #endregion

    #region protected graphicsServices methods
    public override IEnumerator Load()
    {
        yield return base.Load();

        if (probeInfoMaterialPropertyId == -1)
        {
            probeInfoMaterialPropertyId = Shader.PropertyToID(ProbeLaunchingRenderer.ProbeInfoMaterialPropertyName);
            startPosPropertyId = Shader.PropertyToID(ProbeLaunchingRenderer.StartPosPropertyName);
            endPosPropertyId = Shader.PropertyToID(ProbeLaunchingRenderer.EndPosPropertyName);
            colorPropertyId = Shader.PropertyToID(ProbeLaunchingRenderer.ColorPropertyName);
        }

        // Look for the rendering handler
        CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(RenderingConstants.HookContextGalaxyContent);
        // Unlike services elsewhere, the hook handler is looked up once without waiting. If it is
        // absent, no hook is registered and nothing is drawn until a later Load.
        if (cameraPreRenderHookHandler != null)
        {
            cameraPreRenderHookHandler.OnPreCullHook += this.OnPreCullHook;
            // Kept so that Unload removes the hook from the same handler it was added to.
            cameraPreRenderHookHandlerWhereHookIsRegistered = cameraPreRenderHookHandler;
        }

        // Get the GPU color service
        colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(RenderingConstants.HookContextGalaxy);

        // We create only one mesh that we'll draw n times with different uniforms (start pos, end pos, ...);
        this.InitUnityMesh();

        loaded = true;
    }

    public override void Unload()
    {
        // Cleared first so that a pre-cull hook which still fires skips drawing while the mesh and
        // block are released.
        loaded = false;

        if (cameraPreRenderHookHandlerWhereHookIsRegistered != null)
        {
            cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= this.OnPreCullHook;
        }
        cameraPreRenderHookHandlerWhereHookIsRegistered = null;

        if (unityMesh != null)
        {
            // Returns the shared mesh and property block to the singleton pool that InitUnityMesh
            // took them from.
            UnityGraphicObjectPool.Singleton.Release(unityMesh, PrimitiveLayer.Index.PlanetOrbit);
            unityMesh = null;
        }
        
        UnityGraphicObjectPool.Singleton.Release(materialPropertyBlock);
        materialPropertyBlock = null;

        base.Unload();
    }

    protected void OnPreCullHook(Camera camera)
    {
        if (!loaded)
        {
            return;
        }

        Camera cameraToUse = camera;
        // With this setting, a null camera makes Graphics.DrawMesh draw in all cameras instead of
        // only the one being culled.
        if (GameManager.Preferences.GameGraphicSettings.ShowInstancingMeshInScene)
        {
            cameraToUse = null;
        }

        float time = Time.time;
        // check which Instance are already dead and ready to be destroyed
        int i = 0;
        // i only advances past entries that are not yet due. After RemoveAt, the next entry shifts
        // into position i and is checked without incrementing. Example: deadlines [5, 12, 7] at
        // time 8 remove the 5 and 7 entries and leave [12].
        while (i < deathDateAndProbeLaunchingInstances.Count)
        {
            if (deathDateAndProbeLaunchingInstances[i].Key > time)
            {
                ++i;

                // test for the next time now
                continue;
            }

            DestroyProbLaunchingInstance(deathDateAndProbeLaunchingInstances[i].Value);
            deathDateAndProbeLaunchingInstances.RemoveAt(i);
        }

        // Draw the remaining one
        for (int instanceIndex = 0; instanceIndex < probeLaunchingInstances.Count; instanceIndex++)
        {
            DrawProbeLaunchingInstance(cameraToUse, probeLaunchingInstances[instanceIndex]);

        }
    }
    #endregion
    
    #region private methods
    private void DrawProbeLaunchingInstance(Camera cameraToUse, ProbeLaunchingInstance probeLaunchingInstance)
    {
        // fiveTeenBits keeps the low byte and seventeenBits keeps the second byte, which is
        // shifted down by 8 below.
        int fiveTeenBits = 0x000000FF;
        int seventeenBits = 0x0000FF00;

        // One block is reused for every instance and material, so it is cleared before this
        // instance's values go in.
        materialPropertyBlock.Clear();
        materialPropertyBlock.SetVector(startPosPropertyId, probeLaunchingInstance.StartPos);
        materialPropertyBlock.SetVector(endPosPropertyId, probeLaunchingInstance.EndPos);
        // The three-argument Vector4 constructor leaves w at 0.
        Vector4 probeInfo = new Vector4(probeLaunchingInstance.Radius, probeLaunchingInstance.LifeTime, probeLaunchingInstance.Speed);
        materialPropertyBlock.SetVector(probeInfoMaterialPropertyId, probeInfo);

        // Each index is split into two bytes: the docking index goes to red (low byte) and green
        // (second byte), and the status slot to blue and alpha. Example: 300 gives 300 & 0xFF = 44
        // and (300 & 0xFF00) >> 8 = 1. Only indices 0 to 65535 survive the packing intact.
        Color32 color = new Color32(
           (byte)(probeLaunchingInstance.StarSystemDockingColorIndex & fiveTeenBits),
           (byte)((probeLaunchingInstance.StarSystemDockingColorIndex & seventeenBits) >> 8),
           (byte)((probeLaunchingInstance.StatusColorIndex) & fiveTeenBits),
           (byte)((probeLaunchingInstance.StatusColorIndex & seventeenBits) >> 8));

        materialPropertyBlock.SetColor(colorPropertyId, color);

        for (int i = 0; i < renderMaterials.Length; ++i)
        {
            // The identity matrix passes the grid's unit coordinates to the material unchanged.
            // Where the probe appears depends on how each material uses _StartPos and _EndPos.
            Graphics.DrawMesh(unityMesh, Matrix4x4.identity, renderMaterials[i], 0, cameraToUse, 0, materialPropertyBlock);
        }
    }

    /// <summary>
    /// Frees the status color slot, then removes the instance from the list in constant time by
    /// moving the last instance into its position.
    /// </summary>
    private void DestroyProbLaunchingInstance(ProbeLaunchingInstance instance)
    {
        colorEvolutionService.FreeColorSlot(instance.StatusColorIndex);

        // remove the last, hussard style (needed because we cycle over the list and we don't want complexity)
        if (instance.InternalIndex + 1 < probeLaunchingInstances.Count)
        {
            // Example: for [A, B, C] with A at index 0, C is copied to position 0 and its
            // InternalIndex set to 0, and the last entry is removed, giving [C, B]. If the
            // instance is itself last, only the removal runs.
            probeLaunchingInstances[instance.InternalIndex] = probeLaunchingInstances[probeLaunchingInstances.Count - 1];
            probeLaunchingInstances[instance.InternalIndex].InternalIndex = instance.InternalIndex;
        }

        // destroy the last
        probeLaunchingInstances.RemoveAt(probeLaunchingInstances.Count - 1);

        // Marks the instance as no longer in the list.
        instance.InternalIndex = -1;
    }

    /// <summary>
    /// Builds the shared mesh: a 10 by 4 grid of 40 separate quads with 160 vertices and 240
    /// indices, spread over 0 to 1 on x and z with y at 0.
    /// </summary>
    private void InitUnityMesh()
    {
        unityMesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayer.Index.VisibilityRange);
        materialPropertyBlock = UnityGraphicObjectPool.Singleton.GetOrCreateMaterialPropertyBlock();

        int width = 10;
        int height = 4;
        int vertexCount = 4 * width * height;
        int indexCount = 6 * width * height;

        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uvs = new Vector2[vertexCount];
        Color32[] arrayIndexes = new Color32[vertexCount];
        int[] triangles = new int[indexCount];

        int fourTeenBits = 0x000000FF;
        int sixteenBits = 0x0000FF00;

        // For each column
        for (int y = 0; y < height; y++)
        {
            // For each row
            for (int x = 0; x < width; x++)
            {
                // Example: cell x=3, y=2 is quad 3 + 2*10 = 23, so its vertices start at 92 and
                // its indices at 138.
                int vertexIndex = (x + (y * width)) * 4;        // 4 vertices per grid
                int triangleIndex = (x + (y * width)) * 6;      // 6 indexes per grid, 3 indexes per triangle.

                // Every vertex color of a quad holds its cell coordinates: x in red (low byte) and
                // green (second byte), y in blue and alpha. With a 10 by 4 grid, green and alpha
                // are always 0.
                int x16 = x;
                int y16 = y;

                // We pack the x and y instance coordinates into colors
                Color32 xy = new Color32(
                    (byte)(x16 & fourTeenBits),
                    (byte)((x16 & sixteenBits) >> 8),
                    (byte)(y16 & fourTeenBits),
                    (byte)((y16 & sixteenBits) >> 8));

                // 4 vertices per plane
                for (int i = 0; i < 4; i++)
                {
                    // Corner i takes the offset (i % 2, i / 2): 0 is (0,0), 1 is (1,0), 2 is (0,1)
                    // and 3 is (1,1). Example: cell (3,2), corner 3, lies at x 0.4, z 0.75.
                    vertices[vertexIndex + i] = new Vector3((x + (i % 2)) / ((float)width), 0, (y + (i / 2)) / ((float)height));
                    uvs[vertexIndex + i] = new Vector2(i % 2, i / 2);
                    arrayIndexes[vertexIndex + i] = xy;
                }

                // 6 indexes per plane
                triangles[triangleIndex + 0] = vertexIndex + 0;
                // With the corners numbered as above, the two triangles 0-1-3 and 0-3-2 cover the
                // quad.
                triangles[triangleIndex + 1] = vertexIndex + 1;
                triangles[triangleIndex + 2] = vertexIndex + 3;
                triangles[triangleIndex + 3] = vertexIndex + 0;
                triangles[triangleIndex + 4] = vertexIndex + 3;
                triangles[triangleIndex + 5] = vertexIndex + 2;
            }
        }

        unityMesh.vertices = vertices;
        unityMesh.colors32 = arrayIndexes;
        unityMesh.uv = uvs;
        unityMesh.SetIndices(triangles, MeshTopology.Triangles, 0);
        // Fixed bounds, a 1000-unit cube around the origin, which Unity uses for culling instead
        // of the grid's own 1-unit extent.
        unityMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000);
    }
    #endregion
}
