/*
 * Renders instanced meshes for one rendering context from each camera's late pre-cull hook.
 * BindServices waits for that context's CameraPreRenderHookHandler, takes the video state service,
 * and then registers this renderer under the same context index. Load builds the
 * InstanciedMeshHolders, turns the serialized option strings into bit masks before any meshes are
 * created, and subscribes to the hook; Unload undoes each of these steps. The holders get meshes
 * and instancing shaders back through two callbacks. One takes meshes from UnityGraphicObjectPool,
 * and the other picks an instancing shader and a mesh option mask for each material.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Diagnostics = Cyrotor.Diagnostics;


public class InstancingRenderer : GalaxyViewTechniqueAncillary, IInstancingRendererService
{
    [SerializeField]
    private Vector4 bboxMin = Vector4.zero;
    [SerializeField]
    private Vector4 bboxMax = Vector4.one;


    public Material MaterialToSeeParameters;

    public bool DebugForceCleanAllLine = false;
    public bool SortPerMaterial = false;

    public int DrawCall = 0;


    [SerializeField]
    [HideInInspector]
    private int rendererContextIndex = 0;

    private InstanciedMeshHolders instanciedMeshHolders;

    IVideoStateService videoStateService;

    // Specific custom Meshes creation policy
    [SerializeField]
    private string[] instancingPolicyMeshNames;
    [SerializeField]
    private int[] instancingPolicyMeshCount;
    [SerializeField]
    private Shader[] meshGenerationPolicyShaders;
    [SerializeField]
    private string[] meshGenerationPolicyOptions;
    private int[] meshGenerationPolicyOptionMasks;
    // Additional debug info
    bool verbose;

    /// <summary>
    /// Gets the rendering context index of this renderer.
    /// </summary>
    public int RendererContextIndex { get { return rendererContextIndex; } }

    CameraPreRenderHookHandler cameraPreRenderHookHandler;

    private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered; 

    private bool loaded = false;
    public bool Loaded { get { return this.loaded; } }

    public InstanciedMeshHolders InstanciedMeshHolders { get { return this.instanciedMeshHolders; } }
    public InstanciedMeshHolders GetInstanciedMeshHolders()
    { return this.instanciedMeshHolders; }

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        // Polls once per frame until a hook handler exists for this context index, so nothing
        // later in binding runs before it is found.
        while (this.cameraPreRenderHookHandler == null)
        {
            this.cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(this.rendererContextIndex);
            if (this.cameraPreRenderHookHandler == null)
                yield return null;
        }
        yield return BindService<IVideoStateService>((IVideoStateService service) => this.videoStateService = service);


        // Registered last, so anything that finds this service can count on the hook handler and
        // the video state service already being bound.
        Cyrotor.Unity.Graphics.Services.AddService<IInstancingRendererService>(this.rendererContextIndex, this);
    }
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        Cyrotor.Unity.Graphics.Services.RemoveService<IInstancingRendererService>(this.rendererContextIndex, this);
    }

    public override IEnumerator Load()
    {
        yield return base.Load();


        this.verbose = GameManager.Preferences.GameGraphicSettings.InstancingVerbose;
        if (this.verbose)
            Diagnostics.Log("InstancingRenderer.Load");

        // InstancingMeshAllocationHook and GetInstancingShader are handed over here as callbacks,
        // so the holders receive their meshes and instancing shaders through this component.
        this.instanciedMeshHolders = new InstanciedMeshHolders(256, 64, 64, 64, 
            bboxMin, bboxMax, Vector3.zero, Vector3.one, InstancingMeshAllocationHook, GetInstancingShader, this.verbose);
        this.instanciedMeshHolders.SetMatrixAndOffset(Matrix4x4.identity, Vector3.zero);

        // Must run before CreateAllMesh, because GetInstancingShader indexes
        // meshGenerationPolicyOptionMasks and that array is only built here.
        EvaluateMeshGenerationOptions();

        yield return this.instanciedMeshHolders.CreateAllMesh(10); // Specific custom Meshes creation quantity

        if (this.cameraPreRenderHookHandler != null)
        {
            this.cameraPreRenderHookHandler.OnLatePreCullHook += OnLatePreCullHook;
            // The handler that was actually subscribed to is kept separately, so Unload
            // unsubscribes only when a subscription was made.
            this.cameraPreRenderHookHandlerWhereHookIsRegistered = this.cameraPreRenderHookHandler;
        }

        // Set last, so Loaded becomes true only once the meshes exist and the hook is in place.
        this.loaded = true;
    }
    public override void Unload()
    {
        // Cleared first, so Loaded already reads false during the rest of teardown.
        this.loaded = false;
        base.Unload();
        if (this.instanciedMeshHolders != null)
        {
            this.instanciedMeshHolders.Unload();
            this.instanciedMeshHolders = null;
        }
        this.videoStateService = null;

        if (this.cameraPreRenderHookHandlerWhereHookIsRegistered != null)
            this.cameraPreRenderHookHandlerWhereHookIsRegistered.OnLatePreCullHook -= OnLatePreCullHook;
        this.cameraPreRenderHookHandlerWhereHookIsRegistered = null;
        this.cameraPreRenderHookHandler = null;
    }
    protected void OnLatePreCullHook(Camera camera)
    {
        Draw(camera, false);
    }
    protected void Draw(Camera camera, bool inAScreenShotFrame = false)
    {
        // Nothing is drawn while the graphics device is lost.
        if (this.videoStateService.DeviceLost)
            return;

        // Each frame begins by clearing and closing the holders; the all-ones mask passed to Close
        // allows every LOD bit.
        this.instanciedMeshHolders.Clear(this.DebugForceCleanAllLine);
        UInt64 allLODAllowedMask = UInt64.MaxValue;
        this.instanciedMeshHolders.Close(allLODAllowedMask);

        int layer = 0;
        // Draws on the lowest layer enabled in the camera's culling mask. For a mask of 0b10100,
        // the loop stops at bit 2. With an empty mask, layer stays 0.
        if (camera.cullingMask == 0)
        {
            if (layer == -1)
                Diagnostics.LogError("In {0}, The camera used {1} has a null culling mask, nothing will not be visible", this.name, camera.name);
        }
        else
        {
            for (int i = 0; i < 32; i++)
            {
                if ((camera.cullingMask & (1 << i)) != 0)
                {
                    layer = i;
                    break;
                }
            }
        }

        Camera cameraToUse = camera;
        // In a screenshot frame the holders get a null camera instead of the hook's camera.
        if (inAScreenShotFrame)
            cameraToUse = null;

        this.instanciedMeshHolders.Draw(cameraToUse, layer, SortPerMaterial);

        // Copied after each draw, so the public field shows the draw call count of the last frame.
        this.DrawCall = this.instanciedMeshHolders.DrawCall;
    }


    protected override void Releasing()
    {
        base.Releasing();
    }

    #region private
    private Mesh InstancingMeshAllocationHook()
    {
        return UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayer.Index.Default);
    }
    // Shader candidate selection
    private bool GetInstancingShader(Material material, int pixelsPerInstance, out Shader instancingShader, out int meshGenerationOption)
    {
        var baseShader = material.shader;
        var baseShaderName = baseShader.name;
        // Builds the name from the pixel count and the base shader name. For 4 pixels and base
        // shader Foo/Bar, it looks up Instancing4/Foo/Bar.
        string instancedShaderName = "Instancing" + pixelsPerInstance.ToString() + '/' + baseShaderName;
        instancingShader = Shader.Find(instancedShaderName);
        if (instancingShader == null)
        {
            string msg = string.Format("Unable to find instancing shader [{0}] in material [{1}]", instancedShaderName, material.name);
            UnityEngine.Debug.LogError(msg);
        }
        else
        {
            if (this.verbose)
            {
                string msg = string.Format("Found instancing shader [{0}] to replace [{1}] in material [{2}]",
                    instancingShader.name, baseShaderName, material.name);
                UnityEngine.Debug.Log(msg);
            }
        }
        // The mesh option is looked up even when no instancing shader was found, and only the
        // return value reports that failure. When one shader has duplicate entries, the last match
        // wins and an error is logged.
        meshGenerationOption = 0;
        bool foundOne = false;
        for (int i = 0; i < this.meshGenerationPolicyShaders.Length; i++)
        {
            if (this.meshGenerationPolicyShaders[i] == baseShader)
            {
                meshGenerationOption = this.meshGenerationPolicyOptionMasks[i];
                if (foundOne)
                    Diagnostics.LogError("Mesh generation instancing policy duplicate for shader [{0}].", baseShader.name);
                foundOne = true;
            }
        }
        if (!foundOne && this.verbose)
            Diagnostics.LogWarning("Unable to find mesh generation instancing policy for shader [{0}].", baseShader.name);
        return instancingShader != null;
    }
    private void EvaluateMeshGenerationOptions()
    {
        // Each option string is a semicolon-separated list of names from
        // InstanciedMeshHolders.MeshCreationOptions, and each name's bit is 1 shifted by its index
        // there. If the first three names are A, B and C, the string A;C gives a mask of 1 | 4 =
        // 5. An unknown name adds no bit and logs a warning naming the shader at the same index,
        // so meshGenerationPolicyShaders is read in parallel with this array.
        this.meshGenerationPolicyOptionMasks = new int[this.meshGenerationPolicyOptions.Length];
        for (int i = 0; i < this.meshGenerationPolicyOptions.Length; i++)
        {
            int mask = 0;
            var words = this.meshGenerationPolicyOptions[i].Split(';');
            for (int w = 0; w < words.Length; w++)
            {
                int bit = 1;
                bool found = false;
                for (int j = 0; j < InstanciedMeshHolders.MeshCreationOptions.Length; j++)
                {
                    if (words[w].Equals(InstanciedMeshHolders.MeshCreationOptions[j]))
                    {
                        mask |= bit;
                        found = true;
                        break;
                    }
                    bit *= 2;
                }
                if (!found)
                    Diagnostics.LogWarning("Unknown options {0} for shader {1}", words[w], this.meshGenerationPolicyShaders[i].name);
            }
            this.meshGenerationPolicyOptionMasks[i] = mask;
        }
    }
    #endregion
}
