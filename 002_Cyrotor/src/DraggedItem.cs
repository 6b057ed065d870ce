/*
 * Draws a floating copy of a bound transform that follows the cursor. A coroutine updates the
 * offset of an AgeEffectRedraw each frame until the item is unbound or hidden.
 */
using System.Collections;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity;

public class DraggedItem : GuiBehaviour
{
    #region Properties
    public AgeTransform Target { get; set; }
    private AgeEffectRedraw AgeEffectRedraw { get; set; }
    private Vector2 TargetOffset { get; set; }
    #endregion

    #region Methods
    public void Bind(AgeTransform target)
    {
        this.Target = target;
        // Grab offset: a target at (100,50) with the cursor at (110,60) stores (10,10), so the
        // copy keeps the point where it was grabbed.
        this.TargetOffset = AgeManager.Instance.Cursor - this.Target.GetGlobalPosition().position;
        this.AgeEffectRedraw.EffectTransform = this.Target;
        this.AgeTransform.Visible = true;
        UnityCoroutine.StartCoroutine(this, this.UpdateCoroutine(), Gui.CoroutineExceptionCb);
    }

    public void Unbind()
    {
        this.Target = null;
        this.AgeEffectRedraw.EffectTransform = null;
        this.AgeTransform.Visible = false;
    }

    protected override void Awake()
    {
        base.Awake();
        this.AgeTransform.Visible = false;
        this.AgeEffectRedraw = this.GetComponent<AgeEffectRedraw>();
        if (this.AgeEffectRedraw == null)
        {
            Diagnostics.LogError("[DraggableItem] DraggableItem {0} has no a AgeEffectRedraw component.", this.name);
        }
    }

    private System.Collections.IEnumerator UpdateCoroutine()
    {
        // Unbind clears Target and hides the item, which ends this loop on its next frame.
        while (this.Target != null && this.AgeTransform.Visible)
        {
            this.Reposition();
            yield return null;
        }
        yield break;
    }

    private void Reposition()
    {
        Vector3 targetPosition = this.Target.GetGlobalPosition().position;
        // The offset is the cursor's movement since Bind: continuing the example, a cursor at
        // (150,80) gives (150-10)-100 = 40 and (80-10)-50 = 20.
        this.AgeEffectRedraw.Offset.x = (AgeManager.Instance.Cursor.x - this.TargetOffset.x) - targetPosition.x;
        this.AgeEffectRedraw.Offset.y = (AgeManager.Instance.Cursor.y - this.TargetOffset.y) - targetPosition.y;
    }
    #endregion
}
