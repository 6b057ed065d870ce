/*
 * Shows one quad for a GameObject through the IQuadRendererService of its renderer context and
 * keeps the quad aligned with the object's transform. Awake looks up the service, and if it is not
 * registered yet, a coroutine polls for it every frame. Once the service is found, Load turns the
 * material into a material type index and creates the quad if Draw already ran or the serialized
 * size is positive. While the quad is visible, the component is hooked into the service, whose
 * pre-render pass calls back so the quad's world position and axes are recomputed from the current
 * transform. Enable, disable, Hidden and Size move the quad in and out of the service's visible
 * list, and OnDestroy hands it back to the service's pool.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System.Collections;
using UnityEngine;

public class QuadRenderer : Cyrotor.Unity.Framework.Behaviour, IQuadRenderer, IInplaceLinkedListContent<IQuadRenderer>
{
    [SerializeField]
    public bool ShowInEditMode;

    [SerializeField]
    [HideInInspector]
    private int rendererContextIndex;

    [SerializeField]
    private Material material;

    [SerializeField]
    private Vector2 size;

    [SerializeField]
    private Color color = new Color32(255, 255, 255, 255);

    [SerializeField]
    private int layerIndex = 2;

    [SerializeField]
    private StaticAtlasMappingElement.Reference atlasElementRef;

    /// <summary>
    /// Local-space center last given to Draw. Every transform-based update maps it through
    /// localToWorldMatrix.
    /// </summary>
    private Vector3 center;

    private IQuadRendererService quadRendererService;

    private AtlasManager atlasManager;

    private QuadToRender quadToRender;

    private StaticAtlasMappingElement atlasElement;

    /// <summary>
    /// Set by Draw once the service exists; Load checks it to decide whether to create and show the
    /// quad directly.
    /// </summary>
    private bool quadDefined;

    /// <summary>
    /// Tracks membership in the service's hook list so that each show adds the hook only once and
    /// each hide removes it only once.
    /// </summary>
    private bool onPreRenderHookRegistered;

    /// <summary>
    /// Index returned by the service's GetOrAddMaterialType; the service uses it to pick the
    /// material when drawing.
    /// </summary>
    private int materialType;

    private bool hidden;

    public int RendererContextIndex
    {
        get
        {
            return rendererContextIndex;
        }
    }

    /// <summary>
    /// The getter resolves the element lazily from the serialized reference through AtlasManager
    /// and caches it. The setter keeps that reference in sync, storing Reference.Invalid for null,
    /// and forwards the element to an existing quad.
    /// </summary>
    public StaticAtlasMappingElement AtlasElement
    {
        get
        {
            if (atlasElement == null)
            {
                atlasElement = atlasElementRef.GetElement(AtlasManager);
            }
            return atlasElement;
        }
        set
        {
            if (atlasElement != value)
            {
                atlasElement = value;
                atlasElementRef = atlasElement != null ? atlasElement.GetReference() : StaticAtlasMappingElement.Reference.Invalid;
                if (quadToRender != null)
                {
                    quadToRender.AtlasElement = atlasElement;
                }
            }
        }
    }

    public AtlasManager AtlasManager
    {
        get
        {
            if (atlasManager == null)
            {
                atlasManager = Cyrotor.Unity.Framework.Services.GetService<AtlasManager>();
            }
            return atlasManager;
        }
    }

    /// <summary>
    /// Link storage for the service's InplaceLinkedList, which keeps its links on the item itself.
    /// With a single set of these fields, the component can sit in only one such list at a time.
    /// </summary>
    IQuadRenderer IInplaceLinkedListContent<IQuadRenderer>.Next { get; set; }
    IQuadRenderer IInplaceLinkedListContent<IQuadRenderer>.Previous { get; set; }
    bool IInplaceLinkedListContent<IQuadRenderer>.InList { get; set; }

    public Vector2 Size
    {
        get
        {
            return size;
        }
        // Both components must be positive for the quad to show. For example, (0, 2) hides a
        // visible quad and drops the hook, while (1, 2) shows it again unless Hidden is set. When
        // no quad exists yet, only the stored size changes.
        set
        {
            size = value;
            if (quadToRender != null)
            {
                quadToRender.Size = size;

                if ((size.x > 0f) && (size.y > 0f))
                {
                    if (!quadToRender.Visible && !hidden)
                    {
                        quadRendererService.ShowQuad(quadToRender);
                        RegisterPreRenderHookIFN();
                    }
                }
                else
                {
                    if (quadToRender.Visible)
                    {
                        quadRendererService.HideQuad(quadToRender);
                        UnregisterPreRenderHookIFN();
                    }
                }
            }
        }
    }

    public Color32 Color
    {
        get
        {
            return color;
        }
        set
        {
            color = value;
            if (quadToRender != null)
            {
                quadToRender.Color = color;
            }
        }
    }

    public Material Material
    {
        get
        {
            return material;
        }
        // Without the service the type index is not updated here; Load recomputes it from the
        // field once the service is found.
        set
        {
            if (material != value)
            {
                material = value;
                if (quadRendererService != null)
                {
                    materialType = quadRendererService.GetOrAddMaterialType(material);
                }
                if (quadToRender != null)
                {
                    quadToRender.MaterialType = materialType;
                }
            }
        }
    }

    public int LayerIndex
    {
        get
        {
            return layerIndex;
        }
        set
        {
            layerIndex = value;
        }
    }

    public bool Hidden
    {
        get
        {
            return hidden;
        }
        // Routed through OnDisable and OnEnable, so hiding removes the quad from the visible list
        // and drops the hook, and unhiding restores both.
        set
        {
            if (hidden != value)
            {
                hidden = value;
                if (hidden)
                {
                    OnDisable();
                }
                else
                {
                    OnEnable();
                }
            }
        }
    }

    /// <summary>
    /// Only stores the center until the service is available. The quad's right axis is local X and
    /// its up axis is local Z, so it lies in the transform's XZ plane. The stored size field is
    /// what the quad receives.
    /// </summary>
    public void Draw(Vector3 center, Vector2 sizes)
    {
        this.center = center;
        if (quadRendererService != null)
        {
            quadDefined = true;
            Matrix4x4 matrix = transform.localToWorldMatrix;
            Vector3 worldCenter = matrix.MultiplyPoint(this.center);
            Vector3 axisRight = matrix.MultiplyVector(Vector3.right);
            Vector3 axisUp = matrix.MultiplyVector(Vector3.forward);
            if (quadToRender == null)
            {
                quadToRender = quadRendererService.CreateQuad(worldCenter, axisRight, axisUp, size, color, materialType, AtlasElement, (PrimitiveLayer.Index)layerIndex);
            }
            else
            {
                quadToRender.Init(worldCenter, axisRight, axisUp, size, color, materialType, AtlasElement);
            }
            if (!quadToRender.Visible && !hidden)
            {
                quadRendererService.ShowQuad(quadToRender);
                RegisterPreRenderHookIFN();
            }
        }
    }

    /// <summary>
    /// Acts only on a quad that already exists; the first quad comes from Draw or Load.
    /// </summary>
    public void OnEnable()
    {
        if (quadToRender != null)
        {
            if (!quadToRender.Visible && quadRendererService != null && !hidden)
            {
                quadRendererService.ShowQuad(quadToRender);
                RegisterPreRenderHookIFN();
            }
        }
    }

    public void OnDisable()
    {
        if (quadToRender != null)
        {
            if (quadToRender.Visible && quadRendererService != null)
            {
                quadRendererService.HideQuad(quadToRender);
                UnregisterPreRenderHookIFN();
            }
        }
    }

    /// <summary>
    /// Looks up the new name in the static atlas of the current element. Nothing changes when there
    /// is no current element or its atlas is null.
    /// </summary>
    public void SetAtlasElement(string newAtlasElementName)
    {
        if ((AtlasElement != null) && (AtlasElement.Atlas != null))
        {
            AtlasElement = AtlasElement.StaticAtlas.GetElement(newAtlasElementName);
        }
    }

    /// <summary>
    /// Called by the service in each pre-cull pass while the hook is registered. It rebuilds the
    /// quad from the current transform, so a moving object keeps its quad in place without calling
    /// Draw again.
    /// </summary>
    void IQuadRenderer.OnPreRender(Camera camera)
    {
        if (quadToRender != null)
        {
            Matrix4x4 matrix = transform.localToWorldMatrix;
            Vector3 worldCenter = matrix.MultiplyPoint(center);
            Vector3 axisRight = matrix.MultiplyVector(Vector3.right);
            Vector3 axisUp = matrix.MultiplyVector(Vector3.forward);

            quadToRender.Init(worldCenter, axisRight, axisUp, size, color, materialType, AtlasElement);
        }
    }

    /// <summary>
    /// ReleaseQuad hides a visible quad and pools it. Clearing the fields makes later setters and
    /// enable or disable calls leave the quad alone.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (quadToRender != null && quadRendererService != null)
        {
            quadRendererService.ReleaseQuad(quadToRender);
            quadToRender = null;
            UnregisterPreRenderHookIFN();
            quadRendererService = null;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        ExtractRendererService();
    }

    /// <summary>
    /// Needs quadRendererService to be set, and is reached only while the component is not hidden.
    /// </summary>
    private void Load()
    {
        materialType = quadRendererService.GetOrAddMaterialType(material);
        if (quadDefined)
        {
            Matrix4x4 matrix = transform.localToWorldMatrix;
            Vector3 worldCenter = matrix.MultiplyPoint(center);
            Vector3 axisRight = matrix.MultiplyVector(Vector3.right);
            Vector3 axisUp = matrix.MultiplyVector(Vector3.forward);

            quadToRender = quadRendererService.CreateQuad(worldCenter, axisRight, axisUp, size, color, materialType, AtlasElement, (PrimitiveLayer.Index)layerIndex);
            quadRendererService.ShowQuad(quadToRender);
            RegisterPreRenderHookIFN();
        }
        else if ((size.x > 0f) && (size.y > 0f))
        {
            // When Draw has not run but the serialized size is positive, the quad is drawn at the
            // local origin.
            Draw(Vector3.zero, size);
        }
    }

    private void RegisterPreRenderHookIFN()
    {
        if (!onPreRenderHookRegistered && quadRendererService != null)
        {
            quadRendererService.AddHook(this);
            onPreRenderHookRegistered = true;
        }
    }

    private void UnregisterPreRenderHookIFN()
    {
        if (onPreRenderHookRegistered)
        {
            quadRendererService.RemoveHook(this);
            onPreRenderHookRegistered = false;
        }
    }

    private void ExtractRendererService()
    {
        quadRendererService = Cyrotor.Unity.Graphics.Services.GetService<IQuadRendererService>(RendererContextIndex);
        if (quadRendererService == null)
        {
            StartCoroutine(WaitForRendererService());
        }
        else
        {
            if (!hidden)
            {
                Load();
            }
        }
    }

    /// <summary>
    /// Polls once per frame. Warnings back off by doubling the threshold, which starts at 100, so
    /// they appear at iterations 100, 200, 400, 800 and so on. Once the service arrives, Load runs
    /// only if the component is not hidden.
    /// </summary>
    private IEnumerator WaitForRendererService()
    {
        int warnIndex = 0;
        int warnLoopWarning = 100;
        while (quadRendererService == null)
        {
            quadRendererService = Cyrotor.Unity.Graphics.Services.GetService<IQuadRendererService>(RendererContextIndex);
            if (quadRendererService == null)
            {
                ++warnIndex;
                if (warnIndex % warnLoopWarning == 0)
                {
                    warnLoopWarning *= 2;

                    Cyrotor.Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", typeof(IQuadRendererService), RendererContext.ToString(RendererContextIndex), GetType(), gameObject.name, warnIndex);
                }
                yield return null;
            }
        }
        if (!hidden)
        {
            Load();
        }
        yield break;
    }
}
