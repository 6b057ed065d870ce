/*
 * Keeps a pool of labels for a window whose labels have poles. ShowLabel takes a label from the
 * pool, or instantiates one from LabelPrefab, and lets the caller's binder attach it. It then
 * positions the label, applies the current layer and tracks it in labels. HideLabel and
 * HideAllLabels hide and unbind labels and push them back onto the pool, so later ShowLabel calls
 * reuse them. Camera moves reach every tracked label; layer changes reach only the visible ones.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseGarrisonsLabelsWindow<T> : BaseLabelsWithPoleWindow where T : BaseLabelWithPole
{
    /// <summary>
    /// Every label added by ShowLabel stays here, whether shown or not, until a hide call moves it
    /// to labelsPool.
    /// </summary>
    protected List<T> labels = new List<T>();

    /// <summary>
    /// Unbound labels waiting for reuse; FindNewLabel pops from here before instantiating anything.
    /// </summary>
    private Stack<T> labelsPool = new Stack<T>();

    public Transform LabelPrefab;

    protected override void Refresh()
    {
        base.Refresh();

        for (int i = 0; i < labels.Count; i++)
        {
            labels[i].RefreshPositionAndSize();
            labels[i].Dirty = true;
        }
    }

    protected override void HideAllLabels()
    {
        for (int i = 0; i < labels.Count; i++)
        {
            T item = labels[i];
            item.Hide(true);
            // NOTE: The unbind have to be done upon hiding (otherwise the play-for-the-first-time animation on the DockLabel doesn't work).
            item.Unbind();
            labelsPool.Push(item);
        }
        labels.Clear();
    }

    protected override void RefreshAllLabelsPositionAndSize()
    {
        for (int i = 0; i < labels.Count; i++)
        {
            labels[i].RefreshPositionAndSize();
        }
    }

    protected override void OnLayerDescriptorChanged()
    {
        for (int i = 0; i < this.labels.Count; i++)
        {
            if (this.labels[i].Visible)
            {
                this.labels[i].OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
            }
        }
    }

    /// <summary>
    /// The binder binds the label and returns whether it should be shown. The label is positioned,
    /// layered and tracked even when the binder returns false, so the hide methods still return it
    /// to the pool later.
    /// </summary>
    protected T ShowLabel(Func<T, bool> binder)
    {
        T label = this.FindNewLabel();
        bool visible = binder.Invoke(label);
        label.RefreshPositionAndSize();
        label.OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
        if (visible)
        {
            label.Show();
        }
        this.labels.Add(label);
        return label;
    }

    /// <summary>
    /// Releases only the first label the selector matches and returns it, or returns null when none
    /// matches; returning right after RemoveAt means the shifted indexes are never visited.
    /// </summary>
    protected T HideLabel(Func<T, bool> selector)
    {
        for (int i = 0; i < labels.Count; i++)
        {
            T item = labels[i];
            if (selector.Invoke(item))
            {
                item.Hide(true);
                // NOTE: The unbind have to be done upon hiding (otherwise the play-for-the-first-time animation on the DockLabel doesn't work).
                item.Unbind();
                labelsPool.Push(item);
                labels.RemoveAt(i);
                return item;
            }
        }
        return null;
    }

    protected void RefreshLabelPositionAndSize(Func<T, bool> selector)
    {
        for (int i = 0; i < labels.Count; i++)
        {
            T item = labels[i];
            if (selector.Invoke(item))
            {
                item.RefreshPositionAndSize();
                break;
            }
        }
    }

    /// <summary>
    /// Takes from the pool first. When the pool is empty or yields null, a new child is
    /// instantiated from LabelPrefab and named after T's type name.
    /// </summary>
    private T FindNewLabel()
    {
        T label = null;
        if (labelsPool.Count > 0)
        {
            label = labelsPool.Pop();
        }
        if (label == null)
        {
            label = AgeTransform.InstantiateChild<T>(LabelPrefab, typeof(T).ToString());
        }
        Gui.AssertNotNull(label);
        return label;
    }
}
