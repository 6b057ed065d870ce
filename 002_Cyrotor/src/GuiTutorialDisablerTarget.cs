/*
 * Lets the tutorial disable a GUI element. When the disabler service reports this target's key as
 * disabled, the element supplied through the refresh callback is hidden or disabled, and its
 * tooltip gets an explanatory localized line. Refresh runs the automatic callback and then the
 * manual one, and it is guarded against re-entry. DoRegister and DoUnregister pass this target to
 * the disabler service. Registration on start is turned off.
 */
#region

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

#endregion

public class GuiTutorialDisablerTarget : GuiBaseTarget, IGuiTutorialDisablerTarget
{
    public struct TargetParts
    {
        public AgeTransform Target;
        public AgeTooltip Tooltip;

        public TargetParts(AgeTransform target, AgeTooltip tooltip)
        {
            this.Target = target;
            this.Tooltip = tooltip;
        }
    }

    /// <summary>
    /// Automatic refresh callback. It fills in the element and tooltip that Refresh then passes to
    /// ApplyTargetProcess.
    /// </summary>
    public delegate void OnRefreshAuto(out AgeTransform button, out AgeTooltip tooltip);

    public OnRefreshAuto OnRefresh;
    /// <summary>
    /// Invoked by Refresh with this target, after OnRefresh when both are set.
    /// </summary>
    public System.Action<IGuiTutorialDisablerTarget> OnRefreshManual;

    #region SerializedFields

    [UnityEngine.SerializeField]
    private string targetBaseName = string.Empty;

    [UnityEngine.SerializeField]
    private bool fullyHide;

    #endregion

    #region Constructors

    public GuiTutorialDisablerTarget()
    {
    }

    #endregion

    #region Auto registering

    public override string TargetBaseName
    {
        get { return this.targetBaseName; }
    }

    public override bool AutoRegisterOnStart
    {
        get { return false; }
    }

    #endregion

    #region IGuiTutorialDisablerTarget

    /// <summary>
    /// True once either refresh callback is assigned.
    /// </summary>
    public bool Initialized
    {
        get { return OnRefresh != null || OnRefreshManual != null; }
    }

    private Cyrotor.WeakReference<ITutorialGuiDisabler> disablerManagerWkRef;
    /// <summary>
    /// Fetches the service again whenever the weak reference is missing, dead or empty. The result
    /// can still be null when no service is registered.
    /// </summary>
    private ITutorialGuiDisabler DisablerManager
    {
        get
        {
            if (disablerManagerWkRef == null || disablerManagerWkRef.IsAlive == false || disablerManagerWkRef.Target == null)
            {
                disablerManagerWkRef = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<ITutorialGuiDisabler>();
            }
            return disablerManagerWkRef.Target;
        }
    }

    /// <summary>
    /// Keeps a callback that calls Refresh again from recursing into it.
    /// </summary>
    private bool refreshInProgress = false;

    public void Refresh()
    {
        if (refreshInProgress == false)
        {
            this.refreshInProgress = true;
            if (this.OnRefresh != null)
            {
                AgeTransform target = null;
                AgeTooltip tooltip = null;

                this.OnRefresh(out target, out tooltip);

                this.ApplyTargetProcess(target, tooltip);
            }
            if (OnRefreshManual != null)
            {
                OnRefreshManual(this);
            }

            this.refreshInProgress = false;
        }
    }

    public bool IsTargetDisabled()
    {
        var disablerManager = this.DisablerManager;
        if (disablerManager != null && disablerManager.IsKeyDisabled(TargetKey))
        {
            return true;
        }

        return false;
    }

    void IGuiTutorialDisablerTarget.OnDisablerManagerReset()
    {
        // incite a new registration when needed
        TargetKey = null;
    }

    public void ApplyTargetProcess(AgeTransform target, AgeTooltip tooltip)
    {
        var disablerManager = DisablerManager;
        // fullyHide chooses between hiding the element and leaving it visible but disabled.
        if (this.IsTargetDisabled())
        {
            if (this.fullyHide)
                target.Visible = false;
            else
                target.Enable = false;

            // The explanation goes on a new line only when the tooltip already has content.
            if (tooltip != null)
            {
                if (!string.IsNullOrEmpty(tooltip.Content))
                {
                    tooltip.Content += "\n";
                }
                tooltip.Content += Gui.Localize("%TutorialDisabledElementDescription");
            }
        }
    }

    #endregion

    #region ITutorialDisableable

    /// <summary>
    /// Returns false when no disabler service is available, so nothing is registered.
    /// </summary>
    protected override bool DoRegister(Cyrotor.StaticString actualKey)
    {
        var disablerManager = this.DisablerManager;
        if (disablerManager != null)
        {
            disablerManager.RegisterTarget(this);
            return true;    
        }

        return false;
    }

    protected override bool DoUnregister(Cyrotor.StaticString actualKey)
    {
        var disablerManager = this.DisablerManager;
        if (disablerManager != null)
        {
            disablerManager.UnregisterTarget(this);
            return true;
        }

        return false;
    }
    #endregion
}
