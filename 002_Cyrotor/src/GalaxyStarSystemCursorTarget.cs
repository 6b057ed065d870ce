/*
 * Cursor target for a star system that can never be selected. It can be highlighted only when the
 * base rules allow it and the active player's empire has at least discovered the system. Selection
 * and highlight changes update a feedback component loaded once from the serialized selector
 * object, then go on to the GalaxyStarSystem itself. The mouse key is added only for systems that
 * can be zoomed on.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;


public class GalaxyStarSystemCursorTarget : GalaxyEntityCursorTarget<GalaxyStarSystem>
{
    // Properties
    public GalaxyStarSystem GalaxyStarSystem
    {
        get;
        private set;
    }
    
    // Methods
    public override bool ValidateSelection()
    {
        return false;
    }
    
    public override bool ValidateHighlight()
    {
        // The base check runs first; the exploration lookup happens only when it passes.
        return base.ValidateHighlight() && this.VisibleByCurrentEmpire();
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
    
    protected override void Awake()
    {
        base.Awake();
        // Cached in Awake; VisibleByCurrentEmpire reads the active player controller through it on
        // every check.
        this.playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        this.GalaxyStarSystem = base.Entity;
        this.LoadIFN();
    }
    
    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        base.OnSelectionChanged(previouslySelected, selected);
        this.LoadIFN();
        if (this.highlightAndSelectionFeedback)
        {
            this.highlightAndSelectionFeedback.Selected = selected;
        }
        // Forwarded after the feedback update, with the same previous and new states.
        if (this.GalaxyStarSystem != null)
        {
            this.GalaxyStarSystem.OnSelectionChanged(previouslySelected, selected);
        }
    }
    
    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
        if (highlighted)
        {
            // The removal below runs on every un-highlight, even when no key was added.
            if (this.GalaxyStarSystem.CanBeZoomedOn())
            {
                base.AddMouseKey(GalaxyStarSystemCursorTarget.ClassNameMouseKey);
            }
        }
        else
        {
            base.RemoveMouseKeyAdded();
        }
        this.LoadIFN();
        if (this.highlightAndSelectionFeedback)
        {
            this.highlightAndSelectionFeedback.Highlighted = highlighted;
        }
        // Forwarded after the mouse key and feedback updates, with the same previous and new
        // states.
        if (this.GalaxyStarSystem != null)
        {
            this.GalaxyStarSystem.OnHighlightChanged(previouslyHighlighted, highlighted);
        }
    }
    
    private bool VisibleByCurrentEmpire()
    {
        MajorEmpire majorEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;
        EntityExploration.State state = this.GalaxyStarSystem.Node.Exploration.GetState(majorEmpire);
        // Same ordering test as the special node target, but Discovered is the lowest state that
        // passes.
        return state >= EntityExploration.State.Discovered;
    }
    
    /// <summary>
    /// Fetches the component once; loaded is set even when no component is found.
    /// </summary>
    private void LoadIFN()
    {
        if (!this.loaded)
        {
            this.highlightAndSelectionFeedback = this.selectorGameObject.GetComponent<GalaxyHighlightAndSelectionFeedback>();
            this.loaded = true;
        }
    }
    
    // Fields
    private static readonly global::Cyrotor.StaticString ClassNameMouseKey = "GalaxyStarSystemCursorTarget";
    
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    [SerializeField]
    private GameObject selectorGameObject;
    private GalaxyHighlightAndSelectionFeedback highlightAndSelectionFeedback;
    private bool loaded;
}
