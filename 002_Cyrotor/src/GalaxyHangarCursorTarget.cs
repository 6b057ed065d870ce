/*
 * Cursor target for a hangar, linked to the docking slot that the star system's docking controller
 * holds for the hangar's empire. Selection flows both ways: a change here is passed to the slot,
 * and the slot reports back through OnDockingSlotSelectionChanged. Each side calls the other only
 * when their states differ. Highlight and selection are also mirrored onto a feedback component
 * from the serialized selector object.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;


public class GalaxyHangarCursorTarget : GalaxyGarrisonCursorTarget
{
    // Properties
    public GalaxyHangar GalaxyHangar
    {
        get
        {
            return this.GalaxyGarrison as GalaxyHangar;
        }
    }
    
    /// <summary>
    /// Exposes the linked docking slot, which is looked up again on each access.
    /// </summary>
    public override IGalaxyGarrisonContainer LinkedContainer
    {
        get
        {
            return this.GetDockingSlotCursorTarget();
        }
    }
    
    // Methods
    public void OnDockingSlotSelectionChanged(bool selected)
    {
        // Passes the current Selected as the previous state, then runs the same update as a direct
        // selection change.
        this.OnSelectionChanged(base.Selected, selected);
    }
    
    public override void Release()
    {
        if (this.highlightAndSelectionFeedback != null)
        {
            this.highlightAndSelectionFeedback.Release();
            this.highlightAndSelectionFeedback = null;
        }
        base.Release();
    }
    
    /// <summary>
    /// Equal to any other hangar target and ordered after every other kind of object.
    /// </summary>
    public override int CompareTo(object other)
    {
        if (other is GalaxyHangarCursorTarget)
        {
            return 0;
        }
        return 1;
    }
    
    protected override void Awake()
    {
        base.Awake();
        this.LoadIfNecessary();
    }
    
    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        base.OnSelectionChanged(previouslySelected, selected);
        this.LoadIfNecessary();
        if (this.highlightAndSelectionFeedback)
        {
            this.highlightAndSelectionFeedback.Selected = selected;
        }
        DockingSlotCursorTarget dockingSlotCursorTarget = this.GetDockingSlotCursorTarget();
        // No call is made when the slot already matches, so the slot's call back into this target
        // does not repeat.
        if (dockingSlotCursorTarget != null && dockingSlotCursorTarget.Selected != selected)
        {
            dockingSlotCursorTarget.OnHangarSelectionChanged(selected);
        }
    }
    
    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
        this.LoadIfNecessary();
        if (highlighted)
        {
            base.AddMouseKey(GalaxyHangarCursorTarget.ClassNameMouseKey);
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
    /// Fetches the component once and marks it loaded even if none is found.
    /// </summary>
    private void LoadIfNecessary()
    {
        if (!this.loaded)
        {
            this.highlightAndSelectionFeedback = this.selectorGameObject.GetComponent<GalaxyHighlightAndSelectionFeedback>();
            this.loaded = true;
        }
    }
    
    /// <summary>
    /// Walks from the hangar to its game node, then to the star system view, then to the docking
    /// controller's slot for this empire. The asserted star system must exist for the lookup to
    /// work.
    /// </summary>
    private DockingSlotCursorTarget GetDockingSlotCursorTarget()
    {
        GalaxyStarSystem galaxyStarSystem = (GalaxyEntity.GetGalaxyEntity(this.GalaxyHangar.Hangar.GetGameNode()) as GalaxyStarSystem);
        View.AssertNotNull(galaxyStarSystem);
        return galaxyStarSystem.FleetDockingController.GetDockingSlotByEmpire(this.Empire, false, false);
    }
    
    // Fields
    private static readonly global::Cyrotor.StaticString ClassNameMouseKey = "GalaxyHangarCursorTarget";
    
    [SerializeField]
    private GameObject selectorGameObject;
    private GalaxyHighlightAndSelectionFeedback highlightAndSelectionFeedback;
    private bool loaded;
}
