using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Age Tooltip is the component holding the tooltip data that will be used by an AgeTooltipView component to render the tooltip.
/// </summary>
/// <remarks>
/// Age Tooltip implementation is data only.
/// This allows the developer to combine a single data component with different view components to define the display of the tooltip.
/// </remarks>
public class AgeTooltip : MonoBehaviour
{
    /// <summary>
    /// The <see cref="AgeTransform"/> anchor used to position the tooltip in the image space. 
    /// </summary>
    public AgeTransform Anchor;
    
    /// <summary>
    /// The anchor mode of the tooltip relative to its <see cref="Anchor"/>.
    /// </summary>
    public AgeTooltipAnchorMode AnchorMode;

    // Caches the FW Transform Associated with this component.
    private AgeTransform privateTransform;

    #region Properties

    /// <summary>
    /// The tooltip content.
    /// </summary>
    public string Content = string.Empty;

    /// <summary>
    /// The <see cref="AgeTransform"/> associated with this component.
    /// </summary>
    /// <remarks>
    /// This field is usually a cache and is never null.
    /// Unless you're running this script in Edit Mode outside of any GameObject. In such case this field will be null.
    /// </remarks>
    /// <see cref="UnityEngine.Application"/>
    public AgeTransform AgeTransform
    {
        get
        {
            // In play mode this returns the value cached in Awake. In the editor it looks the
            // component up on every call, because Awake may not have run.
            return UnityEngine.Application.isPlaying ? privateTransform : GetComponent<AgeTransform>();
        }
        // The empty setter discards any value assigned to it.
        private set
        {
        }
    }

    public string Class = string.Empty;

    /// <summary>
    /// The target of the tooltip.
    /// This usually matches the component that had the SetTooltip/OnSetTooltip notification called on.
    /// </summary>
    public object Target
    {
        get
        {
            return privateTarget;
        }
        set
        {
            privateTarget = value;
            // Any assignment sets the flag, even assigning the same target again or null.
            // Consumers are expected to clear it once they have handled the change.
            DirtyTarget = true;
        }
    }

    private object privateTarget;

    /// <summary>
    /// An auxiliary data element that can be associated with a tooltip.
    /// </summary>
    public object Context
    {
        get
        {
            return privateContext;
        }
        set
        {
            privateContext = value;
        }
    }

    /// <summary>
    /// This flag is set when the tooltip target was updated so whoever is going to use this script can
    ///  decide when to update the content based on its target.
    /// </summary>
    public bool DirtyTarget
    {
        get;
        set;
    }

    private object privateContext;

    #endregion

    /// <summary>
    /// Copies the content from another Age Tooltip to this one.
    /// </summary>
    public void Copy(AgeTooltip other)
    {
        Content = other.Content;
        Class = other.Class;
        // Goes through the Target setter, so copying always marks this tooltip's target dirty.
        Target = other.Target;
        Context = other.Context;
        Anchor = other.Anchor;
        AnchorMode = other.AnchorMode;
    }

    /// <summary>
    /// Releases the data contained inside this component.
    /// </summary>
    /// <remarks>
    /// This is invoke when another component requests the tooltip to not display anymore.
    /// </remarks>
    /// <see cref="AgeSilhouetteGraphicView.OnResetTooltip"/>
    public void ReleaseData()
    {
        // Class, Anchor and AnchorMode are kept, so a tooltip can be reused with the same
        // presentation.
        Content = string.Empty;
        Target = null;
        Context = null;
    }

    void Awake()
    {
        privateTransform = GetComponent<AgeTransform>();
    }

    /// <summary>
    /// These On* methods are message handlers with no direct callers shown, invoked by name.
    /// </summary>
    void OnSetTooltip(string content)
    {
        Content = content;
    }

    void OnResetTooltip()
    {
        // Unlike OnResetTarget, this leaves Target and Context untouched.
        Content = string.Empty;
    }

    /// <summary>
    /// Passing null or no argument does nothing. It does not clear the existing data.
    /// </summary>
    void OnSetTarget(AgeTooltipTarget target = null)
    {
        if (target != null)
        {
            target.SetupTooltip(this);
        }
    }

    void OnResetTarget()
    {
        ReleaseData();
    }
}

/// <summary>
/// This class is used to report back to a component requesting a tooltip,
/// who was the object the tooltip was requested based upon.
/// </summary>
/// <remarks>
/// Unfortunately this is necessary because a source could request a tooltip
/// from another Age Object providing its own context.
/// </remarks>
public class AgeTooltipTarget
{
    /// <summary>
    /// The original target of the OnSetTooltip.
    /// </summary>
    public object Target
    {
        get;
        private set;
    }
    
    /// <summary>
    /// The context passed on to the OnSetTooltip event if any, otherwise it is null.
    /// </summary>
    public object Context
    {
        get;
        private set;
    }
    
    /// <summary>
    /// The direct content of the tooltip.
    /// </summary>
    public string Content
    {
        get;
        private set;
    }
    
    /// <summary>
    /// The class of the tooltip. This is used to select different alternatives of tooltips for a same data set.
    /// </summary>
    public string Class
    {
        get;
        private set;
    }

    /// <summary>
    /// Content defaults to null, so SetupTooltip can write a null Content where other paths use
    /// string.Empty.
    /// </summary>
    public AgeTooltipTarget(object target, string tooltipClass, object context = null, string content = null)
    {
        Target = target;
        Context = context;
        Class = tooltipClass;

        Content = content;
    }
    
    /// <summary>
    /// Convenient method to copy data into a tooltip.
    /// </summary>
    public void SetupTooltip(AgeTooltip tooltip)
    {
        // Overwrites all four fields, including Content and Class, and the Target setter marks the
        // tooltip dirty.
        tooltip.Target = Target;
        tooltip.Context = Context;
        tooltip.Class = Class;
        tooltip.Content = Content;
    }
}
