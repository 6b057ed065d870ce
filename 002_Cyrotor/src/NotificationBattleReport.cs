/*
 * Represents the report shown to one empire after a battle. Bind refuses simple encounters and
 * encounters with fewer than two groups. It records the encounter GUID, the notified empire's
 * group as the left side and the other as the right. It also records, at that moment, whether each
 * main hero of the leading empire was injured. Encounter resolves and caches the entity from the
 * game entity repository, while GetEncounter queries the encounter repository on every call. Only
 * the encounter GUID is saved as an attribute.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationBattleReport : GuiNotification
{
	public NotificationBattleReport()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<BattleReportNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override bool SkipSerialization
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
			// The location can be shown only while the encounter can still be resolved from its
			// GUID.
			return this.Encounter != null;
		}
	}

	public GameEntityGUID EncounterGUID { get; private set; }

	public Encounter Encounter
	{
		get
		{
			// The reference is cached only when the lookup finds it; a miss leaves it null, so the
			// next read tries again.
			if (this.encounter == null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				gameEntityRepositoryService.TryGetValue<Encounter>(this.EncounterGUID, out this.encounter);
			}
			return this.encounter;
		}
	}

	public int LeftEmpireGroupIndex { get; private set; }

	public int RightEmpireGroupIndex { get; private set; }

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventBattleReport eventBattleReport = gameEvent as EventBattleReport;
		if (eventBattleReport == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Simple encounters produce no battle report.
		if (eventBattleReport.Encounter.IsSimpleEncounter)
		{
			return false;
		}
		this.EncounterGUID = eventBattleReport.Encounter.GUID;
		if (eventBattleReport.Encounter.Groups.Length < 2)
		{
			Gui.LogError("Trying to bind a NotificationBattleReport with less than 2 groups.");
			return false;
		}
		Cyrotor.Unity.Event.EmpireEvent empireEvent = gameEvent as Cyrotor.Unity.Event.EmpireEvent;
		// The notified empire's own group becomes the left side; -1 means it has no group in this
		// encounter.
		this.LeftEmpireGroupIndex = eventBattleReport.Encounter.GetGroupIndexByEmpireIndex(empireEvent.Empire.Index);
		if (this.LeftEmpireGroupIndex == -1)
		{
			Gui.LogWarning("Trying to bind a NotificationBattleReport for a player that is not directly involved.");
			return false;
		}
		// Only two sides are shown: left 0 gives right 1, and any other left index gives right 0
		// (e.g. left 2, right 0).
		this.RightEmpireGroupIndex = ((this.LeftEmpireGroupIndex == 0) ? 1 : 0);
		EncounterGroup encounterGroup = eventBattleReport.Encounter.Groups[this.LeftEmpireGroupIndex];
		// Only contenders belonging to the group leader's empire are scanned. Reinforcement
		// garrisons and garrisons without a hero are skipped. A hero GUID added twice would make
		// Dictionary.Add throw.
		for (int i = 0; i < encounterGroup.Contenders.Count; i++)
		{
			EncounterContender encounterContender = encounterGroup.Contenders[i];
			if (encounterContender.Empire.Index == encounterGroup.Leader.Empire.Index)
			{
				for (int j = 0; j < encounterContender.Garrisons.Length; j++)
				{
					if (!encounterContender.Garrisons[j].Reinforcement && encounterContender.Garrisons[j].Hero != null)
					{
						this.MainHeroesAndInjuredState.Add(encounterContender.Garrisons[j].Hero.GUID, encounterContender.Garrisons[j].Hero.IsInjured());
					}
				}
			}
		}
		return true;
	}

	public override string GetTitle()
	{
		Encounter encounter = this.GetEncounter();
		if (encounter == null)
		{
			return "Unknown encounter";
		}
		// These checks protect the Groups[0], Groups[1] and Leader accesses made below.
		if (encounter.Groups.Length < 2 || encounter.Groups[0].Leader == null || encounter.Groups[1].Leader == null)
		{
			return "Inconsistent groups in encounter " + encounter.GUID;
		}
		GameNode orbit = encounter.Orbit;
		if (orbit == null)
		{
			return "Unknown star system in encounter " + encounter.GUID;
		}
		Empire empire = null;
		EncounterGarrison encounterGarrison = null;
		// The last attacker or defender group whose leader is not the player empire supplies the
		// opposing empire and its main garrison.
		for (int i = 0; i < encounter.Groups.Length; i++)
		{
			if (encounter.Groups[i].Role == EncounterGroupRole.Attacker || encounter.Groups[i].Role == EncounterGroupRole.Defender)
			{
				if (encounter.Groups[i].Leader.Empire != Gui.PlayerEmpire)
				{
					empire = encounter.Groups[i].Leader.DisplayedEmpire;
					encounterGarrison = encounter.Groups[i].GetMainGarrison();
				}
			}
		}
		GuiEmpire guiEmpire = new GuiEmpire(empire);
		// The title shows the opposing leader and faction, seen from the player's empire, followed
		// by the highlighted star system name.
		return Gui.Localize(this.guiElement.Title, new object[]
		{
			guiEmpire.GetLeaderAndFaction(encounterGarrison.GarrisonGUID, Gui.PlayerEmpire, false, true),
			Gui.HighlightText(orbit.LocalizedName)
		});
	}

	public override string GetDescription()
	{
		return base.GetDescription();
	}

	public override void ShowLocation()
	{
		if (this.Encounter != null)
		{
			Encounter encounter = this.Encounter;
			// The camera moves to the encounter's orbit only when the encounter has at least two
			// groups.
			if (encounter != null && encounter.Groups.Length >= 2)
			{
				Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel((Vector3)encounter.Orbit.GalaxyPosition);
			}
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The key is "EncounterGUI" as written; renaming it would stop attributes written under
		// the old key from being read back.
		this.EncounterGUID = serializer.SerializeAttribute<GameEntityGUID>("EncounterGUI", this.EncounterGUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	/// <summary>
	/// Unlike the Encounter property, this result is not cached. It returns null when the service
	/// is absent or the GUID is unknown.
	/// </summary>
	public Encounter GetEncounter()
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		Encounter result;
		if (encounterRepositoryService != null && encounterRepositoryService.TryGetValue(this.EncounterGUID, out result))
		{
			return result;
		}
		return null;
	}

	private Encounter encounter;

	public Dictionary<GameEntityGUID, bool> ExpandToggleStatesByReinforcements = new Dictionary<GameEntityGUID, bool>();

	/// <summary>
	/// Maps each main hero's GUID to whether that hero was injured when Bind ran.
	/// </summary>
	public Dictionary<GameEntityGUID, bool> MainHeroesAndInjuredState = new Dictionary<GameEntityGUID, bool>();
}
