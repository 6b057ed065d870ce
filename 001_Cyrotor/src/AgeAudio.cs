using UnityEngine;
using JetBrains.Annotations;

/// This class is to be set so that AGE gains access to the different audio
/// functionalities in the game.
public abstract class AgeAudioInterface
{
    /// Post a given event within the audio system
    /// @param[IN] eventName : the name of the event to post
    public abstract void PostEvent(Cyrotor.StaticString eventName);

    /// Post a given event within the audio system
    /// @param[IN] eventID : the id of the event to post
    public abstract void PostEvent(uint eventID);

    /// Play a certain music on a given layer index
    /// @param[IN] layerIndex : the index of the layer to play the music in
    /// @param[IN] eventName : the name of the music to play
    public abstract void PlayMusic(int layerIndex, Cyrotor.StaticString eventName);
}

/// Tne AgeAudio componant consist in a set of audio events that are fired on
/// certain callbacks.
/// Exemple : If MouseEnterEvent is specified then the event will be fired when
/// the mouse enter in the attached component.
public class AgeAudio : AgeComponent
{
    /// A static reference to the AgeAudioInterface interface, that should be set by the game.
    public static AgeAudioInterface AgeAudioInterface = null;
    /// <summary>
    /// Assigning a template through the property copies its IDs into the fields below.
    /// </summary>
    [SerializeField] private AgeAudioTemplate audioTemplate = null;
    /// The audio template that should holds the event that can be fired on the different callbacks
    public AgeAudioTemplate AudioTemplate
    {
        get
        {
            return audioTemplate;
        }

        set
        {
            // Re-assigning the same template does nothing, and assigning null keeps the IDs
            // already copied.
            if(audioTemplate != value)
            {
                audioTemplate = value;
                if(null != audioTemplate)
                {
                    ApplyTemplate(audioTemplate);
                }
            }
        }
    }

    /// <summary>
    /// IDs are serialized as int and exposed as uint by reinterpreting the bits, so int -1 reads as
    /// 4294967295 and converts back to -1. An ID of 0 means no event is posted.
    /// </summary>
    [SerializeField] private int mouseEnterEventID;
    /// Return the ID of the event that must be fired whe the mouse enter.
    public uint MouseEnterEventID
    {
        get { return (uint)mouseEnterEventID; }
        private set { mouseEnterEventID = (int)value; }
    }

    [SerializeField] private int mouseLeaveEventID;
    /// Return the ID of the event that must be fired whe the mouse leave.
    public uint MouseLeaveEventID
    {
        get { return (uint)mouseLeaveEventID; }
        private set { mouseLeaveEventID = (int)value; }
    }

    [SerializeField] private int mouseDownEventID;
    /// Return the ID of the event that must be fired whe the mouse is pressed
    public uint MouseDownEventID
    {
        get { return (uint)mouseDownEventID; }
        private set { mouseDownEventID = (int)value; }
    }

    [SerializeField] private int mouseUpEventID;
    /// Return the ID of the event that must be fired whe the mouse button is released
    public uint MouseUpEventID
    {
        get { return (uint)mouseUpEventID; }
        private set { mouseUpEventID = (int)value; }
    }

    [SerializeField] private int onVisibleEventID;
    /// Return the ID of the event that must be fired whe the component become visible
    public uint OnVisibleEventID
    {
        get { return (uint)onVisibleEventID; }
        private set { onVisibleEventID = (int)value; }
    }

    [SerializeField] private int onInvisibleEventID;
    /// Return the ID of the event that must be fired whe the component become unvisible
    public uint OnInvisibleEventID
    {
        get { return (uint)onInvisibleEventID; }
        private set { onInvisibleEventID = (int)value; }
    }

    [SerializeField] private int onEnableEventID;
    /// Return the ID of the event that must be fired whe the component become enabled
    public uint OnEnableEventID
    {
        get { return (uint)onEnableEventID; }
        private set { onEnableEventID = (int)value; }
    }

    [SerializeField] private int onDisableEventID;
    /// Return the ID of the event that must be fired whe the component become disabled
    public uint OnDisableEventID
    {
        get { return (uint)onDisableEventID; }
        private set { onDisableEventID = (int)value; }
    }

    private AgeTransform privateTransform;
    /// Return the AgeTransform attached to the same game object
    public AgeTransform AgeTransform
    {
        get
        {
            // In play mode the value cached in Awake is used. Outside play mode the cache may be
            // empty, so the component is looked up on every call.
            if (Application.isPlaying)
                return privateTransform;
            else
                return GetComponent<AgeTransform>();
        }

        private set {}
    }

    public void MouseEnter(Vector2 cursor)
    {
        // Nothing is posted until the game sets AgeAudioInterface.
        if (0 != MouseEnterEventID && null != AgeAudioInterface)
            AgeAudioInterface.PostEvent(MouseEnterEventID);
    }

    public void MouseLeave(Vector2 cursor)
    {
        if (0 != MouseLeaveEventID && null != AgeAudioInterface)
            AgeAudioInterface.PostEvent(MouseLeaveEventID);
    }

    public void MouseDown(AgeMouseEventData mouseEventData)
    {
        // Only the left button posts down and up events.
        if (mouseEventData.MouseButtonIndex == (int)AgeTools.MouseButton.Left)
        {
            if (0 != MouseDownEventID && null != AgeAudioInterface)
                AgeAudioInterface.PostEvent(MouseDownEventID);
        }
    }

    public void MouseUp(AgeMouseEventData mouseEventData)
    {
        if (mouseEventData.MouseButtonIndex == (int)AgeTools.MouseButton.Left)
        {
            if (0 != MouseUpEventID && null != AgeAudioInterface)
                AgeAudioInterface.PostEvent(MouseUpEventID);
        }
    }

    public virtual void OnVisible(bool visible)
    {
        if (visible)
        {
            if (0 != OnVisibleEventID && null != AgeAudioInterface)
                AgeAudioInterface.PostEvent(OnVisibleEventID);
        }
        else
        {
            if (0 != OnInvisibleEventID && null != AgeAudioInterface)
                AgeAudioInterface.PostEvent(OnInvisibleEventID);
        }
    }

    public virtual void OnMakeEnable(bool enable)
    {
        if (enable)
        {
            if (0 != OnEnableEventID && null != AgeAudioInterface)
                AgeAudioInterface.PostEvent(OnEnableEventID);
        }
        else
        {
            if (0 != OnDisableEventID && null != AgeAudioInterface)
                AgeAudioInterface.PostEvent(OnDisableEventID);
        }
    }

    [UsedImplicitly]
    private void Awake()
    {
        privateTransform = GetComponent<AgeTransform>();
        // Applying the template on Awake overwrites the six serialized IDs it covers with the
        // template's values.
        if(null != AudioTemplate)
        {
            ApplyTemplate(AudioTemplate);
        }
    }

    private void ApplyTemplate(AgeAudioTemplate template)
    {
        // The enable and disable IDs are not part of the template, so they keep the values set on
        // this component.
        MouseEnterEventID = template.MouseEnterEventID;
        MouseLeaveEventID = template.MouseLeaveEventID;
        MouseDownEventID = template.MouseDownEventID;
        MouseUpEventID = template.MouseUpEventID;
        OnVisibleEventID = template.OnVisibleEventID;
        OnInvisibleEventID = template.OnInvisibleEventID;
    }
}
