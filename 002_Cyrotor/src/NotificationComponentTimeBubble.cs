/*
 * Notification part that records a time bubble and its definition from an IEventTimeBubble event.
 * The bubble's GUID and the definition name are saved. After a load, the bubble is fetched from
 * the entity repository. The definition is taken from that bubble, or, when the bubble cannot be
 * found, from the definition database by name. Bind fails when no definition is found.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationComponentTimeBubble : GuiNotificationComponent
{
    private TimeBubble timeBubble;
    private TimeBubbleDefinition definition;
    private Cyrotor.StaticString definitionName;
    private GameEntityGUID timeBubbleGuid = GameEntityGUID.Zero;

    public TimeBubble TimeBubble
    {
        get
        {
            // The lookup is skipped when the GUID is Zero, which the setter stores for a null
            // bubble. The getter then returns null.
            if (this.timeBubble == null && this.timeBubbleGuid != GameEntityGUID.Zero)
            {
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                gameEntityRepositoryService.TryGetValue<TimeBubble>(this.timeBubbleGuid, out this.timeBubble);
            }
            return this.timeBubble;
        }
        private set
        {
            this.timeBubble = value;
            this.timeBubbleGuid = ((this.timeBubble != null) ? this.timeBubble.GUID : GameEntityGUID.Zero);
        }
    }

    public TimeBubbleDefinition Definition
    {
        get
        {
            // The definition comes from the live bubble first. The saved name is used only when
            // the bubble cannot be found, so a destroyed bubble can still show its definition.
            if (this.definition == null)
            {
                if (this.TimeBubble != null)
                {
                    // Goes through the setter so that definitionName is recorded for saving.
                    this.Definition = this.TimeBubble.Definition;
                }
                else if (definitionName != null)
                {
                    var database = Databases.GetDatabase<TimeBubbleDefinition>(false);
                    database.TryGetValue(this.definitionName, out this.definition);
                }
            }
            // Asserts after resolution, so a missing definition is caught here as well as by the
            // null check in Bind.
            Gui.AssertNotNull(this.definition);
            return this.definition;
        }
        private set
        {
            this.definition = value;
            this.definitionName = (this.definition != null) ? this.definition.Name : null;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        IEventTimeBubble eventTimeBubble = gameEvent as IEventTimeBubble;
        if (eventTimeBubble == null)
        {
            return false;
        }
        this.TimeBubble = eventTimeBubble.TimeBubble;
        // The event's definition replaces the one from the bubble that the previous line might
        // have loaded.
        this.Definition = eventTimeBubble.TimeBubbleDefinition;
        if (this.Definition == null)
        {
            Gui.LogWarning("{0} could not find any TimeBubbleDefinition on event {1}", new object[]
            {
                base.GetType(),
                gameEvent.GetType()
            });
            return false;
        }
        return true;
    }

    public override void Unbind()
    {
        // The setters already reset the GUID and the name; the explicit assignments repeat that.
        this.TimeBubble = null;
        this.timeBubbleGuid = GameEntityGUID.Zero;
        this.Definition = null;
        this.definitionName = null;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.timeBubbleGuid = serializer.SerializeAttribute<GameEntityGUID>("TimeBubbleGUID", this.timeBubbleGuid);
        this.definitionName = serializer.SerializeAttribute<Cyrotor.StaticString>("DefinitionName", this.definitionName);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }
}
