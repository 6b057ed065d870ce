using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Carousel control to display an undefined amount of child controls and allow to navigate between them with a drag, mouse wheel, or a call to MoveToIndex().
/// Carousel displays one control at a time, and works better if the controls passed to it have the same size and spacing.
/// Use the AgeTransform of this control to specify the size and anchor of the carousel.
/// The child passed to this control are parented into several sub transform that aren't part of the carousel prefab.
/// Each children of this control AgeTransform is added as a child of the carousel's virtual area transform, by using parenting or modifier.
/// Moving the carousel is done by moving the virtual area.</summary>
[ExecuteInEditMode]
public class AgeControlCarousel : AgeControl
{
    /// <summary>
    /// AgeTransform representing the viewport of the carousel.</summary>
    public AgeTransform Viewport;

    /// <summary>
    /// AgeTransform representing a layout holding each control children of the carousel control.</summary>
    public AgeTransform VirtualArea;

    /// <summary>
    /// Nav bar prefab that holds reference to the direct children item transformation.</summary>
    public Transform NavigationBarItemPrefab;

    /// <summary>
    /// Transform that holds the nav bar toggles.</summary>
    public AgeTransform NavigationBar;

    /// <summary>
    /// Mouse drag functionality.</summary>
    public AgeControlDragArea DragArea;

    /// <summary>
    /// Increment of the mouse wheel.</summary>
    public float ScrollWheelIncrement = 450.0f;

    /// <summary>
    /// Backup of child transforms as table item. Don't use this directly, use GetVisibleChildren() instead.</summary>
    List<AgeTransform> visibleChildren = new List<AgeTransform>();

    /// <summary>
    /// Current index backing field.</summary>
    int privateCurrentIndex = -1;

    /// <summary>
    /// Gets or sets the index of the element curently displayed.</summary>
    public int CurrentIndex
    {
        get
        {
            return privateCurrentIndex;
        }

        private set
        {
            // The navigation toggles are only rewritten when the index actually changes, and
            // exactly the toggle whose Index matches is turned on.
            if (value != privateCurrentIndex)
            {
                privateCurrentIndex = value;
                foreach (NavigationBarItem item in NavigationBar.GetChildren<NavigationBarItem>(true))
                {
                    item.Toggle.State = (item.Index == privateCurrentIndex);
                }
            }
        }
    }

    /// <summary>
    /// Binds the carousel with children assigned to it == attach child to this carousel. Must be called after all child controls are bounded.</summary>
    public void Bind()
    {
        visibleChildren.Clear();
        foreach (AgeTransform tableItem in VirtualArea.GetChildren<AgeTransform>(true))
        {
            visibleChildren.Add(tableItem);
        }

        if (visibleChildren.Count > 0)
        {
            AgeTransform.Visible = true;
            // Table layout is on for this one ArrangeChildren pass so the children are laid out
            // side by side and the area width grows to fit them. It is then switched off again.
            VirtualArea.IsTable = true;
            VirtualArea.AutoResizeWidth = true;
            VirtualArea.ArrangeChildren();
            VirtualArea.IsTable = false;

            // The child width is an average, so it assumes equal widths. For example, an area 1200
            // wide with 3 children gives 400 per child. The height comes from the first child
            // only.
            childSize = new Vector2(VirtualArea.Width / visibleChildren.Count, visibleChildren[0].Height);

            NavigationBar.ReserveChildren(visibleChildren.Count, NavigationBarItemPrefab, "NavigationBarItem");
            NavigationBar.RefreshChildrenIList(visibleChildren, this.BindNavigationBarItem);
            NavigationBar.ArrangeChildren();
            NavigationBar.CenterOnParentHorizontally();

            // Runs after childSize is set, because the index is derived from it.
            ComputeCurrentIndex();
        }
        else
        {
            // With no children the carousel hides itself, and childSize keeps whatever value it
            // had before.
            AgeTransform.Visible = false;
        }
    }

    /// <summary>
    /// Call when the mouse wheel is moved to affect carousel's position.</summary>
    /// <param name="increment">The increment of mouse wheel.</param>
    public override void MouseWheel(float increment)
    {
        // Wheel input is ignored while a drag is in progress, so the two do not fight over
        // VirtualArea.X.
        if (allowMouseWheel)
        {
            // A positive increment moves the area right, toward lower indices. One wheel step is
            // 450 units by default, and the result is clamped right after.
            this.VirtualArea.X += increment * this.ScrollWheelIncrement;
            this.ConstraintAndPlace();
        }
    }

    /// <summary>
    /// Event called when this control's position containing children controls is recomputed.</summary>
    public void OnChildPositionRecomputed()
    {
        Configure();
    }

    /// <summary>
    /// Event called when this control's position is recomputed.</summary>
    public override void OnPositionRecomputed()
    {
        base.OnPositionRecomputed();

        if (Viewport != null)
        {
            Viewport.DirtyPosition = true;
        }

        Configure();
    }

    /// <summary>
    /// Event called when the scroll view must be changed back to its initial state.</summary>
    public override void OnResetInteraction()
    {
        if (VirtualArea != null)
        {
            this.VirtualArea.X = 0.0f;
        }

        Configure();
    }

