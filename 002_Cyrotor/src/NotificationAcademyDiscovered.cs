/*
 * Builds the academy-discovered notification and chooses its text based on who found the academy
 * and whether the player has seen it. Bind stores the discovering empire's index. GetDescription
 * reads the academy's star system from the running game and compares that index with the player's
 * empire. Version 1 of the save format adds the index.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;

[SerializationVersion(1u)]
public class NotificationAcademyDiscovered : NotificationOnGameNode
{
	/// <summary>
	/// Stays -1 until Bind runs or a version 1 save restores it, and GetDescription treats -1 like
	/// the player's own discovery.
	/// </summary>
	private int instigatorIndex = -1;

	public override bool HasLocation
	{
		get
		{
			// There is a location only once the player's exploration of the academy system has
			// reached at least Seen.
			return this.WorldAcademy != null && this.WorldAcademy.Exploration[Gui.PlayerEmpire] >= EntityExploration.State.Seen;
		}
	}

	private StarSystemNode WorldAcademy
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			Game.Assert(gameService != null);
			Game game = gameService.Game as Game;
			Game.Assert(game != null);
			Academy academy = game.Academy;
			return academy.WorldAcademy;
		}
	}

	public NotificationAcademyDiscovered()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<AcademyDiscoveredNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
		// Adds life to the notification when a turn is still pending.
		this.AddLifeIfTurnIsPending();
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (base.Bind(gameEvent))
		{
			EventAcademyDiscovered eventAcademyDiscovered = gameEvent as EventAcademyDiscovered;
			if (eventAcademyDiscovered == null)
			{
				Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
				{
					base.GetType().ToString(),
					gameEvent.GetType().ToString()
				});
				return false;
			}
			this.instigatorIndex = eventAcademyDiscovered.Instigator.Index;
			return true;
		}
		return false;
	}

	public override string GetDescription()
	{
		Gui.AssertNotNull(this.GuiElement);
		// Uses the personal text, which names the system, only when the player made the discovery
		// (or no discoverer is known) and has seen the system. All other cases fall through to the
		// text that names the discoverer.
		if (this.instigatorIndex == -1 || this.instigatorIndex == Gui.PlayerEmpire.Index)
		{
			if (this.WorldAcademy != null && this.WorldAcademy.Exploration[Gui.PlayerEmpire] >= EntityExploration.State.Seen)
			{
				return Gui.Localize(this.GuiElement.Description, new object[]
				{
					this.GameNode.LocalizedName
				});
			}
		}
		return Gui.Localize("%NotificationAcademyDiscoveredByDescription", new object[]
		{
			this.InstigatorToString
		});
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Saves older than version 1 hold no discoverer, so the index keeps -1 and the personal
		// text is used.
		if (versionNumber >= 1u)
		{
			this.instigatorIndex = serializer.SerializeAttribute<int>("InstigatorIndex", this.instigatorIndex);
		}
	}
}
