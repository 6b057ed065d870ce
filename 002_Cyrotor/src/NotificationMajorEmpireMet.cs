/*
 * Shows a diplomatic notification when the player meets another major empire. Bind keeps the met
 * empire, but only its index is serialized; after a load, the OtherEmpire getter looks the empire
 * up again in the current game's empire list by that index. Title, description and icon are built
 * from that empire's leader, faction and affinity. Location handling is delegated to a witness
 * component.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class NotificationMajorEmpireMet : GuiNotification
{
	public NotificationMajorEmpireMet()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<DiplomaticInteractionNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);

		witnessComponent = RegisterComponent<NotificationComponentWitness>();

		// A notification created while the client is in a finished turn state gets one more turn
		// before it is dismissed automatically.
		if (Gui.GuiGameWindowService.CurrentGameClientStateType == typeof(GameClientState_Turn_Finished) || Gui.GuiGameWindowService.CurrentGameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked))
		{
			++this.TurnsBeforeAutoDismiss;
		}
	}
	~NotificationMajorEmpireMet()
	{
			witnessComponent = null;
	}

	public override bool HasLocation { get { return witnessComponent.HasLocation(); } }

	public Empire OtherEmpire
	{
		get
		{
			// Lazy lookup: after deserialization only otherEmpireIndex is set, so the empire is
			// fetched from the game's Empires by index on first access.
			if (privateOtherEmpire == null)
			{
				IGameService gameService = Services.GetService<IGameService>();
				Game game = gameService.Game as Game;

				privateOtherEmpire = game.Empires[otherEmpireIndex];
			}

			return privateOtherEmpire;
		}
		private set
		{
			privateOtherEmpire = value;
			// A null value clears the cached empire but keeps the old index, so the getter would
			// resolve that index again.
			if(value != null)
			{
				otherEmpireIndex = value.Index;
			}
		}
    }

	public override void RegisterComponents()
	{
		base.RegisterComponents();

		this.witnessComponent = this.RegisterComponent<NotificationComponentWitness>();
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}

		EventMajorEmpireMet eventMajorEmpireMet = gameEvent as EventMajorEmpireMet;
		if (eventMajorEmpireMet == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}

		this.OtherEmpire = eventMajorEmpireMet.EmpireWhoHasBeenSeen as Empire;

		return true;
	}

	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(), new object[]
		{
			Gui.GuiWrapperProviderService.GetGuiEmpire(this.OtherEmpire).GetLeaderAndFaction(Gui.PlayerEmpire, false, true)
		});
	}

	public override string GetDescription()
	{
        return Gui.Localize(base.GetDescription(), new object[]
		{
			Gui.GuiWrapperProviderService.GetGuiEmpire(this.OtherEmpire).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"),
			Gui.GetLocalizedTitle(this.OtherEmpire.Faction.MajorPopulationAffinity.Affinity)
		});
	}

	public override Texture2D GetIcon(StaticString imageSize)
	{
		GuiFaction guiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(this.OtherEmpire.Faction.Name, false);
		if (guiFaction != null)
		{
			// Small and Medium requests map to the faction's extended image sizes; other sizes, or
			// a faction with no GUI wrapper, fall back to the base icon.
			if (imageSize == Gui.ImageSize.Small)
			{
				return guiFaction.GetImage(Gui.ImageSize.SmallExtended);
			}
			if (imageSize == Gui.ImageSize.Medium)
			{
				return guiFaction.GetImage(Gui.ImageSize.MediumExtended);
			}
		}
		return base.GetIcon(imageSize);
	}

	public override void ShowLocation()
	{
		this.witnessComponent.ShowLocation();
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		// Only the index is persisted, not the Empire reference; OtherEmpire resolves it lazily
		// after load.
		this.otherEmpireIndex = serializer.SerializeElement<int>("OtherEmpireIndex", this.otherEmpireIndex);
	}

	private NotificationComponentWitness witnessComponent;
	private Empire privateOtherEmpire;
	private int otherEmpireIndex;
}
