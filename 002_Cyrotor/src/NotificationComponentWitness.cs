/*
 * Notification part that records the entity that witnessed an event. Only the entity's GUID is
 * saved; the entity is looked up again from the repository on first access. The part can center
 * the galaxy view on the witness and give a type suffix that callers can use to choose text for a
 * fleet or a star system.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;
using System;

public class NotificationComponentWitness : GuiNotificationComponent
{
    /// <summary>
    /// One shared name for every instance of this part.
    /// </summary>
    private static readonly StaticString ComponentName = new StaticString("Witness");

    private IGameEntityWithVision witness;
    private GameEntityGUID witnessGuid = GameEntityGUID.Zero;

    public StaticString Name
    {
        get
        {
            return ComponentName;
        }
    }

    public IGameEntityWithVision Witness
    {
        get
        {
            // Looked up lazily by GUID, so a witness that is no longer in the repository leaves
            // this null.
            if (this.witness == null)
            {
                var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

                Gui.AssertNotNull(gameEntityRepositoryService);

                gameEntityRepositoryService.TryGetValue<IGameEntityWithVision>(this.witnessGuid, out this.witness);
            }
            return this.witness;
        }
        private set
        {
            // Keeps the GUID in step with the cached entity; null clears it to Zero.
            this.witnessGuid = ((value != null) ? value.GUID : GameEntityGUID.Zero);
            this.witness = value;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        IEventWitnessed witnessEventable = gameEvent as IEventWitnessed;

        if (witnessEventable == null)
        {
            Gui.LogWarning("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }

        this.Witness = witnessEventable.Witness;

        return true;
    }

    public override void Unbind()
    {
        this.Witness = null;
    }

    public bool HasLocation()
    {
        // Reading Witness here triggers the lazy lookup.
        return !(null == this.Witness);
    }

    public void ShowLocation()
    {
        if (this.HasLocation()) {
            Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.Witness.GalaxyPosition);
        }
    }

    /// <summary>
    /// Returns "Fleet" for a fleet that is not destroyed, and "System" for a colonized star system
    /// that is not destroyed, also giving that system's localized name. Anything else, including
    /// destroyed entities, gives an empty suffix and an empty name.
    /// </summary>
    public string BuildWitnessTypeSuffixe(out string witnessLocalizedName)
	{
		witnessLocalizedName = string.Empty;

		var witness = this.Witness;

		if (witness != null)
		{
			if (witness is Fleet) 
			{
				var fleet = (Fleet)witness;

				if (!fleet.Destroyed)
				{
					return "Fleet";
				}
			}
			else if (witness is ColonizedStarSystem)
			{
				var colony = (ColonizedStarSystem)witness;

				if (!colony.Destroyed)
				{
					witnessLocalizedName = colony.LocalizedName;

					return "System";
				}
			}
		}

		return string.Empty;
	}
    
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.witnessGuid = serializer.SerializeAttribute<GameEntityGUID>("WitnessGUID", this.witnessGuid);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }
}
