/*
 * Ship item variant that follows the cursor: a coroutine moves its top-left corner to the cursor
 * every frame and stops once the item is hidden.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ShipItemDragged : ShipItem
{
    public ShipItemDragged()
    {
    }

    /// <summary>
    /// An iterator meant to run as a coroutine; it ends on the first frame the transform is not
    /// visible.
    /// </summary>
    public IEnumerator RepositionAtEveryFrameWhileVisible()
    {
        while (this.AgeTransform.Visible)
        {
            this.Reposition();
            yield return null;
        }
    }

    private void Reposition()
    {
        this.AgeTransform.X = AgeManager.Instance.Cursor.x;
        this.AgeTransform.Y = AgeManager.Instance.Cursor.y;
    }
}
