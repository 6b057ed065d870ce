/*
 * Keeps one circle alive in a circle renderer service and keeps it in step with this component's
 * transform and settings. Awake normalizes the materials array and looks up the service by context
 * index; if none is registered yet, a coroutine polls once per frame until one appears. Load then
 * resolves the material type and either creates the circle from stored values or calls Draw when a
 * positive radius is set. Draw maps the local center and axes to world space, creating or
 * reinitializing the circle, then shows it and registers this component as a pre-render hook.
 * While registered, OnPreRender refreshes position and axes from the transform, and Width, Hidden,
 * OnEnable and OnDisable show or hide the circle and add or remove the hook together.
 */
#region Imports

using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System.Collections;
using UnityEngine;
using SBehaviour = Cyrotor.Unity.Framework.Behaviour;
using Diagnostics = Cyrotor.Diagnostics;

#endregion Imports

/// <summary>
/// This component allow to draw circle with specified parameters.
/// </summary>
public class CircleRenderer : SBehaviour, ICircleRenderer, IInplaceLinkedListContent<ICircleRenderer>
{
    #region Fields/Properties

    private static bool materialsWarningDone = false;

    [SerializeField]
    public bool ShowInEditMode = false;

    /// <summary>
    /// Chooses which service instance the lookup returns; it is read only in Awake and in the
    /// polling coroutine, so changing it later does not switch services.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private int rendererContextIndex;

    [SerializeField]
    private Material material;

    /// <summary>
    /// After Awake this is either null or holds at least two entries, because empty arrays are
    /// dropped and single-entry arrays are moved into material.
    /// </summary>
    [SerializeField]
    private Material[] materials;

    [SerializeField]
    private Color color = new Color32(255, 255, 255, 255);

    [SerializeField]
    private float width;

    [SerializeField]
    private float radius;

    // To use for init or auto draw
    private Vector3 center;

    /// <summary>
    /// Cast to PrimitiveLayer.Index and passed only to CreateCircle; Init takes no layer, so a
    /// later change does not reach an existing circle.
    /// </summary>
    [SerializeField]
    private int layerIndex = 2;

    // The renderer service to use
    private ICircleRendererService circleRendererService;

    // Internal data

    private CircleToRender circleToRender;
    /// <summary>
    /// True once Draw has run with a service available; Load uses it to choose between creating the
    /// circle from stored values and calling Draw.
    /// </summary>
    private bool circleDefined;
    /// <summary>
    /// Keeps AddHook and RemoveHook balanced: the hook is added at most once and removed only if it
    /// was added.
    /// </summary>
    private bool onPreRenderHookRegistered;
    /// <summary>
    /// Identifier from GetOrAddMaterialType, handed to the circle at creation and whenever the
    /// material changes.
    /// </summary>
    private int materialType;
    /// <summary>
    /// Cached so Draw can run before Load; OnPreRender reads it without a null check, which holds
    /// because every path that creates circleToRender sets it first.
    /// </summary>
    private Transform objectTransform;
    private bool hidden;

    #endregion Fields/Properties

    #region Properties

    public int RendererContextIndex
    {
        get
        {
            return this.rendererContextIndex;
        }
    }

    /// <summary>
    /// State required by IInplaceLinkedListContent; this class never reads or writes these three
    /// members itself.
    /// </summary>
    ICircleRenderer IInplaceLinkedListContent<ICircleRenderer>.Next { get; set; }

    ICircleRenderer IInplaceLinkedListContent<ICircleRenderer>.Previous { get; set; }

    bool IInplaceLinkedListContent<ICircleRenderer>.InList { get; set; }

