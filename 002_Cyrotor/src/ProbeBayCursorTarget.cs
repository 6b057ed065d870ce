/*
 * Cursor target tied to a colonized star system that is assigned from outside. It adds its mouse
 * key while highlighted and mirrors highlight and selection onto a feedback component. That
 * component is fetched from the serialized selector object the first time either state changes,
 * not in Awake.
 */
using UnityEngine;


public class ProbeBayCursorTarget : CursorTarget
{
    // Properties
    public ColonizedStarSystem ColonizedStarSystem
    {
        get;
        set;
    }
    
    // Methods
    public override void Release()
    {
        if (this.highlightAndSelectionFeedback != null)
        {
            this.highlightAndSelectionFeedback.Release();
            this.highlightAndSelectionFeedback = null;
        }
        base.Release();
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
            base.AddMouseKey(ProbeBayCursorTarget.ClassNameMouseKey);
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
    
    /// <summary>
    /// Fetches the component once; loaded is set even when the component is missing.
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
    private static readonly global::Cyrotor.StaticString ClassNameMouseKey = "ProbeBayCursorTarget";
    
    [SerializeField]
    private GameObject selectorGameObject;
    private GalaxyHighlightAndSelectionFeedback highlightAndSelectionFeedback;
    private bool loaded;
}
