/*
 * Notification part that holds a constructible element. Bind takes the element from any
 * IEventConstructibleElement event, and only the element's name is saved. After a load, the name
 * is used to fetch the element again from the ConstructibleElement database.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationComponentConstructibleElement : GuiNotificationComponent
{
    private StaticString constructibleName;
    /// <summary>
    /// Cache resolved from constructibleName; it is null after a load until it is first read.
    /// </summary>
    private ConstructibleElement constructible;

    public ConstructibleElement Constructible
    {
        get
        {
            // The name must be set, either by Bind or by loading, before this is read.
            if (this.constructible == null)
            {
                Game.AssertNotNull(this.constructibleName);
                IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
                // When the name is not in the database, the failure is logged and null is
                // returned. The lookup is then tried again on the next read.
                if (!database.TryGetValue(this.constructibleName, out this.constructible))
                {
                    Gui.LogError("No Constructible found for {0}", new object[] { this.constructibleName });
                }
            }
            return this.constructible;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        IEventConstructibleElement eventConstructibleElement = gameEvent as IEventConstructibleElement;
        if (eventConstructibleElement != null)
        {
            this.constructibleName = eventConstructibleElement.ConstructibleElement.Name;
            this.constructible = eventConstructibleElement.ConstructibleElement;
            return true;
        }
        Game.LogError("Invalid event. Expected IEventConstructibleElement. Got {0}", new object[]
		{
			gameEvent.GetType()
		});
        return false;
    }

    public override void Unbind()
    {
        this.constructibleName = null;
        this.constructible = null;
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }

    /// <summary>
    /// The name is saved as an attribute; there is nothing to save as elements.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.constructibleName = serializer.SerializeAttribute<StaticString>("Constructible", this.constructibleName);
    }
}
