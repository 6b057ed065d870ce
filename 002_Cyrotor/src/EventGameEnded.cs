/*
 * Marker game event with no members; only its type is meaningful.
 */
using Cyrotor.Unity.Event;

public class EventGameEnded : GameEvent
{}
