/*
 * A cursor that hit-tests only the EncounterCursorTarget layer, with TraverseAll enabled.
 */
using UnityEngine;


public class EncounterCursor : Cyrotor.Unity.View.Cursor
{
    
    public EncounterCursor()
    {
        base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(LayerName);
        base.TraverseAll = true;
    }

    public static Cyrotor.StaticString LayerName = "EncounterCursorTarget";
}
