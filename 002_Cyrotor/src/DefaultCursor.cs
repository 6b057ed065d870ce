/*
 * Cursor that targets only objects on the Unity layer named by LayerName, with TraverseAll
 * enabled.
 */
#region

using Cyrotor;
using Cyrotor.Unity.View;
using UnityEngine;
using Cursor = Cyrotor.Unity.View.Cursor;

#endregion

public class DefaultCursor : Cursor
{
    #region Constructors and Destructors

    public DefaultCursor()
    {
        // Shifting 1 by the layer number gives a one-bit mask; layer 8 gives 256.
        this.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(LayerName);
        this.TraverseAll = true;
    }

    #endregion

    #region Static Fields

    public static StaticString LayerName = "CursorTarget";

    #endregion
}
