/*
 * Cursor target for a wrecked mothership on a galaxy node. Load stores the node and Release clears
 * it, Show and Hide keep Visible in step with the GameObject's active state, and a mouse key is
 * added while highlighted.
 */
using UnityEngine;


public class WreckedMothershipCursorTarget : CursorTarget
{
    // Properties
    public GalaxyNode GalaxyNode
    {
        get;
        private set;
    }
    
    public bool Visible
    {
        get;
        private set;
    }
    
    // Methods
    public void Load(GalaxyNode galaxyNode)
    {
        this.GalaxyNode = galaxyNode;
    }
    
    public override void Release()
    {
        this.GalaxyNode = null;
        base.Release();
    }
    
    /// <summary>
    /// Only Show and Hide change Visible, since its setter is private.
    /// </summary>
    public void Show()
    {
        this.Visible = true;
        base.gameObject.SetActive(true);
    }
    
    public void Hide()
    {
        this.Visible = false;
        base.gameObject.SetActive(false);
    }
    
    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
        if (highlighted)
        {
            base.AddMouseKey(WreckedMothershipCursorTarget.ClassNameMouseKey);
        }
        else
        {
            base.RemoveMouseKeyAdded();
        }
    }
    
    // Fields
    private static readonly global::Cyrotor.StaticString ClassNameMouseKey = "WreckedMothershipCursorTarget";
    /// <summary>
    /// A public transform that this class itself never uses.
    /// </summary>
    public Transform FeedbackTarget;
}
