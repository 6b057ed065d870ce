/*
 * Lays out a tree of GUI nodes and carries each frame's work through it. Each node computes its
 * rectangle lazily, either from pixel values or from anchored percentages of the parent's size,
 * and raises a dirty flag on every layout change. UpdateHierarchy then runs modifiers and
 * recomputes dirty nodes top down, forcing children along where PropagateDirty holds. Tables place
 * their children in rows or a column and can resize to fit them. UpdateInteractivity walks the
 * same tree to pick the control, tooltip and mouse and wheel flags under the cursor, while the
 * Primitive methods pass init, update and clean calls down to the first drawing primitive on each
 * branch. Init caches components and children once; Reset and Awake clear that so it runs again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The layout node of every GUI element. Its rectangle (Position) is local to the parent transform
/// and is computed from the pixel values X, Y, Width and Height, or, for an attached edge, from the
/// parent's size: a percent of the parent's width or height plus a pixel margin. Pixel offsets then
/// move the result. Children are the AgeTransforms of the child game objects; a table arranges
/// them one after the other. Visibility and enabling hold for the whole subtree, so a hidden or
/// disabled transform and its children take no input.
/// </summary>
[ExecuteInEditMode]
public class AgeTransform : AgeComponent
{
    #region Types
    public enum MaskMode
    {
        Inherit,
        EnableMask,
        DisableMask,
    }

    /// <summary>
    /// Default means no layer of its own: FindRendererLayerRecursively then takes the nearest
    /// ancestor's non-default layer.
    /// </summary>
    public enum RendererLayer
    {
        Default,
        Screen,
        Popup,
        Modal,
    }

    /// <summary>
    /// Binds one data item to one child of a table; index is the item's index in the data.
    /// </summary>
    public delegate void RefreshTableItem<T>(AgeTransform tableItem, T data, int index);
    #endregion

    #region Serialized fields
    /// <summary>
    /// x, y, width and height are the pixel values: they place an axis only where no anchored edge
    /// is attached, and give the size when just one edge of that axis is attached.
    /// </summary>
    [SerializeField] private float x;
    [SerializeField] private float y;
    /// <summary>
    /// Depth offset, summed with every ancestor's in ComputeGlobalPositionWithZ; it takes no part
    /// in the rectangle.
    /// </summary>
    [SerializeField] private float z;
    [SerializeField] private float width = 100f;
    [SerializeField] private float height = 100f;
    /// <summary>
    /// When false, ComputeAxis ignores every attach flag and the transform is placed by its pixel
    /// values alone.
    /// </summary>
    [SerializeField] private bool anchored = true;
    [SerializeField] private bool attachLeft;
    [SerializeField] private bool attachRight;
    [SerializeField] private bool attachTop;
    [SerializeField] private bool attachBottom;
    /// <summary>
    /// Percentages are scaled by 0.01 against the parent's size, so the defaults 0 and 100 put
    /// attached edges on the parent's own edges.
    /// </summary>
    [SerializeField] private float percentLeft;
    [SerializeField] private float percentRight = 100f;
    [SerializeField] private float percentTop;
    [SerializeField] private float percentBottom = 100f;
    /// <summary>
    /// Margins move attached edges inward: they are added to the left or top edge and taken off the
    /// right or bottom edge.
    /// </summary>
    [SerializeField] private float pixelMarginLeft;
    [SerializeField] private float pixelMarginRight;
    [SerializeField] private float pixelMarginTop;
    [SerializeField] private float pixelMarginBottom;
    /// <summary>
    /// Offsets move the whole rectangle after its edges are found; left and top push it right and
    /// down, right and bottom push it back.
    /// </summary>
    [SerializeField] private float pixelOffsetLeft;
    [SerializeField] private float pixelOffsetRight;
    [SerializeField] private float pixelOffsetTop;
    [SerializeField] private float pixelOffsetBottom;
    [SerializeField] private bool fixedSize;
    [SerializeField] private bool visible = true;
    [SerializeField] private bool enable = true;
    [SerializeField] private float alpha = 1f;
    [SerializeField] private bool fadeOnDisable;
    [SerializeField] private float fadeOnDisableFactor = 0.5f;
    [SerializeField] private bool strictVisibility;
    [SerializeField] private bool coversMouse;
    [SerializeField] private bool grabsWheel;
    [SerializeField] private bool clipContent;
    [SerializeField] private bool pixelPerfect = true;
    [SerializeField] private bool localMatrix;
    [SerializeField] private bool startNewMesh;
    [SerializeField] private float tiltAngle;
    /// <summary>
    /// Multiplied down the ancestors in GetRenderedPosition; it changes no layout rectangle.
    /// </summary>
    [SerializeField] private float uniformScale = 1f;
    [SerializeField] private AgePivotMode pivotMode = AgePivotMode.Center;
    [SerializeField] private RendererLayer rendererLayer;
    [SerializeField] private AgeLayerIndex layerIndex;
    [SerializeField] private AgeAtlas ageAtlas;
    [SerializeField] private bool isTable;
    [SerializeField] private AgeTableArrangement arrangement = AgeTableArrangement.Left;
    [SerializeField] private AgeTableSortOrder firstOrder = AgeTableSortOrder.Ascending;
    [SerializeField] private AgeTableSortOrder secondOrder = AgeTableSortOrder.Ascending;
    [SerializeField] private float horizontalSpacing;
    [SerializeField] private float verticalSpacing;
    [SerializeField] private float horizontalMargin;
    [SerializeField] private float verticalMargin;
    [SerializeField] private bool autoResizeWidth;
    [SerializeField] private bool autoResizeHeight;
    [SerializeField] private float polarStartAngle;
    [SerializeField] private float polarSpacing;
    #endregion

    #region Runtime state
    /// <summary>
    /// The last computed rectangle in the parent's space; it can be read as is only while
    /// positionComputed is set.
    /// </summary>
    [NonSerialized] private Rect position;
    /// <summary>
    /// positionComputed tells whether position is current; dirtyPosition tells whether the next
    /// UpdateHierarchy must recompute it and notify the primitive, control and children.
    /// </summary>
    [NonSerialized] private bool positionComputed;
    [NonSerialized] private bool dirtyPosition = true;
    [NonSerialized] private bool propagateDirty = true;
    [NonSerialized] private bool initialized;
    /// <summary>
    /// Cached AgeTransforms of the child game objects; null until first read or after Awake.
    /// </summary>
    [NonSerialized] private List<AgeTransform> children;
    [NonSerialized] private AgePrimitive agePrimitive;
    [NonSerialized] private AgeControl ageControl;
    [NonSerialized] private AgeTooltip ageTooltip;
    /// <summary>
    /// ageModifiers also marks that the component caches were filled: GetComponents returns an
    /// empty array rather than null, so CacheComponents fetches only once.
    /// </summary>
    [NonSerialized] private AgeModifier[] ageModifiers;
    [NonSerialized] private AgeModifierSet[] ageModifierSets;
    #endregion

    #region Layout values
    /// <summary>
    /// Each layout setter goes through SetLayout, so an unchanged value does nothing and a new one
    /// recomputes the rectangle at once.
    /// </summary>
    public bool Anchored { get { return anchored; } set { SetLayout(ref anchored, value); } }
    public bool AttachLeft { get { return attachLeft; } set { SetLayout(ref attachLeft, value); } }
    public bool AttachRight { get { return attachRight; } set { SetLayout(ref attachRight, value); } }
    public bool AttachTop { get { return attachTop; } set { SetLayout(ref attachTop, value); } }
    public bool AttachBottom { get { return attachBottom; } set { SetLayout(ref attachBottom, value); } }
    public float PercentLeft { get { return percentLeft; } set { SetLayout(ref percentLeft, value); } }
    public float PercentRight { get { return percentRight; } set { SetLayout(ref percentRight, value); } }
    public float PercentTop { get { return percentTop; } set { SetLayout(ref percentTop, value); } }
    public float PercentBottom { get { return percentBottom; } set { SetLayout(ref percentBottom, value); } }
    public float PixelMarginLeft { get { return pixelMarginLeft; } set { SetLayout(ref pixelMarginLeft, value); } }
    public float PixelMarginRight { get { return pixelMarginRight; } set { SetLayout(ref pixelMarginRight, value); } }
    public float PixelMarginTop { get { return pixelMarginTop; } set { SetLayout(ref pixelMarginTop, value); } }
    public float PixelMarginBottom { get { return pixelMarginBottom; } set { SetLayout(ref pixelMarginBottom, value); } }
    public float PixelOffsetLeft { get { return pixelOffsetLeft; } set { SetLayout(ref pixelOffsetLeft, value); } }
    public float PixelOffsetRight { get { return pixelOffsetRight; } set { SetLayout(ref pixelOffsetRight, value); } }
    public float PixelOffsetTop { get { return pixelOffsetTop; } set { SetLayout(ref pixelOffsetTop, value); } }
    public float PixelOffsetBottom { get { return pixelOffsetBottom; } set { SetLayout(ref pixelOffsetBottom, value); } }

    /// <summary>
    /// The rectangle in the parent's space, as last computed.
    /// </summary>
    public Rect Position
    {
        get
        {
            // Lazy recompute: after DirtyPosition is raised, the next read rebuilds the rectangle
            // from the parent's current Position.
            if (!positionComputed)
            {
                ComputeLocalPosition();
            }
            return position;
        }
        set
        {
            // Unlike the single setters, this always recomputes and dirties, even when the values
            // are unchanged.
            x = value.x;
            y = value.y;
            width = value.width;
            height = value.height;
            ComputeLocalPosition();
            DirtyPosition = true;
        }
    }

    /// <summary>
    /// X, Y, Width and Height read the computed rectangle but write the pixel values, so after a
    /// set on an axis with an anchored attached edge the getter can return another value.
    /// </summary>
    public float X { get { return Position.x; } set { SetLayout(ref x, value); } }
    public float Y { get { return Position.y; } set { SetLayout(ref y, value); } }
    public float Z { get { return z; } set { z = value; } }
    public float Width { get { return Position.width; } set { SetLayout(ref width, value); } }
    public float Height { get { return Position.height; } set { SetLayout(ref height, value); } }

    /// <summary>
    /// Derived edges: setting Right to 300 with Width 100 sets X to 200; setting CenterX to 150
    /// with Width 100 sets X to 100.
    /// </summary>
    public float Right { get { return X + Width; } set { X = value - Width; } }
    public float Bottom { get { return Y + Height; } set { Y = value - Height; } }
    public float CenterX { get { return X + 0.5f * Width; } set { X = value - 0.5f * Width; } }
    public float CenterY { get { return Y + 0.5f * Height; } set { Y = value - 0.5f * Height; } }

    /// <summary>
    /// A fixed size transform keeps its pixel values when the resolution or the definition changes.
    /// </summary>
    public bool FixedSize { get { return fixedSize; } set { fixedSize = value; } }
    public bool PixelPerfect { get { return pixelPerfect; } set { pixelPerfect = value; } }
    public bool LocalMatrix { get { return localMatrix; } set { localMatrix = value; } }
    public bool StartNewMesh { get { return startNewMesh; } set { startNewMesh = value; } }
    public bool ClipContent { get { return clipContent; } set { clipContent = value; } }
    /// <summary>
    /// Tilt and scale change no rectangle, so only the dirty flag is raised for the next
    /// UpdateHierarchy.
    /// </summary>
    public float TiltAngle { get { return tiltAngle; } set { if (tiltAngle != value) { tiltAngle = value; DirtyPosition = true; } } }
    public float UniformScale { get { return uniformScale; } set { if (uniformScale != value) { uniformScale = value; DirtyPosition = true; } } }
    public AgePivotMode PivotMode { get { return pivotMode; } set { pivotMode = value; } }
    public AgeLayerIndex LayerIndex { get { return layerIndex; } set { layerIndex = value; } }

    public AgeAtlas AgeAtlas
    {
        get
        {
            // The atlas of the nearest transform that names one, else the manager's.
            for (AgeTransform t = this; t != null; t = t.Parent)
            {
                if (t.ageAtlas != null)
                {
                    return t.ageAtlas;
                }
            }
            // Null when no transform on the way names an atlas and there is no manager instance.
            return AgeManager.Instance != null ? AgeManager.Instance.Atlas : null;
        }
    }

    public bool DirtyPosition
    {
        get { return dirtyPosition; }
        set
        {
            // Raising the flag also drops positionComputed so the next Position read recomputes;
            // clearing it keeps the current rectangle valid.
            if (value)
            {
                dirtyPosition = true;
                positionComputed = false;
            }
            else
            {
                dirtyPosition = false;
            }
        }
    }

    /// <summary>
    /// When false, a new layout of this transform leaves its children as they are: they are laid
    /// out again only when they are dirty themselves.
    /// </summary>
    public bool PropagateDirty { get { return propagateDirty; } set { propagateDirty = value; } }
    #endregion

    #region Visibility and enabling
    public bool Visible
    {
        get { return visible; }
        set
        {
            // Only a real change notifies the components and dirties the layout, so setting the
            // same value twice does nothing.
            if (visible != value)
            {
                visible = value;
                OnVisibilityChanged(value);
                DirtyPosition = true;
            }
        }
    }

    public bool Enable
    {
        get { return enable; }
        set
        {
            if (enable != value)
            {
                enable = value;
                // Disabling resets any interaction the control has in progress; enabling changes
                // nothing else, and neither dirties the layout.
                if (!enable && AgeControl != null)
                {
                    AgeControl.OnResetInteraction();
                }
            }
        }
    }

    [AgeModifierTarget]
    public float Alpha { get { return alpha; } set { alpha = value; } }
    public bool FadeOnDisable { get { return fadeOnDisable; } set { fadeOnDisable = value; } }
    public float FadeOnDisableFactor { get { return fadeOnDisableFactor; } set { fadeOnDisableFactor = value; } }

    /// <summary>
    /// With strict visibility a table leaves hidden children out of its arrangement; otherwise a
    /// hidden child keeps its place.
    /// </summary>
    public bool StrictVisibility { get { return strictVisibility; } set { strictVisibility = value; } }

    /// <summary>
    /// The alpha drawn: the own alpha, faded when disabled and FadeOnDisable is set.
    /// </summary>
    public float ActualAlpha
    {
        // For example alpha 0.8 with factor 0.5 gives 0.4 while disabled and 0.8 once enabled
        // again.
        get { return (fadeOnDisable && !enable) ? alpha * fadeOnDisableFactor : alpha; }
    }

    public bool CoversMouse { get { return coversMouse; } set { coversMouse = value; } }
    public bool GrabsWheel { get { return grabsWheel; } set { grabsWheel = value; } }

    /// <summary>
    /// Sets the flag alone: no component is told and the position is not marked dirty.
    /// </summary>
    public void SetVisibleUnsafe(bool value)
    {
        visible = value;
    }

    /// <summary>
    /// Sets the flag alone: the control's interaction is not reset as it is by the Enable setter.
    /// </summary>
    public void SetEnableUnsafe(bool value)
    {
        enable = value;
    }

    /// <summary>
    /// Checks the own flags up the Parent chain; one hidden ancestor is enough to return false.
    /// </summary>
    public bool IsVisibleInHierarchy()
    {
        for (AgeTransform t = this; t != null; t = t.Parent)
        {
            if (!t.visible)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Multiplies ActualAlpha from here to the root: 0.4 here under a parent at 0.5 gives 0.2.
    /// </summary>
    public float GetAlphaInHierarchy()
    {
        float result = 1f;
        for (AgeTransform t = this; t != null; t = t.Parent)
        {
            result *= t.ActualAlpha;
        }
        return result;
    }
    #endregion

    #region Components
    /// <summary>
    /// Each component getter fills the caches on first use; components added later are seen only
    /// after Init or Awake refreshes them.
    /// </summary>
    public AgePrimitive AgePrimitive { get { CacheComponents(); return agePrimitive; } }
    public AgeControl AgeControl { get { CacheComponents(); return ageControl; } }
    public AgeTooltip AgeTooltip { get { CacheComponents(); return ageTooltip; } }
    public AgeModifier[] AgeModifiers { get { CacheComponents(); return ageModifiers; } }
    public AgeModifierSet[] AgeModifierSets { get { CacheComponents(); return ageModifierSets; } }

    public AgeModifierSet AgeFirstModifierSet
    {
        get
        {
            AgeModifierSet[] sets = AgeModifierSets;
            // Null when the object carries no modifier set.
            return sets.Length > 0 ? sets[0] : null;
        }
    }

    public bool ModifiersRunning
    {
        get
        {
            // Checks this object's modifiers, then its sets, then every child recursively, hidden
            // ones included, and stops at the first that runs.
            foreach (AgeModifier modifier in AgeModifiers)
            {
                if (modifier.IsRunning)
                {
                    return true;
                }
            }
            foreach (AgeModifierSet set in AgeModifierSets)
            {
                if (set.ModifiersRunning)
                {
                    return true;
                }
            }
            for (int i = 0; i < Children.Count; ++i)
            {
                if (Children[i].ModifiersRunning)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public RendererLayer FindRendererLayerRecursively()
    {
        for (AgeTransform t = this; t != null; t = t.Parent)
        {
            // Default counts as no choice, so the nearest ancestor with another layer decides;
            // Default all the way up gives Default.
            if (t.rendererLayer != RendererLayer.Default)
            {
                return t.rendererLayer;
            }
        }
        return RendererLayer.Default;
    }

    /// <summary>
    /// The screen whose hierarchy holds this transform: the nearest screen on this object or above.
    /// </summary>
    public IAgeScreen Screen
    {
        get
        {
            for (AgeTransform t = this; t != null; t = t.Parent)
            {
                // GetComponent with the interface type, so any component implementing IAgeScreen
                // on this object or an ancestor counts.
                IAgeScreen screen = t.GetComponent<IAgeScreen>();
                if (screen != null)
                {
                    return screen;
                }
            }
            return null;
        }
    }

    private void CacheComponents()
    {
        if (ageModifiers == null)
        {
            RefreshComponents();
        }
    }

    private void RefreshComponents()
    {
        // Reads only this game object's components; children keep their own caches.
        agePrimitive = GetComponent<AgePrimitive>();
        ageControl = GetComponent<AgeControl>();
        ageTooltip = GetComponent<AgeTooltip>();
        ageModifiers = GetComponents<AgeModifier>();
        ageModifierSets = GetComponents<AgeModifierSet>();
    }
    #endregion

    #region Hierarchy
    public AgeTransform Parent
    {
        // A parent game object with no AgeTransform ends the chain, so every upward walk in this
        // class stops there even if higher objects carry one.
        get { return transform.parent != null ? transform.parent.GetComponent<AgeTransform>() : null; }
    }

    public List<AgeTransform> Children
    {
        get
        {
            // Built lazily; children attached to the game object afterwards appear only after
            // RebuildInternalChildrenList.
            if (children == null)
            {
                RebuildInternalChildrenList();
            }
            return children;
        }
    }

    public bool Initialized { get { return initialized; } }

    public IComparer<AgeTransform> ChildrenComparer { get; set; }

    public bool IsChildOf(AgeTransform ancestor)
    {
        // Starts at the parent, so a transform is never a child of itself; any ancestor, not only
        // the direct parent, gives true.
        for (AgeTransform t = Parent; t != null; t = t.Parent)
        {
            if (t == ancestor)
            {
                return true;
            }
        }
        return false;
    }

    public void RebuildInternalChildrenList()
    {
        // Reuses the same list object, so a list obtained from Children earlier stays the one in
        // use.
        if (children == null)
        {
            children = new List<AgeTransform>();
        }
        children.Clear();
        // Child game objects without an AgeTransform are skipped, so list indices can differ from
        // sibling indices.
        for (int i = 0; i < transform.childCount; ++i)
        {
            AgeTransform child = transform.GetChild(i).GetComponent<AgeTransform>();
            if (child != null)
            {
                children.Add(child);
            }
        }
    }

    public void Init()
    {
        // Runs once per instance until Reset or Awake clears the flag.
        if (initialized)
        {
            return;
        }
        // Set before the children are initialised, so a call reaching back to this transform
        // returns at once.
        initialized = true;
        RefreshComponents();
        RebuildInternalChildrenList();
        // Children are initialised before this transform computes its own rectangle; a child
        // reading Parent.Position makes the parent compute lazily.
        for (int i = 0; i < children.Count; ++i)
        {
            children[i].Init();
        }
        ComputeLocalPosition();
    }

    public void Reset()
    {
        // Resets interaction here first, then the children depth first, then marks the layout
        // dirty.
        OnResetInteraction();
        for (int i = 0; i < Children.Count; ++i)
        {
            Children[i].Reset();
        }
        DirtyPosition = true;
        // Initialised again at the next Init, with the children that a GUI load instantiates anew.
        initialized = false;
    }

    public void OnResetInteraction()
    {
        if (AgeControl != null)
        {
            AgeControl.OnResetInteraction();
        }
    }

    public List<T> GetChildren<T>(bool onlyVisible = false)
    {
        List<T> result = new List<T>();
        // onlyVisible looks at each child's own flag, not at its ancestors; children lacking T are
        // left out.
        for (int i = 0; i < Children.Count; ++i)
        {
            if (onlyVisible && !Children[i].Visible)
            {
                continue;
            }
            T component = Children[i].GetComponent<T>();
            if (component != null)
            {
                result.Add(component);
            }
        }
        return result;
    }

    public int GetVisibleChildrenCount()
    {
        int count = 0;
        for (int i = 0; i < Children.Count; ++i)
        {
            if (Children[i].Visible)
            {
                ++count;
            }
        }
        return count;
    }

    public AgeTransform InstantiateChild(Transform prefab, string name)
    {
        // Instantiate with a parent places the clone directly under this transform.
        Transform instance = UnityEngine.Object.Instantiate(prefab, transform);
        instance.name = name;
        AgeTransform child = instance.GetComponent<AgeTransform>();
        // If the prefab has no AgeTransform, the clone stays in the scene under this object but is
        // not listed, initialised or returned.
        if (child != null)
        {
            Children.Add(child);
            // The initialized flag is not serialized, so the clone starts without it and Init runs
            // in full.
            child.Init();
            DirtyPosition = true;
        }
        return child;
    }

    public AgeTransform InstantiateChild(AgeTransform prefab, string name)
    {
        return InstantiateChild(prefab.transform, name);
    }

    public AgeTransform InstantiateChild(UnityEngine.Object prefab, string name)
    {
        GameObject gameObject = prefab as GameObject;
        // Takes a GameObject or any Component; any other object type makes the cast throw.
        return InstantiateChild(gameObject != null ? gameObject.transform : ((Component)prefab).transform, name);
    }

    public T InstantiateChild<T>(Transform prefab, string name) where T : Component
    {
        AgeTransform child = InstantiateChild(prefab, name);
        // Null when the clone lacks an AgeTransform or lacks T.
        return child != null ? child.GetComponent<T>() : null;
    }

    public void DestroyAllChildren()
    {
        for (int i = 0; i < Children.Count; ++i)
        {
            // Unity reports destroyed objects as null, so children already destroyed are skipped.
            if (Children[i] != null)
            {
                // Destroy takes effect at the end of the frame, but clearing the list below
                // removes the children from layout and input at once.
                UnityEngine.Object.Destroy(Children[i].gameObject);
            }
        }
        Children.Clear();
        DirtyPosition = true;
    }

    /// <summary>
    /// Makes the table hold at least count children, made from the prefab and named name and their
    /// index; the surplus is hidden, the others shown.
    /// </summary>
    public void ReserveChildren(int count, Transform prefab, string name)
    {
        // Never destroys, only creates missing children: with name "Item" and two children, count
        // 4 creates "Item2" and "Item3".
        while (Children.Count < count)
        {
            InstantiateChild(prefab, name + Children.Count);
        }
        for (int i = 0; i < Children.Count; ++i)
        {
            // Count 0 hides every child; the Visible setter notifies only children whose flag
            // changes.
            Children[i].Visible = i < count;
        }
    }

    public void ReserveChildren(int count, AgeTransform prefab, string name)
    {
        ReserveChildren(count, prefab.transform, name);
    }

    public void ReserveChildren<T>(int count, Transform prefab, string name)
    {
        ReserveChildren(count, prefab, name);
    }

    /// <summary>
    /// Binds each item to the child of the same index, shows those children and hides the others.
    /// </summary>
    public void RefreshChildrenIList<T>(IList<T> items, RefreshTableItem<T> refresh, bool hideUnused = true, bool arrange = false)
    {
        // Null items count as empty, so every child is hidden when hideUnused holds.
        int count = items != null ? items.Count : 0;
        for (int i = 0; i < Children.Count; ++i)
        {
            // Items past the last child are dropped, since the loop runs over the children;
            // ReserveChildren beforehand makes room for them.
            if (i < count)
            {
                // Shown before refresh runs, so the callback works on a visible child.
                Children[i].Visible = true;
                refresh(Children[i], items[i], i);
            }
            else if (hideUnused)
            {
                // With hideUnused false, surplus children keep whatever visibility they had.
                Children[i].Visible = false;
            }
        }
        if (arrange)
        {
            ArrangeChildren();
        }
    }

    public void RefreshChildrenArray<T>(T[] items, RefreshTableItem<T> refresh, bool hideUnused = true, bool arrange = false)
    {
        RefreshChildrenIList<T>(items, refresh, hideUnused, arrange);
    }

    public void RefreshChildrenIDictionary<TKey, TValue>(IDictionary<TKey, TValue> items, RefreshTableItem<KeyValuePair<TKey, TValue>> refresh, bool hideUnused = true, bool arrange = false)
    {
        // Copies the pairs in the dictionary's enumeration order, which decides which child gets
        // which pair.
        List<KeyValuePair<TKey, TValue>> pairs = items != null ? new List<KeyValuePair<TKey, TValue>>(items) : new List<KeyValuePair<TKey, TValue>>();
        RefreshChildrenIList(pairs, refresh, hideUnused, arrange);
    }

    /// <summary>
    /// Orders the children with ChildrenComparer, in the list and among the game object's children.
    /// </summary>
    public void Sort()
    {
        if (ChildrenComparer == null)
        {
            return;
        }
        // Works on a copy, then writes the sorted order back into children below.
        List<AgeTransform> sorted = new List<AgeTransform>(Children);
        // A stable sort, so equal children keep their order.
        for (int i = 1; i < sorted.Count; ++i)
        {
            AgeTransform item = sorted[i];
            int j = i - 1;
            // The strict greater-than keeps equal children in their old order: a child moves only
            // past those that compare greater.
            while (j >= 0 && ChildrenComparer.Compare(sorted[j], item) > 0)
            {
                sorted[j + 1] = sorted[j];
                --j;
            }
            sorted[j + 1] = item;
        }
        for (int i = 0; i < sorted.Count; ++i)
        {
            // children is non-null here because Children was read above.
            children[i] = sorted[i];
            // Setting sibling indices in ascending order leaves the sorted transforms first among
            // the game object's children, so a later RebuildInternalChildrenList gives the same
            // list.
            sorted[i].transform.SetSiblingIndex(i);
        }
        DirtyPosition = true;
    }

    public void SortChildren()
    {
        Sort();
    }
    #endregion

    #region Tables
    public bool IsTable { get { return isTable; } set { isTable = value; } }
    public AgeTableArrangement Arrangement { get { return arrangement; } set { arrangement = value; } }
    public AgeTableSortOrder FirstOrder { get { return firstOrder; } set { firstOrder = value; } }
    public AgeTableSortOrder SecondOrder { get { return secondOrder; } set { secondOrder = value; } }
    public float HorizontalSpacing { get { return horizontalSpacing; } set { horizontalSpacing = value; } }
    public float VerticalSpacing { get { return verticalSpacing; } set { verticalSpacing = value; } }
    public float HorizontalMargin { get { return horizontalMargin; } set { horizontalMargin = value; } }
    public float VerticalMargin { get { return verticalMargin; } set { verticalMargin = value; } }
    public bool AutoResizeWidth { get { return autoResizeWidth; } set { autoResizeWidth = value; } }
    public bool AutoResizeHeight { get { return autoResizeHeight; } set { autoResizeHeight = value; } }
    public float PolarStartAngle { get { return polarStartAngle; } set { polarStartAngle = value; } }
    public float PolarSpacing { get { return polarSpacing; } set { polarSpacing = value; } }

    /// <summary>
    /// Places the children one after the other, from the margins, with the spacing between them:
    /// in rows (Left from the left, Right from the right, Justified spread over the width, a row
    /// wraps when the next child would pass the width) or in a column (Column, TopToBottom). A
    /// descending first order takes the children from the last. The table then fits its content
    /// when AutoResizeWidth or AutoResizeHeight is set. Children are laid out first when recursive.
    /// </summary>
    public void ArrangeChildren(bool recursive = false)
    {
        List<AgeTransform> items = new List<AgeTransform>();
        for (int i = 0; i < Children.Count; ++i)
        {
            AgeTransform child = Children[i];
            if (recursive)
            {
                // Arranging the children first lets their auto-resized sizes count in this table.
                child.ArrangeChildren(true);
            }
            // Every child, hidden ones included, is brought up to date before its size is read.
            child.ComputeLocalPosition();
            if (child.Visible || !strictVisibility)
            {
                items.Add(child);
            }
        }
        if (firstOrder == AgeTableSortOrder.Descending)
        {
            // Descending only reverses the placement order; the children list and sibling order
            // stay as they are.
            items.Reverse();
        }

        float contentWidth = 0f;
        float contentHeight = 0f;
        if (arrangement == AgeTableArrangement.Column || arrangement == AgeTableArrangement.TopToBottom)
        {
            float cursor = verticalMargin;
            foreach (AgeTransform item in items)
            {
                item.X = horizontalMargin;
                item.Y = cursor;
                // Column example: margin 5, spacing 2 and heights 10 and 20 give Y 5 and 17; the
                // cursor ends at 39 and the content height is 39 - 2 - 5 = 32.
                cursor += item.Height + verticalSpacing;
                // All items in a column share the left margin; the content width is the widest
                // item.
                contentWidth = Mathf.Max(contentWidth, item.Width);
            }
            contentHeight = items.Count > 0 ? cursor - verticalSpacing - verticalMargin : 0f;
        }
        else
        {
            // The row width children may fill, measured from the left margin.
            float available = Width - 2f * horizontalMargin;
            float gap = horizontalSpacing;
            if (arrangement == AgeTableArrangement.Justified && items.Count > 1)
            {
                float used = 0f;
                foreach (AgeTransform item in items)
                {
                    used += item.Width;
                }
                // Example: Width 300, margin 10, three children 60 wide give available 280, used
                // 180 and gap 50, so X is 10, 120 and 230 and the last ends at 290. With one child
                // the spacing stays as set; wider content gives a negative gap and overlapping
                // children.
                gap = (available - used) / (items.Count - 1);
            }
            // Rows wrap only at a fixed width and not when Justified; an auto-resized table keeps
            // all its children on one row.
            bool wraps = !autoResizeWidth && arrangement != AgeTableArrangement.Justified;
            float cursorX = 0f;
            float rowY = verticalMargin;
            float rowHeight = 0f;
            foreach (AgeTransform item in items)
            {
                // cursorX > 0 keeps at least one child per row, even one wider than the available
                // width.
                if (wraps && cursorX > 0f && cursorX + item.Width > available)
                {
                    rowY += rowHeight + verticalSpacing;
                    cursorX = 0f;
                    rowHeight = 0f;
                }
                // Right places from the right edge: Width 300, margin 10 and a first child 60 wide
                // give X 230. X and Y write pixel positions, so a child with an anchored attached
                // edge keeps its computed place on that axis.
                item.X = arrangement == AgeTableArrangement.Right ? Width - horizontalMargin - cursorX - item.Width : horizontalMargin + cursorX;
                item.Y = rowY;
                cursorX += item.Width + gap;
                rowHeight = Mathf.Max(rowHeight, item.Height);
                // cursorX minus the gap is the end of the last child placed, measured from the
                // left margin.
                contentWidth = Mathf.Max(contentWidth, cursorX - gap);
            }
            // The height of all rows, from the top margin to the bottom of the last row.
            contentHeight = items.Count > 0 ? rowY + rowHeight - verticalMargin : 0f;
        }

        if (autoResizeWidth)
        {
            // The margins are added back on both sides: content 200 wide with margin 10 gives
            // Width 220.
            Width = contentWidth + 2f * horizontalMargin;
        }
        if (autoResizeHeight)
        {
            Height = contentHeight + 2f * verticalMargin;
        }
        // Marks the table dirty so the next UpdateHierarchy passes the new layout down to the
        // children when PropagateDirty holds.
        DirtyPosition = true;
    }

    public void FitToLastVisibleChildVertically()
    {
        // Uses the last visible child in list order, not the lowest one: Y 40, height 20 and
        // margin 5 give Height 65; no visible child gives 0.
        AgeTransform last = LastVisibleChild();
        Height = last != null ? last.Bottom + verticalMargin : 0f;
    }

    public void FitToLastVisibleChildHorizontally()
    {
        AgeTransform last = LastVisibleChild();
        Width = last != null ? last.Right + horizontalMargin : 0f;
    }

    public void CenterOnParentHorizontally()
    {
        if (Parent != null)
        {
            // Floors to a whole pixel: a parent 301 wide and Width 100 give X 100. Without a
            // parent nothing changes.
            X = Mathf.Floor(0.5f * (Parent.Width - Width));
        }
    }

    public void CenterOnParentVertically()
    {
        if (Parent != null)
        {
            Y = Mathf.Floor(0.5f * (Parent.Height - Height));
        }
    }

    /// <summary>
    /// Puts the center of this transform on the circle of the given radius around the parent's
    /// center; the angle is in degrees, clockwise on screen unless counterClockwise.
    /// </summary>
    public void SetPolarCoordinates(float angle, float radius, bool counterClockwise = false)
    {
        float radians = angle * Mathf.Deg2Rad;
        float parentWidth = Parent != null ? Parent.Width : 0f;
        float parentHeight = Parent != null ? Parent.Height : 0f;
        // Example: parent 200 by 200, radius 50 and angle 90 put the center near (100, 150), below
        // the parent's center since y grows downward; counterClockwise puts it near (100, 50).
        // Without a parent the circle is centred on the origin.
        CenterX = 0.5f * parentWidth + radius * Mathf.Cos(radians);
        CenterY = 0.5f * parentHeight + (counterClockwise ? -1f : 1f) * radius * Mathf.Sin(radians);
    }

    private AgeTransform LastVisibleChild()
    {
        // Scans from the end, so the last listed visible child is found.
        for (int i = Children.Count - 1; i >= 0; --i)
        {
            if (Children[i].Visible)
            {
                return Children[i];
            }
        }
        return null;
    }
    #endregion

    #region Positions
    /// <summary>
    /// Computes this transform's rectangle now, from the parent's current size.
    /// </summary>
    public void ComputeExtents(float originX = 0f, float originY = 0f)
    {
        // Recomputes at once instead of waiting for UpdateHierarchy, and tells the primitive with
        // a forced update.
        ComputeLocalPosition();
        if (AgePrimitive != null)
        {
            AgePrimitive.OnPositionRecomputed(true);
        }
    }

    public Rect GetGlobalPosition()
    {
        // Adds every ancestor's local position; scale and tilt are left out. Example: (10, 10)
        // under a parent at (100, 50) gives (110, 60).
        Rect result = Position;
        for (AgeTransform t = Parent; t != null; t = t.Parent)
        {
            result.x += t.Position.x;
            result.y += t.Position.y;
        }
        return result;
    }

    /// <summary>
    /// The global rectangle scaled around its pivot, as drawn.
    /// </summary>
    public Rect GetRenderedPosition()
    {
        Rect global = GetGlobalPosition();
        // Multiplies the scales of this transform and every ancestor, then scales the global
        // rectangle about its center: 100 by 40 at (10, 10) with scale 0.5 gives 50 by 20 at (35,
        // 20).
        float scale = uniformScale;
        for (AgeTransform t = Parent; t != null; t = t.Parent)
        {
            scale *= t.uniformScale;
        }
        Vector2 center = global.center;
        return new Rect(center.x - 0.5f * scale * global.width, center.y - 0.5f * scale * global.height, scale * global.width, scale * global.height);
    }

    public void BuildGlobalUnclippedRect(ref Rect rect)
    {
        rect = GetGlobalPosition();
    }

    public void ComputeGlobalPositionWithZ(out Vector3 globalPosition)
    {
        Rect global = GetGlobalPosition();
        // Depth is the sum of the z of this transform and of every ancestor.
        float depth = z;
        for (AgeTransform t = Parent; t != null; t = t.Parent)
        {
            depth += t.z;
        }
        globalPosition = new Vector3(global.x, global.y, depth);
    }

    /// <summary>
    /// This transform's rectangle in the space of the given ancestor.
    /// </summary>
    public Rect GetLocalPositionInParentSpace(AgeTransform ancestor)
    {
        Rect result = Position;
        // The ancestor's own position is not added; if ancestor is not above this transform, the
        // walk runs to the top and the global position comes back.
        for (AgeTransform t = Parent; t != null && t != ancestor; t = t.Parent)
        {
            result.x += t.Position.x;
            result.y += t.Position.y;
        }
        return result;
    }

    private void SetLayout(ref float field, float value)
    {
        // Equal values return early, so setting the same value raises no dirty flag.
        if (field != value)
        {
            field = value;
            // Recomputing now lets the getters show the new rectangle before the next frame; the
            // dirty flag then makes UpdateHierarchy notify the primitive and the children.
            ComputeLocalPosition();
            DirtyPosition = true;
        }
    }

    private void SetLayout(ref bool field, bool value)
    {
        if (field != value)
        {
            field = value;
            ComputeLocalPosition();
            DirtyPosition = true;
        }
    }

    private void ComputeLocalPosition()
    {
        // A root with no parent transform sizes its attached edges against its own width and
        // height.
        Rect parentRect = Parent != null ? Parent.Position : new Rect(0f, 0f, width, height);
        float left, right, top, bottom;
        ComputeAxis(parentRect.width, attachLeft, attachRight, percentLeft, percentRight, pixelMarginLeft, pixelMarginRight, x, width, out left, out right);
        ComputeAxis(parentRect.height, attachTop, attachBottom, percentTop, percentBottom, pixelMarginTop, pixelMarginBottom, y, height, out top, out bottom);
        // Offsets shift both edges by the same amount, moving the rectangle without resizing it:
        // offsetLeft 5 and offsetRight 2 move it 3 pixels right.
        left += pixelOffsetLeft - pixelOffsetRight;
        right += pixelOffsetLeft - pixelOffsetRight;
        top += pixelOffsetTop - pixelOffsetBottom;
        bottom += pixelOffsetTop - pixelOffsetBottom;
        // A max edge before the min edge gives a negative width or height; the edges are not
        // swapped.
        position = Rect.MinMaxRect(left, top, right, bottom);
        positionComputed = true;
    }

    private void ComputeAxis(float parentSize, bool attachMin, bool attachMax, float percentMin, float percentMax, float marginMin, float marginMax, float pixelPosition, float pixelSize, out float min, out float max)
    {
        // Both edges attached, so the size follows the parent: 800 wide, percents 0 and 100,
        // margins 10 each give 10 to 790, 780 wide.
        if (anchored && attachMin && attachMax)
        {
            min = 0.01f * percentMin * parentSize + marginMin;
            max = 0.01f * percentMax * parentSize - marginMax;
        }
        else if (anchored && attachMin)
        {
            // Only the min edge attached: placed from the parent, with the pixel size kept.
            min = 0.01f * percentMin * parentSize + marginMin;
            max = min + pixelSize;
        }
        else if (anchored && attachMax)
        {
            // Only the max edge attached: parent 800 wide, percent 100, margin 20 and size 100
            // give 680 to 780.
            max = 0.01f * percentMax * parentSize - marginMax;
            min = max - pixelSize;
        }
        else
        {
            // Not anchored or nothing attached: the pixel position and size, with the parent
            // ignored.
            min = pixelPosition;
            max = pixelPosition + pixelSize;
        }
    }
    #endregion

    #region Frame update
    /// <summary>
    /// Runs the modifiers of the visible subtree and lays it out again where it is dirty, with the
    /// children of every transform laid out again when it propagates. A root with no parent
    /// transform takes the size of the render area unless it is fixed size.
    /// </summary>
    public void UpdateHierarchy(Rect renderArea, bool forceUpdate = false)
    {
        // Only a root follows the render area, and a fixed size root keeps its own size. The
        // fields are set directly, so the resize comes through the dirty flag below.
        if (Parent == null && !fixedSize && (width != renderArea.width || height != renderArea.height))
        {
            width = renderArea.width;
            height = renderArea.height;
            DirtyPosition = true;
        }
        UpdateHierarchyRecursive(forceUpdate);
    }

    private void UpdateHierarchyRecursive(bool forceUpdate)
    {
        // A hidden subtree is skipped whole: its modifiers are not updated and its dirty flags
        // wait until it is shown again.
        if (!visible)
        {
            return;
        }
        // Modifiers run before layout so layout changes they make this frame are in the rectangle
        // computed below.
        foreach (AgeModifier modifier in AgeModifiers)
        {
            modifier.UpdateModifier();
        }
        foreach (AgeModifierSet set in AgeModifierSets)
        {
            set.UpdateModifiers();
        }
        bool recompute = forceUpdate || dirtyPosition;
        if (recompute)
        {
            // The old rectangle is kept so the control is told only when its area really moved or
            // resized.
            Rect oldPosition = position;
            ComputeLocalPosition();
            dirtyPosition = false;
            if (AgePrimitive != null)
            {
                AgePrimitive.OnPositionRecomputed(forceUpdate);
                // The primitive is marked dirty on every recompute, even when the rectangle stayed
                // the same.
                AgePrimitive.DirtyPosition = true;
            }
            if (AgeControl != null && oldPosition != position)
            {
                AgeControl.OnPositionRecomputed();
            }
        }
        for (int i = 0; i < Children.Count; ++i)
        {
            if (Children[i] != null)
            {
                // A child is forced when this transform was forced, or was recomputed and
                // propagates; otherwise only its own dirty flag counts.
                Children[i].UpdateHierarchyRecursive(forceUpdate || (recompute && propagateDirty));
            }
        }
    }

    /// <summary>
    /// Hit-tests the cursor, in screen space, against this visible and enabled subtree. origin is
    /// this transform's position in screen space and zone the area where it can be hit (narrowed
    /// by every clipping parent). Children are tested after their parent, so the deepest and last
    /// drawn transform under the cursor wins: its control becomes the active control and, if it has
    /// a tooltip, it becomes the overrolled transform. A transform that covers the mouse takes the
    /// active control even when it has none, so nothing under it is hit.
    /// </summary>
    public void UpdateInteractivity(Vector2 cursor, Vector2 origin, Rect zone, AgeRenderInfo renderInfo, int depth, ref float activeZ, ref AgeControl activeControl, ref AgeTransform overrolledTransform, ref bool mouseCovered, ref bool wheelGrabbed, bool continueActive, bool stopSearchingForTooltips)
    {
        // Returns before the children, so a hidden or disabled transform takes its whole subtree
        // out of the search.
        if (!visible || !enable)
        {
            return;
        }
        // origin is in screen space, so the hit rectangle is the local size placed there.
        Rect global = new Rect(origin, Position.size);
        bool hit = zone.Contains(cursor) && global.Contains(cursor);
        if (hit)
        {
            AgeControl control = AgeControl;
            // The control gets the cursor in the parent's space: origin (110, 60), Position (10,
            // 10) and cursor (115, 65) give (15, 15).
            bool controlHit = control != null && control.enabled && control.Contains(cursor - origin + Position.position);
            if (continueActive && (controlHit || coversMouse))
            {
                // A hit control replaces the one found so far; a covering transform with no hit
                // control sets it to null.
                activeControl = controlHit ? control : null;
                // activeZ records the tree depth of the current winner.
                activeZ = depth;
            }
            if (!stopSearchingForTooltips && (AgeTooltip != null || coversMouse))
            {
                // A covering transform without a tooltip clears the overrolled transform.
                overrolledTransform = AgeTooltip != null ? this : null;
            }
            // These flags are only raised, never cleared, during the walk.
            mouseCovered |= coversMouse;
            wheelGrabbed |= grabsWheel;
        }
        // Children are searched even when this transform was missed; only clipContent narrows
        // their zone to this rectangle.
        Rect childZone = clipContent ? Intersect(zone, global) : zone;
        for (int i = 0; i < Children.Count; ++i)
        {
            AgeTransform child = Children[i];
            if (child != null)
            {
                // A child's screen origin is this origin plus the child's local position.
                child.UpdateInteractivity(cursor, origin + child.Position.position, childZone, renderInfo, depth + 1, ref activeZ, ref activeControl, ref overrolledTransform, ref mouseCovered, ref wheelGrabbed, continueActive, stopSearchingForTooltips);
            }
        }
    }

    private static Rect Intersect(Rect a, Rect b)
    {
        // The max edges are clamped to the min edges, so disjoint rectangles give a zero size
        // rather than a negative one: (0, 0, 100, 100) and (150, 0, 50, 50) give width 0 at x 150,
        // and Rect.Contains then accepts no point.
        return Rect.MinMaxRect(Mathf.Max(a.xMin, b.xMin), Mathf.Max(a.yMin, b.yMin), Mathf.Max(Mathf.Max(a.xMin, b.xMin), Mathf.Min(a.xMax, b.xMax)), Mathf.Max(Mathf.Max(a.yMin, b.yMin), Mathf.Min(a.yMax, b.yMax)));
    }
    #endregion

    #region Modifiers
    public void StartAllModifiers(bool forward = true, bool recursive = true)
    {
        // Recursion ignores visibility, so modifiers on hidden children start too.
        foreach (AgeModifier modifier in AgeModifiers)
        {
            if (forward)
            {
                modifier.StartAnimation();
            }
            else
            {
                modifier.StartAnimationReverse();
            }
        }
        foreach (AgeModifierSet set in AgeModifierSets)
        {
            set.StartModifiers(forward);
        }
        if (recursive)
        {
            for (int i = 0; i < Children.Count; ++i)
            {
                Children[i].StartAllModifiers(forward, true);
            }
        }
    }

    public void ResetAllModifiers(bool toStart = true, bool recursive = true, bool applyValue = false)
    {
        foreach (AgeModifier modifier in AgeModifiers)
        {
            if (toStart)
            {
                // toStart picks the start or end state; applyValue also applies that state's value
                // at once.
                if (applyValue) { modifier.ResetAndUpdate(); } else { modifier.Reset(); }
            }
            else
            {
                if (applyValue) { modifier.ResetToEndAndUpdate(); } else { modifier.ResetToEnd(); }
            }
        }
        foreach (AgeModifierSet set in AgeModifierSets)
        {
            set.ResetModifiers(toStart, applyValue);
        }
        if (recursive)
        {
            for (int i = 0; i < Children.Count; ++i)
            {
                Children[i].ResetAllModifiers(toStart, true, applyValue);
            }
        }
    }
    #endregion

    #region Rendering
    /// <summary>
    /// The primitive initialises itself and its children; a transform without one passes the call
    /// to its children.
    /// </summary>
    public void PrimitiveInitGUI()
    {
        // The first primitive on a branch ends the descent, and an initialised one is left as it
        // is; hidden subtrees are included.
        if (AgePrimitive != null)
        {
            if (!AgePrimitive.IsInitialized)
            {
                AgePrimitive.InitGUI();
            }
            return;
        }
        for (int i = 0; i < Children.Count; ++i)
        {
            Children[i].PrimitiveInitGUI();
        }
    }

    /// <summary>
    /// Only the visible subtree is drawn.
    /// </summary>
    public void PrimitiveUpdateGUI()
    {
        if (!visible)
        {
            return;
        }
        if (AgePrimitive != null)
        {
            // A primitive that missed PrimitiveInitGUI is initialised here before its first
            // update.
            if (!AgePrimitive.IsInitialized)
            {
                AgePrimitive.InitGUI();
            }
            AgePrimitive.UpdateGUI();
            return;
        }
        for (int i = 0; i < Children.Count; ++i)
        {
            Children[i].PrimitiveUpdateGUI();
        }
    }

    public void PrimitiveCleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
    {
        if (AgePrimitive != null)
        {
            AgePrimitive.CleanGUI(cleanFlags);
            return;
        }
        // Without a primitive, the call goes down only when cleanFlags holds the Recursive flag.
        if (AgeRenderingUtils.HasCleanFlag(cleanFlags, AgeCleanFlags.Recursive))
        {
            for (int i = 0; i < Children.Count; ++i)
            {
                Children[i].PrimitiveCleanGUI(cleanFlags);
            }
        }
    }

    public void ApplyDirtyStructure()
    {
        // Unlike the other Primitive calls, this goes on below a primitive, so every primitive in
        // the subtree is marked.
        if (AgePrimitive != null)
        {
            AgePrimitive.DirtyStructure = true;
        }
        for (int i = 0; i < Children.Count; ++i)
        {
            Children[i].ApplyDirtyStructure();
        }
    }

    /// <summary>
    /// Scales the pixel values of the subtree, fixed size transforms aside, and tells the
    /// components (OnApplyHighDefinition) so they scale theirs.
    /// </summary>
    public void ApplyHighDefinitionHierarchical(float scale)
    {
        // A fixed size transform keeps its own values, but its children are still scaled.
        if (!fixedSize)
        {
            // Mathf.Round sends halves to the even integer: width 33 at scale 1.5 is 49.5 and
            // becomes 50, width 35 is 52.5 and becomes 52. Percentages stay, being relative.
            x = Mathf.Round(scale * x);
            y = Mathf.Round(scale * y);
            width = Mathf.Round(scale * width);
            height = Mathf.Round(scale * height);
            pixelMarginLeft = Mathf.Round(scale * pixelMarginLeft);
            pixelMarginRight = Mathf.Round(scale * pixelMarginRight);
            pixelMarginTop = Mathf.Round(scale * pixelMarginTop);
            pixelMarginBottom = Mathf.Round(scale * pixelMarginBottom);
            pixelOffsetLeft = Mathf.Round(scale * pixelOffsetLeft);
            pixelOffsetRight = Mathf.Round(scale * pixelOffsetRight);
            pixelOffsetTop = Mathf.Round(scale * pixelOffsetTop);
            pixelOffsetBottom = Mathf.Round(scale * pixelOffsetBottom);
            horizontalSpacing = Mathf.Round(scale * horizontalSpacing);
            verticalSpacing = Mathf.Round(scale * verticalSpacing);
            horizontalMargin = Mathf.Round(scale * horizontalMargin);
            verticalMargin = Mathf.Round(scale * verticalMargin);
            // SendMessage reaches only this object's components; each child gets its own message
            // through the recursion below.
            gameObject.SendMessage("OnApplyHighDefinition", scale, SendMessageOptions.DontRequireReceiver);
            DirtyPosition = true;
        }
        for (int i = 0; i < Children.Count; ++i)
        {
            Children[i].ApplyHighDefinitionHierarchical(scale);
        }
    }

    public void BuildAtlasFonts(AgeAtlas atlas)
    {
        // BroadcastMessage already reaches this object and its descendants, so one call on a root
        // covers the subtree.
        gameObject.BroadcastMessage("OnBuildAtlasFonts", atlas, SendMessageOptions.DontRequireReceiver);
    }

    public void RegisterUnatlasedTextures(AgeAtlas atlas)
    {
        gameObject.BroadcastMessage("OnRegisterUnatlasedTextures", atlas, SendMessageOptions.DontRequireReceiver);
    }

    private void OnVisibilityChanged(bool value)
    {
        // Tells only this object's components, primitive, then control, then modifiers; children
        // are not notified.
        if (AgePrimitive != null)
        {
            AgePrimitive.OnVisible(value);
        }
        if (AgeControl != null)
        {
            AgeControl.OnVisible(value);
            if (!value)
            {
                // Hiding also drops any interaction in progress.
                AgeControl.OnResetInteraction();
            }
        }
        foreach (AgeModifier modifier in AgeModifiers)
        {
            modifier.OnVisible(value);
        }
    }
    #endregion

    /// <summary>
    /// A new instance (a clone of a prefab or of a template included) starts with no runtime state:
    /// it lists its own children and components, and is laid out and initialised on its own.
    /// </summary>
    protected virtual void Awake()
    {
        // Clears the caches and flags so the lazy getters and Init start over, then caches this
        // object's components.
        children = null;
        initialized = false;
        positionComputed = false;
        dirtyPosition = true;
        RefreshComponents();
    }
}
