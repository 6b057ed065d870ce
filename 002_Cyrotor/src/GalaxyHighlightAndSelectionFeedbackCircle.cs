/*
 * Draws a circle whose color fades toward a configured color as the object's selected and
 * highlighted states change, using a slot in a GPU color evolution service. Loading finds the
 * circle renderer service and the color service, waits in a coroutine until both are Loaded, and
 * then applies the current state. Each state change or enable toggle goes through SetColorSlot.
 * Falling back to the default color registers a pre-render hook, which hides the circle and frees
 * its slot after the auto-hide delay.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class GalaxyHighlightAndSelectionFeedbackCircle : GalaxyHighlightAndSelectionFeedback, ICircleRenderer, IInplaceLinkedListContent<ICircleRenderer>
{
    private CircleRenderer circleRenderer;

    private IGPUColorEvolutionService colorEvolutionService;

    private ICircleRendererService circleRendererService;

    /// <summary>
    /// Set as soon as Load begins, so Awake and SetColorSlot do not start a second load while the
    /// coroutine waits.
    /// </summary>
    [NonSerialized]
    private bool loadStarted;

    [NonSerialized]
    private bool loaded;

    /// <summary>
    /// Tracks membership in the renderer service's hooks so that AddHook and RemoveHook stay
    /// paired.
    /// </summary>
    [NonSerialized]
    private bool onPreRenderHookRegistered;

    /// <summary>
    /// Target color when neither selected nor highlighted; its zero alpha fades the circle out
    /// before auto-hide.
    /// </summary>
    [SerializeField]
    private Color32 defaultColor = new Color32(255, 255, 255, 0);

    [SerializeField]
    private Color32 highlightedColor = new Color32(255, 255, 255, 127);

    [SerializeField]
    private Color32 selectedColor = new Color32(255, 255, 255, 255);

    [SerializeField]
    private Color32 selectedAndHighlightedColor = new Color32(255, 255, 255, 255);

    [SerializeField]
    private float evolutionSpeed = 0.1f;

    [SerializeField]
    private float circleRadius = 1f;

    /// <summary>
    /// A value of -1 means no slot is held; RegisterColorSlot requires it, and OnPreRender and
    /// Unload reset it.
    /// </summary>
    [NonSerialized]
    private int circleColorIndex = -1;

    [SerializeField]
    private float autoHideDelay = 4f;

    /// <summary>
    /// Set to Time.time plus autoHideDelay each time SetColorSlot picks the default color.
    /// </summary>
    [NonSerialized]
    private float autoHideTime = -1f;

    /// <summary>
    /// Auto-properties with no logic; they only store what the list implementation writes.
    /// </summary>
    ICircleRenderer IInplaceLinkedListContent<ICircleRenderer>.Next
    {
        get;
        set;
    }

    ICircleRenderer IInplaceLinkedListContent<ICircleRenderer>.Previous
    {
        get;
        set;
    }

    bool IInplaceLinkedListContent<ICircleRenderer>.InList
    {
        get;
        set;
    }

    public override void Release()
    {
        if (this.loaded)
        {
            this.Unload();
        }
        base.Release();
    }

    /// <summary>
    /// Reapplies the color on enable, since state colors are used only while activeInHierarchy is
    /// true.
    /// </summary>
    public void OnEnable()
    {
        if (this.loaded)
        {
            this.SetColorSlot();
        }
    }

    /// <summary>
    /// When the object itself is deactivated, activeInHierarchy is false here, so the default color
    /// and auto-hide apply.
    /// </summary>
    public void OnDisable()
    {
        if (this.loaded)
        {
            this.SetColorSlot();
        }
    }

    /// <summary>
    /// While the circle is neither selected nor highlighted and Time.time is past autoHideTime,
    /// this hides the renderer, returns the slot and unregisters, so the next SetColorSlot reserves
    /// a fresh slot. Example: if the default is chosen at Time.time 10 with the 4 second delay, the
    /// circle hides on the first frame after 14.
    /// </summary>
    void ICircleRenderer.OnPreRender(Camera camera)
    {
        if (!this.Selected && !this.Highlighted)
        {
            float time = Time.time;
            if (time > this.autoHideTime)
            {
                this.circleRenderer.Hidden = true;
                this.colorEvolutionService.FreeColorSlot(this.circleColorIndex);
                this.circleColorIndex = -1;
                this.UnregisterPreRenderHookIFN();
            }
        }
    }

    protected override void OnDestroy()
    {
        if (this.loaded)
        {
            this.Unload();
        }
        base.OnDestroy();
    }

    protected override void OnSelectedChanged()
    {
        base.OnSelectedChanged();
        this.SetColorSlot();
    }

    protected override void OnHighLightChanged()
    {
        base.OnHighLightChanged();
        this.SetColorSlot();
    }

    protected override void Awake()
    {
        base.Awake();
        if (!this.loaded && !this.loadStarted)
        {
            this.Load();
        }
    }

    /// <summary>
    /// If either service is missing or not yet Loaded, loading continues in WaitForRendererService;
    /// otherwise it finishes at once.
    /// </summary>
    private void Load()
    {
        this.loadStarted = true;
        if (this.circleRenderer == null)
        {
            this.circleRenderer = base.GetComponent<CircleRenderer>();
        }
        this.circleRendererService = Services.GetService<ICircleRendererService>(this.circleRenderer.RendererContextIndex);
        this.colorEvolutionService = Services.GetService<IGPUColorEvolutionService>(5);
        if (this.circleRendererService == null || this.colorEvolutionService == null || !this.circleRendererService.Loaded || !this.colorEvolutionService.Loaded)
        {
            base.StartCoroutine(this.WaitForRendererService());
            return;
        }
        this.FinishLoad();
    }

    /// <summary>
    /// Stores the slot index in the renderer color, low byte in red and high byte in green, so only
    /// 16 bits are carried. Example: index 300 gives red 44 and green 1.
    /// </summary>
    private void RegisterColorSlot()
    {
        View.Assert(this.circleColorIndex == -1);
        this.circleColorIndex = this.colorEvolutionService.RegisterColorSlot(this.defaultColor);
        int lowByteMask = 255;
        int highByteMask = lowByteMask << 8;
        this.circleRenderer.Color = new Color32((byte)(this.circleColorIndex & lowByteMask), (byte)((this.circleColorIndex & highByteMask) >> 8), 0, 0);
    }

    /// <summary>
    /// Marks the component loaded, then applies the current state so that changes made while
    /// waiting take effect.
    /// </summary>
    private void FinishLoad()
    {
        View.Assert(!this.loaded);
        View.Assert(this.loadStarted);
        View.Assert(this.circleRendererService != null);
        View.Assert(this.circleRendererService.Loaded);
        View.Assert(this.colorEvolutionService != null);
        View.Assert(this.colorEvolutionService.Loaded);
        this.loaded = true;
        this.SetColorSlot();
    }

    /// <summary>
    /// Colors go by priority: selected and highlighted, then selected alone, then highlighted
    /// alone, each only while activeInHierarchy is true; anything else gets the default color.
    /// Nothing happens until the color service is ready.
    /// </summary>
    private void SetColorSlot()
    {
        if (!this.loaded && !this.loadStarted)
        {
            this.Load();
        }
        if (this.colorEvolutionService == null || !this.colorEvolutionService.Loaded)
        {
            return;
        }
        if (this.circleColorIndex == -1)
        {
            this.RegisterColorSlot();
        }
        bool activeInHierarchy = base.gameObject.activeInHierarchy;
        if (this.Selected && this.Highlighted && activeInHierarchy)
        {
            this.colorEvolutionService.ChangeColorSlot(this.circleColorIndex, this.selectedAndHighlightedColor, this.evolutionSpeed);
        }
        else if (this.Selected && !this.Highlighted && activeInHierarchy)
        {
            this.colorEvolutionService.ChangeColorSlot(this.circleColorIndex, this.selectedColor, this.evolutionSpeed);
        }
        else if (this.Highlighted && activeInHierarchy)
        {
            this.colorEvolutionService.ChangeColorSlot(this.circleColorIndex, this.highlightedColor, this.evolutionSpeed);
        }
        else
        {
            // Only this path schedules auto-hide; a later state color leaves the hook registered,
            // but OnPreRender ignores it while selected or highlighted.
            this.colorEvolutionService.ChangeColorSlot(this.circleColorIndex, this.defaultColor, this.evolutionSpeed);
            this.RegisterPreRenderHookIFN();
            this.autoHideTime = Time.time + this.autoHideDelay;
        }
        // Redraws and unhides on every call, undoing an earlier auto-hide.
        this.circleRenderer.Draw(Vector2.zero, this.circleRadius);
        this.circleRenderer.Hidden = false;
    }

    private void Unload()
    {
        if (this.loaded)
        {
            // The slot is returned only while the color service is still loaded; both flags are
            // then cleared so a later Load can run again.
            if (this.colorEvolutionService != null && this.colorEvolutionService.Loaded && this.circleColorIndex != -1)
            {
                this.colorEvolutionService.FreeColorSlot(this.circleColorIndex);
                this.circleColorIndex = -1;
            }
            this.colorEvolutionService = null;
            this.loaded = false;
            this.loadStarted = false;
        }
        this.UnregisterPreRenderHookIFN();
        this.circleRendererService = null;
    }

    private void RegisterPreRenderHookIFN()
    {
        if (!this.onPreRenderHookRegistered && this.circleRendererService != null)
        {
            this.circleRendererService.AddHook(this);
            this.onPreRenderHookRegistered = true;
        }
    }

    private void UnregisterPreRenderHookIFN()
    {
        if (this.onPreRenderHookRegistered)
        {
            this.circleRendererService.RemoveHook(this);
            this.onPreRenderHookRegistered = false;
        }
    }

    /// <summary>
    /// Polls once per frame, first for the renderer service and then for the color service, and
    /// ends with FinishLoad. The first loop warns at 100, 200, 400 and 800 iterations as its
    /// interval doubles; the second warns every 100.
    /// </summary>
    private IEnumerator WaitForRendererService()
    {
        int warnIndex = 0;
        int warnLoopWarning = 100;
        while (this.circleRendererService == null || !this.circleRendererService.Loaded)
        {
            this.circleRendererService = Services.GetService<ICircleRendererService>(this.circleRenderer.RendererContextIndex);
            if (this.circleRendererService == null || !this.circleRendererService.Loaded)
            {
                warnIndex++;
                if (warnIndex % warnLoopWarning == 0)
                {
                    warnLoopWarning *= 2;
                    Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", new object[]
                    {
                        typeof(ICircleRendererService).ToString(),
                        RendererContext.ToString(this.circleRenderer.RendererContextIndex),
                        base.GetType().ToString(),
                        base.gameObject.name,
                        warnIndex
                    });
                }
                yield return null;
            }
        }
        warnIndex = 0;
        warnLoopWarning = 100;
        while (this.colorEvolutionService == null || !this.colorEvolutionService.Loaded)
        {
            this.colorEvolutionService = Services.GetService<IGPUColorEvolutionService>(5);
            if (this.colorEvolutionService == null || !this.colorEvolutionService.Loaded)
            {
                warnIndex++;
                if (warnIndex % 100 == 0)
                {
                    Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", new object[]
                    {
                        typeof(IGPUColorEvolutionService).ToString(),
                        RendererContext.ToString(this.circleRenderer.RendererContextIndex),
                        base.GetType().ToString(),
                        base.gameObject.name,
                        warnIndex
                    });
                }
                yield return null;
            }
        }
        this.FinishLoad();
        yield break;
    }
}
