/*
 * Keeps one AbstractPlanetoidToRender primitive inside a planetoid renderer service in step with
 * this GameObject's transform, material and visibility. Start calls LoadIFN, which looks up the
 * service for rendererContextIndex; if the service is not there yet, a coroutine polls for it
 * every frame, and Load then creates the primitive (unless hidden) and rescales the transform from
 * Radius. The Material and Hidden setters, OnEnable and OnDisable show or hide the primitive and
 * subscribe or unsubscribe a pre-render hook. While subscribed, the hook copies the transform into
 * the primitive before each render and then calls PostUpdatePlanetoidToRender. OnDestroy releases
 * the primitive, and subclasses can override creation, per-render updates and the step before
 * release.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System;
using System.Collections;
using UnityEngine;

public class AbstractPlanetoidRenderer : HxFxBehaviour
{
    /// <summary>
    /// Selects which service instance LoadIFN and the coroutine look up; SetRendererContextIndex
    /// can change it only while no service has been found.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private int rendererContextIndex;
    public int RendererContextIndex
    {
        get { return this.rendererContextIndex; }
    }

    // MonoBehaviour
    [SerializeField]
    private Material material;
    public Material Material
    {
        get
        {
            return material;
        }
        set
        {
            // Assigning the material that is already set does nothing. A non-null material loads
            // the service if needed and resolves its material type, then creates the primitive,
            // shows a hidden one that should now be visible, or only updates the type.
            if (material != value)
            {
                material = value;

                if (material != null)
                {
                    if (this.planetoidRendererService == null)
                    {
                        this.LoadIFN();
                    }

                    if (this.planetoidRendererService != null)
                    {
                        materialType = this.planetoidRendererService.GetOrAddMaterialType(material);
                    }

                    if (abstractPlanetoidToRender == null)
                    {
                        // A new primitive is shown only when the component is enabled and not
                        // hidden; otherwise it is created but stays hidden.
                        this.CreatePlanetoidToRender(!this.hidden && this.enabled);
                    }
                    else if (!this.abstractPlanetoidToRender.Visible && !this.hidden && this.enabled)
                    {
                        this.planetoidRendererService.ShowPlanetoid(this.abstractPlanetoidToRender);
                        this.RegisterPreRenderHookIFN();
                    }
                    else
                    {
                        // Reached when the primitive is already visible or must stay hidden; the
                        // show branch above gets the new type through Init on the next hook call
                        // instead.
                        this.abstractPlanetoidToRender.MaterialType = materialType;
                    }
                }
                else
                {
                    // A null material hides the primitive but keeps it, so assigning a material
                    // again can show it without recreating it.
                    if (abstractPlanetoidToRender != null && abstractPlanetoidToRender.Visible && this.planetoidRendererService != null)
                    {
                        this.planetoidRendererService.HidePlanetoid(this.abstractPlanetoidToRender);
                        this.UnregisterPreRenderHookIFN();
                    }
                }
            }
        }
    }

    [SerializeField]
    private float radius = 40;
    public float Radius
    {
        get
        {
            return this.radius;
        }
        set
        {
            this.radius = value;

            // Before Load has run, initialScale has not been captured, so Load applies the scale
            // instead.
            if (this.loaded)
            {
                this.UpdateLocalTransform();
            }
        }
    }
    /// <summary>
    /// World length of the local X axis, which includes parent scaling; for example, with initial
    /// localScale.x 1, Radius 40 and a parent scaled by 0.5, localScale becomes 40 and this returns
    /// 20.
    /// </summary>
    public float ScaledRadius
    {
        get
        {
            Matrix4x4 localToWorldMatrix = this.transform.localToWorldMatrix;
            float ScaledRadius = localToWorldMatrix.MultiplyVector(Vector3.right).magnitude;
            return ScaledRadius;
        }
    }

    /// <summary>
    /// Called with the camera after each hook-driven update, so other code can change the primitive
    /// after its transform data has been refreshed.
    /// </summary>
    [SerializeField]
    public AbstractPlanetoidToRender.OnPreRenderHookDelegate PostUpdatePlanetoidToRender;

    /// <summary>
    /// Stored as an int and cast to PrimitiveLayer.Index; the setter does not touch the primitive,
    /// so a new value applies when UpdatePlanetoid next calls Init.
    /// </summary>
    [SerializeField]
    private int layerIndex = (int)PrimitiveLayer.Index.High;
    public int LayerIndex
    {
        get
        {
            return this.layerIndex;
        }
        set
        {
            this.layerIndex = value;
        }
    }

    [SerializeField]
    public bool ShowInEditMode = false;

    [SerializeField]
    private bool hidden = false;
    public bool Hidden
    {
        get
        {
            return this.hidden;
        }
        set
        {
            // Showing again requires a material and an enabled component; unhiding while disabled
            // does nothing here, and OnEnable shows the primitive later. The else branch runs when
            // hiding or when no material is set.
            if (this.hidden != value)
            {
                this.hidden = value;

                if (!this.hidden && this.material != null)
                {
                    if (this.enabled)
                    {
                        if (this.planetoidRendererService == null)
                        {
                            this.LoadIFN();
                        }

                        if (this.planetoidRendererService != null)
                        {
                            if (this.abstractPlanetoidToRender == null)
                            {
                                this.CreatePlanetoidToRender(true);
                            }
                            else
                            {
                                this.planetoidRendererService.ShowPlanetoid(this.abstractPlanetoidToRender);
                                this.RegisterPreRenderHookIFN();
                            }
                        }
                    }
                }
                else if (this.abstractPlanetoidToRender != null && this.abstractPlanetoidToRender.Visible && this.planetoidRendererService != null)
                {
                    this.planetoidRendererService.HidePlanetoid(this.abstractPlanetoidToRender);
                    this.UnregisterPreRenderHookIFN();
                }
            }
        }
    }

    private IPlanetoidRendererService planetoidRendererService;

    private AbstractPlanetoidToRender abstractPlanetoidToRender;

    /// <summary>
    /// Guards against subscribing twice, so OnPreRenderHook runs only once per render.
    /// </summary>
    private bool onPreRenderHookRegistered;

    public MaterialPropertyBlock MaterialPropertyBlock
    {
        get { return this.abstractPlanetoidToRender != null ? this.abstractPlanetoidToRender.MaterialPropertyBlock : null; }
    }

    private int materialType;
    protected int MaterialTypeIndex
    {
        get
        {
            return materialType;
        }
    }

    protected AbstractPlanetoidToRender AbstractPlanetoidToRender
    {
        get
        {
            return abstractPlanetoidToRender;
        }
    }

    /// <summary>
    /// Triggers loading while no primitive exists; it can still return null while the service is
    /// being waited for.
    /// </summary>
    protected IPlanetoidRendererService PlanetoidRendererService
    {
        get
        {
            if (abstractPlanetoidToRender == null)
            {
                LoadIFN();
            }
            return planetoidRendererService;
        }
    }

    /// <summary>
    /// Has no effect before the primitive exists.
    /// </summary>
    public void ChangeOptionMask(int optionMask)
    {
        if (this.abstractPlanetoidToRender != null)
        {
            this.abstractPlanetoidToRender.OptionMask = optionMask;
        }
    }

    public void SetRendererContextIndex(int index)
    {
        // Ignored once a service is held, so the primitive stays in the context it was created in.
        if (index != this.rendererContextIndex && this.planetoidRendererService == null)
        {
            this.rendererContextIndex = index;
        }
    }

    /// <summary>
    /// Only shows a primitive that already exists; the first creation happens in Load or in the
    /// Material setter.
    /// </summary>
    public void OnEnable()
    {
        if (this.hidden == false && this.abstractPlanetoidToRender != null && this.abstractPlanetoidToRender.Visible == false && this.planetoidRendererService != null)
        {
            this.planetoidRendererService.ShowPlanetoid(this.abstractPlanetoidToRender);
            this.RegisterPreRenderHookIFN();
        }
    }

    public void OnDisable()
    {
        if (this.abstractPlanetoidToRender != null && this.abstractPlanetoidToRender.Visible && this.planetoidRendererService != null)
        {
            this.planetoidRendererService.HidePlanetoid(this.abstractPlanetoidToRender);
            this.UnregisterPreRenderHookIFN();
        }

        // Clearing the flag ends the WaitForRendererService loop at its next check without calling
        // Load, and lets a later LoadIFN start a new wait.
        this.waitingForRendererService = false;
    }

    public void ForceUpdatePlanetoid()
    {
        if (abstractPlanetoidToRender != null)
        {
            this.UpdatePlanetoid(this.abstractPlanetoidToRender);
        }
    }

    /// <summary>
    /// Unlike the setters, this ignores whether the component is enabled and shows the primitive
    /// unless it is hidden; it returns false while there is no service or no material.
    /// </summary>
    public bool ForcePlanetoidToRenderCreation()
    {
        if (planetoidRendererService == null)
        {
            LoadIFN();
        }

        if (planetoidRendererService != null)
        {
            if (this.abstractPlanetoidToRender == null)
            {
                this.CreatePlanetoidToRender(!hidden);
            }
        }

        return (this.abstractPlanetoidToRender != null);
    }

    protected void OnDestroy()
    {
        if (this.abstractPlanetoidToRender != null && this.planetoidRendererService != null)
        {
            // The hook is removed before release so that no later render touches a released
            // primitive, and ForgetPlanetoidRenderer sees it while it is still valid.
            this.UnregisterPreRenderHookIFN();
            this.ForgetPlanetoidRenderer(this.abstractPlanetoidToRender);
            this.planetoidRendererService.ReleasePlanetoid(this.abstractPlanetoidToRender);
            this.abstractPlanetoidToRender = null;
            this.planetoidRendererService = null;
        }

        this.waitingForRendererService = false;
        this.loaded = false;
    }

    protected void Start()
    {
        LoadIFN();
    }

    /// <summary>
    /// Factory that subclasses can override to build a derived primitive; the base version builds a
    /// plain AbstractPlanetoidToRender.
    /// </summary>
    protected virtual AbstractPlanetoidToRender CreatePlanetoidRenderer(Vector3 position, Vector3 up, Vector3 forward, float radius, int materialType, PrimitiveLayer.Index layerIndex)
    {
        return new AbstractPlanetoidToRender(position, up, forward, radius, materialType, layerIndex);
    }

    protected virtual void ForgetPlanetoidRenderer(AbstractPlanetoidToRender abstractPlanetoidToRender)
    {
    }

    /// <summary>
    /// Rewrites the stored primitive from the current transform on every call and pushes the
    /// position, both axes and the scaled radius into its property block for the shader.
    /// </summary>
    protected virtual void UpdatePlanetoid(AbstractPlanetoidToRender abstractPlanetoidToRender)
    {
        Vector3 position = this.transform.position;
        float scaledRadius = this.ScaledRadius;

        this.abstractPlanetoidToRender.Init(position, this.transform.up, this.transform.forward, scaledRadius, materialType, (PrimitiveLayer.Index)this.layerIndex);

        MaterialPropertyBlock materialPropertyBlock = this.abstractPlanetoidToRender.MaterialPropertyBlock;
        materialPropertyBlock.SetVector(PlanetoidRendererManager.PositionMaterialPropertyId, position);
        materialPropertyBlock.SetVector(PlanetoidRendererManager.AxisMaterialPropertyId, this.transform.up);
        materialPropertyBlock.SetVector(PlanetoidRendererManager.OrthogonalAxisMaterialPropertyId, this.transform.forward);
        materialPropertyBlock.SetFloat(PlanetoidRendererManager.RadiusMaterialPropertyId, scaledRadius);
    }

    /// <summary>
    /// Does nothing without both a service and a material. UpdatePlanetoid runs right after
    /// construction so the property block is filled before the primitive is first shown.
    /// </summary>
    private void CreatePlanetoidToRender(bool showIt = true)
    {
        if (this.planetoidRendererService != null && this.material != null)
        {
            this.materialType = this.planetoidRendererService.GetOrAddMaterialType(this.material);

            float scaledRadius = this.ScaledRadius;

            this.abstractPlanetoidToRender = this.CreatePlanetoidRenderer(this.transform.position, this.transform.up, this.transform.forward, scaledRadius, this.materialType, (PrimitiveLayer.Index)this.layerIndex);

            this.UpdatePlanetoid(this.abstractPlanetoidToRender);

            if (showIt)
            {
                this.planetoidRendererService.ShowPlanetoid(this.abstractPlanetoidToRender);
                this.RegisterPreRenderHookIFN();
            }
        }
    }

    private void RegisterPreRenderHookIFN()
    {
        if (!onPreRenderHookRegistered && planetoidRendererService != null)
        {
            planetoidRendererService.OnPreRenderHook += OnPreRenderHook;
            onPreRenderHookRegistered = true;
        }
    }

    private void UnregisterPreRenderHookIFN()
    {
        if (onPreRenderHookRegistered)
        {
            planetoidRendererService.OnPreRenderHook -= OnPreRenderHook;
            onPreRenderHookRegistered = false;
        }
    }

    /// <summary>
    /// Runs once per camera render while subscribed, so every camera sees the latest transform.
    /// </summary>
    private void OnPreRenderHook(Camera camera)
    {
        if (this.abstractPlanetoidToRender != null)
        {
            this.UpdatePlanetoid(this.abstractPlanetoidToRender);

            if (PostUpdatePlanetoidToRender != null)
                PostUpdatePlanetoidToRender(camera);
        }
    }

    private void LoadIFN()
    {
        // Once Load has run, repeated calls from setters and getters return at once.
        if (this.loaded)
        {
            return;
        }

        this.planetoidRendererService = Cyrotor.Unity.Graphics.Services.GetService<IPlanetoidRendererService>(this.rendererContextIndex);
        if (this.planetoidRendererService == null)
        {
            if (!this.waitingForRendererService)
            {
                this.waitingForRendererService = true;
                this.StartCoroutine(this.WaitForRendererService());
            }
        }
        else
        {
            this.waitingForRendererService = true;
            this.Load();
        }
    }

    /// <summary>
    /// Polls once per frame until a service appears or the wait flag is cleared. The warning
    /// interval doubles after each warning, so warnings come at 100, 200, 400, 800 polls and so on.
    /// </summary>
    private IEnumerator WaitForRendererService()
    {
        int warnIndex = 0;
        int warnLoopWarning = 100;

        while (this.planetoidRendererService == null && this.waitingForRendererService)
        {
            this.planetoidRendererService = Cyrotor.Unity.Graphics.Services.GetService<IPlanetoidRendererService>(this.rendererContextIndex);
            if (this.planetoidRendererService == null)
            {
                warnIndex++;
                if (warnIndex % warnLoopWarning == 0)
                {
                    warnLoopWarning *= 2;
                    Cyrotor.Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", new object[] { typeof(IPlanetoidRendererService).ToString(), RendererContext.ToString(this.RendererContextIndex), this.GetType().ToString(), this.gameObject.name, warnIndex });
                }

                yield return null;
            }
        }

        this.waitingForRendererService = false;

        // The loop may have ended because the flag was cleared, so Load runs only if a service was
        // found and nothing has loaded meanwhile.
        if (!this.loaded && this.planetoidRendererService != null)
        {
            this.Load();
        }
    }

    private void Load()
    {
        // Set first so that LoadIFN returns early and the Radius setter rescales from now on.
        this.loaded = true;

        if (this.hidden == false)
        {
            this.CreatePlanetoidToRender(true);
        }

        // Captured once from the x scale only; later rescaling multiplies this value rather than
        // the current scale, so repeated Radius changes do not compound.
        this.initialScale = this.transform.localScale.x;
        this.UpdateLocalTransform();
    }

    private void UpdateLocalTransform()
    {
        float radius = this.Radius;
        // For example, initialScale 1 and Radius 40 give a uniform local scale of (40, 40, 40).
        float localScale = this.initialScale * radius;

        this.transform.localScale = new Vector3(localScale, localScale, localScale);
    }

    private bool waitingForRendererService;
    private float initialScale;
}
