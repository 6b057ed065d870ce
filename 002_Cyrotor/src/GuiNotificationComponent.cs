/*
 * Abstract base for parts of a notification: each binds to a game event, unbinds, and writes its
 * own state as serialized attributes and elements.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using UnityEngine;

public abstract class GuiNotificationComponent : ISerializable
{
    public abstract bool Bind(GameEvent gameEvent);

    public abstract void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider);

    public abstract void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider);

    public abstract void Unbind();
}
