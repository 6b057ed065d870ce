using UnityEngine;
using JetBrains.Annotations;

/// The audio template hold a set of events that will be fired on certain
/// callbacks from the AgeAudio component
public class AgeAudioTemplate : ScriptableObject
{
    /// <summary>
    /// All IDs start at 0, which AgeAudio treats as "post nothing". Unity's serialization fills in
    /// the stored values after the constructor runs.
    /// </summary>
    public AgeAudioTemplate()
    {
        mouseEnterEventID = 0;
        mouseLeaveEventID = 0;
        mouseDownEventID = 0;
        mouseUpEventID = 0;
        onVisibleEventID = 0;
        onInvisibleEventID = 0;
    }

    /// <summary>
    /// Stored as int for serialization. The uint getters reinterpret the bits, so a negative stored
    /// value reads as a large ID.
    /// </summary>
    [SerializeField] private int mouseEnterEventID;
    /// Return the ID of the event that must be fired whe the mouse enter.
    public uint MouseEnterEventID
    {
        get { return (uint)mouseEnterEventID; }
    }

    [SerializeField] private int mouseLeaveEventID;
    /// Return the ID of the event that must be fired whe the mouse leave.
    public uint MouseLeaveEventID
    {
        get { return (uint)mouseLeaveEventID; }
    }

    [SerializeField] private int mouseDownEventID;
    /// Return the ID of the event that must be fired whe the mouse is pressed
    public uint MouseDownEventID
    {
        get { return (uint)mouseDownEventID; }
    }

    [SerializeField] private int mouseUpEventID;
    /// Return the ID of the event that must be fired whe the mouse button is released
    public uint MouseUpEventID
    {
        get { return (uint)mouseUpEventID; }
    }

    [SerializeField] private int onVisibleEventID;
    /// Return the ID of the event that must be fired whe the component become visible
    public uint OnVisibleEventID
    {
        get { return (uint)onVisibleEventID; }
    }

    [SerializeField] private int onInvisibleEventID;
    /// Return the ID of the event that must be fired whe the component become unvisible
    public uint OnInvisibleEventID
    {
        get { return (uint)onInvisibleEventID; }
    }
}
