/*
 * Drives the pre-battle setup notification for the active player. The constructor reads the
 * lobby's auto-start timer settings. Bind stores the encounter, which subscribes to its state
 * changes, plus its GUID and the left and right group indices; Unbind removes that subscription.
 * The player confirms through the base StartBattle or Retreat, which call DoStartBattle or
 * DoRetreat here. These post the player's mode order and, when the player leads the group, the
 * group setup order. Encounter state changes dismiss the notification, and it can be dismissed
 * only once the encounter has left Setup.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class NotificationBattleSetup : NotificationBattleSetupCommon
{
	public NotificationBattleSetup()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<BattleSetupNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
		// session is already set here, because the base constructor runs before this body.
		this.IsTimeLimited = this.session.GetLobbyData<bool>(LobbyData.GameSettings.BattleAutoStartTimer, false);
		this.TimerDuration = this.session.GetLobbyData<float>(LobbyData.GameSettings.BattleAutoStartTimerDuration, 0f);
	}

	public override bool SkipSerialization
	{
		get
		{
			return true;
		}
	}

	public override bool IsDismissible
	{
		get
		{
			// Dismissal stays blocked while the encounter is in the Setup state.
			return this.Encounter.State != EncounterState.Setup;
		}
	}

	public override bool HardEndTurnBlocker
	{
		get
		{
			return true;
		}
	}

	public GameEntityGUID EncounterGUID { get; private set; }

	public int LeftEmpireGroupIndex { get; private set; }

	public int RightEmpireGroupIndex { get; private set; }

	public EncounterMode EncounterMode
	{
		get
		{
			// Watching the battle means manual mode; otherwise the battle resolves automatically.
			return this.WatchBattle ? EncounterMode.Manual : EncounterMode.Auto;
		}
	}

	private Encounter Encounter
	{
		get
		{
			return this.privateEncounter;
		}
		set
		{
			// The handler moves from the old encounter to the new one, so at most one encounter
			// reports state changes here; assigning null only detaches.
			if (this.privateEncounter != null)
			{
				this.privateEncounter.StateChanged -= this.Encounter_StateChanged;
			}
			this.privateEncounter = value;
			if (this.privateEncounter != null)
			{
				this.privateEncounter.StateChanged += this.Encounter_StateChanged;
			}
		}
	}

	public EncounterGarrisonSetup SelectedReinforcementGarrisonSetup;

	public override float GetTimeLeftRatio()
	{
		// Worked example: 15 remaining over a 30 duration gives 0.5. Without a time limit, or with
		// a zero duration, the result is 0, which avoids dividing by zero.
		if (this.IsTimeLimited && this.TimerDuration > 0f)
		{
			return (float)this.Encounter.BattleAutoStartRemainingTime / this.TimerDuration;
		}
		return 0f;
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventBattleSetup eventBattleSetup = gameEvent as EventBattleSetup;
		if (eventBattleSetup == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Assigning through the Encounter property subscribes this notification to the encounter's
		// state changes.
		this.Encounter = eventBattleSetup.Encounter;
		this.EncounterGUID = eventBattleSetup.Encounter.GUID;
		if (eventBattleSetup.Encounter.Groups.Length < 2)
		{
			Gui.LogError("Trying to bind a NotificationBattleReport with less than 2 groups.");
			return false;
		}
		Cyrotor.Unity.Event.EmpireEvent empireEvent = gameEvent as Cyrotor.Unity.Event.EmpireEvent;
		this.LeftEmpireGroupIndex = eventBattleSetup.Encounter.GetGroupIndexByEmpireIndex(empireEvent.Empire.Index);
		if (this.LeftEmpireGroupIndex == -1)
		{
			Gui.LogWarning("Trying to bind a NotificationBattleReport for a player that is not directly involved.");
			return false;
		}
		// As in the battle report, only two sides exist: left 0 gives right 1, and any other left
		// index gives right 0.
		this.RightEmpireGroupIndex = ((this.LeftEmpireGroupIndex == 0) ? 1 : 0);
		return true;
	}

	public override void Unbind()
	{
		// The state-change handler is detached before the base class unbinds.
		this.Encounter = null;
		base.Unbind();
	}

	public override string GetTitle()
	{
		Encounter encounter = this.GetEncounter();
		if (encounter == null)
		{
			return "Unknown encounter";
		}
		if (encounter.Groups.Length < 2 || encounter.Groups[0].Leader == null || encounter.Groups[1].Leader == null)
		{
			return "Inconsistent groups in encounter " + encounter.GUID;
		}
		GameNode orbit = encounter.Orbit;
		if (orbit == null)
		{
			return "Unknown star system in encounter " + encounter.GUID;
		}
		GuiEmpire guiEmpire = null;
		EncounterGarrisonSetup encounterGarrisonSetup = null;
		// The last opposing attacker or defender group wins. Its garrison setup is the first
		// garrison of its first contender setup, if both lists are non-empty.
		for (int i = 0; i < encounter.Groups.Length; i++)
		{
			if (encounter.Groups[i].Role == EncounterGroupRole.Attacker || encounter.Groups[i].Role == EncounterGroupRole.Defender)
			{
				if (encounter.Groups[i].Leader.Empire != Gui.PlayerEmpire)
				{
					guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(encounter.Groups[i].Leader.DisplayedEmpire);
					if (encounter.Groups[i].Setup.ContenderSetups.Count > 0 && encounter.Groups[i].Setup.ContenderSetups[0].GarrisonSetups.Count > 0)
					{
						encounterGarrisonSetup = encounter.Groups[i].Setup.ContenderSetups[0].GarrisonSetups[0];
					}
				}
			}
		}
		string leaderAndFaction;
		// Without a garrison setup, the leader and faction text is built without a garrison GUID.
		if (encounterGarrisonSetup != null)
		{
			leaderAndFaction = guiEmpire.GetLeaderAndFaction(encounterGarrisonSetup.GarrisonGUID, Gui.PlayerEmpire, false, true);
		}
		else
		{
			leaderAndFaction = guiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true);
		}
		return Gui.Localize(this.guiElement.Title, new object[]
		{
			leaderAndFaction,
			Gui.HighlightText(orbit.LocalizedName)
		});
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.EncounterGUID = serializer.SerializeAttribute<GameEntityGUID>("EncounterGUI", this.EncounterGUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	public Encounter GetEncounter()
	{
		// The cached encounter comes first. On a successful lookup the result is stored through
		// the property, which also subscribes to its state changes.
		if (this.Encounter != null)
		{
			return this.Encounter;
		}
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		Encounter result;
		if (encounterRepositoryService != null && encounterRepositoryService.TryGetValue(this.EncounterGUID, out result))
		{
			this.Encounter = result;
			return result;
		}
		return null;
	}

	protected override bool DoStartBattle()
	{
		// After HasBattleStarted is set, further calls post nothing and return false.
		if (!base.HasBattleStarted)
		{
			IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
			Encounter encounter;
			if (encounterRepositoryService != null && encounterRepositoryService.TryGetValue(this.EncounterGUID, out encounter))
			{
				Cyrotor.Unity.Game.Empire empire = Gui.GetActivePlayerController().Empire;
				EncounterGroup groupByEmpireIndex = encounter.GetGroupByEmpireIndex(empire.Index);
				// Every empire posts its own contender mode, but only the group leader also
				// submits the group's setup.
				OrderSetEncounterContendersMode order = new OrderSetEncounterContendersMode(encounter.GUID, groupByEmpireIndex.Index, empire.Index, this.EncounterMode);
				Gui.GetActivePlayerController().PostOrder(order);
				if (groupByEmpireIndex.Leader.Empire.Index == empire.Index)
				{
					OrderSubmitEncounterGroupSetup groupSetupOrder = new OrderSubmitEncounterGroupSetup(encounter.GUID, groupByEmpireIndex.Index, groupByEmpireIndex.Setup, false);
					Gui.GetActivePlayerController().PostOrder(groupSetupOrder);
				}
				if (this.WatchBattle)
				{
					// When the battle is watched, the prism game service, if registered, is told
					// so.
					IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
					if (prismGameService != null)
					{
						prismGameService.Notify(PrismDataType.BattleWatched, null, this.Encounter);
					}
				}
				// Returning true makes the base class set HasBattleStarted and raise
				// BattleStarted. A missing service or unknown encounter returns false instead.
				return true;
			}
		}
		return false;
	}

	protected override bool DoRetreat()
	{
		if (!base.HasBattleStarted)
		{
			IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
			Encounter encounter;
			if (encounterRepositoryService != null && encounterRepositoryService.TryGetValue(this.EncounterGUID, out encounter))
			{
				Cyrotor.Unity.Game.Empire empire = Gui.GetActivePlayerController().Empire;
				EncounterGroup groupByEmpireIndex = encounter.GetGroupByEmpireIndex(empire.Index);
				// Retreat follows the same order flow, except the mode posted is Retreat and not
				// the watch-based mode.
				OrderSetEncounterContendersMode order = new OrderSetEncounterContendersMode(encounter.GUID, groupByEmpireIndex.Index, empire.Index, EncounterMode.Retreat);
				Gui.GetActivePlayerController().PostOrder(order);
				if (groupByEmpireIndex.Leader.Empire.Index == empire.Index)
				{
					OrderSubmitEncounterGroupSetup groupSetupOrder = new OrderSubmitEncounterGroupSetup(encounter.GUID, groupByEmpireIndex.Index, groupByEmpireIndex.Setup, false);
					Gui.GetActivePlayerController().PostOrder(groupSetupOrder);
				}
				return true;
			}
		}
		return false;
	}

	private void Encounter_StateChanged(object sender, EncounterStateChangedEventArgs e)
	{
		// Loading dismisses only when the player chose to watch. Setup does nothing, and the
		// report, validated and finished states always dismiss.
		switch (e.State)
		{
		case EncounterState.Loading:
			if (this.WatchBattle)
			{
				this.Dismiss();
			}
			break;
		case EncounterState.Setup:
			break;
		case EncounterState.Report:
		case EncounterState.ReportValidated:
		case EncounterState.Finished:
			this.Dismiss();
			break;
		}
	}

	/// <summary>
	/// Backing field for Encounter; assign through the property so the state-change subscription
	/// stays consistent.
	/// </summary>
	private Encounter privateEncounter;

	public System.Collections.Generic.Dictionary<GameEntityGUID, bool> ExpandToggleStatesByReinforcements = new System.Collections.Generic.Dictionary<GameEntityGUID, bool>();
}
