/*
 * Fades a scene element in or out when the active layer descriptor changes. Awake turns the
 * serialized descriptor names into StaticStrings. CurrentLayerDescriptorChange sets Direction
 * according to whether the new descriptor is among those names, and Update then moves time toward
 * 0 or transitionDuration until it arrives. Events are raised when a fade starts and when it
 * completes, and subclasses can hook OnLoad and OnFade.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
[Serializable]
public class Layer : Cyrotor.Unity.Framework.Behaviour
{
    private float time;

    private bool currentLayerDescriptorInList;
    [SerializeField]
    private string[] activeLayerDescriptorNames;

    public string LayerName;

    [SerializeField]
    private float transitionDuration = 1f;

    public StaticString[] ActiveLayerDescriptorNames { get; private set; }

    public bool CurrentLayerDescriptorInList { get { return this.currentLayerDescriptorInList; } }
    /// <summary>
    /// Derived from the fade timer: time 0.5 with a duration of 2 gives 0.25. Time starts at 0, so
    /// a new layer begins fully transparent.
    /// </summary>
    public float Opacity { get { return this.time / this.transitionDuration; } }
    public float TransitionDuration { get { return this.transitionDuration; } }

    /// <summary>
    /// Positive while fading in, negative while fading out, and 0 when idle.
    /// </summary>
    protected int Direction { get; set; }

    public event EventHandler<EventArgs> FadeInBegin = delegate { };
    public event EventHandler<EventArgs> FadeOutBegin = delegate { };
    public event EventHandler<EventArgs> FadeInComplete = delegate { };
    public event EventHandler<EventArgs> FadeOutComplete = delegate { };

    public IEnumerator Load()
    {
        yield return this.OnLoad();
    }
    public void CurrentLayerDescriptorChange(StaticString newLayerDescriptor, StaticString oldLayerDescriptor)
    {
        // A layer with no active names never starts a fade here and keeps whatever opacity it has.
        if(this.ActiveLayerDescriptorNames == null || this.ActiveLayerDescriptorNames.Length==0)
        {
            this.currentLayerDescriptorInList = false;
            return;
        }

        bool current = false;
        for (int i = 0; i < this.ActiveLayerDescriptorNames.Length; i++)
        {
            if (this.ActiveLayerDescriptorNames[i] == newLayerDescriptor)
            {
                current = true;
                break;
            }
        }
        this.currentLayerDescriptorInList = current;

        if (current)
        {
            // A fade in starts unless the layer is already fully opaque and not fading out, and
            // FadeInBegin is raised on every call that passes this test.
            if (this.Opacity != 1f || this.Direction < 0)
            {
                this.Direction = 1;
                OnFadeInBegin();
            }
        }
        else
        {
            if (this.Opacity > 0f || this.Direction > 0)
            {
                this.Direction = -1;
                OnFadeOutBegin();
            }
        }
    }
    protected virtual void OnFade()
    { }
    protected virtual void OnFadeInComplete()
    {
        this.FadeInComplete(this, new EventArgs());
    }
    protected virtual void OnFadeInBegin()
    {
        this.FadeInBegin(this, new EventArgs());
    }
    protected virtual void OnFadeOutComplete()
    {
        this.FadeOutComplete(this, new EventArgs());
    }
    protected virtual void OnFadeOutBegin()
    {
        this.FadeOutBegin(this, new EventArgs());
    }
    protected virtual IEnumerator OnLoad()
    {
        yield break;
    }
    protected override void Awake()
    {
        base.Awake();
        this.Direction = 0;

        if (this.activeLayerDescriptorNames != null && this.activeLayerDescriptorNames.Length > 0)
        {
            this.ActiveLayerDescriptorNames = new StaticString[this.activeLayerDescriptorNames.Length];
            for (int i = 0; i < this.activeLayerDescriptorNames.Length; i++)
                ActiveLayerDescriptorNames[i] = new StaticString(this.activeLayerDescriptorNames[i]);
        }
    }
    protected virtual void Update()
    {
        if (this.Direction != 0)
        {
            // The timer is clamped at its end point. With duration 1, time 0.95 and a 0.1 s frame,
            // time becomes 1.05 and is stored as 1; Direction is then reset and the completion
            // event raised.
            this.time = this.time + UnityEngine.Time.deltaTime * this.Direction;
            if (this.Direction > 0)
            {
                if (this.time >= this.transitionDuration)
                {
                    this.time = this.transitionDuration;
                    this.Direction = 0;
                    this.OnFadeInComplete();
                }
            }
            else if (this.Direction < 0 && this.time <= 0f)
            {
                this.time = 0f;
                this.Direction = 0;
                this.OnFadeOutComplete();
            }
            // Called on every frame in which a fade moves, including the frame it completes, after
            // the completion event.
            this.OnFade();
        }
    }
}
