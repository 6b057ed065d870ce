/*
 * Notification that follows one contextual diplomatic exchange. Bind holds the exchange by
 * reference and GUID and takes a snapshot of its current term, active side and last choice. The
 * notification stays undismissable, and blocks ending the turn, while the live exchange still sits
 * on the snapshotted term and that term has choices. When the exchange raises Released, the
 * notification dismisses itself. Only the GUID and the snapshot are saved; the exchange and the
 * last choice are looked up again lazily after loading.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;
using System;

public class NotificationOnContextualDiplomaticExchange : GuiNotification
{
	/// <summary>
	/// Cached exchange; it is resolved from exchangeGUID when empty.
	/// </summary>
	private ContextualDiplomaticExchange exchange;

	private GameEntityGUID exchangeGUID;

	/// <summary>
	/// Cached result of the LastChoice lookup; it is not saved.
	/// </summary>
	private ContextualDiplomaticTermChoice lastChoice;

	public NotificationOnContextualDiplomaticExchange()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
		// Empty rather than null, so the LastChoice getter does not search for a definition until
		// a real term name is set.
		this.LastTermName = StaticString.Empty;
		this.LastChoiceName = StaticString.Empty;
	}

	public override bool IsDismissible
	{
		get
		{
			// True once the exchange is gone, has no current term, has moved to a different term
			// than the snapshot, offers zero choices, or the auto-dismiss count has run out. For
			// example, if the notification was bound at term A and the exchange is now at term B,
			// it becomes dismissible.
			return this.Exchange == null || this.Exchange.CurrentTermDefinition == null || this.Exchange.CurrentTermName != this.CurrentTermName || this.Exchange.CurrentTermDefinition.Choices.Length == 0 || this.TurnsBeforeAutoDismiss <= 0;
		}
	}

	public override bool HardEndTurnBlocker
	{
		get
		{
			// A hard end-turn blocker exactly when the player cannot dismiss it yet.
			return !this.IsDismissible;
		}
	}

	public ContextualDiplomaticExchange Exchange
	{
		get
		{
			// The repository is asked only when the GUID is valid and nothing is cached;
			// TryGetValue writes straight into the cache field.
			if (this.exchangeGUID.IsValid && this.exchange == null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

				Game.AssertNotNull(gameEntityRepositoryService);

				if (!gameEntityRepositoryService.TryGetValue<ContextualDiplomaticExchange>(this.exchangeGUID, out this.exchange))
				{
					Game.LogError("Could not retrieve entity #{0}", new object[]
					{
						this.exchangeGUID
					});
				}
			}
			return this.exchange;
		}
		private set
		{
			// Moves the Released subscription from the old exchange to the new one, so only the
			// current exchange can dismiss this notification.
			if (this.exchange != null)
			{
				this.exchange.Released -= this.ContextualDiplomaticExchange_Released;
			}
			this.exchange = value;
			if (this.exchange != null)
			{
				// The GUID is updated only for a non-null exchange; assigning null keeps the
				// previous GUID.
				this.exchangeGUID = this.exchange.GUID;
				this.exchange.Released += this.ContextualDiplomaticExchange_Released;
			}
		}
	}

	public StaticString CurrentTermName { get; private set; }

	public bool FirstEmpireIsActive { get; private set; }

	public StaticString LastTermName { get; private set; }

	public StaticString LastChoiceName { get; private set; }

	public bool LastChoiceWasPositive { get; private set; }

	public ContextualDiplomaticTermChoice LastChoice
	{
		get
		{
			// Looks up the term definition by LastTermName, then searches its choices for
			// LastChoiceName.
			if (this.lastChoice == null && !StaticString.IsNullOrEmpty(this.LastTermName))
			{
				IDatabase<ContextualDiplomaticTermDefinition> database = Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false);

				Game.AssertNotNull(database);

				ContextualDiplomaticTermDefinition contextualDiplomaticTermDefinition;
				if (!database.TryGetValue(this.LastTermName, out contextualDiplomaticTermDefinition))
				{
					Game.LogError("Could not retrieve ContextualDiplomaticTermDefinition '{0}'", new object[]
					{
						this.LastTermName
					});
					// Clearing the term name stops later reads from repeating a lookup that
					// already failed; the result stays null.
					this.LastTermName = StaticString.Empty;
					return this.lastChoice;
				}
				// Linear search by name. If nothing matches, the cache stays null and the search
				// runs again on the next read.
				for (int i = 0; i < contextualDiplomaticTermDefinition.Choices.Length; i++)
				{
					if (contextualDiplomaticTermDefinition.Choices[i].Name == this.LastChoiceName)
					{
						this.lastChoice = contextualDiplomaticTermDefinition.Choices[i];
						break;
					}
				}
			}
			return this.lastChoice;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnContextualDiplomaticExchange eventOnContextualDiplomaticExchange = gameEvent as EventOnContextualDiplomaticExchange;
		if (eventOnContextualDiplomaticExchange == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.Exchange = eventOnContextualDiplomaticExchange.Exchange;
		this.CurrentTermName = this.Exchange.CurrentTermName;
		this.FirstEmpireIsActive = this.Exchange.FirstEmpireIsActive;
		// Null names from the exchange become StaticString.Empty so the later IsNullOrEmpty checks
		// and saving see one empty form.
		this.LastTermName = (this.Exchange.LastTermName ?? StaticString.Empty);
		this.LastChoiceName = (this.Exchange.LastChoiceName ?? StaticString.Empty);
		this.LastChoiceWasPositive = this.Exchange.LastChoiceWasPositive;
		return true;
	}

	public override string GetTitle()
	{
		// With a current term, its localized title is used. Without one, a final-reaction title is
		// used: the demand variant when DynamicEffectContextsCount is above 0, for example the
		// plain "%ContextualFinalReactionTitle" when it is 0. Either text is then passed through
		// Exchange.Format.
		if (!string.IsNullOrEmpty(this.CurrentTermName))
		{
			return this.Exchange.Format(this.FirstEmpireIsActive, Gui.GetLocalizedTitle(this.CurrentTermName));
		}
		return this.Exchange.Format(this.FirstEmpireIsActive, Gui.Localize((this.Exchange.DynamicEffectContextsCount <= 0) ? "%ContextualFinalReactionTitle" : "%ContextualFinalReactionDemandTitle"));
	}

	public override string GetDescription()
	{
		// The faction used for text variants is the side that is not active: the second empire
		// when the first is active, otherwise the first.
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.FirstEmpireIsActive ? this.Exchange.SecondEmpire : this.Exchange.FirstEmpire);
		string arg;
		if (!string.IsNullOrEmpty(this.Exchange.MoodMessageOverride))
		{
			// A mood override builds a key such as "%Contextual" + "Calm" + "Dialogue". The
			// faction-specific key (with InitialFactionNameSimple appended) is tried first, and
			// the generic key is the fallback. This branch returns without Exchange.Format.
			string key = "%Contextual" + this.Exchange.MoodMessageOverride + "Dialogue";
			if (Gui.TryLocalize(key + guiEmpire.InitialFactionNameSimple, out arg))
			{
				return arg;
			}
			return Gui.Localize(key);
		}
		else
		{
			if (!string.IsNullOrEmpty(this.CurrentTermName))
			{
				// Same faction-first fallback for the current term's description, which is then
				// formatted for the active side.
				string description = Gui.GetDescription(this.CurrentTermName);
				if (!Gui.TryLocalize(description + guiEmpire.InitialFactionNameSimple, out arg))
				{
					arg = Gui.Localize(description);
				}
				return this.Exchange.Format(this.FirstEmpireIsActive, arg);
			}
			// With no current term, the reaction text is keyed by the last choice, as "%" +
			// LastChoiceName + "ReactionDialogue".
			return this.Exchange.Format(this.FirstEmpireIsActive, Gui.Localize("%" + this.LastChoiceName + "ReactionDialogue"));
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Only the GUID and the snapshot values are saved as attributes; the exchange and
		// lastChoice caches rebuild on demand.
		this.exchangeGUID = serializer.SerializeAttribute<GameEntityGUID>("ExchangeGUID", this.exchangeGUID);
		this.CurrentTermName = serializer.SerializeAttribute<StaticString>("CurrentTermName", this.CurrentTermName);
		this.FirstEmpireIsActive = serializer.SerializeAttribute<bool>("FirstEmpireIsActive", this.FirstEmpireIsActive);
		this.LastTermName = serializer.SerializeAttribute<StaticString>("LastTermName", this.LastTermName);
		this.LastChoiceName = serializer.SerializeAttribute<StaticString>("LastChoiceName", this.LastChoiceName);
		this.LastChoiceWasPositive = serializer.SerializeAttribute<bool>("LastChoiceWasPositive", this.LastChoiceWasPositive);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	private void ContextualDiplomaticExchange_Released(object sender, EventArgs e)
	{
		// Dismisses only when a window exists, a game is running and the notification service is
		// available. The window's Dirty flag is cleared before the dismiss call.
		IGuiNotificationService guiNotificationService = Services.GetService<IGuiNotificationService>();
		if (this.NotificationWindow != null && Gui.IsInGame && guiNotificationService != null)
		{
			this.NotificationWindow.Dirty = false;
			guiNotificationService.DismissGuiNotification(this, true);
		}
	}
}
