/*
 * Base for battle setup notifications. It holds the game session, the auto-start timer settings
 * and the watch-battle preference. StartBattle and Retreat call the subclass's DoStartBattle or
 * DoRetreat. When either returns true, HasBattleStarted is set and BattleStarted is raised.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;

public abstract class NotificationBattleSetupCommon : GuiNotification
{
	protected NotificationBattleSetupCommon()
	{
		this.HasBattleStarted = false;
		this.CanBeDelayed = false;
		ISessionService sessionService = Services.GetService<ISessionService>();
		Game.AssertNotNull(sessionService);
		this.session = (sessionService.Session as Session);
		Game.AssertNotNull(this.session);
	}

	public event Action BattleStarted;

	public override bool HasLocation
	{
		get
		{
			return true;
		}
	}

	public bool IsTimeLimited { get; protected set; }

	public float TimerDuration { get; protected set; }

	public virtual bool WatchBattle
	{
		get
		{
			// The preference lives in the application registry under the setup window's path, so
			// the window and this notification share one value.
			return Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(BattleSetupNotificationWindow.WatchSpaceBattleToggleRegistryPath, true);
		}
		set
		{
			Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(BattleSetupNotificationWindow.WatchSpaceBattleToggleRegistryPath, value);
		}
	}

	protected bool HasBattleStarted { get; private set; }

	public abstract float GetTimeLeftRatio();

	public void StartBattle()
	{
		if (this.DoStartBattle())
		{
			this.HasBattleStarted = true;
			if (this.BattleStarted != null)
			{
				this.BattleStarted();
			}
		}
	}

	public void Retreat()
	{
		if (this.DoRetreat())
		{
			// A retreat also sets HasBattleStarted and raises BattleStarted, so listeners cannot
			// tell it apart from a start through this event alone.
			this.HasBattleStarted = true;
			if (this.BattleStarted != null)
			{
				this.BattleStarted();
			}
		}
	}

	protected abstract bool DoStartBattle();

	protected virtual bool DoRetreat()
	{
		// The default returns false, so Retreat has no effect unless a subclass overrides this.
		return false;
	}

	protected Session session;
}
