/*
 * Cursor target for a link between galaxy nodes: it holds start and destination node positions
 * assigned from outside and adds its mouse key while highlighted.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;


public class GalaxyLinkCursorTarget : GalaxyEntityCursorTarget<GalaxyLink>
{
    // Properties
    public NodePosition StartPosition
    {
        get;
        set;
    }
    
    public NodePosition DestinationPosition
    {
        get;
        set;
    }
    
    // Methods
    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
        if (highlighted)
        {
            base.AddMouseKey(GalaxyLinkCursorTarget.ClassNameMouseKey);
        }
        else
        {
            base.RemoveMouseKeyAdded();
        }
    }
    
    // Fields
    private static readonly global::Cyrotor.StaticString ClassNameMouseKey = "GalaxyLinkCursorTarget";
}
