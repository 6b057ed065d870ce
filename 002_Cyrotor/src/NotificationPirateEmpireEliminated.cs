/*
 * Notification that a pirate empire was eliminated. It saves only the empire's index and looks the
 * empire up lazily in the current game's Empires list. Bind sets the empire through the setter,
 * which also records its index for SerializeElements.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Serialization;

public class NotificationPirateEmpireEliminated : GuiNotification
{
	public NotificationPirateEmpireEliminated()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public PirateEmpire EliminatedPirateEmpire
	{
		get
		{
			// Resolves by index through the game service. If the entry at that index is not a
			// PirateEmpire, the result is null and the lookup repeats on each read.
			if (this.privateEliminatedPirateEmpire == null)
			{
				IGameService gameService = Services.GetService<IGameService>();
				Game game = gameService.Game as Game;
				this.privateEliminatedPirateEmpire = (game.Empires[this.eliminatedPirateEmpireIndex] as PirateEmpire);
			}
			return this.privateEliminatedPirateEmpire;
		}
		private set
		{
			this.privateEliminatedPirateEmpire = value;
			// The index is updated only for a non-null empire; null clears the cache and keeps the
			// old index.
			if (value != null)
			{
				this.eliminatedPirateEmpireIndex = value.Index;
			}
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventPirateEmpireEliminated eventPirateEmpireEliminated = gameEvent as EventPirateEmpireEliminated;
		if (eventPirateEmpireEliminated == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.EliminatedPirateEmpire = eventPirateEmpireEliminated.PirateEmpire;
		return true;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Only the index is saved; the empire is looked up again from it after loading.
		this.eliminatedPirateEmpireIndex = serializer.SerializeElement<int>("EliminatedPirateEmpireIndex", this.eliminatedPirateEmpireIndex);
	}

	protected PirateEmpire privateEliminatedPirateEmpire;

	/// <summary>
	/// Defaults to 0 until an empire is bound or loaded, so an unbound read looks at the first
	/// empire.
	/// </summary>
	protected int eliminatedPirateEmpireIndex;
}
