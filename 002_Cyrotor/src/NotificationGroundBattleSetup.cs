/*
 * Lets the player pick a ground battle strategy before the battle runs, optionally under a time
 * limit. Bind takes the battle and empire, presets the selected play from the player's side and
 * starts the timer. Load subscribes to the battle's finish, report and auto-start events, and
 * Unload removes them. A finish or a report dismisses the notification, and an auto-start launches
 * the battle for the player's empire. DoStartBattle sends the selected play as the strategy of the
 * player's side. It blocks ending the turn and refuses to load once serialized.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;

public class NotificationGroundBattleSetup : NotificationBattleSetupCommon
{
	/// <summary>
	/// Set by SerializeAttributes. Once it is true, Load fails, so a serialized instance does not
	/// reattach to a battle.
	/// </summary>
	private bool obsolete;

	public GroundBattle GroundBattle { get; private set; }

	public Empire Empire { get; private set; }

	public StaticString SelectedPlay { get; set; }

	public double TimerStart { get; private set; }

	public override bool IsDismissible
	{
		get
		{
			// The notification can only be dismissed once the battle has been computed this turn.
			return this.GroundBattle != null && this.GroundBattle.HasBeenComputedForThisTurn();
		}
	}

	public override bool HardEndTurnBlocker
	{
		get
		{
			return true;
		}
	}

	public override bool HasLocation
	{
		get
		{
			return !(this.GroundBattle == null);
		}
	}

	public override bool WatchBattle
	{
		get
		{
			// The watch toggle is stored in the application registry under the setup window's path
			// and reads as true when unset.
			return Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, true);
		}
		set
		{
			Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, value);
		}
	}

	public override bool SkipSerialization
	{
		get
		{
			return true;
		}
	}

	public NotificationGroundBattleSetup()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<GroundBattleSetupNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override float GetTimeLeftRatio()
	{
		if (base.IsTimeLimited && base.TimerDuration > 0f)
		{
			// Returns the fraction of time remaining: with a duration of 30 and 15 elapsed, it
			// returns 0.5. It drops below 0 once the elapsed time passes the duration.
			return 1f - (float)(Game.Time - this.TimerStart) / base.TimerDuration;
		}
		return 0f;
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventGroundBattleSetup eventGroundBattleSetup = gameEvent as EventGroundBattleSetup;
		if (eventGroundBattleSetup == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.GroundBattle = eventGroundBattleSetup.GroundBattle;
		this.Empire = (eventGroundBattleSetup.Empire as Empire);
		// Presets the play from the strategy of the player's side. If the player is on neither
		// side, SelectedPlay keeps its current value.
		if (Gui.PlayerEmpire.Index == this.GroundBattle.AttackerEmpire.Index)
		{
			this.SelectedPlay = this.GroundBattle.AttackerStrategy;
		}
		else if (Gui.PlayerEmpire.Index == this.GroundBattle.DefenderEmpire.Index)
		{
			this.SelectedPlay = this.GroundBattle.DefenderStrategy;
		}
		// SetupTimeLimit is treated as an absolute game time, and the duration is what remains
		// from now: a limit of 130 at time 100 gives 30.
		base.IsTimeLimited = (this.GroundBattle.SetupTimeLimit > 0.0);
		if (base.IsTimeLimited)
		{
			this.TimerStart = Game.Time;
			base.TimerDuration = (float)(this.GroundBattle.SetupTimeLimit - this.TimerStart);
		}
		return true;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		if (this.obsolete)
		{
			return false;
		}
		if (this.GroundBattle != null)
		{
			this.GroundBattle.OnGroundBattleFinished += new GroundBattle.GroundBattleEvent(this.GroundBattle_OnGroundBattleFinished);
			this.GroundBattle.OnGroundBattleBattleReportReceived += new GroundBattle.GroundBattleEvent(this.GroundBattle_OnGroundBattleReportReceived);
			this.GroundBattle.OnGroundBattleAutoStart += new GroundBattle.GroundBattleEvent(this.GroundBattle_OnGroundBattleAutoStart);
		}
		return true;
	}

	public override void Unload()
	{
		if (this.GroundBattle != null)
		{
			this.GroundBattle.OnGroundBattleFinished -= new GroundBattle.GroundBattleEvent(this.GroundBattle_OnGroundBattleFinished);
			this.GroundBattle.OnGroundBattleBattleReportReceived -= new GroundBattle.GroundBattleEvent(this.GroundBattle_OnGroundBattleReportReceived);
			this.GroundBattle.OnGroundBattleAutoStart -= new GroundBattle.GroundBattleEvent(this.GroundBattle_OnGroundBattleAutoStart);
		}
		base.Unload();
	}

	public override string GetTitle()
	{
		// Uses the same opposing-side choice as the battle report title, but without coloring and
		// with the last flag set to true.
		bool playerNotAttacker = this.GroundBattle.AttackerEmpire != Gui.PlayerEmpire;
		Empire empire = playerNotAttacker ? this.GroundBattle.DisplayedAttackerEmpire : this.GroundBattle.DefenderEmpire;
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
		string leaderAndFaction;
		if (playerNotAttacker)
		{
			leaderAndFaction = guiEmpire.GetLeaderAndFaction(this.GroundBattle.AttackerFleetGUID, Gui.PlayerEmpire, false, true);
		}
		else
		{
			leaderAndFaction = guiEmpire.GetLeaderAndFaction(this.GroundBattle.DefenderColonizedStarSystemGUID, Gui.PlayerEmpire, false, true);
		}
		return Gui.Localize(this.guiElement.Description, new object[]
		{
			leaderAndFaction,
			Gui.HighlightText(this.GroundBattle.DefenderNode.LocalizedName)
		});
	}

	public override void ShowLocation()
	{
		if (this.GroundBattle != null && this.GroundBattle.DefenderNode != null)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.GroundBattle.DefenderNode.GalaxyPosition);
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Marks the instance obsolete on any attribute serialization, read or write, so Load
		// rejects it afterwards.
		this.obsolete = true;
	}

	protected override bool DoStartBattle()
	{
		// Any player who is not the attacker has the selection applied as the defender strategy.
		if (Gui.PlayerEmpire == this.GroundBattle.AttackerEmpire)
		{
			this.GroundBattle.SelectAttackerStrategy(this.SelectedPlay);
		}
		else
		{
			this.GroundBattle.SelectDefenderStrategy(this.SelectedPlay);
		}
		return true;
	}

	private void GroundBattle_OnGroundBattleFinished(GroundBattle groundBattle)
	{
		this.Dismiss();
	}

	private void GroundBattle_OnGroundBattleReportReceived(GroundBattle groundBattle)
	{
		this.Dismiss();
	}

	private void GroundBattle_OnGroundBattleAutoStart(GroundBattle groundBattle)
	{
		// Auto-start only starts the battle and plays the sound when this notification's empire is
		// the player's empire.
		if (this.Empire == Gui.PlayerEmpire)
		{
			base.StartBattle();
			Gui.PlaySound(1515154789u);
		}
	}
}
