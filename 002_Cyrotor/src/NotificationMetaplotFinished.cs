/*
 * Notification for the end of the metaplot. Its text and image depend on whether the player's
 * empire carries the simulation descriptor named MetaplotLostBack. Title, lore and effects strings
 * are built by appending a suffix to the base localization keys rather than by passing arguments.
 * Bind stores nothing and only checks the event type.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class NotificationMetaplotFinished : GuiNotification
{
	public NotificationMetaplotFinished()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<MetaplotFinishedNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public static readonly StaticString MetaplotLostBackDescriptorName = (StaticString)"MetaplotLostBack";

	public static readonly string LostBackSuffix = "LostBack";
	public static readonly string LostNotBackSuffix = "LostNotBack";

    
	public override bool Bind(GameEvent gameEvent)
	{
		if ( ! base.Bind(gameEvent))
		{
			return false;
		}

		EventMetaplotFinished eventMetaplotFinished = gameEvent as EventMetaplotFinished;
		if (eventMetaplotFinished == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
        }
		return true;
	}

	public override string GetTitle()
	{
		return base.GetTitle() + GetLostStatusSuffix();
	}

	public string GetLoreDescription()
	{
		// Builds a key from the description, then "Lore", then the lost-status suffix; for
		// example, it ends in "LoreLostBack" when the descriptor is present.
		return GetDescription() + "Lore" + GetLostStatusSuffix();
    }

	public string GetEffectsDescription()
	{
        return GetDescription() + "Effects" + GetLostStatusSuffix();
    }

    public override Texture2D GetImage()
    {
        return Gui.GetTexture(guiElement, LostAreBack(Gui.PlayerEmpire) ? Gui.ImageSize.Large : Gui.ImageSize.Mood, null);
    }

	/// <summary>
	/// Linear scan of the empire's simulation descriptors that returns true as soon as one has the
	/// MetaplotLostBack name.
	/// </summary>
	public bool LostAreBack(Empire empire)
	{
		foreach (var d in empire.GetSimulationDescriptors())
		{
			if (d.Name == MetaplotLostBackDescriptorName)
			{
				return true;
			}
		}

		return false;
	}

	public string GetLostStatusSuffix()
	{
		return LostAreBack(Gui.PlayerEmpire) ? LostBackSuffix : LostNotBackSuffix;
	}
}
