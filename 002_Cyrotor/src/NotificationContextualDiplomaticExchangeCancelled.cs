using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using UnityEngine;

/// <summary>
/// A notification that is raised when a diplomatic exchange is cancelled. 
/// </summary>
/// <remarks>
/// The notification also list the parties related to the change in diplomatic state.
/// </remarks>
[SerializationVersion(1)]
public class NotificationContextualDiplomaticExchangeCancelled : GuiNotification
{
	#region attributes
	/// <summary>
	/// The other <see cref="Empire"/> involved in the exchange.
	/// </summary>
	public Empire OtherEmpire
	{
		// Only otherEmpireIndex is saved. After a load, the empire is resolved lazily from the
		// game's empire array by that index and then cached.
		get
		{
			if (this.privateOtherEmpire == null)
			{
				IGameService gameService = Services.GetService<IGameService>();
				Game game = gameService.Game as Game;
				this.privateOtherEmpire = game.Empires[this.otherEmpireIndex];
			}
			return this.privateOtherEmpire;
		}
		private set
		{
			this.privateOtherEmpire = value;
			// A null value leaves the previous index in place, so the getter would later resolve
			// to that empire again.
			if (value != null)
			{
				this.otherEmpireIndex = value.Index;
			}
		}
	}
	#endregion

	#region Private and Protected Members
	protected Empire privateOtherEmpire;
	protected int otherEmpireIndex;
	#endregion

	public NotificationContextualDiplomaticExchangeCancelled()
		: base()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	#region GuiNotification Members
	/// <summary>
	/// Queue an <see cref="EventContextualDiplomaticExchangeCancelled"/> to this notification.
	/// </summary>
	/// <param name="gameEvent">The event.</param>
	/// <returns>True if the event is successfully bound to this instance.</returns>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="gameEvent"/> argument is <c>null</c>.
	/// </exception>
	public override bool Bind(GameEvent gameEvent)
	{
		if (false == base.Bind(gameEvent))
		{
			return false;
		}

		EventContextualDiplomaticExchangeCancelled eventExchangeCancelled = gameEvent as EventContextualDiplomaticExchangeCancelled;
		if (eventExchangeCancelled == null)
		{
			Gui.LogError(
				"Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}

		// The other party is whichever side of the exchange is not the event's empire. If the
		// event's empire is the first, the second is kept; otherwise the first is kept.
		this.OtherEmpire = eventExchangeCancelled.Empire.Index == eventExchangeCancelled.Exchange.FirstEmpireIndex
			? eventExchangeCancelled.Exchange.SecondEmpire
			: eventExchangeCancelled.Exchange.FirstEmpire;

		return true;
	}
	/// <summary>
	/// Gets the description.
	/// </summary>
	/// <returns>The description.</returns>
	public override string GetDescription()
	{
		// If no GUI wrapper exists for the other empire, the description is localized without the
		// leader name argument.
		GuiEmpire otherEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.OtherEmpire);
		if (otherEmpire != null)
		{
			return Gui.Localize(this.GuiElement.Description, otherEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"));
		}
		return Gui.Localize(this.GuiElement.Description);
	}
	/// <summary>
	/// Serializes the elements of this element.
	/// </summary>
	/// <param name="serializer">The object serializer.</param>
	/// <remarks>
	/// * OtherEmpireIndex: the index of the other <see cref="Empire"/> involved in the exchange.
	/// </remarks>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="serializer"/> argument is <c>null</c>.
	/// </exception>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Saves older than version 1 carry no index. otherEmpireIndex then stays 0, and the getter
		// resolves to the empire at index 0.
		if (versionProvider.GetVersionNumber() >= 1)
		{
			otherEmpireIndex = serializer.SerializeElement<int>("OtherEmpireIndex", this.otherEmpireIndex);
		}
	}
	#endregion
}
