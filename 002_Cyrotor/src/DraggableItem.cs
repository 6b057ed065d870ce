/*
 * Makes a GUI element draggable. On drag start, one floating DraggedItem shared under the screen
 * root follows the cursor with this element's Content, and the element registers itself as the GUI
 * service's active draggable. On completion or cancel, the floating copy is unbound and the
 * element is shown again. Then the IDragDropItem components are notified: first the one on the
 * manager's active control, as receiver, then the one on this element, as provider.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

[RequireComponent(typeof(AgeControlDragArea))]
public class DraggableItem : GuiBehaviour
{
    /// <summary>
    /// Role passed to IDragDropItem callbacks: Provider for the dragged element, Receiver for the
    /// active control it ends on.
    /// </summary>
    public enum DragDropItemStatus
    {
        Provider,
        Receiver
    }

    #region Internal fields
    private DraggedItem privateDraggedItem;
    private IDragDropItem privateDragDropItem;
    #endregion

    #region Members
    public Transform DraggedItemPrefab;
    public AgeControlDragArea DragArea;
    public AgeTransform Content;
    public bool ShowContentDuringDrag = true;
    #endregion

    #region Properties
    public DraggedItem DraggedItem
    {
        get
        {
            if (this.privateDraggedItem == null)
            {
                // Reuses the first DraggedItem found under the screen root and creates one from
                // DraggedItemPrefab only if none exists, so draggables on the same screen share
                // it.
                this.privateDraggedItem = this.AgeTransform.Screen.Root.GetComponentInChildren<DraggedItem>();
                if (this.privateDraggedItem == null)
                {
                    this.privateDraggedItem = this.AgeTransform.Screen.Root.InstantiateChild<DraggedItem>(DraggedItemPrefab, "DraggedItem");
                }
            }
            return this.privateDraggedItem;
        }
    }

    public IDragDropItem DragDropItem
    {
        get
        {
            if (this.privateDragDropItem == null)
            {
                this.privateDragDropItem = this.GetComponent<IDragDropItem>();
            }
            return this.privateDragDropItem;
        }
    }

    public bool CanDrag
    {
        get
        {
            // Dragging counts as enabled only when both drag events are used; the setter switches
            // both together.
            return this.DragArea.UseDragStarted && this.DragArea.UseDragCompleted;
        }

        set
        {
            this.DragArea.UseDragStarted = value;
            this.DragArea.UseDragCompleted = value;
        }
    }
    #endregion

    #region Methods
    public void OnCancelDrag()
    {
        if (AgeManager.Instance.ActiveControl != null)
        {
            IDragDropItem dragDropItem = AgeManager.Instance.ActiveControl.GetComponent<IDragDropItem>();
            if (dragDropItem != null)
            {
                dragDropItem.OnCancelDrop(this.gameObject, DragDropItemStatus.Receiver);
            }
        }

        if (this.DragDropItem != null)
        {
            this.DragDropItem.OnCancelDrop(this.gameObject, DragDropItemStatus.Provider);
        }

        this.DraggedItem.Unbind();
        this.AgeTransform.Visible = true;
    }

    private void OnDragStartedCb(GameObject obj = null)
    {
        this.DraggedItem.Bind(this.Content);
        Gui.GuiService.ActiveDraggableItem = this;
        // With ShowContentDuringDrag false, the source element is hidden while its floating copy
        // moves.
        this.AgeTransform.Visible = this.ShowContentDuringDrag;
    }

    private void OnDragCompletedCb(GameObject obj = null)
    {
        this.DraggedItem.Unbind();
        Gui.GuiService.ActiveDraggableItem = null;
        this.AgeTransform.Visible = true;
        bool found = false;
        if (AgeManager.Instance.ActiveControl != null)
        {
            IDragDropItem dragDropItem = AgeManager.Instance.ActiveControl.GetComponent<IDragDropItem>();
            if (dragDropItem != null)
            {
                // found is true only when the active control has an IDragDropItem; the provider
                // receives this flag, so it can tell whether a receiver took the drop.
                found = true;
                dragDropItem.OnApplyDrop(this.gameObject, DragDropItemStatus.Receiver, found);
            }
        }

        if (this.DragDropItem != null)
        {
            this.DragDropItem.OnApplyDrop(this.gameObject, DragDropItemStatus.Provider, found);
        }
    }
    #endregion
}
