/*
 * Draws every visible planetoid as a flat, uniformly scaled disc mesh through Graphics.DrawMesh
 * from a camera pre-cull hook. Planetoids are kept in a swap-remove list, and each refers by index
 * to a MaterialHolder. A holder picks a material for the planetoid's quality level. It loads
 * higher-detail variants asynchronously, falls back to lower ones while they load, and caches
 * keyword variants for each option mask. Textures of every material copy made here are reference
 * counted, and after each frame's draws the oldest unreferenced ones are unloaded while usage
 * exceeds a texel budget. LoadNoCoroutine (or Load) must run before drawing and Unload undoes it.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

/// <summary>
/// While loaded, the instance is registered as IPlanetoidRendererService under
/// rendererContextIndex, so other code finds it through the service registry.
/// </summary>
public class PlanetoidRendererManager : GalaxyViewTechniqueAncillary, IPlanetoidRendererService
{
  /// <summary>
  /// Sum of width*height of each texture tracked in textureRefCounts. It grows when AddMaterial
  /// first sees a texture and shrinks only in ReleaseOldestTexture. Mip levels and pixel format are
  /// not counted.
  /// </summary>
  private int memoryUsedInTexels = 0;
  /// <summary>
  /// Overflow state from the previous trim, so the budget warning is logged only when usage goes
  /// from within budget to over it.
  /// </summary>
  private bool memoryBudgetOverflow = false;

  /// <summary>
  /// These ids stay -1 until InitMaterialPropertyId runs during LoadNoCoroutine. They are static,
  /// so every instance shares them and the first load fills them all.
  /// </summary>
  public static int RadiusMaterialPropertyId = -1;
  private static readonly string RadiusMaterialPropertyName = "_Radius";

  public static int PositionMaterialPropertyId = -1;
  private static readonly string PositionMaterialPropertyName = "_Position";

  public static int AxisMaterialPropertyId = -1;
  private static readonly string AxisMaterialPropertyName = "_Axis";

  public static int OrthogonalAxisMaterialPropertyId = -1;
  private static readonly string OrthogonalAxisMaterialPropertyName = "_OrthogonalAxis";

  public static int SunPositionMaterialPropertyId = -1;
  private static readonly string SunPositionPropertyName = "_SunPosition";

  public static int PopulationRatioMaterialPropertyId = -1;
  private static readonly string PopulationRatioPropertyName = "_PopRatio";
  
  public static int SunColorMaterialPropertyId = -1;
  private static readonly string SunColorPropertyName = "_SunColor";

  public static int SunIntensityMaterialPropertyId = -1;
  private static readonly string SunIntensityPropertyName = "_SunIntensity";
  
  public static int EncodedInfoColorMaterialPropertyId = -1;
  private static readonly string EncodedInfoColorPropertyName = "_EncodeInfo";

  //
  // Serialized Fields
  //
  [SerializeField]
  private string[] textureToUnloadPropertyNames = new string[] {
    "_Diffuse",
    "_Smoothness",
    "_Illum",
    "_Depth",
    "_WorldNormal",
    "_PopGradient",
    "_AnomalyMask",
    "_AnomalyDiffuse",
    "_AnomalySmoothness",
    "_AnomalyIllum",
    "_DestinationDiffuse",
    "_DestinationSmoothness",
    "_DestinationIllum",
    "_DestinationCloud",
    "_ScanView"
  };

  /// <summary>
  /// Each non-null entry becomes a material type at load, in order of first appearance. A null
  /// entry is logged and skipped, so it shifts the indices of later entries. A repeated material
  /// reuses the index of its first occurrence.
  /// </summary>
  [SerializeField]
  private Material[] defaultMaterials;

  [SerializeField]
  private bool verbose = false;

  /// <summary>
  /// Key under which the service and the camera hook handler are looked up and registered.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  private int rendererContextIndex;

  /// <summary>
  /// Layer given to DrawMesh. It is also tested against each camera's culling mask in
  /// OnPreCullHook.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  private int unityLayerIndex;

  /// <summary>
  /// Default 256*256*1024*2 = 134,217,728 texels, for example 512 textures of 512x512 (262,144
  /// texels each).
  /// </summary>
  [SerializeField]
  private int memoryBudgetInTexels = 256 * 256 * 1024 * 2;

  /// <summary>
  /// Turned into ShadowCastingMode.On or Off for every DrawMesh call.
  /// </summary>
  [SerializeField]
  private bool castShadow;

  [SerializeField]
  private bool receiveShadow;

  /// <summary>
  /// Base keywords placed first on every material copy by SetupMaterialKeywords, and at the start
  /// of every entry of allOptionsShaderKeywords.
  /// </summary>
  [FormerlySerializedAs("materialKeywords")]
  [SerializeField]
  private string[] shaderKeywords = new string[] { };

  /// <summary>
  /// Bit i of a planetoid's option mask selects entry i. With the two defaults, masks 0 to 3 exist.
  /// SetupMaterialKeywords strips these from a material's own keywords, so they reach a material
  /// only through an option variant.
  /// </summary>
  [SerializeField]
  private string[] optionnalShaderKeywords = new string[] {
    "SUPPORT_INTERPOLATION",
    "SUPPORT_ANOMALY"
  };

  /// <summary>
  /// Paired by index with materialPaths. GetMaterialPath returns the path of the first entry that
  /// is a substring of the material name.
  /// </summary>
  [SerializeField]
  private string[] materialContains = new string[] {
    "PlanetMat",
    "MoonMat",
    "SunMat"
  };

  /// <summary>
  /// Resource folder used to build LOD load paths as path + "/LodN/" + material name. An empty
  /// path, returned when nothing matches, disables LOD loading for that material.
  /// </summary>
  [SerializeField]
  private string[] materialPaths = new string[] {
    "Materials/Planets",
    "Materials/Moons",
    "Materials/Suns"
  };

  /// <summary>
  /// Bit mask indicating where we can unload old textures if the qualitylevel is lower that the loaded texture.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  private int unloadAsynchMaterialMask = 0x8;

  /// <summary>
  /// Number of angular slices of the disc mesh. It is used only when the mesh is built in
  /// LoadNoCoroutine.
  /// </summary>
  [SerializeField]
  private int sectorCount = 25;

  /// <summary>
  /// Number of rings from centre to rim. Defaults give 1 + 10*25 = 251 vertices.
  /// </summary>
  [SerializeField]
  private int subdivisionCount = 10;

  private bool serviceRegistered;
  /// <summary>
  /// Set at the end of LoadNoCoroutine and cleared at the end of Unload. It guards LoadIFN,
  /// UnloadIFN and Load.
  /// </summary>
  private bool loaded;

  /// <summary>
  /// Keyed by the texture's instance id. An entry survives at zero references until
  /// ReleaseOldestTexture picks it.
  /// </summary>
  private Dictionary<int, RefCountedTexture> textureRefCounts = new Dictionary<int, RefCountedTexture>();

  /// <summary>
  /// RefCount counts material texture slots, not materials, so a texture used in two slots of one
  /// material counts twice. AddMaterial and ReleaseMaterial stay symmetric this way. FrameIndex is
  /// the frame of the last add or release and orders unloading.
  /// </summary>
  private class RefCountedTexture
  {
    public Texture Texture;
    public int RefCount;
    public int FrameIndex;
    public int Texels;

    public RefCountedTexture(Texture texture)
    {
      Texture = texture;
      Texels = texture.width * texture.height;
      RefCount = 0;
      FrameIndex = 0;
    }

    public int InstanceId { get { return Texture.GetInstanceID(); } }
  }

  /// <summary>
  /// Tracks each texture in the slots named by textureToUnloadPropertyNames. The built-in white and
  /// black textures are skipped, so they are never counted or unloaded. The first sighting of a
  /// texture adds its texels to memoryUsedInTexels, and every sighting adds one reference and
  /// stamps the current frame.
  /// </summary>
  private void AddMaterial(PlanetoidMaterial planetoidMaterial)
  {
    // A null property list means no texture is tracked.
    int c = textureToUnloadPropertyNames != null ? textureToUnloadPropertyNames.Length : 0;
    Material material = planetoidMaterial.Material;
    for (int a = 0; a < c; ++a)
    {
      if (material.HasProperty(textureToUnloadPropertyNames[a]))
      {
        Texture texture = material.GetTexture(textureToUnloadPropertyNames[a]);
        if (texture != null)
        {
          if (texture != Texture2D.whiteTexture && texture != Texture2D.blackTexture)
          {
            int instanceId = texture.GetInstanceID();
            RefCountedTexture refCountedTexture = null;
            if (!textureRefCounts.TryGetValue(instanceId, out refCountedTexture))
            {
              refCountedTexture = new RefCountedTexture(texture);
              textureRefCounts.Add(instanceId, refCountedTexture);
              memoryUsedInTexels += refCountedTexture.Texels;
            }
            ++refCountedTexture.RefCount;
            refCountedTexture.FrameIndex = Time.frameCount;
          }
        }
      }
    }
  }

  /// <summary>
  /// Mirror of AddMaterial. It expects the material's slots to hold the same textures they held
  /// when AddMaterial ran, because the dictionary indexer throws for an untracked id. A count
  /// reaching zero leaves the entry in place; only ReleaseOldestTexture removes entries.
  /// </summary>
  private void ReleaseMaterial(PlanetoidMaterial planetoidMaterial)
  {
    int c = textureToUnloadPropertyNames != null ? textureToUnloadPropertyNames.Length : 0;
    Material material = planetoidMaterial.Material;
    for (int a = 0; a < c; ++a)
    {
      if (material.HasProperty(textureToUnloadPropertyNames[a]))
      {
        Texture texture = material.GetTexture(textureToUnloadPropertyNames[a]);
        if (texture != null)
        {
          if (texture != Texture2D.whiteTexture && texture != Texture2D.blackTexture)
          {
            int instanceId = texture.GetInstanceID();
            RefCountedTexture refCountedTexture = textureRefCounts[instanceId];
            --refCountedTexture.RefCount;
            refCountedTexture.FrameIndex = Time.frameCount;
          }
        }
      }
    }
  }

  /// <summary>
  /// Finds the zero-reference entry with the smallest FrameIndex that is strictly below the current
  /// frame. A texture released this frame is therefore never unloaded in the same frame. For
  /// example, with entries at frames 100 and 95 and the current frame 120, frame 95 is picked;
  /// equal frames keep the first one found. The entry is removed from the budget and the dictionary
  /// before the asset is unloaded. Returns false when no entry qualifies.
  /// </summary>
  private bool ReleaseOldestTexture()
  {
    int frameIndex = Time.frameCount;
    RefCountedTexture releasedTexture = null;
    foreach (KeyValuePair<int, RefCountedTexture> e in textureRefCounts)
    {
      if (e.Value.RefCount == 0 && e.Value.FrameIndex < frameIndex)
      {
        frameIndex = e.Value.FrameIndex;
        releasedTexture = e.Value;
      }
    }

    if (releasedTexture != null)
    {
      Texture texture = releasedTexture.Texture;
      memoryUsedInTexels -= releasedTexture.Texels;
      var b = textureRefCounts.Remove(releasedTexture.InstanceId);
      if (texture != null)
      {
        Resources.UnloadAsset(texture);
      }
      return true;
    }
    return false;
  }

  /// <summary>
  /// Unloads one texture at a time until usage drops below the budget or nothing more can be
  /// released.
  /// </summary>
  private void ReleaseUnusedTextures()
  {
    while (memoryUsedInTexels >= memoryBudgetInTexels)
    {
      if (!ReleaseOldestTexture())
        break;
    }
    // If usage is still over budget, every remaining texture is referenced or was touched this
    // frame. The warning prints the ratio with P formatting, for example 150,000,000 / 134,217,728
    // shows about 111.76 %.
    bool isOverflow = memoryUsedInTexels >= memoryBudgetInTexels;
    if(isOverflow && !memoryBudgetOverflow)
    {
      Cyrotor.Diagnostics.LogWarning("Planetoid : Memory budget overflow. {0:P}", memoryUsedInTexels / ((float) memoryBudgetInTexels));
    }
    memoryBudgetOverflow = isOverflow;
  }

  private event AbstractPlanetoidToRender.OnPreRenderHookDelegate OnPreRenderHookEvent;
  /// <summary>
  /// The setter assigns the delegate, which replaces every existing subscriber instead of adding
  /// one. OnPreCullHook invokes it once per camera before any planetoid is drawn.
  /// </summary>
  public AbstractPlanetoidToRender.OnPreRenderHookDelegate OnPreRenderHook
  {
    get
    {
      return OnPreRenderHookEvent;
    }
    set
    {
      OnPreRenderHookEvent = value;
    }
  }

  public int RendererContextIndex { get { return rendererContextIndex; } }
  public bool Loaded { get { return loaded; } }
  /// <summary>
  /// Starts at -1 and rises on every ShowPlanetoid or HidePlanetoid that changes the list, so a
  /// caller can detect list changes by comparing values.
  /// </summary>
  public int Revision { get { return revision; } }
  public int MaterialCount { get { return materialHolders.Count; } }
  public int PlanetoidCount { get { return abstractPlanetoidToRenders.Count; } }

  /// <summary>
  /// Returns null for an index at or past the end; a negative index throws. List order changes
  /// whenever a planetoid is hidden.
  /// </summary>
  public AbstractPlanetoidToRender GetPlanetoidReadOnly(int index)
  {
    if (index < abstractPlanetoidToRenders.Count)
    {
      return abstractPlanetoidToRenders[index];
    }
    return null;
  }

  /// <summary>
  /// Linear search by reference on the material each holder was built from. A miss creates a
  /// holder, which copies the material and tracks its textures. The returned index is what
  /// planetoids store as MaterialType, and it stays valid until Unload clears the list.
  /// </summary>
  public int GetOrAddMaterialType(Material material)
  {
    View.Assert(material != null);
    for (int count = materialHolders.Count, i = 0; i < count; ++i)
    {
      if (materialHolders[i].OriginalMaterial == material)
      {
        return i;
      }
    }
    materialHolders.Add(new MaterialHolder(material, this));
    return materialHolders.Count - 1;
  }

  /// <summary>
  /// No bounds check. materialIndex must come from GetOrAddMaterialType on this instance since the
  /// last load.
  /// </summary>
  public Material GetMaterialFromQualityLevel(int materialIndex, int qualityLevel, int optionMask)
  {
    return materialHolders[materialIndex].GetMaterialFromQualityLevel(qualityLevel, optionMask, verbose);
  }

  /// <summary>
  /// Hides the planetoid if it is visible and does nothing else.
  /// </summary>
  public void ReleasePlanetoid(AbstractPlanetoidToRender planetoidToRender)
  {
    if (planetoidToRender.Visible)
    {
      HidePlanetoid(planetoidToRender);
    }
  }

  /// <summary>
  /// The Visible flag prevents double insertion. InternalIndex records the slot so HidePlanetoid
  /// can remove the planetoid in constant time.
  /// </summary>
  public void ShowPlanetoid(AbstractPlanetoidToRender planetoidToRender)
  {
    if (!planetoidToRender.Visible)
    {
      ++revision;
      abstractPlanetoidToRenders.Add(planetoidToRender);
      planetoidToRender.InternalIndex = abstractPlanetoidToRenders.Count - 1;
      planetoidToRender.Visible = true;
    }
  }

  public void HidePlanetoid(AbstractPlanetoidToRender planetoidToRender)
  {
    if (planetoidToRender.Visible)
    {
      int i = planetoidToRender.InternalIndex;
      ++revision;
      abstractPlanetoidToRenders[i] = abstractPlanetoidToRenders[abstractPlanetoidToRenders.Count - 1];
      abstractPlanetoidToRenders[i].InternalIndex = i;
      abstractPlanetoidToRenders.RemoveAt(abstractPlanetoidToRenders.Count - 1);
      planetoidToRender.InternalIndex = -1;
      planetoidToRender.Visible = false;
    }
  }

  /// <summary>
  /// Ensure planetoid renderer data are released
  /// </summary>
  public void UnloadIFN()
  {
    if (loaded)
    {
      Unload();
    }
  }

  /// <summary>
  /// Ensure planetoid renderer data are loaded
  /// </summary>
  public void LoadIFN()
  {
    if (!loaded)
    {
      LoadNoCoroutine();
    }
  }

  #region Load

  /// <summary>
  /// Position in this list is the material type index stored by planetoids.
  /// </summary>
  private List<MaterialHolder> materialHolders = new List<MaterialHolder>();
  /// <summary>
  /// Only planetoids shown and not yet hidden. Order is not stable because of swap-remove.
  /// </summary>
  private List<AbstractPlanetoidToRender> abstractPlanetoidToRenders = new List<AbstractPlanetoidToRender>();
  private int revision = -1;

  /// <summary>
  /// The handler found at load, kept apart from the one the hook was subscribed on. Unload
  /// unsubscribes from the latter.
  /// </summary>
  private CameraPreRenderHookHandler cameraPreRenderHookHandler = null;
  private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered = null;

  /// <summary>
  /// Looked up on the first pre-cull after load, cached, and cleared in Unload.
  /// </summary>
  private IPrimitiveMaskFilterService primitiveMaskFilterService = null;

  /// <summary>
  /// Optimisation. We instantiate the MaterialPropertyBlock at startup in order to avoid temporary instance creation
  /// </summary>
  private MaterialPropertyBlock materialPropertyBlockAbstractPlanetoidToRenders;
  /// <summary>
  /// One unit disc shared by every draw. It is created in LoadNoCoroutine and destroyed in Unload.
  /// </summary>
  private Mesh planetoidMesh;

  /// <summary>
  /// Indexed by option mask. Each entry holds the base keywords followed by the optional keywords
  /// whose bits are set.
  /// </summary>
  private string[][] allOptionsShaderKeywords;

  /// <summary>
  /// Does the synchronous setup first. It then waits on each remapping definition's texture load
  /// one after another before the base load runs. Without a remapping database it goes straight to
  /// the base load.
  /// </summary>
  public override IEnumerator Load()
  {
    if (!loaded)
    {
      LoadNoCoroutine();
    }

    var remappingDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<PlanetRemappingDefinition>(false);
    if (remappingDatabase != null)
    {
      PlanetRemappingDefinition[] remappingDefinitions = remappingDatabase.GetValues();
      for (int i = 0; i < remappingDefinitions.Length; ++i)
      {
        yield return remappingDefinitions[i].LoadTexturesAsync();
      }
    }

    yield return base.Load();
  }

  /// <summary>
  /// Unregisters the service and unhooks the camera before releasing holders, so no draw uses a
  /// destroyed material. Holder unloads release their texture references, but the textures stay
  /// tracked until trimmed. The visible planetoid list and revision are kept as they are.
  /// </summary>
  public override void Unload()
  {
    if (serviceRegistered)
    {
      Cyrotor.Unity.Graphics.Services.RemoveService<IPlanetoidRendererService>(rendererContextIndex, this);
      serviceRegistered = false;
    }

    if (cameraPreRenderHookHandlerWhereHookIsRegistered != null)
    {
      cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= OnPreCullHook;
    }
    cameraPreRenderHookHandlerWhereHookIsRegistered = null;
    cameraPreRenderHookHandler = null;

    if (materialHolders != null)
    {
      for (int i = 0; i < materialHolders.Count; ++i)
      {
        materialHolders[i].Unload();
        materialHolders[i] = null;
      }
      materialHolders.Clear();
    }

    if (planetoidMesh != null)
    {
      UnityEngine.Object.DestroyImmediate(planetoidMesh, false);
      planetoidMesh = null;
    }

    primitiveMaskFilterService = null;
    base.Unload();
    loaded = false;
  }

  /// <summary>
  /// The check on the radius id makes this run once while the static fields keep their values. All
  /// ids are filled together, so one check covers them all.
  /// </summary>
  private static void InitMaterialPropertyId()
  {
    if (RadiusMaterialPropertyId == -1)
    {
      RadiusMaterialPropertyId = Shader.PropertyToID(RadiusMaterialPropertyName);
      PositionMaterialPropertyId = Shader.PropertyToID(PositionMaterialPropertyName);
      AxisMaterialPropertyId = Shader.PropertyToID(AxisMaterialPropertyName);
      OrthogonalAxisMaterialPropertyId = Shader.PropertyToID(OrthogonalAxisMaterialPropertyName);
      SunPositionMaterialPropertyId = Shader.PropertyToID(SunPositionPropertyName);

      PopulationRatioMaterialPropertyId = Shader.PropertyToID(PopulationRatioPropertyName);

      SunColorMaterialPropertyId = Shader.PropertyToID(SunColorPropertyName);
      SunIntensityMaterialPropertyId = Shader.PropertyToID(SunIntensityPropertyName);

      EncodedInfoColorMaterialPropertyId = Shader.PropertyToID(EncodedInfoColorPropertyName);


    }
  }


  /// <summary>
  /// Builds a unit disc in the XY plane. Vertex 0 is the centre, and sector s holds
  /// subdivisionCount vertices at index 1 + k + s*subdivisionCount, placed at radius sqrt((k+1)/n)
  /// so each ring encloses equal area. With n = 10 the radii are 0.316, 0.447, ... up to 1. Each
  /// sector adds one centre triangle plus two triangles per gap between rings, giving 3*25 + 6*9*25
  /// = 1425 indices by default.
  /// </summary>
  private static void InitUnityMesh(Mesh planetoidMesh, int sectorCount, int subdivisionCount, string nameForErrorReporting)
  {
    planetoidMesh.name = string.Format("PlanetoidRendererManager.PlanetoidMesh {0}/{1}", new object[2] { sectorCount, subdivisionCount });
    float pieAngle = 2.0f * Mathf.PI / sectorCount;
    float sinCosAngle = Mathf.Sin(pieAngle);
    float cosCosAngle = Mathf.Cos(pieAngle);
    int vertexCount = 1 + subdivisionCount * sectorCount;
    // Too many vertices is only logged, and building carries on.
    if (vertexCount > 65000)
    {
      Cyrotor.Diagnostics.LogError("Too many vertex {0} for the PlanetoireRendererManager {1}", vertexCount, nameForErrorReporting);
    }
    Vector3[] planetoidMeshVertices = new Vector3[vertexCount];
    Vector2[] planetoidUVMap0 = new Vector2[vertexCount];
    int[] planetoidMeshTriangles = new int[6 * (subdivisionCount - 1) * sectorCount + 3 * sectorCount];

    Vector3 dir = new Vector3(1.0f, 0.0f, 0.0f);
    int idxTri = 0;
    Vector3 center = Vector3.zero;
    planetoidMeshVertices[0] = center;
    // UVs map x and y from [-1,1] onto [0,1], so the centre samples (0.5,0.5).
    planetoidUVMap0[0] = new Vector2(0.5f + 0.5f * center.x, 0.5f + 0.5f * center.y);
    for (int sectorIndex = 0; sectorIndex < sectorCount; sectorIndex++)
    {
      // The modulo joins the last sector back to the first and closes the disc.
      int sectorPlus1Index = (sectorIndex + 1) % sectorCount;
      planetoidMeshTriangles[idxTri + 0] = 0;
      planetoidMeshTriangles[idxTri + 1] = 1 + sectorIndex * subdivisionCount;
      planetoidMeshTriangles[idxTri + 2] = 1 + sectorPlus1Index * subdivisionCount;
      idxTri += 3;
      for (int subdivIndex = 0; subdivIndex < subdivisionCount; subdivIndex++)
      {
        // Example: subdivIndex 4 with 10 subdivisions gives sqrt(0.5) ≈ 0.707.
        float radius = Mathf.Sqrt((float)(subdivIndex + 1) / subdivisionCount);
        int idx = 1 + subdivIndex + sectorIndex * subdivisionCount;
        Vector3 ipos = radius * dir;
        planetoidMeshVertices[idx] = ipos;
        planetoidUVMap0[idx] = new Vector2(0.5f + 0.5f * ipos.x, 0.5f + 0.5f * ipos.y);
        if (subdivIndex + 1 < subdivisionCount && sectorIndex < sectorCount)
        {
          planetoidMeshTriangles[idxTri + 0] = 1 + subdivIndex + sectorIndex * subdivisionCount;
          planetoidMeshTriangles[idxTri + 1] = 1 + subdivIndex + 1 + sectorIndex * subdivisionCount;
          planetoidMeshTriangles[idxTri + 2] = 1 + subdivIndex + 1 + sectorPlus1Index * subdivisionCount;

          planetoidMeshTriangles[idxTri + 3] = 1 + subdivIndex + sectorIndex * subdivisionCount;
          planetoidMeshTriangles[idxTri + 4] = 1 + subdivIndex + 1 + sectorPlus1Index * subdivisionCount;
          planetoidMeshTriangles[idxTri + 5] = 1 + subdivIndex + sectorPlus1Index * subdivisionCount;
          idxTri += 6;
        }
      }
      // Rotates dir counter-clockwise by pieAngle in the XY plane for the next sector.
      Vector3 rdir = new Vector3(dir.x * cosCosAngle - dir.y * sinCosAngle, dir.y * cosCosAngle + dir.x * sinCosAngle, 0.0f);
      dir = rdir;
    }

    planetoidMesh.vertices = planetoidMeshVertices;
    planetoidMesh.uv = planetoidUVMap0;
    planetoidMesh.SetIndices(planetoidMeshTriangles, MeshTopology.Triangles, 0);
    // A size-2 box centred on the origin encloses the unit disc. DrawMesh scales it by the
    // planetoid's radius.
    planetoidMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 2.0f);
  }

  /// <summary>
  /// The property block made here is shared by every planetoid that has no block of its own.
  /// </summary>
  private void InitUnityMesh()
  {
    materialPropertyBlockAbstractPlanetoidToRenders = new MaterialPropertyBlock();
    planetoidMesh = new Mesh();
    InitUnityMesh(planetoidMesh, sectorCount, subdivisionCount, this.name);
  }

  private int RegisterMaterialReturnMeshIndex(Material material)
  {
    return -1;
  }

  /// <summary>
  /// A mutable struct held in MaterialHolder fields. Its methods must be called on those fields
  /// directly, because calling them on a copy would change only the copy.
  /// </summary>
  struct AsyncMaterial
  {
    private Material originalMaterial;
    private PlanetoidMaterial material;
    private ResourceRequest materialResourceRequest;
    private bool dontTryToLoadMaterialAnymore;

    public PlanetoidMaterial Material { get { return material; } }
    /// <summary>
    /// True when the material is loaded, a previous load failed, or a request is still in flight.
    /// In each of these cases LoadIFN has nothing to do.
    /// </summary>
    public bool LoadUseless
    {
      get
      {
        return material != null || dontTryToLoadMaterialAnymore || (materialResourceRequest != null && !materialResourceRequest.IsDone);
      }
    }
    /// <summary>
    /// A request that has finished but has not yet been consumed by FinishLoadIFN counts as neither
    /// loading nor loaded.
    /// </summary>
    public bool Loading { get { return materialResourceRequest != null && !materialResourceRequest.IsDone; } }
    public bool Loaded { get { return Material != null; } }

    /// <summary>
    /// Starts the request at most once per attempt, for example at "Materials/Planets" + "/Lod1/" +
    /// name. It then tries to finish at once in case the request has already completed. With an
    /// empty path no request starts, so the material stays unloaded and the call is repeated
    /// cheaply on later frames.
    /// </summary>
    public void LoadIFN(string materialName, string materialPath, string lodString, PlanetoidRendererManager planetoidRendererManager, bool verbose)
    {
      View.Assert(Material == null);
      if (materialResourceRequest == null && !dontTryToLoadMaterialAnymore && materialPath.Length > 0)
      {
        string materialNameAndPath = materialPath + lodString + materialName;
        if (verbose)
        {
          View.Log("Starting loading async {0}", materialNameAndPath);
        }
        materialResourceRequest = ResourceManager.LoadAsync(materialNameAndPath);
      }
      FinishLoadIFN(materialName, planetoidRendererManager, verbose);
    }
    /// <summary>
    /// Once the request is done, the asset is wrapped through PlanetoidMaterial.Create, which makes
    /// a copy and tracks its textures, and the remap is then applied. A missing or non-material
    /// asset sets the give-up flag. Unload never clears that flag, so the level is not retried for
    /// the life of this struct.
    /// </summary>
    public void FinishLoadIFN(string materialName, PlanetoidRendererManager planetoidRendererManager, bool verbose)
    {
      if (materialResourceRequest != null && materialResourceRequest.IsDone)
      {
        originalMaterial = materialResourceRequest.Asset as Material;
        if (originalMaterial != null)
        {
          material = PlanetoidMaterial.Create(originalMaterial, planetoidRendererManager);
          Remap();
        }
        else
        {
          material = null;
        }
        materialResourceRequest = null;
        dontTryToLoadMaterialAnymore = (Material == null);
        if (verbose)
        {
          if (material != null)
          {
            View.Log("Loading async {0} done with success", material.Name);
          }
          else
          {
            View.Log("Loading async {0} done failed", materialName);
          }
        }
      }
    }
    /// <summary>
    /// Unloads the loaded asset and destroys the copy. The give-up flag and any request still in
    /// flight are left as they are, so a pending result can still be picked up by a later
    /// FinishLoadIFN.
    /// </summary>
    public void Unload(bool verbose)
    {
      if (originalMaterial != null)
      {
        View.Log("Unload material {0}", originalMaterial.name);
        Resources.UnloadAsset(originalMaterial);
        originalMaterial = null;
      }
      if (material != null)
      {
        material.ReleaseAndDestroy();
        material = null;
      }
    }

    /// <summary>
    /// Looks up a remapping definition by the copy's name. With no database or no entry, the
    /// material stays as loaded.
    /// </summary>
    private void Remap()
    {
      var planetRemappingDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<PlanetRemappingDefinition>(false);
      if(planetRemappingDatabase == null)
      {
        return;
      }

      PlanetRemappingDefinition planetRemappingDefinition;
      if(!planetRemappingDatabase.TryGetValue(material.Name, out planetRemappingDefinition))
      {
        return;
      }
      material.Remap(planetRemappingDefinition);
    }
  }

  /// <summary>
  /// Owns a hidden, never-saved copy of a material whose textures are ref counted by the manager.
  /// The count starts when the copy is created and ends when ReleaseAndDestroy runs.
  /// </summary>
  class PlanetoidMaterial
  {
    private Material material;

    private PlanetoidRendererManager manager;

    private PlanetoidMaterial()
    {
    }

    public Material Material { get { return material; } }
    public string Name { get { return material.name; } }

    public static PlanetoidMaterial Create(Material material, PlanetoidRendererManager manager)
    {
      var planetoidMaterial = new PlanetoidMaterial();
      planetoidMaterial.manager = manager;
      planetoidMaterial.material = new UnityEngine.Material(material);
      planetoidMaterial.material.hideFlags = HideFlags.HideAndDontSave;
      manager.SetupMaterialKeywords(planetoidMaterial.material);
      manager.AddMaterial(planetoidMaterial);
      return planetoidMaterial;
    }

    /// <summary>
    /// The remapped material is built and given keywords before the old one is released. A texture
    /// shared by both may drop to zero references and climb back. It is not unloaded in between,
    /// because removal happens only in ReleaseUnusedTextures.
    /// </summary>
    public void Remap(PlanetRemappingDefinition definition)
    {
      var remappedMaterial = definition.RemapPlanetoidMaterial(material);
      
      manager.SetupMaterialKeywords(remappedMaterial);

      ReleaseAndDestroy();

      material = remappedMaterial;

      manager.AddMaterial(this);
    }

    /// <summary>
    /// The release must come before the destroy, because ReleaseMaterial reads the textures from
    /// the material.
    /// </summary>
    public void ReleaseAndDestroy()
    {
      manager.ReleaseMaterial(this);
      UnityEngine.Object.DestroyImmediate(material);
      material = null;
    }
  }

  /// <summary>
  /// Serves one material type. Level 0 is a copy built at once. Levels 1 to 3 load on demand from
  /// LodN folders and can be unloaded again. Keyword variants sit in a flat array at slot
  /// optionnalMaterialCount*level + mask.
  /// </summary>
  class MaterialHolder
  {
    /// <summary>
    /// Levels 0 to 3, one block of variant slots each.
    /// </summary>
    private static readonly int LODMaterialCount = 4;

    private PlanetoidMaterial material;
    private UnityEngine.Material originalMaterial;
    private AsyncMaterial asyncMaterial1;
    private AsyncMaterial asyncMaterial2;
    private AsyncMaterial asyncMaterial3;
    /// <summary>
    /// Highest level requested since the last OnPostRender, which resets it to -1. A level above it
    /// may be unloaded there.
    /// </summary>
    private int maxQualityAsked;
    private int maxQualityLoading;
    private int maxQualityLoaded;
    private PlanetoidRendererManager planetoidRendererManager;
    private string materialPath;

    /// <summary>
    /// 2^(number of optional keywords), or 0 until the variant array exists.
    /// </summary>
    private int optionnalMaterialCount = 0;
    private UnityEngine.Material[] materialWithOptionalKeywords;

    private string[] shaderKeywords;

    /// <summary>
    /// With two optional keywords there are 4 masks, so the array gets 4 * 4 = 16 slots. With none,
    /// the array is created only when a nonzero mask is first requested.
    /// </summary>
    public MaterialHolder(UnityEngine.Material material, PlanetoidRendererManager planetoidRendererManager)
    {
      originalMaterial = material;
      if (originalMaterial != null)
      {
        this.material = PlanetoidMaterial.Create(originalMaterial, planetoidRendererManager);
        shaderKeywords = this.material.Material.shaderKeywords;
        Remap();
      }
      materialPath = planetoidRendererManager.GetMaterialPath(material);
      this.planetoidRendererManager = planetoidRendererManager;
      int optionalShaderKeywordCount = planetoidRendererManager.optionnalShaderKeywords.Length;
      if (optionalShaderKeywordCount > 0)
      {
        optionnalMaterialCount = 1 << optionalShaderKeywordCount;
        int totalCount = optionnalMaterialCount * LODMaterialCount;
        materialWithOptionalKeywords = new UnityEngine.Material[totalCount];
      }
    }

    public Material OriginalMaterial { get { return originalMaterial; } }
    public UnityEngine.Material Material { get { return material.Material; } }
    /// <summary>
    /// Clears the manager reference, so the holder cannot serve materials afterwards; Unload in the
    /// manager discards it.
    /// </summary>
    public void Unload()
    {
      if (material != null)
      {
        material.ReleaseAndDestroy();
        material = null;
      }
      originalMaterial = null;

      var verbose = planetoidRendererManager.verbose;

      asyncMaterial1.Unload(verbose);
      asyncMaterial2.Unload(verbose);
      asyncMaterial3.Unload(verbose);
      planetoidRendererManager = null;

      int count = materialWithOptionalKeywords != null ? materialWithOptionalKeywords.Length : 0;
      for (int i = 0; i < count; ++i)
      {
        if (materialWithOptionalKeywords[i] != null)
        {
          DestroyImmediate(materialWithOptionalKeywords[i]);
          materialWithOptionalKeywords[i] = null;
        }
      }
      materialWithOptionalKeywords = null;
    }

    /// <summary>
    /// Returns the best material available now. It starts a load for the requested level when
    /// needed and otherwise falls back through lower loaded levels to level 0. For example, a
    /// request for level 3 while level 3 is still loading and level 2 is loaded returns level 2.
    /// Levels above 3 act as 3, and negative levels get level 0.
    /// </summary>
    public UnityEngine.Material GetMaterialFromQualityLevel(int qualityLevel, int optionMask, bool verbose)
    {
      if (optionMask != 0 && materialWithOptionalKeywords == null)
      {
        int optionalShaderKeywordCount = planetoidRendererManager.optionnalShaderKeywords.Length;
        optionnalMaterialCount = 1 << optionalShaderKeywordCount;
        int totalCount = optionnalMaterialCount * LODMaterialCount;
        materialWithOptionalKeywords = new UnityEngine.Material[totalCount];
      }

      maxQualityAsked = System.Math.Max(qualityLevel, maxQualityAsked);
      // An out-of-range mask keeps only its valid bits. With 4 variants, mask 6 becomes 2. With no
      // optional keywords the count is 1 and every mask becomes 0.
      if (optionMask >= optionnalMaterialCount)
      {
        optionMask &= optionnalMaterialCount - 1;
      }
      if (qualityLevel == 0)
      {
        if (optionMask != 0)
        {
          return GetOptionalMaterial(optionMask, 0, material);
        }
        return material.Material;
      }
      if (qualityLevel == 1)
      {
        if (!asyncMaterial1.LoadUseless)
        {
          asyncMaterial1.LoadIFN(material.Name, materialPath, "/Lod1/", planetoidRendererManager, verbose);
          if (asyncMaterial1.Loaded)
          {
            maxQualityLoaded = System.Math.Max(1, maxQualityLoaded);
            maxQualityLoading = ComputeMaxQualityLoading();
          }
          else
          {
            maxQualityLoading = System.Math.Max(1, maxQualityLoading);
          }
        }
        if (asyncMaterial1.Material != null)
        {
          if (optionMask != 0)
          {
            return GetOptionalMaterial(optionMask, 1, asyncMaterial1.Material);
          }
          return asyncMaterial1.Material.Material;
        }
      }
      else if (qualityLevel == 2)
      {
        if (!asyncMaterial2.LoadUseless)
        {
          asyncMaterial2.LoadIFN(material.Name, materialPath, "/Lod2/", planetoidRendererManager, verbose);
          if (asyncMaterial2.Loaded)
          {
            maxQualityLoaded = System.Math.Max(2, maxQualityLoaded);
            maxQualityLoading = ComputeMaxQualityLoading();
          }
          else
          {
            maxQualityLoading = System.Math.Max(2, maxQualityLoading);
          }
        }
        if (asyncMaterial2.Material != null)
        {
          if (optionMask != 0)
          {
            return GetOptionalMaterial(optionMask, 2, asyncMaterial2.Material);
          }
          return asyncMaterial2.Material.Material;
        }
        if (asyncMaterial1.Material != null)
        {
          if (optionMask != 0)
          {
            return GetOptionalMaterial(optionMask, 1, asyncMaterial1.Material);
          }
          return asyncMaterial1.Material.Material;
        }
      }
      else if (qualityLevel >= 3)
      {
        if (!asyncMaterial3.LoadUseless)
        {
          asyncMaterial3.LoadIFN(material.Name, materialPath, "/Lod3/", planetoidRendererManager, verbose);
          if (asyncMaterial3.Loaded)
          {
            maxQualityLoaded = System.Math.Max(3, maxQualityLoaded);
            maxQualityLoading = ComputeMaxQualityLoading();
          }
          else
          {
            maxQualityLoading = System.Math.Max(3, maxQualityLoading);
          }
        }
        if (asyncMaterial3.Material != null)
        {
          if (optionMask != 0)
          {
            return GetOptionalMaterial(optionMask, 3, asyncMaterial3.Material);
          }
          return asyncMaterial3.Material.Material;
        }
        if (asyncMaterial2.Material != null)
        {
          if (optionMask != 0)
          {
            return GetOptionalMaterial(optionMask, 2, asyncMaterial2.Material);
          }
          return asyncMaterial2.Material.Material;
        }
        if (asyncMaterial1.Material != null)
        {
          if (optionMask != 0)
          {
            return GetOptionalMaterial(optionMask, 1, asyncMaterial1.Material);
          }
          return asyncMaterial1.Material.Material;
        }
      }
      if (optionMask != 0)
      {
        return GetOptionalMaterial(optionMask, 0, material);
      }
      return material.Material;
    }

    /// <summary>
    /// Runs after every draw of the frame. It promotes finished loads, then frees loaded levels 1,
    /// 2 or 3 that no planetoid of this type asked for this frame, if bit 0x2, 0x4 or 0x8 of the
    /// mask allows it. With the default mask 0x8, only level 3 is dropped. A type with no visible
    /// planetoid this frame has all allowed levels freed.
    /// </summary>
    public void OnPostRender(bool verbose, int unloadAsynchMaterialMask, ref bool askForUnloadUnusedAssets)
    {
      if (asyncMaterial1.Loading)
      {
        asyncMaterial1.FinishLoadIFN(material.Name, planetoidRendererManager, verbose);
      }
      if (asyncMaterial2.Loading)
      {
        asyncMaterial2.FinishLoadIFN(material.Name, planetoidRendererManager, verbose);
      }
      if (asyncMaterial3.Loading)
      {
        asyncMaterial3.FinishLoadIFN(material.Name, planetoidRendererManager, verbose);
      }
      maxQualityLoading = ComputeMaxQualityLoading();
      maxQualityLoaded = ComputeMaxQualityLoaded();

      // Some materials are were not loaded during the rendering, we can free them
      if ((unloadAsynchMaterialMask & 0x2) != 0 && maxQualityAsked < 1 && asyncMaterial1.Loaded)
      {
        asyncMaterial1.Unload(verbose);
        UnloadMaterial(optionnalMaterialCount, 1, materialWithOptionalKeywords);
        askForUnloadUnusedAssets = true;
      }
      if ((unloadAsynchMaterialMask & 0x4) != 0 && maxQualityAsked < 2 && asyncMaterial2.Loaded)
      {
        asyncMaterial2.Unload(verbose);
        UnloadMaterial(optionnalMaterialCount, 2, materialWithOptionalKeywords);
        askForUnloadUnusedAssets = true;
      }
      if ((unloadAsynchMaterialMask & 0x8) != 0 && maxQualityAsked < 3 && asyncMaterial3.Loaded)
      {
        asyncMaterial3.Unload(verbose);
        UnloadMaterial(optionnalMaterialCount, 3, materialWithOptionalKeywords);
        askForUnloadUnusedAssets = true;
      }
      // Reset so the next frame's draws measure demand again.
      maxQualityAsked = -1;
    }

    /// <summary>
    /// Destroys the variant slots of one level, [count*level, count*level + count). For example,
    /// count 4 and level 2 clears slots 8 to 11.
    /// </summary>
    private static void UnloadMaterial(int optionnalMaterialCount, int materialIndex, Material[] materials)
    {
      int firstIndex = optionnalMaterialCount * materialIndex;
      for (int i = 0; i < optionnalMaterialCount; ++i)
      {
        if (materials[i + firstIndex] != null)
        {
          UnityEngine.Object.DestroyImmediate(materials[i + firstIndex]);
          materials[i + firstIndex] = null;
        }
      }
    }

    /// <summary>
    /// Slot example: 4 variants, level 2, mask 3 gives slot 11. A new variant copies the level's
    /// material and replaces its keywords with the precomputed list for the mask, so keywords the
    /// material kept for itself are dropped. The variant is cached until that level or the holder
    /// is unloaded.
    /// </summary>
    private Material GetOptionalMaterial(int optionMask, int materialIndex, PlanetoidMaterial originalMaterial)
    {
      if (optionMask == 0)
      {
        return originalMaterial.Material;
      }
      int i = optionnalMaterialCount * materialIndex + optionMask;
      Material m = materialWithOptionalKeywords[i];
      if (m == null)
      {
        // Create the new optional material
        m = new UnityEngine.Material(originalMaterial.Material);
        m.shaderKeywords = planetoidRendererManager.GetMaterialKeywords(optionMask);
        materialWithOptionalKeywords[i] = m;
      }
      else
      {
        // Re-use existing optional material
      }
      return m;
    }

    /// <summary>
    /// Highest level with a request still in flight, or 0.
    /// </summary>
    private int ComputeMaxQualityLoading()
    {
      if (asyncMaterial3.Loading)
      {
        return 3;
      }
      if (asyncMaterial2.Loading)
      {
        return 2;
      }
      if (asyncMaterial1.Loading)
      {
        return 1;
      }
      return 0;
    }
    /// <summary>
    /// Highest level whose material is ready, or 0.
    /// </summary>
    private int ComputeMaxQualityLoaded()
    {
      if (asyncMaterial3.Loaded)
      {
        return 3;
      }
      if (asyncMaterial2.Loaded)
      {
        return 2;
      }
      if (asyncMaterial1.Loaded)
      {
        return 1;
      }
      return 0;
    }

    /// <summary>
    /// Same lookup as in AsyncMaterial, applied to the level 0 copy right after it is created.
    /// </summary>
    private void Remap()
    {
      var planetRemappingDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<PlanetRemappingDefinition>(false);
      if (planetRemappingDatabase == null)
      {
        return;
      }

      PlanetRemappingDefinition planetRemappingDefinition;
      if (!planetRemappingDatabase.TryGetValue(material.Name, out planetRemappingDefinition))
      {
        return;
      }
      material.Remap(planetRemappingDefinition);
    }
  }

  /// <summary>
  /// Only the shorter of the two arrays' lengths is searched. For example, a name containing
  /// "MoonMat" yields "Materials/Moons" with the defaults. No match returns empty, which turns off
  /// LOD loading for that material.
  /// </summary>
  public string GetMaterialPath(Material material)
  {
    string name = material.name;
    int i = (this.materialContains != null) ? this.materialContains.Length : 0;
    int j = (this.materialPaths != null) ? this.materialPaths.Length : 0;
    int count = i > j ? j : i;
    for (int index = 0; index < count; ++index)
    {
      if (name.Contains(this.materialContains[index]))
      {
        return this.materialPaths[index];
      }
    }
    return string.Empty;
  }

  /// <summary>
  /// optionMask must be below 2^(optional keyword count). The shared array is returned directly.
  /// </summary>
  public string[] GetMaterialKeywords(int optionMask)
  {
    return allOptionsShaderKeywords[optionMask];
  }

  /// <summary>
  /// Hooks the camera first, then fills property ids, builds the mesh, creates holders for the
  /// default materials and builds the keyword table. It marks itself loaded and registers the
  /// service last. Holders read the keyword table only when drawing, so it can be built after them.
  /// </summary>
  public void LoadNoCoroutine()
  {
    cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(rendererContextIndex);
    cameraPreRenderHookHandlerWhereHookIsRegistered = cameraPreRenderHookHandler;
    if (cameraPreRenderHookHandlerWhereHookIsRegistered != null)
    {
      cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook += OnPreCullHook;
    }

    InitMaterialPropertyId();
    InitUnityMesh();

    for (int iMaterial = 0; iMaterial < defaultMaterials.Length; iMaterial++)
    {
      if (defaultMaterials[iMaterial] == null)
      {
        Cyrotor.Diagnostics.LogError("In {0} missing defaultMaterials[{1}] is null", this.name, iMaterial);
      }
      else
      {
        View.Assert(defaultMaterials[iMaterial] != null);
        GetOrAddMaterialType(defaultMaterials[iMaterial]);
      }
    }

    // A count mismatch is only logged. GetMaterialPath then ignores the extra entries.
    int i = (this.materialContains != null) ? this.materialContains.Length : 0;
    int j = (this.materialPaths != null) ? this.materialPaths.Length : 0;
    if (i != j)
    {
      Cyrotor.Diagnostics.LogError("In [{0}] property [{1}] should have the same element count ([{2}] than [{3}] ([{4}]).",
        this.name, "MaterialContains", i, "MaterialPaths", j);
    }

    // With no base keywords and the two default optional keywords, the table is mask 0 → none, 1 →
    // SUPPORT_INTERPOLATION, 2 → SUPPORT_ANOMALY, 3 → both.
    int optionnalKeywordsCount = optionnalShaderKeywords != null ? optionnalShaderKeywords.Length : 0;
    int optionMaskCount = 1 << optionnalKeywordsCount;
    allOptionsShaderKeywords = new string[optionMaskCount][];
    List<String> s = new List<string>();
    for (int optionMask = 0; optionMask < optionMaskCount; ++optionMask)
    {
      s.Clear();
      for (int keywordIndex = 0; keywordIndex < this.shaderKeywords.Length; ++keywordIndex)
      {
        s.Add(this.shaderKeywords[keywordIndex]);
      }

      for (int optionBit = 0; optionBit < optionnalKeywordsCount; ++optionBit)
      {
        if ((optionMask & (1 << optionBit)) != 0)
        {
          s.Add(optionnalShaderKeywords[optionBit]);
        }
      }

      allOptionsShaderKeywords[optionMask] = s.ToArray();
    }

    loaded = true;
    if (!serviceRegistered)
    {
      Cyrotor.Unity.Graphics.Services.AddService<IPlanetoidRendererService>(rendererContextIndex, this);
      serviceRegistered = true;
    }
  }

  /// <summary>
  /// A material without keywords gets the base array itself. Otherwise it gets the base keywords
  /// followed by its own keywords minus the optional ones, which keeps options under the control of
  /// the option mask.
  /// </summary>
  public void SetupMaterialKeywords(UnityEngine.Material material)
  {
    if (material.shaderKeywords.Length == 0)
    {
      material.shaderKeywords = this.shaderKeywords;
    }
    else
    {
      var keywords = new List<string>(this.shaderKeywords.Length + material.shaderKeywords.Length);
      keywords.AddRange(this.shaderKeywords);
      for (int i = 0; i < material.shaderKeywords.Length; ++i)
      {
        if (Array.IndexOf(this.optionnalShaderKeywords, material.shaderKeywords[i]) == -1)
        {
          keywords.Add(material.shaderKeywords[i]);
        }
      }
      material.shaderKeywords = keywords.ToArray();
    }
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    this.UnloadIFN();
  }

  /// <summary>
  /// Runs for each camera that fires the hook. It queues one DrawMesh per visible planetoid whose
  /// material type exists and whose layer mask meets the primitive mask, and then does the
  /// per-frame upkeep. The primitive mask is the preference mask narrowed by the filter service
  /// when one is registered.
  /// </summary>
  protected void OnPreCullHook(Camera camera)
  {
    // The warning does not stop drawing. Planetoids on a layer the camera culls are still queued.
    if ((camera.cullingMask & (1 << this.unityLayerIndex)) == 0)
    {
      Cyrotor.Diagnostics.LogWarning("Current unityLayerIndex {0} is not seen by Camera {1}", this.unityLayerIndex, camera.name);
    }

    int layer = this.unityLayerIndex;
    ulong primitiveMask = GameManager.Preferences.GameGraphicSettings.PrimitiveLayerMask;
    if (primitiveMaskFilterService == null)
    {
      primitiveMaskFilterService = Cyrotor.Unity.Graphics.Services.GetService<IPrimitiveMaskFilterService>(rendererContextIndex);
    }
    if (primitiveMaskFilterService != null)
    {
      primitiveMask = (primitiveMask & primitiveMaskFilterService.GetCurrentPrimitiveMask());
    }
    if (this.OnPreRenderHook != null)
    {
      this.OnPreRenderHook(camera);
    }
    Camera castCamera = camera;
    // A null camera makes DrawMesh draw in every camera, scene views included, instead of only the
    // current one.
    if (GameManager.Preferences.GameGraphicSettings.ShowInstancingMeshInScene)
    {
      castCamera = null;
    }

    UnityEngine.Rendering.ShadowCastingMode shadowMode = castShadow ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;

    for (int i = 0; i < abstractPlanetoidToRenders.Count; i++)
    {
      AbstractPlanetoidToRender abstractPlanetoidToRender = abstractPlanetoidToRenders[i];
      int materialType = abstractPlanetoidToRender.MaterialType;
      if (materialType >= materialHolders.Count)
      {
        continue;
      }

      if (((ulong)abstractPlanetoidToRender.LayerMask & primitiveMask) == 0)
      {
        continue;
      }

      MaterialPropertyBlock materialPropertyBlock = materialPropertyBlockAbstractPlanetoidToRenders;
      if (abstractPlanetoidToRender.MaterialPropertyBlock != null)
      {
        materialPropertyBlock = abstractPlanetoidToRender.MaterialPropertyBlock;
      }

      Matrix4x4 m = Matrix4x4.identity;
      // Places the unit disc at the planetoid's position with no rotation and scales it uniformly
      // by the radius, so it lies in the world XY plane.
      m = Matrix4x4.TRS(abstractPlanetoidToRender.Position, Quaternion.identity, Vector3.one * abstractPlanetoidToRender.Radius);
      // This call also records the level asked for, which OnPostRender later uses to decide which
      // levels to free.
      Material material = materialHolders[abstractPlanetoidToRender.MaterialType].GetMaterialFromQualityLevel(abstractPlanetoidToRender.QualityLevel, abstractPlanetoidToRender.OptionMask, verbose);

      UnityEngine.Graphics.DrawMesh(planetoidMesh, m, material, layer, castCamera, 0, materialPropertyBlock, shadowMode, receiveShadow);
    }

    bool askForUnloadUnusedAssets = false;
    // Must come after the draw loop, so each holder sees this frame's requests before deciding
    // what to unload.
    for (int i = 0; i < materialHolders.Count; ++i)
    {
      materialHolders[i].OnPostRender(true, unloadAsynchMaterialMask, ref askForUnloadUnusedAssets);
    }
    if (askForUnloadUnusedAssets && verbose)
    {
      View.Log("PlanetoirRendererManager ask for UnloadUnusedAssets");
    }

    // Trimming runs after materials were chosen. A texture that a live material still references
    // has a nonzero count and cannot be unloaded.
    ReleaseUnusedTextures();
  }

  #endregion
}
