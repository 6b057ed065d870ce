using System;
using Cyrotor.Extensions;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(AgeTransform))]
public class AgeControl : AgeComponent
{
    #region struct AgeControlInteractionState

    public struct AgeControlInteractionState
    {
        #region public variables and properties

        #region properties

        public bool Hover;
        public bool On;

        #endregion

        #endregion
    }

    #endregion

    #region fields

    protected bool initialized;

    private AgeTransform privateTransform;
    [SerializeField] private bool doNotNotifyChanges;
    [SerializeField] private bool propagateInteraction = true;
    [SerializeField] private bool capturesFocus = true;

    #endregion

    #region public properties

    public AgeTransform AgeTransform
    {
        get
        {
#if (UNITY_EDITOR || UNITY_STANDALONE)
            if (Application.isPlaying)
                return this.privateTransform;
            else
                return GetComponent<AgeTransform>();
#else
            return this.privateTransform;
#endif
        }

        private set
        {
        }
    }

    public bool Enable { get { return this.AgeTransform.Enable; } set { this.AgeTransform.Enable = value; } }

    public virtual bool IsKeyExclusive { get { return false; } }
    public virtual bool StandardCancel { get { return true; } }

    public bool CapturesFocus
    {
        get { return this.capturesFocus; }
        set { this.capturesFocus = value; }
    }

    public bool PropagateInteraction
    {
        get
        {
            return this.propagateInteraction;
        }
        set
        {
            if (value != this.propagateInteraction)
            {
                this.propagateInteraction = value;
            }
        }
    }

    public bool DoNotNotifyChanges
    {
        get { return this.doNotNotifyChanges; }
        set
        {
            if (value != this.doNotNotifyChanges)
            {
                this.doNotNotifyChanges = value;
            }
        }
    }

    #endregion

    #region query

    public virtual bool Contains(Vector2 localCursorPos)
    {
        return this.AgeTransform.Position.Contains(localCursorPos);
    }

    
    #endregion

    #region modifiers

    public virtual void FocusGain()
    {

    }

    public virtual void FocusLoss()
    {

    }

    public virtual void Init()
    {
        if (!this.initialized)
        {
            this.initialized = true;
            this.OnResetInteraction();
        }
    }

    public virtual void KeyDown()
    {
        if (this.PropagateInteraction)
        {
            AgeControl age_parent_control = this.FindParentControl();
            if (null != age_parent_control)
            {
                age_parent_control.KeyDown();
            }
        }
    }

    public virtual void KeyInput()
    {
        if (this.PropagateInteraction)
        {
            AgeControl age_parent_control = this.FindParentControl();
            if (null != age_parent_control)
            {
                age_parent_control.KeyInput();
            }
        }
    }

    public virtual void MouseEnter(Vector2 cursor)
    {
        if (this.PropagateInteraction)
        {
            AgeControl age_parent_control = this.FindParentControl();
            if (null != age_parent_control)
            {
                age_parent_control.MouseEnter(cursor);
            }
        }
    }

    public virtual void MouseLeave(Vector2 cursor)
    {
        if (this.PropagateInteraction)
        {
            AgeControl age_parent_control = this.FindParentControl();
            if (null != age_parent_control)
            {
                if (!age_parent_control.AgeTransform.GetGlobalPosition().Contains(cursor))
                {
                    age_parent_control.MouseLeave(cursor);
                }
            }
        }
    }

    public virtual void MouseDrag(Vector2 offset)
    {
        if (this.PropagateInteraction)
        {
            AgeControl age_parent_control = this.FindParentControl();
            if (null != age_parent_control)
            {
                age_parent_control.MouseDrag(offset);
            }
        }
    }

    public virtual void MouseDown(AgeMouseEventData mouseEventData)
    {
        if (this.PropagateInteraction)
        {
            AgeControl age_parent_control = this.FindParentControl();
            if (null != age_parent_control)
            {
                age_parent_control.MouseDown(mouseEventData);
            }
        }
    }