    /// <summary>
    /// Reset the virtual area position.</summary>
    public void ResetLeft()
    {
        if (VirtualArea != null)
        {
            this.VirtualArea.X = 0.0f;

            Configure();
        }
    }

    /// <summary>
    /// Move to the child at index.</summary>
    /// <param name="index">The  index of the control to display. From 0 to the total child count.</param>
    public void MoveToIndex(int index)
    {
        AgeModifierSet modifierSet = VirtualArea.GetComponent<AgeModifierSet>();
        if (modifierSet != null)
        {
            AgeModifierItem modifierItem = modifierSet.GetModifierItem("AgeTransform", "X");
            // index must be a valid position in visibleChildren. The child X is divided by the
            // upscale factor and negated so that child lands at the viewport's left edge. For
            // example, a child at X 800 with factor 2 gives a target of -400.
            modifierItem.AnimateTo(Mathf.Round(visibleChildren[index].X / AgeUtils.CurrentUpscaleFactor()) * -1.0f);
        }
        else
        {
            Gui.LogWarning("Trying to move the Carousel, but there is no ModifierSet on the virtual area.");
        }
    }

    /// <summary>
    /// Unity hook.</summary>
    protected override void Awake()
    {
        base.Awake();

        if (Viewport == null)
        {
            Age.LogWarning("Undefined viewport in scrollview " + name);
        }
        else
        {
            if (Viewport.transform.parent != transform)
            {
                Age.LogWarning("The viewport <" + Viewport.name + "> assigned to scrollview " + name + " is not its child");
            }
        }

        if (VirtualArea == null)
        {
            Age.LogWarning("Undefined virtualArea in scrollview " + name);
        }
        else if (Viewport != null)
        {
            if (VirtualArea.transform.parent != Viewport.transform)
            {
                Age.LogWarning("The virtualArea <" + VirtualArea.name + "> assigned to scrollview " + name + " is not the child of its viewport " + Viewport.name);
            }
        }

        AgeTransform.PropagateDirty = false; // This will be done from here if necessary
    }

    /// <summary>
    /// Unity hook.</summary>
    protected new void Update()
    {
        // The index is only tracked while the carousel is visible in the hierarchy.
        if (AgeTransform.IsVisibleInHierarchy())
        {
            ComputeCurrentIndex();
        }
    }

    /// <summary>
    /// Bind one navigation bar item, toggle, from an item in the table of items.</summary>
    /// <param name="tableItem">Nav bar item to bind.</param>
    /// <param name="child">Child transform.</param>
    /// <param name="index">Index of the item in the table.</param>
    void BindNavigationBarItem(AgeTransform tableItem, AgeTransform child, int index)
    {
        NavigationBarItem toggle = tableItem.GetComponent<NavigationBarItem>();
        if (toggle != null)
        {
            toggle.Bind(gameObject, index, true);
        }
    }

    /// <summary>
    /// Position the carousel.</summary>
    void Configure()
    {
        ConstraintAndPlace();
    }

    /// <summary>
    /// Try to constraint and place the carousel in active ui area.</summary>
    void ConstraintAndPlace()
    {
        if (VirtualArea != null && Viewport != null)
        {
            if (VirtualArea.Width > Viewport.Width)
            {
                // X is kept between Viewport.Width - VirtualArea.Width (last item flush right) and
                // 0 (first item flush left), rounded to whole units. For example, a viewport of
                // 400 and an area of 1200 give a range of -800 to 0.
                VirtualArea.X = Mathf.Round(Mathf.Clamp(VirtualArea.X, Viewport.Width - VirtualArea.Width, 0.0f));
            }
            else
            {
                // Content no wider than the viewport cannot scroll, so it stays pinned at the
                // left.
                VirtualArea.X = 0.0f;
            }
        }
    }

    /// <summary>
    /// Compute the current index, backing CurrentIndex property.</summary>
    void ComputeCurrentIndex()
    {
        // childSize is zero until Bind has found children, and this check prevents a division by
        // zero.
        if (childSize.x > 0.0f)
        {
            // X is zero or negative, and the nearest child wins. For example, X = -620 with
            // children 400 wide gives 1.55, which rounds to index 2.
            CurrentIndex = Mathf.RoundToInt(VirtualArea.X * -1.0f / childSize.x);
        }
    }

    /// <summary>
    /// Event called when one navigation bar item is clicked.</summary>
    /// <param name="index">Index of the navigation bar item.</param>
    void OnClickNavigationBarItem(int index)
    {
        MoveToIndex(index);
    }

    private Vector2 childSize;
    private bool allowMouseWheel = true;

    void OnDragStartedCb(GameObject obj = null)
    {
        allowMouseWheel = false;
    }

    void OnDragMovedCb(Vector2 offset)
    {
        // Clamped on every move so a drag can never push the area past either end.
        ConstraintAndPlace();
    }

    void OnDragCompletedCb(GameObject obj = null)
    {
        // The wheel is re-enabled and the final drag position is clamped.
        allowMouseWheel = true;
        ConstraintAndPlace();
    }
}
