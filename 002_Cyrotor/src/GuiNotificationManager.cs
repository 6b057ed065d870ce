/*
 * Turns game events into per-empire GUI notifications and decides which one, if any, the player
 * sees. BindServices subscribes to the event and end-turn services, registers the end-turn
 * validator and builds the event-to-notification type map. Each raised event then goes through
 * RecordEventForEmpire into one empire's list, or into every empire's list for events that are not
 * empire events. There it either merges into a related stackable notification or becomes a new
 * entry. Only the player empire's list drives display, and CurrentGuiNotification tracks the shown
 * entry while CanShowNotifications and PauseNotificationPopping gate automatic popping. Events
 * that arrive before LoadGame allocates the lists are ignored.
 */
#pragma warning disable 219

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Manager holding everything for the notifications.
/// </summary>
public class GuiNotificationManager : GameAncillary, ISerializable, IGuiNotificationService
{
	#region constructor
	public GuiNotificationManager()
	{
	}

	/// <summary>
	/// Serialize serializable members.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// No attributes of its own are written; only the base class ones.
		base.SerializeAttributes(serializer, versionProvider);
	}

	/// <summary>
	/// Serializes serializable elements.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Base elements come first. The per-empire array is then passed to the serializer and the
		// field is reassigned from the result, so a load can replace the whole array. LoadGame
		// afterwards loads each restored notification or allocates the array when it is still
		// null.
		base.SerializeElements(serializer, versionProvider);
		// Notifications by empire.
		this.guiNotificationsByEmpireIndex = serializer.SerializeElement<List<GuiNotification>>("GuiNotificationsByEmpireIndex", this.guiNotificationsByEmpireIndex, "GuiNotifications", SerializationOption.SerializeTypeName | SerializationOption.DoNotSerializeIfNull);
	}
	#endregion

	#region internals
	// A list of <see cref="GuiNotification"/> for each empire's index.
	private List<GuiNotification>[] guiNotificationsByEmpireIndex;

	// The GUI notification that is currently displayed, if any.
	private GuiNotification privateCurrentGuiNotification;

	// A mapping listing which notification-deriving type (value) is associated to a given game-event-deriving type (key).
	private Dictionary<Type, Type> guiNotificationTypeByEventType = new Dictionary<Type, Type>();

	// True when notification popping is paused; allows showing the notifications at a given point in time.
	private bool pauseNotificationPopping;

	// True if the notifications can be shown on the screen.
	private bool canShowNotifications = true;

	// Test if ToggleGuiNotification can show the next notification automatically.
	public bool CanShowNotifications
	{
		get
		{
			return canShowNotifications;
		}
		set
		{
			// Only a real change acts, so assigning the current value again does nothing.
			if (canShowNotifications != value)
			{
				canShowNotifications = value;
				if (canShowNotifications == false)
				{
					// Turning display off hides every visible notification of the player, which
					// also clears CurrentGuiNotification.
					HideAllGuiNotifications();
				}
				else
				{
					// Turning it back on pops the first unread auto-popup notification. From here
					// only a paused state with a delayable notification can stop it, because the
					// flag is already true.
					ShowNextUnreadGuiNotification();
				}
			}
		}
	}

	// Controls the pop up of the notifications (used when entering or exiting the situation screen for instance)
	public bool PauseNotificationPopping
	{
		get
		{
			return pauseNotificationPopping;
		}
		set
		{
			// Unlike CanShowNotifications, every assignment acts. Setting true hides nothing that
			// is already open, and setting false rescans even when it was already false.
			pauseNotificationPopping = value;
			if (pauseNotificationPopping == false)
			{
				// Unpausing retries the scan, so a delayable notification that ShowGuiNotification
				// refused during the pause can pop now.
				ShowNextUnreadGuiNotification();
			}
		}
	}

	#region Events
	// The event raised when the notification list for the player changed.
	public event CollectionChangeEventHandler PlayerEmpireNotificationsCollectionChanged;

	// Called when the notification list for the player changed
	private void OnPlayerEmpireNotificationsCollectionChanged(CollectionChangeAction changeAction, object element)
	{
		// Nothing is raised without subscribers. Handlers receive this manager as sender, plus Add
		// or Remove with the notification, or Refresh with the notification that changed or became
		// current (null when hidden).
		if (this.PlayerEmpireNotificationsCollectionChanged != null)
		{
			this.PlayerEmpireNotificationsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
		}
	}
	#endregion
	#endregion

	#region properties
	// The GUI notification that is currently displayed, if any.
	public GuiNotification CurrentGuiNotification
	{
		get
		{
			return this.privateCurrentGuiNotification;
		}
		private set
		{
			// Only a real change raises Refresh, and only while the per-empire lists exist. In
			// UnbindServices the array is already null when this is reset, so no event fires
			// there.
			if (this.privateCurrentGuiNotification != value)
			{
				this.privateCurrentGuiNotification = value;
				if (this.guiNotificationsByEmpireIndex != null)
				{
					this.OnPlayerEmpireNotificationsCollectionChanged(CollectionChangeAction.Refresh, this.privateCurrentGuiNotification);
				}
			}
		}
	}
	#endregion

	#region Services
	#region Event Service
	private Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> privateEventService;

	private Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> EventService
	{
		get
		{
			return this.privateEventService;
		}
		set
		{
			// Moves the EventRaised subscription: the old live target is unsubscribed before the
			// field is replaced, then the new target is subscribed. Assigning null only
			// unsubscribes, and reassigning the same reference unsubscribes then resubscribes, so
			// the handler is never attached twice.
			if (this.privateEventService != null && this.privateEventService.Target != null)
			{
				this.privateEventService.Target.EventRaised -= this.EventService_EventRaised;
			}
			this.privateEventService = value;
			if (this.privateEventService != null && this.privateEventService.Target != null)
			{
				this.privateEventService.Target.EventRaised += this.EventService_EventRaised;
			}
		}
	}
	#endregion

	#region EndTurnService
	private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;

	private Cyrotor.WeakReference<IEndTurnService> EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			// Same pattern for GameClientStateChange, which drives the per-turn countdown of
			// notifications.
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
			}
		}
	}
	#endregion
	#endregion

	#region GameAncillary
	/// <summary>
	/// Runs as a coroutine, in this order: base binding, waiting for the event service and then the
	/// end-turn service, validator registration, building the type map, publishing this manager as
	/// IGuiNotificationService and clearing the current notification.
	/// </summary>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		// The callback assigns through the EventService property, so the EventRaised subscription
		// is made at the moment the service becomes available.
		yield return Gui.WaitForServiceThenAssignWeakRef<Cyrotor.Unity.Event.IEventService>(delegate(Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> serviceWeakRef)
		{
			this.EventService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>(delegate(Cyrotor.WeakReference<IEndTurnService> serviceWeakRef)
		{
			this.EndTurnService = serviceWeakRef;
		});
		// The validator is registered only while the end-turn target is alive. UnbindServices
		// unregisters it under the same test.
		if (this.EndTurnService.IsAlive)
		{
			this.EndTurnService.Target.RegisterValidator(this.EndTurnValidator);
		}
		// The map and the AutoPopup settings are ready before the service is published. The map is
		// filled with Dictionary.Add, which throws if an event type is added again.
		this.BuildGameEventToNotificationMapping();
		Services.AddService<IGuiNotificationService>(this);
		this.CurrentGuiNotification = null;
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		// Each notification is unloaded and unbound before its list is cleared, then the whole
		// array is dropped. Later event callbacks then return early, and a new LoadGame allocates
		// a fresh array.
		if (this.guiNotificationsByEmpireIndex != null)
		{
			for (int empireIndex = 0; empireIndex < this.guiNotificationsByEmpireIndex.Length; empireIndex++)
			{
				List<GuiNotification> guiNotificationsOfEmpire = this.guiNotificationsByEmpireIndex[empireIndex];
				// Each slot is dereferenced without a null test, so every slot must hold a list.
				for (int notificationIndex = 0; notificationIndex < guiNotificationsOfEmpire.Count; notificationIndex++)
				{
					guiNotificationsOfEmpire[notificationIndex].Unload();
					guiNotificationsOfEmpire[notificationIndex].Unbind();
				}
				guiNotificationsOfEmpire.Clear();
			}
			this.guiNotificationsByEmpireIndex = null;
		}
		// The validator is removed before EndTurnService is nulled below, because the weak
		// reference is needed to reach the target.
		if (this.EndTurnService != null && this.EndTurnService.IsAlive)
		{
			this.EndTurnService.Target.UnregisterValidator(this.EndTurnValidator);
		}
		this.CurrentGuiNotification = null;
		// Setting both service properties to null detaches the EventRaised and
		// GameClientStateChange handlers.
		this.EventService = null;
		this.EndTurnService = null;
		serviceContainer.RemoveService<IGuiNotificationService>();
		base.UnbindServices(serviceContainer);
	}
	#endregion

	#region IGameService Members
	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		if (this.guiNotificationsByEmpireIndex == null)
		{
			// The array is allocated only when nothing was restored, and is sized by
			// game.EmpiresCount. It is indexed by Empire.Index rather than by position in
			// game.Empires, so each index must stay below that count.
			this.guiNotificationsByEmpireIndex = new List<GuiNotification>[game.EmpiresCount];
		}
		for (int i = 0; i < game.Empires.Length; i++)
		{
			// Create a list of notification per empire
			if (this.guiNotificationsByEmpireIndex[game.Empires[i].Index] == null)
			{
				// A slot with no list gets an empty one, and continue skips the load pass because
				// there is nothing to restore.
				this.guiNotificationsByEmpireIndex[game.Empires[i].Index] = new List<GuiNotification>();
				continue;
			}

			// Notifications restored from a save game are loaded; those that fail to load are removed.
			GuiNotification removedGuiNotification;
			List<GuiNotification> notificationsOfEmpire = this.guiNotificationsByEmpireIndex[game.Empires[i].Index];
			// Walks backwards so that RemoveAt never shifts an entry not yet visited. For example,
			// with [A, B, C] where B fails to load: C is kept, B is removed leaving [A, C], then A
			// is kept.
			for (int notificationIndex = notificationsOfEmpire.Count - 1; notificationIndex >= 0; notificationIndex--)
			{
				removedGuiNotification = notificationsOfEmpire[notificationIndex];
				// A notification that loads is kept as is. One that fails is unloaded, unbound and
				// dropped from the list.
				if (removedGuiNotification.Load() == true)
				{
					continue;
				}
				removedGuiNotification.Unload();
				removedGuiNotification.Unbind();
				notificationsOfEmpire.RemoveAt(notificationIndex);
			}
		}
	}
	#endregion

	#region IGuiNotificationService Members
	// Test if <paramref name="fromNotification"/> can go to the next notification in the collection.
	public bool CanNavigateToNextNotification(GuiNotification fromNotification)
	{
		bool temp;
		// checkOnly true makes the navigation helper only compute canNavigate, so nothing is shown
		// or hidden.
		this.ProcessNotificationNavigation(fromNotification, 1, out temp, true); // forward
		return temp;
	}

	// Test if <paramref name="fromNotification"/> can go to the previous notification in the collection.
	public bool CanNavigateToPreviousNotification(GuiNotification fromNotification)
	{
		bool temp;
		this.ProcessNotificationNavigation(fromNotification, -1, out temp, true); // backward
		return temp;
	}

	// Show the next <see cref="GuiNotification"/> after the specified one in the collection.
	public void NavigateToNextNotification(GuiNotification fromNotification)
	{
		bool temp;
		// checkOnly false performs the move when the target index exists and silently does nothing
		// otherwise.
		this.ProcessNotificationNavigation(fromNotification, 1, out temp, false); // forward
	}

	// Show the previous <see cref="GuiNotification"/> before the specified one in the collection.
	public void NavigateToPreviousNotification(GuiNotification fromNotification)
	{
		bool temp;
		this.ProcessNotificationNavigation(fromNotification, -1, out temp, false); // backward
	}

	// Returns the notification collection for the player empire.
	public List<GuiNotification> GetPlayerEmpireGuiNotifications()
	{
		// Returns null before LoadGame, when there is no player empire, or when its index is
		// outside the array. Otherwise it returns the live list itself, so callers see and affect
		// the manager's own entries.
		if (this.guiNotificationsByEmpireIndex == null || Gui.PlayerEmpire == null)
		{
			return null;
		}
		if (0 <= Gui.PlayerEmpire.Index && Gui.PlayerEmpire.Index < this.guiNotificationsByEmpireIndex.Length)
		{
			return this.guiNotificationsByEmpireIndex[Gui.PlayerEmpire.Index];
		}
		return null;
	}

	// Returns a notification from the player's notification collection, if existing.
	public GuiNotification GetNotification<T>()
	{
		if (this.guiNotificationsByEmpireIndex == null)
		{
			return null;
		}
		// This range test assumes Gui.PlayerEmpire is set, unlike GetPlayerEmpireGuiNotifications.
		if (0 <= Gui.PlayerEmpire.Index && Gui.PlayerEmpire.Index < this.guiNotificationsByEmpireIndex.Length)
		{
			// Returns the first entry in list order for which the is test succeeds, subclasses of
			// T included. List.Find yields null when nothing matches.
			return this.guiNotificationsByEmpireIndex[Gui.PlayerEmpire.Index].Find(delegate(GuiNotification guiNotification)
			{
				return guiNotification is T;
			});
		}
		return null;
	}

	// Toggles the notification display on (and any other opened notification off) or off depending on the previous state.
	public void ToggleGuiNotification(GuiNotification guiNotification, bool showNextUnread = false)
	{
		// Counts as shown only when the window is visible and currently bound to this
		// notification. A window displaying a different notification falls through and is switched
		// to this one.
		if (guiNotification.NotificationWindow.Visible && guiNotification.NotificationWindow.GuiNotification == guiNotification)
		{
			this.HideGuiNotification(guiNotification);
			// showNextUnread defaults to false, so a plain toggle closes without popping another
			// notification.
			if (this.CanShowNotifications && showNextUnread)
			{
				this.ShowNextUnreadGuiNotification();
			}
			return;
		}
		// Everything is hidden first so that only one notification window is open. If
		// ShowGuiNotification then refuses, nothing stays visible.
		this.HideAllGuiNotifications();
		this.ShowGuiNotification(guiNotification);
	}

	// Dismisses the specified notification, opening another unread if not visited and allowed.
	public void DismissGuiNotification(GuiNotification guiNotification, bool showNextUnread = false)
	{
		// A non-dismissible notification is left entirely untouched, including a visible window.
		if (guiNotification.IsDismissible == false)
		{
			return;
		}
		// Hiding goes through HideGuiNotification, which acts only when the window is bound to
		// this notification.
		if (guiNotification.NotificationWindow != null && guiNotification.NotificationWindow.Visible)
		{
			this.HideGuiNotification(guiNotification);
		}
		// Every empire's list is searched because the owner is not passed in, and List.Remove is
		// true only for the list that held it. This needs the lists to exist, so it must only run
		// after LoadGame.
		for (int empireIndex = 0; empireIndex < this.guiNotificationsByEmpireIndex.Length; empireIndex++)
		{
			List<GuiNotification> guiNotifications = this.guiNotificationsByEmpireIndex[empireIndex];
			if (!guiNotifications.Remove(guiNotification))
			{
				continue;
			}
			guiNotification.Unload();
			guiNotification.Unbind();
			// Subscribers are told, and a next notification may pop, only when the removal
			// happened in the player's list.
			if (Gui.PlayerEmpire != null && Gui.PlayerEmpire.Index == empireIndex)
			{
				this.OnPlayerEmpireNotificationsCollectionChanged(CollectionChangeAction.Remove, guiNotification);
				if (this.CanShowNotifications && showNextUnread)
				{
					this.ShowNextUnreadGuiNotification();
				}
			}
		}
	}

	// Hides all notifications
	public void HideAllGuiNotifications()
	{
		// Works on the player's list only and skips null entries, windowless ones and invisible
		// windows. Unlike HideGuiNotification it plays no hide sound.
		List<GuiNotification> guiNotifications = this.GetPlayerEmpireGuiNotifications();
		if (guiNotifications == null)
		{
			return;
		}
		for (int notificationIndex = 0; notificationIndex < guiNotifications.Count; notificationIndex++)
		{
			if (guiNotifications[notificationIndex] == null || guiNotifications[notificationIndex].NotificationWindow == null || !guiNotifications[notificationIndex].NotificationWindow.Visible)
			{
				continue;
			}
			Gui.GuiService.HideWindow((GuiWindow)guiNotifications[notificationIndex].NotificationWindow, true);
			// Clearing inside the loop raises Refresh only on the first hidden window, because
			// later assignments are not a change.
			this.CurrentGuiNotification = null;
		}
	}

	// Dismisses all notifications.
	public void DismissAllGuiNotifications()
	{
		List<GuiNotification> guiNotifications = this.GetPlayerEmpireGuiNotifications();
		if (guiNotifications == null)
		{
			return;
		}
		// Walks backwards because DismissGuiNotification removes the entry from this same list,
		// leaving lower indices valid. Non-dismissible entries stay, and the default
		// showNextUnread false prevents popups between dismissals.
		for (int notificationIndex = guiNotifications.Count - 1; notificationIndex >= 0; notificationIndex--)
		{
			if (guiNotifications[notificationIndex] == null || guiNotifications[notificationIndex].NotificationWindow == null)
			{
				continue;
			}
			this.DismissGuiNotification(guiNotifications[notificationIndex]);
			this.CurrentGuiNotification = null;
		}
	}

	// Shows the first unread notification in the collection that can pop up automatically.
	public void ShowNextUnreadGuiNotification()
	{
		List<GuiNotification> guiNotifications = this.GetPlayerEmpireGuiNotifications();
		if (guiNotifications != null)
		{
			for (int i = 0; i < guiNotifications.Count; i++)
			{
				GuiNotification guiNotification = guiNotifications[i];
				// Picks the first entry in list order that is unread and either auto-pops or is
				// forced to. The loop stops there even if ShowGuiNotification refuses it, so later
				// candidates are not tried on this call.
				if (!guiNotification.AlreadyRead && (guiNotification.AutoPopUp || guiNotification.ForceAutoPopup))
				{
					this.ShowGuiNotification(guiNotification);
					break;
				}
			}
		}
	}
	#endregion

	#region Helpers
	private void ShowGuiNotification(GuiNotification guiNotification)
	{
		// && binds tighter than ||, so the show is refused when popping is paused and the
		// notification is delayable, or when display is off. A paused but non-delayable
		// notification still shows.
		if (this.PauseNotificationPopping && guiNotification.CanBeDelayed || !this.CanShowNotifications)
		{
			return;
		}
		// Set first, which raises Refresh with the new notification before any window work.
		this.CurrentGuiNotification = guiNotification;

		// The sound is chosen from AlreadyRead before it is updated below: OnFirstShow for an
		// unread notification, OnShow for a reread.
		if (!guiNotification.AlreadyRead)
		{
			Gui.PlaySoundTag(Gui.GetSoundDefinition(guiNotification.GuiElement, GuiNotification.SoundTag.OnFirstShow));
		}
		else
		{
			Gui.PlaySoundTag(Gui.GetSoundDefinition(guiNotification.GuiElement, GuiNotification.SoundTag.OnShow));
		}

		if (guiNotification.NotificationWindow != null)
		{
			// The window is told which notification it carries, which ToggleGuiNotification and
			// HideGuiNotification later compare against. FirstShow likewise uses the pre-show read
			// state.
			guiNotification.NotificationWindow.GuiNotification = guiNotification;
			guiNotification.NotificationWindow.FirstShow = !guiNotification.AlreadyRead;
			// Without a window, only the current notification, the sound and the read flag change.
			Gui.GuiService.ShowWindow((GuiWindow)guiNotification.NotificationWindow, false);
		}
		if (this.CurrentGuiNotification != null)
		{
			// Marked read only after the sound and FirstShow have used the old value.
			// ShowNextUnreadGuiNotification then moves on to later entries.
			this.CurrentGuiNotification.AlreadyRead = true;
		}
	}

	private void HideGuiNotification(GuiNotification guiNotification)
	{
		// A notification whose window is bound to another notification is left as is, including
		// CurrentGuiNotification.
		if (!guiNotification.NotificationWindow.IsBoundTo(guiNotification))
		{
			return;
		}
		Gui.GuiService.HideWindow((GuiWindow)guiNotification.NotificationWindow, false);
		Gui.PlaySoundTag(Gui.GetSoundDefinition(guiNotification.GuiElement, GuiNotification.SoundTag.OnHide));
		this.CurrentGuiNotification = null;
	}

	// Processes the move between notifications and other read-only-based operations.
	private void ProcessNotificationNavigation(GuiNotification fromNotification, int delta, out bool canNavigate, bool checkOnly)
	{
		// Assume not.
		canNavigate = false;

		// Identify list and confirm.
		List<GuiNotification> guiNotifications = this.GetPlayerEmpireGuiNotifications();
		// An empty player list, a missing list or a notification not in the list leaves
		// canNavigate false and changes nothing.
		if (guiNotifications == null || guiNotifications.Count <= 0 || !guiNotifications.Contains(fromNotification))
		{
			return;
		}

		// Calculate offset and test.
		int index = guiNotifications.IndexOf(fromNotification);
		int checkIndex;
		// Both indices hold the target position; IndexOf gives the first occurrence of the start
		// notification.
		checkIndex = index = index + delta;
		// Checks that the target is inside the list for the given direction. For example, with 3
		// entries, moving +1 from index 2 gives 3, which is not below Count, and moving -1 from
		// index 0 gives -1; both fail.
		if (delta > 0 && guiNotifications.Count > checkIndex || delta < 0 && 0 <= checkIndex)
		{
			if (checkOnly)
			{
				canNavigate = true;
			}
			else
			{
				// If the start notification is the one displayed, this call hides it. Otherwise
				// this call shows it, marking it read, before the next call hides all and shows
				// the target.
				this.ToggleGuiNotification(fromNotification); // close
				this.ToggleGuiNotification(guiNotifications[index]); // open new
			}
		}
	}

	// Binds the specified event and notification types together, searches and reads the category setting.
	private void BindEventAndNotification(Type eventType, Type notificationType)
	{
		// Dictionary.Add throws on a repeated event type, so each event type maps to exactly one
		// notification type. One notification type may serve many event types.
		this.guiNotificationTypeByEventType.Add(eventType, notificationType);

		// Check for setting.
		string settingChild = string.Concat("Settings/Notifications/NotificationsCategory/AutoPopup", notificationType.ToString());
		// The registry key and the property name both use notificationType.ToString(), the type's
		// full name. Type.GetProperty(string) finds only public properties of this runtime type,
		// and when none matches the registry is not read.
		PropertyInfo info = this.GetType().GetProperty("AutoPopup" + notificationType.ToString());
		if (info != null)
		{
			// The registry value defaults to true when unset. SetValue needs a writable property
			// that accepts a bool, otherwise reflection throws.
			info.SetValue(this, Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(settingChild, true), null);
		}
	}

	// Builds a dictionary binding game events and notification together for easier and faster lookup later on, also reads the original settings for each notification.
	private void BuildGameEventToNotificationMapping()
	{
		// Order only affects when each AutoPopup setting is read. A notification type shared by
		// several events has its setting read once per binding.
		this.BindEventAndNotification(typeof(EventAcademyColonized), typeof(NotificationAcademyColonized));
		this.BindEventAndNotification(typeof(EventAcademyDiscovered), typeof(NotificationAcademyDiscovered));
		this.BindEventAndNotification(typeof(EventAcademyLevelup), typeof(NotificationAcademyLevelup));
		// These five alliance events all feed one notification type. Whether they merge into a
		// single entry depends on that type being IStackableNotification and on its IsRelated
		// result.
		this.BindEventAndNotification(typeof(EventAllianceCreated), typeof(NotificationAllianceUpdate));
		this.BindEventAndNotification(typeof(EventAllianceDestroyed), typeof(NotificationAllianceUpdate));
		this.BindEventAndNotification(typeof(EventEmpireJoinedAlliance), typeof(NotificationAllianceUpdate));
		this.BindEventAndNotification(typeof(EventLeaveAlliance), typeof(NotificationAllianceUpdate));
		this.BindEventAndNotification(typeof(EventAllianceRenamed), typeof(NotificationAllianceUpdate));
		this.BindEventAndNotification(typeof(EventAnarchyStarted), typeof(NotificationAnarchyStarted));
		this.BindEventAndNotification(typeof(EventAutomatedFleetLost), typeof(NotificationAutomatedFleetLost));
		this.BindEventAndNotification(typeof(EventBailiffImminent), typeof(NotificationBailiffImminent));
		this.BindEventAndNotification(typeof(EventBailiffReport), typeof(NotificationBailiffReport));
		this.BindEventAndNotification(typeof(EventBattleSetup), typeof(NotificationBattleSetup));
		this.BindEventAndNotification(typeof(EventBattleReport), typeof(NotificationBattleReport));
		this.BindEventAndNotification(typeof(EventConstructionCompleted), typeof(NotificationConstructionsCompleted));
		this.BindEventAndNotification(typeof(EventConstructionQueueEmpty), typeof(NotificationConstructionQueueEmpty));
		this.BindEventAndNotification(typeof(EventContextualDiplomaticExchangeCancelled), typeof(NotificationContextualDiplomaticExchangeCancelled));
		this.BindEventAndNotification(typeof(EventContextualDiplomaticExchangeStarted), typeof(NotificationContextualDiplomaticExchangeStarted));
		this.BindEventAndNotification(typeof(EventContextualDiplomaticExchangeUpdated), typeof(NotificationContextualDiplomaticExchangeUpdated));
		this.BindEventAndNotification(typeof(EventCuriosityDiscovered), typeof(NotificationCuriosityDiscovered));
		this.BindEventAndNotification(typeof(EventCuriosityDiscoveredWithFleet), typeof(NotificationCuriosityDiscovered));
		this.BindEventAndNotification(typeof(EventCuriosityFailed), typeof(NotificationCuriosityFailed));
		this.BindEventAndNotification(typeof(EventCuriosityGuardian), typeof(NotificationCuriosityGuardian));
		this.BindEventAndNotification(typeof(EventDeedCompleted), typeof(NotificationDeedCompleted));
		this.BindEventAndNotification(typeof(EventDiplomaticContractStateChange), typeof(NotificationDiplomaticContractStateChange));
		this.BindEventAndNotification(typeof(EventDiplomaticMoodMessage), typeof(NotificationDiplomaticMoodMessage));
		this.BindEventAndNotification(typeof(EventDiplomaticRelationChange), typeof(NotificationDiplomaticRelationChange));
		this.BindEventAndNotification(typeof(EventElectionSurvey), typeof(NotificationElectionSurvey));
		this.BindEventAndNotification(typeof(EventEmpireCancelledAttackRestriction), typeof(NotificationEmpireCancelledAttackRestriction));
		this.BindEventAndNotification(typeof(EventEmpireEliminated), typeof(NotificationEmpireEliminated));
		this.BindEventAndNotification(typeof(EventEmpireIntroduction), typeof(NotificationEmpireIntroduction));
		this.BindEventAndNotification(typeof(EventEnemyAutomatedFleetsDestroyed), typeof(NotificationEnemyAutomatedFleetsDestroyed));
		this.BindEventAndNotification(typeof(EventFactionSwitched), typeof(NotificationFactionSwitched));
		this.BindEventAndNotification(typeof(EventFleetFinishedAutoExplore), typeof(NotificationFleetFinishedAutoExplore));
		this.BindEventAndNotification(typeof(EventFleetFinishedSleep), typeof(NotificationFleetFinishedSleep));
		this.BindEventAndNotification(typeof(EventForcedLawActivated), typeof(NotificationForcedLawActivated));
		this.BindEventAndNotification(typeof(EventForceTruceProposed), typeof(NotificationForceTruceProposed));
		this.BindEventAndNotification(typeof(EventForceTruceAnswered), typeof(NotificationForceTruceAnswered));
		this.BindEventAndNotification(typeof(EventGalaxyDiscoveryMilestoneReached), typeof(NotificationGalaxyDiscoveryMilestoneReached));
		this.BindEventAndNotification(typeof(EventGovernmentStarted), typeof(NotificationGovernmentStarted));
		this.BindEventAndNotification(typeof(EventGroundBattleSetup), typeof(NotificationGroundBattleSetup));
		this.BindEventAndNotification(typeof(EventGroundBattleReport), typeof(NotificationGroundBattleReport));
		this.BindEventAndNotification(typeof(EventGroundBattleAborted), typeof(NotificationGroundBattleAborted));
		this.BindEventAndNotification(typeof(EventHeroUnlockGaugeFilled), typeof(NotificationHeroRecruitment));
		this.BindEventAndNotification(typeof(EventHeroInjured), typeof(NotificationHeroInjured));
		this.BindEventAndNotification(typeof(EventHeroLevelup), typeof(NotificationHeroLevelup));
		this.BindEventAndNotification(typeof(EventHeroRecovered), typeof(NotificationHeroRecovered));
		this.BindEventAndNotification(typeof(EventHeroRecruited), typeof(NotificationHeroRecruited));
		this.BindEventAndNotification(typeof(EventHeroLeftUnassigned), typeof(NotificationHeroLeftUnassigned));
		this.BindEventAndNotification(typeof(EventInformationMessage), typeof(NotificationInformationMessage));
		this.BindEventAndNotification(typeof(EventLawCancelled), typeof(NotificationLawCancelled));
		this.BindEventAndNotification(typeof(EventNewDownloadableContent), typeof(NotificationNewDownloadableContent));
		this.BindEventAndNotification(typeof(EventNewForeignOutpostOnRootedNode), typeof(NotificationNewForeignOutpostOnRootedNode));
		this.BindEventAndNotification(typeof(EventLostRootsConnectivity), typeof(NotificationLostRootsConnectivity));
		this.BindEventAndNotification(typeof(EventLowEmpireManpower), typeof(NotificationLowEmpireManpower));
		this.BindEventAndNotification(typeof(EventLuxuryDiscovered), typeof(NotificationLuxuryDiscovered));
		this.BindEventAndNotification(typeof(EventMajorEmpireMet), typeof(NotificationMajorEmpireMet));
		this.BindEventAndNotification(typeof(EventMinigameObjectiveSecured), typeof(NotificationMinigameObjectiveSecured));
		this.BindEventAndNotification(typeof(EventMinorEmpireMet), typeof(NotificationMinorEmpireMet));
		this.BindEventAndNotification(typeof(EventMinorEmpireIntegrated), typeof(NotificationMinorEmpireIntegrated));
		this.BindEventAndNotification(typeof(EventMinorEmpireDead), typeof(NotificationMinorEmpireDead));
		this.BindEventAndNotification(typeof(EventSuzerainChanged), typeof(NotificationMinorEmpireSuzerainChanged));
		this.BindEventAndNotification(typeof(EventMinorEmpireUnderInfluence), typeof(NotificationMinorEmpireUnderInfluence));
		this.BindEventAndNotification(typeof(EventMarketplaceEventStarted), typeof(NotificationMarketplaceEventStarted));
		this.BindEventAndNotification(typeof(EventMarketplaceAdvertisementPosted), typeof(NotificationMarketplaceAdvertisementPosted));
		this.BindEventAndNotification(typeof(EventMothershipLost), typeof(NotificationMothershipLost));
		this.BindEventAndNotification(typeof(EventMothershipReclaimed), typeof(NotificationMothershipReclaimed));
		this.BindEventAndNotification(typeof(EventNarrativeEventBegun), typeof(NotificationNarrativeEventBegun));
		this.BindEventAndNotification(typeof(EventNarrativeEventCompleted), typeof(NotificationNarrativeEventCompleted));
		// Planet events reuse the curiosity notification, so they can stack with curiosity
		// discoveries if that type is stackable.
		this.BindEventAndNotification(typeof(EventOnPlanet), typeof(NotificationCuriosityDiscovered));
		this.BindEventAndNotification(typeof(EventOutpostConcurrenced), typeof(NotificationOutpostConcurrence));
		this.BindEventAndNotification(typeof(EventOutpostLocked), typeof(NotificationOutpostLocked));
		this.BindEventAndNotification(typeof(EventOutpostTurnedToColony), typeof(NotificationOutpostToColony));
		this.BindEventAndNotification(typeof(EventOutpostLost), typeof(NotificationColonizationFailed));
		this.BindEventAndNotification(typeof(EventConstellationOwnerChanged), typeof(NotificationConstellationOwnerChanged));
		this.BindEventAndNotification(typeof(EventPlayDeckFreeCost), typeof(NotificationPlayDeckFreeCost));
		this.BindEventAndNotification(typeof(EventPlayDeckNewSlot), typeof(NotificationPlayDeckNewSlot));
		this.BindEventAndNotification(typeof(EventPoliticsUnlocked), typeof(NotificationPoliticsUnlocked));
		this.BindEventAndNotification(typeof(EventPopulationCollectionThresholdReached), typeof(NotificationPopulationCollectionThresholdReached));
		this.BindEventAndNotification(typeof(EventPopulationAlmostLost), typeof(NotificationPopulationAlmostLost));
		this.BindEventAndNotification(typeof(EventPopulationBoostEnded), typeof(NotificationPopulationBoostEnded));
		this.BindEventAndNotification(typeof(EventPopulationGained), typeof(NotificationPopulationGained));
		this.BindEventAndNotification(typeof(EventPopulationLost), typeof(NotificationPopulationLost));
		this.BindEventAndNotification(typeof(EventResourcesTransferStartedOnSystem), typeof(NotificationResourcesTransferred));
		this.BindEventAndNotification(typeof(EventResourcesTransferEndedOnFleet), typeof(NotificationResourcesTransferred));
		this.BindEventAndNotification(typeof(EventQuestBegun), typeof(NotificationQuestBegun));
		this.BindEventAndNotification(typeof(EventQuestChoiceEnded), typeof(NotificationQuestBegun));
		this.BindEventAndNotification(typeof(EventQuestParticipantActivated), typeof(NotificationQuestBegun));
		this.BindEventAndNotification(typeof(EventQuestCompleted), typeof(NotificationQuestCompleted));
		this.BindEventAndNotification(typeof(EventCompetitiveQuestWarning), typeof(NotificationCompetitiveQuestWarning));
		this.BindEventAndNotification(typeof(EventRebellionRogueFleetCreated), typeof(NotificationRebellionRogueFleetCreated));
		this.BindEventAndNotification(typeof(EventRebellionImminent), typeof(NotificationRebellionImminent));
		this.BindEventAndNotification(typeof(EventRootsColonized), typeof(NotificationRootsColonized));
		this.BindEventAndNotification(typeof(EventSpecialNodeDiscovered), typeof(NotificationSpecialNodeDiscovered));
		this.BindEventAndNotification(typeof(EventSpecialNodeLost), typeof(NotificationSpecialNodeLost));
		this.BindEventAndNotification(typeof(EventSpecialNodeOwned), typeof(NotificationSpecialNodeOwned));
		this.BindEventAndNotification(typeof(EventSystemGainedFromInfluence), typeof(NotificationSystemGainedFromInfluence));
		this.BindEventAndNotification(typeof(EventSystemLostToInfluence), typeof(NotificationSystemLostToInfluence));
		this.BindEventAndNotification(typeof(EventSystemUnderInfluence), typeof(NotificationSystemUnderInfluence));
		this.BindEventAndNotification(typeof(EventTechnologyNeeded), typeof(NotificationTechnologyNeeded));
		this.BindEventAndNotification(typeof(EventTechnologyUnlocked), typeof(NotificationTechnologyUnlocked));
		this.BindEventAndNotification(typeof(EventTechnologyStageUnlocked), typeof(NotificationTechnologyStageUnlocked));
		this.BindEventAndNotification(typeof(EventTimeBubbleCreated), typeof(NotificationTimeBubbleCreated));
		this.BindEventAndNotification(typeof(EventTimeBubbleExpired), typeof(NotificationTimeBubbleExpired));
		this.BindEventAndNotification(typeof(EventTimeBubbleUnused), typeof(NotificationTimeBubbleUnused));
		this.BindEventAndNotification(typeof(EventTradingHeadquarterUnlocked), typeof(NotificationTradingHeadquarterUnlocked));
		this.BindEventAndNotification(typeof(EventTradingBlockade), typeof(NotificationTradingBlockade));
		this.BindEventAndNotification(typeof(EventTradingSubsidiaryLost), typeof(NotificationTradingSubsidiaryLost));
		this.BindEventAndNotification(typeof(EventTradingSubsidiaryDestroyed), typeof(NotificationTradingSubsidiaryDestroyed));
		this.BindEventAndNotification(typeof(EventTradingHeadquarterLost), typeof(NotificationTradingHeadquarterLost));
		this.BindEventAndNotification(typeof(EventTradingHeadquarterDestroyed), typeof(NotificationTradingHeadquarterDestroyed));
		this.BindEventAndNotification(typeof(EventUniquePlanetDiscovered), typeof(NotificationUniquePlanetDiscovered));
		this.BindEventAndNotification(typeof(EventEmpireVictoryImminent), typeof(NotificationVictoryImminent));
		this.BindEventAndNotification(typeof(EventAllianceVictoryImminent), typeof(NotificationAllianceVictoryImminent));
		this.BindEventAndNotification(typeof(EventPlanetDestroyedWarning), typeof(NotificationPlanetDestroyed));
		this.BindEventAndNotification(typeof(EventMetaplotFinished), typeof(NotificationMetaplotFinished));
		this.BindEventAndNotification(typeof(EventFactionPactCancelled), typeof(NotificationFactionPactCancelled));
		this.BindEventAndNotification(typeof(EventPirateEmpireEliminated), typeof(NotificationPirateEmpireEliminated));
		this.BindEventAndNotification(typeof(EventSystemMarkedByPirates), typeof(NotificationSystemMarkedByPirates));
		this.BindEventAndNotification(typeof(EventPirateMissionReport), typeof(NotificationPirateMissionReport));
		this.BindEventAndNotification(typeof(EventShipLockedInGarrison), typeof(NotificationShipLockedFromCombat));
		this.BindEventAndNotification(typeof(EventShipLockedInGarrisonRecovered), typeof(NotificationShipLockedReactivated));
		this.BindEventAndNotification(typeof(EventEmpireFreeSuperColonization), typeof(NotificationEmpireFreeSuperColonization));
		this.BindEventAndNotification(typeof(EventNewUnlockedContent), typeof(NotificationNewUnlockedContent));
		this.BindEventAndNotification(typeof(EventPiratePeaceExpired), typeof(NotificationPiratePeaceExpired));
	}

	// Records an <see cref="GameEvent"/> incident into its <see cref="Empire"/>'s respective notification list.
	private void RecordEventForEmpire(GameEvent gameEvent, Empire empire)
	{
		// Indexes by empire.Index without a range test, so the empire must be one the lists were
		// allocated for.
		List<GuiNotification> guiNotifications = this.guiNotificationsByEmpireIndex[empire.Index];
		Type guiNotificationType;
		// Lookup uses the exact runtime type, so a subclass of a mapped event with no mapping of
		// its own is ignored.
		if (!this.guiNotificationTypeByEventType.TryGetValue(gameEvent.GetType(), out guiNotificationType))
		{
			return;
		}

		GuiNotification guiNotification = null;

		// Check for a matching stackable notification.
		if (typeof(IStackableNotification).IsAssignableFrom(guiNotificationType))
		{
			// For stackable types, the first related entry of the same exact type absorbs the
			// event instead of a new entry being created.
			guiNotification = this.FindExistingGuiNotificationMultiple(guiNotificationType, guiNotifications, gameEvent);
		}

		if (guiNotification != null)
		{
			// When the existing entry rejects the event, the event is dropped and the entry stays
			// unchanged.
			if (!guiNotification.Bind(gameEvent))
			{
				return;
			}
			if (empire == Gui.PlayerEmpire)
			{
				this.OnPlayerEmpireNotificationsCollectionChanged(CollectionChangeAction.Refresh, guiNotification);
			}
		}
		else
		{
			// A new instance is made through the notification type's parameterless constructor.
			// Components are registered before Bind, and a rejected Bind discards it before Load.
			guiNotification = Activator.CreateInstance(guiNotificationType) as GuiNotification;
			guiNotification.RegisterComponents();
			if (!guiNotification.Bind(gameEvent))
			{
				return;
			}
			// Load's result is not checked here; only a missing window keeps the notification out
			// of the list.
			guiNotification.Load();
			if (guiNotification.NotificationWindow == null)
			{
				return;
			}
			// Appending keeps the list in arrival order, which both ShowNextUnreadGuiNotification
			// and navigation follow.
			guiNotifications.Add(guiNotification);
			if (empire == Gui.PlayerEmpire)
			{
				this.OnPlayerEmpireNotificationsCollectionChanged(CollectionChangeAction.Add, guiNotification);
				Gui.PlaySoundTag(Gui.GetSoundDefinition(guiNotification.GuiElement, GuiNotification.SoundTag.OnLoadEvent));
			}
		}

		// Automatic popping happens only for the player's notifications, with display enabled and
		// nothing currently shown. The toggle hides all others first and is still subject to the
		// pause check.
		if (empire == Gui.PlayerEmpire && this.CanShowNotifications && this.CurrentGuiNotification == null)
		{
			if (guiNotification.AutoPopUp || guiNotification.ForceAutoPopup)
			{
				this.ToggleGuiNotification(guiNotification);
			}
		}
	}

	// Finds an existing <see cref="GuiNotification"/> of the exact specified type in the specified notification collection, if existing.
	private GuiNotification FindExistingGuiNotificationMultiple(Type notificationType, List<GuiNotification> guiNotificationsOfEmpire, GameEvent gameEvent)
	{
		for (int guiNotificationIndex = 0; guiNotificationIndex < guiNotificationsOfEmpire.Count; guiNotificationIndex++)
		{
			// Requires the exact type, not a subclass. That is why the as cast below is non-null,
			// since the caller only passes IStackableNotification types.
			if (guiNotificationsOfEmpire[guiNotificationIndex].GetType() == notificationType)
			{
				IStackableNotification asMultipleNotification = guiNotificationsOfEmpire[guiNotificationIndex] as IStackableNotification;
				if (asMultipleNotification.IsRelated(gameEvent))
				{
					return guiNotificationsOfEmpire[guiNotificationIndex];
				}
			}
		}
		return null;
	}
	#endregion

	#region Events
	
	#region Callbacks
	// Callback function to register game events and create associated new notification for the specified empire.
	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		EmpireEvent empireEvent = (e.RaisedEvent as EmpireEvent);
		// Events are ignored until LoadGame has allocated the lists, and again after
		// UnbindServices.
		if (this.guiNotificationsByEmpireIndex == null)
		{
			return;
		}
		if (empireEvent != null)
		{
			// An empire event goes only to its own empire's list.
			this.RecordEventForEmpire(empireEvent, (empireEvent.Empire as Empire));
		}
		else
		{
			// Any other event is recorded for every empire in the game, each getting its own
			// notification instance or stacking into its own entry.
			for (int empireIndex = 0; empireIndex < Gui.Game.Empires.Length; empireIndex++)
			{
				Empire empire = Gui.Game.Empires[empireIndex];
				this.RecordEventForEmpire(e.RaisedEvent, empire);
			}
		}
	}

	// Callback function that counts down each notification's remaining turns and dismisses it when none are left.
	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Reacts only to the exact FinishedAndLocked state type, so the countdown runs once per
		// locked turn end.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked))
		{
			for (int empireIndex = 0; empireIndex < this.guiNotificationsByEmpireIndex.Length; empireIndex++)
			{
				List<GuiNotification> empireGuiNotifications = this.guiNotificationsByEmpireIndex[empireIndex];
				// Walks backwards because dismissing removes the entry from this list. For
				// example, a notification with TurnsBeforeAutoDismiss 2 drops to 1 after one turn
				// and to 0 after the next, and is then dismissed.
				for (int notificationIndex = empireGuiNotifications.Count - 1; notificationIndex >= 0; notificationIndex--)
				{
					empireGuiNotifications[notificationIndex].TurnsBeforeAutoDismiss--;
					if (empireGuiNotifications[notificationIndex].TurnsBeforeAutoDismiss <= 0)
					{
						// Non-dismissible notifications are not removed, so their counter keeps
						// dropping below zero each turn.
						this.DismissGuiNotification(empireGuiNotifications[notificationIndex]);
					}
				}
			}
		}
	}

	// Validation method called before ending a player's turn.
	private bool EndTurnValidator(bool force)
	{
		// Scans the player's list in order and blocks on the first blocker found.
		List<GuiNotification> guiNotifications = this.guiNotificationsByEmpireIndex[Gui.PlayerEmpire.Index];
		for (int notificationIndex = 0; notificationIndex < guiNotifications.Count; notificationIndex++)
		{
			GuiNotification guiNotification = guiNotifications[notificationIndex];
			// A hard blocker always stops the turn; a soft blocker stops it only when force is
			// false. For example, force true with a soft-only notification lets the turn end.
			if (!force && guiNotification.SoftEndTurnBlocker || guiNotification.HardEndTurnBlocker)
			{
				// The blocker is shown without hiding the others. The turn stays blocked even if
				// ShowGuiNotification refuses it because of a pause or disabled display.
				this.ShowGuiNotification(guiNotification);
				return false;
			}
		}
		return true;
	}
	#endregion
	#endregion
}