    public virtual void MouseUp(AgeMouseEventData mouseEventData)
    {
        if (this.PropagateInteraction)
        {
            AgeControl age_parent_control = this.FindParentControl();
            if (null != age_parent_control)
            {
                age_parent_control.MouseUp(mouseEventData);
            }
        }
    }

    public virtual void MouseWheel(float increment)
    {
        if (this.PropagateInteraction)
        {
            AgeControl age_parent_control = this.FindParentControl();
            if (null != age_parent_control)
            {
                age_parent_control.MouseWheel(increment);
            }
        }
    }

    public virtual void OnPositionRecomputed()
    {
    }

    public virtual void OnResetInteraction()
    {
    }

    public virtual void OnVisible(bool visible)
    {
    }

    public virtual void EditorRender(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
    {
    }

    public virtual void UpdateFocused() { }

    #endregion


    #region MonoBehaviour

    protected virtual void Awake()
    {
        this.privateTransform = this.GetComponent<AgeTransform>();
    }

    protected AgeControl FindParentControl()
    {
        AgeTransform age_parent_transform = this.AgeTransform.Parent;
        AgeControl age_result = null;
        bool is_found = false;
        while (age_parent_transform && !is_found)
        {
            age_result = age_parent_transform.AgeControl;
            if (null != age_result)
                is_found = true;
            else
                age_parent_transform = age_parent_transform.Parent;
        }
        return age_result;
    }

    protected void OnDontPropagateInteraction()
    {
        this.PropagateInteraction = false;
    }

    #endregion MonoBehaviour

    #region MonoBehaviour Unity delegates

    protected void NotifyChange(AgeControlInteractionState state)
    {
        if (!this.DoNotNotifyChanges)
        {
#if (UNITY_EDITOR || UNITY_STANDALONE)
            if (Application.isPlaying)
            {
#endif
                int count = this.AgeTransform.Children.Count;
                for (int i = 0; i < count; ++i)
                {
                    if (null != this.AgeTransform.Children[i].AgeModifiers)
                    {
                        int count_modifiers = this.AgeTransform.Children[i].AgeModifiers.Length;
                        for (int j = 0; j < count_modifiers; ++j)
                            this.AgeTransform.Children[i].AgeModifiers[j].OnUpdateInteraction(state);
                    }
                    if (null != this.AgeTransform.Children[i].AgeModifierSets)
                    {
                        int count_sets = this.AgeTransform.Children[i].AgeModifierSets.Length;
                        for (int j = 0; j < count_sets; ++j)
                            this.AgeTransform.Children[i].AgeModifierSets[j].OnUpdateInteraction(state);
                    }
                }
#if (UNITY_EDITOR || UNITY_STANDALONE)
            }
            else
            {
				Transform my_transform = this.transform;
				int count = my_transform.childCount;
                for (int i = 0; i < count; ++i)
                {
                    AgeTransform current_age_transform = my_transform.GetChild(i).GetComponent<AgeTransform>();
                    if (null != current_age_transform)
                    {
                        if (null != current_age_transform.AgeModifiers)
                        {
                            int count_modifiers = current_age_transform.AgeModifiers.Length;
                            for (int j = 0; j < count_modifiers; ++j)
                            {
                                current_age_transform.AgeModifiers[j].OnUpdateInteraction(state);
                            }
                        }
                        if (null != current_age_transform.AgeModifierSets)
                        {
                            int count_sets = current_age_transform.AgeModifierSets.Length;
                            for (int j = 0; j < count_sets; ++j)
                            {
                                current_age_transform.AgeModifierSets[j].OnUpdateInteraction(state);
                            }
                        }
                    }
                }
            }
#endif
        }
    }

    protected void Start()
    {
        this.Init();
    }

    #endregion MonoBehaviour Unity delegates
}
