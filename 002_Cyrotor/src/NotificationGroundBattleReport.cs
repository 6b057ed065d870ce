/*
 * Reports a finished ground battle in its own report window. Bind keeps the battle's GUID and the
 * war exhaustion difference. The battle itself is resolved from the repository service on demand.
 * Load copies the battle's report and subscribes to its finish event, and Unload removes that
 * subscription. The title names the opposing leader and the defending node. The notification
 * dismisses itself when the title cannot resolve the battle or when the battle finishes in one of
 * three aborted states.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationGroundBattleReport : GuiNotification
{
	/// <summary>
	/// Cache for the GroundBattle property, which stays null until a repository lookup succeeds.
	/// </summary>
	private GroundBattle groundBattle;

	public override bool HasLocation
	{
		get
		{
			return !(this.GroundBattle == null);
		}
	}

	public GameEntityGUID GroundBattleGUID { get; private set; }

	public GroundBattle GroundBattle
	{
		get
		{
			// A failed lookup leaves the cache null, so each later access queries the repository
			// again.
			if (this.groundBattle == null)
			{
				IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
				if (groundBattleRepositoryService != null)
				{
					groundBattleRepositoryService.TryGetValue(this.GroundBattleGUID, out this.groundBattle);
				}
			}
			return this.groundBattle;
		}
	}

	public GroundBattleBattleReport BattleReport { get; private set; }

	public float WarExhaustTrendDifference { get; private set; }

	public NotificationGroundBattleReport()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<GroundBattleReportNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventGroundBattleReport eventGroundBattleReport = gameEvent as EventGroundBattleReport;
		if (eventGroundBattleReport == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.GroundBattleGUID = eventGroundBattleReport.GroundBattle.GUID;
		this.WarExhaustTrendDifference = eventGroundBattleReport.WarExhaustTrendDifference;
		return true;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// Load fails when the battle cannot be found or has no report yet, so BattleReport only
		// comes from a resolved battle.
		if (this.GroundBattle != null)
		{
			if (this.GroundBattle.BattleReport != null)
			{
				this.BattleReport = this.GroundBattle.BattleReport;
			}
			else
			{
				return false;
			}
			this.GroundBattle.OnGroundBattleFinished += new GroundBattle.GroundBattleEvent(this.GroundBattle_OnGroundBattleFinished);
		}
		else
		{
			return false;
		}
		return true;
	}

	public override void Unload()
	{
		if (this.GroundBattle != null)
		{
			this.GroundBattle.OnGroundBattleFinished -= new GroundBattle.GroundBattleEvent(this.GroundBattle_OnGroundBattleFinished);
		}
		base.Unload();
	}

	public override string GetTitle()
	{
		// Dismisses the notification and returns an empty title when the battle, its defender node
		// or either empire is missing.
		if (this.DismissIfInvalid())
		{
			return string.Empty;
		}
		// The title shows the other side. When the player is not the attacker, it uses the
		// displayed attacker empire with the attacker fleet; otherwise it uses the defender empire
		// with the defending system.
		bool isPlayerNotAttacker = this.GroundBattle.AttackerEmpire != Gui.PlayerEmpire;
		Empire empire = isPlayerNotAttacker ? this.GroundBattle.DisplayedAttackerEmpire : this.GroundBattle.DefenderEmpire;
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
		string text;
		if (isPlayerNotAttacker)
		{
			text = Gui.ColorizeText(guiEmpire.GetLeaderAndFaction(this.GroundBattle.AttackerFleetGUID, Gui.PlayerEmpire, false, false), guiEmpire.Empire.DefaultColor);
		}
		else
		{
			text = Gui.ColorizeText(guiEmpire.GetLeaderAndFaction(this.GroundBattle.DefenderColonizedStarSystemGUID, Gui.PlayerEmpire, false, false), guiEmpire.Empire.DefaultColor);
		}
		// The element's description text serves as the format here, taking the colored leader and
		// faction and then the highlighted defender node name.
		return Gui.Localize(this.guiElement.Description, new object[]
		{
			text,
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
		// The GUID is the only state saved here, under the key GroundBattleGUI. Renaming the key
		// would stop existing data from being read back.
		this.GroundBattleGUID = serializer.SerializeAttribute<GameEntityGUID>("GroundBattleGUI", this.GroundBattleGUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	public bool DismissIfInvalid()
	{
		if (this.GroundBattle == null || this.GroundBattle.DefenderNode == null || this.GroundBattle.AttackerEmpire == null || this.GroundBattle.DefenderEmpire == null)
		{
			this.Dismiss();
			return true;
		}
		return false;
	}

	private void GroundBattle_OnGroundBattleFinished(GroundBattle groundBattle)
	{
		// Only these three aborted states dismiss the report; any other finish state keeps it.
		switch (groundBattle.State)
		{
		case GroundBattleState.Aborted_ColonizedStarSystemNotExistingAnymore:
		case GroundBattleState.Aborted_DiplomaticRelationChange:
		case GroundBattleState.Aborted_AttackerEliminated:
			this.Dismiss();
			break;
		}
	}
}
