/*
 * Notification type that can still be constructed and deserialized. Construction logs a warning
 * and leaves the window null, and Load and Bind both return false. Serialization reads a
 * winners-and-victories element from version 1 saves and uses an empty dictionary for older ones.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

using UnityEngine;

[SerializationVersion(1u)]
public class NotificationVictoryAchieved : GuiNotification
{
    /// <summary>
    /// Maps an int key to a list of victory names; it is only filled during serialization.
    /// </summary>
    private Dictionary<int, List<StaticString>> winnersAndVictories = null;
  
    public NotificationVictoryAchieved()
    {
        Gui.LogWarning("NotificationVictoryAchieved is deprecated and should not be instantiated. You might be loading an older save (in which case everything is ok) or doing something bad...");
        this.NotificationWindow = null;
    }

    public override bool Load()
    {
        return false;
    }

    public override bool Bind(GameEvent gameEvent)
    {
        return false;
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        uint version = versionProvider.GetVersionNumber();

        if (version >= 1)
        {
            // Present only from version 1; the else branch covers older saves.
            winnersAndVictories = serializer.SerializeElement<int, List<StaticString>>("WinnersAndVictories", this.winnersAndVictories);
        }
        else
        {
            // default value.
            this.winnersAndVictories = new Dictionary<int, List<StaticString>>();
        }
    }
}
