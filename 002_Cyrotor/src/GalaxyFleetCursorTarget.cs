/*
 * Cursor target for a fleet on the galaxy map: automated fleets can be neither selected nor
 * highlighted, and otherwise the base rules apply. Highlight and selection changes are mirrored
 * onto a feedback component taken from the serialized selector object. A mouse key is added while
 * the fleet is highlighted.
 */
using Cyrotor.Unity.Game;
using UnityEngine;


public class GalaxyFleetCursorTarget : GalaxyGarrisonCursorTarget
{
    // Properties
    public GalaxyFleet GalaxyFleet
    {
        get
        {
            return this.GalaxyGarrison as GalaxyFleet;
        }
    }
    
    // Methods
    public override bool ValidateSelection()
    {
        // GalaxyFleet is null when the garrison is not a GalaxyFleet, and then the base check
        // alone decides.
        if (this.GalaxyFleet != null && this.GalaxyFleet.Fleet.IsAutomated)
        {
            return false;
        }
        return base.ValidateSelection();
    }
    
    public override bool ValidateHighlight()
    {
        if (this.GalaxyFleet != null && this.GalaxyFleet.Fleet.IsAutomated)
        {
            return false;
        }
        return base.ValidateHighlight();
    }
    
    /// <summary>
    /// Unload runs first so the feedback component is released before the base release.
    /// </summary>
    public override void Release()
    {
        this.Unload();
        base.Release();
    }
    
    protected override void Awake()
    {
        base.Awake();
        this.LoadIFN();
    }
    
    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        base.OnSelectionChanged(previouslySelected, selected);
        this.LoadIFN();
        // Unity's object-to-bool conversion is false for both null and destroyed components.
        if (this.highlightAndSelectionFeedback)
        {
            this.highlightAndSelectionFeedback.Selected = selected;
        }
    }
    
    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
        this.LoadIFN();
        if (highlighted)
        {
            base.AddMouseKey(GalaxyFleetCursorTarget.ClassNameMouseKey);
        }
        else
        {
            base.RemoveMouseKeyAdded();
        }
        if (this.highlightAndSelectionFeedback)
        {
            this.highlightAndSelectionFeedback.Highlighted = highlighted;
        }
    }
    
    /// <summary>
    /// Loads once. With no selector object it returns without setting loaded, so later calls try
    /// again; once the object is there, its component is cached even if it is null.
    /// </summary>
    private void LoadIFN()
    {
        if (!this.loaded)
        {
            if (this.selectorGameObject == null)
            {
                return;
            }
            this.highlightAndSelectionFeedback = this.selectorGameObject.GetComponent<GalaxyHighlightAndSelectionFeedback>();
            this.loaded = true;
        }
    }
    
    /// <summary>
    /// Resetting loaded lets a later LoadIFN fetch the component again.
    /// </summary>
    private void Unload()
    {
        if (this.highlightAndSelectionFeedback != null)
        {
            this.highlightAndSelectionFeedback.Release();
            this.highlightAndSelectionFeedback = null;
        }
        this.loaded = false;
    }
    
    // Fields
    private static readonly global::Cyrotor.StaticString ClassNameMouseKey = "GalaxyFleetCursorTarget";
    
    [SerializeField]
    private GameObject selectorGameObject;
    private GalaxyHighlightAndSelectionFeedback highlightAndSelectionFeedback;
    private bool loaded;
}
