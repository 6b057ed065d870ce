/*
 * Cursor target for a special node that can never be selected. It can be highlighted only when the
 * base rules allow it and the active player's empire has at least seen the node. Selection and
 * highlight are mirrored onto a feedback component loaded once from the serialized selector
 * object. The mouse key is added on highlight only for nodes that can be zoomed on.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;


public class GalaxySpecialNodeCursorTarget : GalaxyEntityCursorTarget<GalaxySpecialNode>
{
    // Properties
    public GalaxySpecialNode GalaxySpecialNode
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
        this.GalaxySpecialNode = base.Entity;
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
    }
    
    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
        if (highlighted)
        {
            if (this.GalaxySpecialNode.CanBeZoomedOn())
            {
                // The removal below runs on every un-highlight, even when no key was added.
                base.AddMouseKey(GalaxySpecialNodeCursorTarget.ClassNameMouseKey);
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
    }
    
    private bool VisibleByCurrentEmpire()
    {
        // The active empire is cast to MajorEmpire and becomes null for any other empire type. The
        // threshold compares enum values, so Seen and every state after it pass.
        MajorEmpire majorEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;
        EntityExploration.State state = this.GalaxySpecialNode.Node.Exploration.GetState(majorEmpire);
        return state >= EntityExploration.State.Seen;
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
    private static readonly global::Cyrotor.StaticString ClassNameMouseKey = "GalaxySpecialNodeCursorTarget";
    
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    [SerializeField]
    private GameObject selectorGameObject;
    private GalaxyHighlightAndSelectionFeedback highlightAndSelectionFeedback;
    private bool loaded;
}