    /// <summary>
    /// Specifies the width of the border of the circle to draw.
    /// </summary>
    public float Width
    {
        get
        {
            return this.width;
        }
        set
        {
            // The value is stored even without a circle, so a later creation uses it. A positive
            // width shows the circle unless it is hidden, and zero or less hides it. For example,
            // setting 0 hides it and drops the hook, and setting 0.1 afterwards shows it again.
            this.width = value;
            if (this.circleToRender != null)
            {
                this.circleToRender.Width = this.width;
                if (this.width > 0f)
                {
                    if (!this.circleToRender.Visible && !this.hidden)
                    {
                        this.circleRendererService.ShowCircle(this.circleToRender);
                        RegisterPreRenderHookIFN();
                    }
                }
                else
                {
                    if (this.circleToRender.Visible)
                    {
                        this.circleRendererService.HideCircle(this.circleToRender);
                        UnregisterPreRenderHookIFN();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Specifies the color of the circle to draw.
    /// </summary>
    public Color32 Color
    {
        get
        {
            return (Color32)this.color;
        }
        set
        {
            this.color = value;
            if (this.circleToRender != null)
            {
                this.circleToRender.Color = (Color32)this.color;
            }
        }
    }

    /// <summary>
    /// Specifies the material to draw the circle with.
    /// </summary>
    public Material Material
    {
        get
        {
            return this.material;
        }
        set
        {
            // Without a service the old materialType stays in place until Load recomputes it. Load
            // prefers a non-empty materials array, so a value set here is not used at load time
            // while materials holds entries.
            if (material != value)
            {
                material = value;
                if (this.circleRendererService != null)
                {
                    materialType = this.circleRendererService.GetOrAddMaterialType(material);
                }
                if (this.circleToRender != null)
                {
                    this.circleToRender.MaterialType = materialType;
                }
            }
        }
    }

    /// <summary>
    /// Specifies the array of materials to draw the circle with.
    /// </summary>
    public Material[] Materials
    {
        get
        {
            return this.materials;
        }
        set
        {
            if (this.materials != value)
            {
                this.materials = value;
                if (circleRendererService != null)
                {
                    materialType = circleRendererService.GetOrAddMaterialType(this.materials);
                }
                if (this.circleToRender != null)
                {
                    this.circleToRender.MaterialType = materialType;
                }
            }
        }
    }

    /// <summary>
    /// Specifies the layer to draw the circle in.
    /// </summary>
    public int LayerIndex
    {
        get
        {
            return this.layerIndex;
        }
        set
        {
            // Only stored; see the field for when it takes effect.
            layerIndex = value;
        }
    }

    /// <summary>
    /// Gets or sets if the circle is hidden.
    /// </summary>
    public bool Hidden
    {
        get
        {
            return this.hidden;
        }
        set
        {
            // hidden is assigned before OnEnable is called because OnEnable refuses to show while
            // hidden is true. Unhiding only shows a circle that already exists; it does not call
            // Load or Draw.
            if (this.hidden != value)
            {
                this.hidden = value;
                if (this.hidden)
                {
                    this.OnDisable();
                }
                else
                {
                    this.OnEnable();
                }
            }
        }
    }

    /// <summary>
    /// Specifies the radius of the circle to draw
    /// </summary>
    public float Radius
    {
        get
        {
            return this.radius;
        }
        set
        {
            // With no circle yet, the radius is only stored; Load later calls Draw when it is
            // positive.
            if (this.radius != value)
            {
                this.radius = value;
                if (this.circleToRender != null)
                {
                    this.Draw(center, this.radius);
                }
            }
        }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Without a service only center and radius are stored, for Load to use. The circle lies in the
    /// local XZ plane: right and forward become its axes, and MultiplyVector keeps the object's
    /// scale in them. Example: center (0,0,0) on an unrotated, unscaled object at (5,0,0) gives
    /// position (5,0,0), axis (1,0,0) and orthogonal axis (0,0,1).
    /// </summary>
    public void Draw(Vector3 center, float radius)
    {
        if (this.objectTransform == null)
        {
            this.objectTransform = this.transform;
        }
        this.center = center;
        this.radius = radius;
        if (circleRendererService != null)
        {
            circleDefined = true;
            Matrix4x4 matrix = this.objectTransform.localToWorldMatrix;
            Vector3 position = matrix.MultiplyPoint(this.center);
            Vector3 axis = matrix.MultiplyVector(Vector3.right);
            Vector3 orthogonalAxis = matrix.MultiplyVector(Vector3.forward);
            if (this.circleToRender == null)
            {
                this.circleToRender = this.circleRendererService.CreateCircle(position,
                                                axis,
                                                orthogonalAxis,
                                                this.radius,
                                                width,
                                                (Color32)color, 
                                                this.materialType,
                                                (PrimitiveLayer.Index)this.layerIndex);
            }
            else
            {
                this.circleToRender.Init(position, axis, orthogonalAxis, this.radius, 
                        width, (Color32)color, this.materialType);
            }
            // Shows the circle only if it is not already shown and not hidden, so repeated Draw
            // calls do not show it twice.
            if (!this.circleToRender.Visible && !this.hidden)
            {
                this.circleRendererService.ShowCircle(this.circleToRender);
                RegisterPreRenderHookIFN();
            }
        }
    }

    /// <summary>
    /// Called by Unity when the component is enabled and by Hidden when it is set to false; it does
    /// nothing before the circle exists.
    /// </summary>
    public void OnEnable()
    {
        if (this.circleToRender != null && !this.circleToRender.Visible && 
                this.circleRendererService != null && !this.hidden)
        {
            this.circleRendererService.ShowCircle(this.circleToRender);
            RegisterPreRenderHookIFN();
        }
    }

    /// <summary>
    /// Called by Unity when the component is disabled and by Hidden when it is set to true; it
    /// hides the circle and drops the hook.
    /// </summary>
    public void OnDisable()
    {
        if (this.circleToRender != null && this.circleToRender.Visible && this.circleRendererService != null)
        {
            this.circleRendererService.HideCircle(this.circleToRender);
            UnregisterPreRenderHookIFN();
        }
    }

    /// <summary>
    /// Columns 0 and 2 of localToWorldMatrix equal MultiplyVector(Vector3.right) and
    /// MultiplyVector(Vector3.forward), so this gives the same axes as Draw without calling those
    /// methods.
    /// </summary>
    void ICircleRenderer.OnPreRender(Camera camera)
    {
        if (this.circleToRender != null)
        {
            Matrix4x4 matrix = objectTransform.localToWorldMatrix;
            Vector3 position = matrix.MultiplyPoint(center);
            Vector3 axis = new Vector3(matrix.m00, matrix.m10, matrix.m20);
            Vector3 orthogonalAxis = new Vector3(matrix.m02, matrix.m12, matrix.m22);
            circleToRender.Position = position;
            circleToRender.Axis = axis;
            circleToRender.OrthogonalAxis = orthogonalAxis;
        }
    }

    /// <summary>
    /// Called when the Behaviour is destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The hook is removed before the service reference is cleared, because
        // UnregisterPreRenderHookIFN calls RemoveHook on that service.
        if (this.circleToRender != null && this.circleRendererService != null)
        {
            this.circleRendererService.ReleaseCircle(this.circleToRender);
            this.circleToRender = null;
            UnregisterPreRenderHookIFN();
            this.circleRendererService = null;
        }
        this.objectTransform = null;
    }

    protected override void Awake()
    {
        base.Awake();
        // Example: materials holding one material A leaves material = A and materials = null, so
        // Load takes the single-material overload.
        if (materials != null && materials.Length == 0)
        {
            materials = null;
        }
        if (materials != null && materials.Length == 1)
        {
            material = materials[0];
            materials = null;
        }

        ExtractRendererService();
    }

    private void Load()
    {
        // A non-empty array wins over the single material when choosing the material type.
        if (this.materials != null && this.materials.Length > 0)
        {
            this.materialType = this.circleRendererService.GetOrAddMaterialType(this.materials);
        }
        else
        {
            this.materialType = this.circleRendererService.GetOrAddMaterialType(this.material);
        }
        this.objectTransform = this.transform;
        
        // depending on drawing option
        if (this.circleDefined)
        {
            Matrix4x4 matrix = this.objectTransform.localToWorldMatrix;
            Vector3 position = matrix.MultiplyPoint(center);
            Vector3 axis = matrix.MultiplyVector(Vector3.right);
            Vector3 orthogonalAxis = matrix.MultiplyVector(Vector3.forward);
            this.circleToRender = this.circleRendererService.CreateCircle(position,
                    axis, 
                    orthogonalAxis,
                    this.radius, 
                    this.width,
                    (Color32)color, 
                    this.materialType, 
                    (PrimitiveLayer.Index)this.layerIndex);
            this.circleRendererService.ShowCircle(this.circleToRender);
            RegisterPreRenderHookIFN();
        }
        else if (radius > 0)
        {
            // Draw creates and shows the circle because the service is now set.
            Draw(center, radius);
        }
    }

    private void RegisterPreRenderHookIFN()
    {
        // Skipped while no service exists; the flag is only set after AddHook succeeds.
        if (!onPreRenderHookRegistered && circleRendererService != null)
        {
            circleRendererService.AddHook(this);
            onPreRenderHookRegistered = true;
        }
    }
    private void UnregisterPreRenderHookIFN()
    {
        // circleRendererService is non-null here, because the flag is only set when a service
        // exists, and OnDestroy clears the service only after unregistering.
        if (onPreRenderHookRegistered)
        {
            circleRendererService.RemoveHook(this);
            onPreRenderHookRegistered = false;
        }
    }

    private void ExtractRendererService()
    {
        this.circleRendererService = Cyrotor.Unity.Graphics.Services.GetService<ICircleRendererService>(RendererContextIndex);

        if (circleRendererService == null)
        {
            // The coroutine keeps retrying the lookup until the service appears.
            StartCoroutine(WaitForRendererService());
        }
        else if (!hidden)
        {
            // When hidden, nothing is loaded here and no circle or material type is created.
            Load();
        }
    }

    /// <summary>
    /// yield return null resumes on the next frame, so the lookup is retried once per frame. The
    /// warning threshold doubles after each warning, so warnings appear at 100, 200, 400, 800 and
    /// further failed attempts.
    /// </summary>
    private IEnumerator WaitForRendererService()
    {
        var warnIndex = 0;
        var warnLoopWarning = 100;
        while (circleRendererService == null)
        {
            circleRendererService = Cyrotor.Unity.Graphics.Services.GetService<ICircleRendererService>(RendererContextIndex);

            if (circleRendererService == null)
            {
                warnIndex++;
                if (warnIndex % warnLoopWarning == 0)
                {
                    warnLoopWarning *= 2;
                    Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", typeof(ICircleRendererService).ToString(), RendererContext.ToString(this.RendererContextIndex), this.GetType().ToString(), this.gameObject.name, warnIndex);
                }
                yield return null;
            }
        }
        // When hidden, only materialType is resolved, so a later Draw creates the circle with the
        // right material.
        if (!hidden)
        {
            Load();
        }
        else if (this.materials != null && this.materials.Length > 0)
        {
            this.materialType = this.circleRendererService.GetOrAddMaterialType(this.materials);
        }
        else
        {
            this.materialType = this.circleRendererService.GetOrAddMaterialType(this.material);
        }
    }
    #endregion Methods
}
