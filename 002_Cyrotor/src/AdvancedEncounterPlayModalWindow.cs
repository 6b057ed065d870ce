/*
 * Runs the modal where the player prepares a battle against one enemy group: choosing a battle
 * play, reordering ship distribution, comparing fleet stats, then starting the battle or
 * retreating. NotificationBattleSetup must be assigned before the window is shown. Its setter
 * hooks BattleStarted, and OnBeginShow reads the encounter from it and picks the player and enemy
 * groups by the left and right indices. OnBeginShow then builds both play card rows, binds the
 * info, setup and 3D panels, and computes stats from one snapshot of ship data. OnEndShow reveals
 * and animates the content, and OnBeginHide and OnEndHide undo the subscriptions and bindings.
 * Back, battle auto-start and battle-started all close the window through HandleInput with the
 * Exit action.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

using UnityEngine;
using SimulationModifierDescriptors = Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using EventService = Cyrotor.Unity.Event.IEventService;
using IGameService = Cyrotor.Unity.Game.IGameService;

/// <summary>
/// The lifecycle overrides do all setup and teardown; the private methods ending in Cb are
/// callbacks taking the clicked GameObject, and two of them are wired by method name in
/// BindPlayCard.
/// </summary>
public class AdvancedEncounterPlayModalWindow : GuiModalWindow, ISelectedEncounterPlayProvider
{
	#region Constantes

	/// <summary>
	/// Caps how many of the enemy's recorded plays against this player are listed; with five
	/// records only the first three are shown.
	/// </summary>
	public const int EnemyPlaysCount = 3;

	#endregion

	#region Fields

	#region Prefabs

	/// <summary>
	/// The full card prefab is used for the player's selectable plays and for the single enlarged
	/// enemy card shown on hover.
	/// </summary>
	public Transform PlayCardPrefab;
	/// <summary>
	/// The simple prefab is used only for the enemy's row of recent plays.
	/// </summary>
	public Transform PlayCardSimplePrefab;

	#endregion

	#region AgeTransforms

	public AgePrimitiveLabel WindowTitleLabel;
	public AgePrimitiveLabel LocationLabel;
	public AgePrimitiveLabel ArenaNameLabel;
	public AgePrimitiveLabel ContenderInfoLabel;
	public AgePrimitiveLabel PlayerContenderLabel;
	public AgePrimitiveLabel EnemyContenderLabel;

	public AgeControlToggle ShowYourFleetsToggle;
	public BattleGroupInfoPanel PlayerBattleGroupInfoPanel;
	public BattleGroupSetupPanel PlayerBattleGroupSetupPanel;
	public AgeControlToggle ShowEnemyFleetsToggle;
	public BattleGroupInfoPanel EnemyBattleGroupInfoPanel;
	public BattleGroupSetupPanel EnemyBattleGroupSetupPanel;
	public AgeTransform PlayerPlaySelectionTable;
	public AgeTransform EnemyPlaySelectionTable;
	public AgeTransform EnemyDeckGroup;
	public AgeTransform EnemyBattlePlayCardContainer;

	public AgeTransform Container3D;
	public EncounterPlayScreen3D EncounterPlayScreen3D;

	public AgeTransform SortingButtonsGroup;
	public AgeTransform BestRangeSortingButton;
	public AgeTransform OptimalSortingButton;
	public AgeTransform BalancedSortingButton;
	public AgeTransform SelectedDistributionMethodIcon;

	public AgeTransform StatsTogglesGroup;
	/// <summary>
	/// StatsToggles and StatsPanels are parallel arrays: toggle i shows panel i, so both need the
	/// same length and selectedStatsPanelIndex must be valid in each.
	/// </summary>
	public AgeControlToggle[] StatsToggles;
	public AgeTransform[] StatsPanels;
	public BattlePowerGauge BattlePowerGauge;
	public BattlePowerGauge EnergyPowerGauge;
	public BattlePowerGauge PhysicalPowerGauge;
	public BattlePowerGauge ShortRangePowerGauge;
	public BattlePowerGauge MediumRangePowerGauge;
	public BattlePowerGauge LongRangePowerGauge;

	public AgeControlToggle WatchBattleToggle;
	public AgeTransform StartBattleButton;
	public AgeTransform TimerGauge;

	public AgeTransform ArenaInfo;

	public AgeTransform PlayerPlaySelectionTableHighlightContainer;
	public AgeTransform EnemyPlaySelectionTableHighlightContainer;

	public AgePrimitiveLabel FightersStanceRatioLabel;
	#endregion

	#region Timers

	/// <summary>
	/// Handle of the running timer coroutine, kept so LaunchTimer can stop it before starting a new
	/// one; the coroutine clears it when it ends.
	/// </summary>
	private UnityEngine.Coroutine timerCoroutine;

	#endregion

	#region Params

	private NotificationBattleSetup notificationBattleSetup;

	/// <summary>
	/// Index into availablePlaysForPlayer, which is also the index of the matching child in
	/// PlayerPlaySelectionTable because both are built in the same order.
	/// </summary>
	int selectedPlayerPlayIndex;
	List<PlaySelectionData> availablePlaysForPlayer;

	/// <summary>
	/// Up to EnemyPlaysCount plays the enemy leader chose earlier against the player's empire, read
	/// from its DepartmentOfDefense.
	/// </summary>
	List<PlaySelectionData> lastChosenPlaysForEnemy;

	/// <summary>
	/// Backing field for the lazily created hover card; stays null until the first enemy card is
	/// hovered.
	/// </summary>
	private BattlePlayCard enemyBattlePlayCard;

	/// <summary>
	/// Never reset on hide, so the stats panel last chosen reopens on the next show; it starts at
	/// 0.
	/// </summary>
	int selectedStatsPanelIndex;

	/// <summary>
	/// GUID of the encounter from the previous show; it decides whether intro animations replay and
	/// how long DelayedRefresh waits.
	/// </summary>
	private GameEntityGUID lastEncounterGUID;

	#endregion

	#endregion

	#region Properties

	public NotificationBattleSetup NotificationBattleSetup
	{
		get
		{
			return notificationBattleSetup;
		}
		// Unsubscribes from the previous notification before subscribing to the new one, so only
		// the current notification can close this window; assigning the same instance again leaves
		// exactly one subscription.
		set
		{
			if (notificationBattleSetup != null)
			{
				notificationBattleSetup.BattleStarted -= NotificationBattleSetup_BattleStarted;
			}

			notificationBattleSetup = value;

			if (notificationBattleSetup != null)
			{
				notificationBattleSetup.BattleStarted += NotificationBattleSetup_BattleStarted;
			}
		}
	}

	public Encounter Encounter
	{
		get;
		private set;
	}

	/// <summary>
	/// Valid only after OnBeginShow has assigned PlayerEncounterGroup; before that, reading it
	/// dereferences null.
	/// </summary>
	public GameEntityGUID PlayerEncounterEntityGUID
	{
		get { return PlayerEncounterGroup.EncounterEntityGUID; }
	}

	public EncounterGroup PlayerEncounterGroup
	{
		get;
		private set;
	}

	public EncounterGroup EnemyEncounterGroup
	{
		get;
		private set;
	}

	public EncounterPlayDefinition SelectedPlayerPlayDefinition
	{
		get
		{
			// Returns null when there are no plays; after FillAvailablePlaysForPlayer on an empty
			// list the index is 0, which fails the check 0 >= Count 0.
			if (availablePlaysForPlayer == null || selectedPlayerPlayIndex < 0 || selectedPlayerPlayIndex >= availablePlaysForPlayer.Count)
			{
				return null;
			}
			return availablePlaysForPlayer[selectedPlayerPlayIndex].GuiBattlePlayCard.EncounterPlayDefinition;
		}
	}

	private BattlePlayCard EnemyBattlePlayCard
	{
		get
		{
			// Created on first use under EnemyBattlePlayCardContainer and placed at the
			// container's origin; OnBeginShow moves the container below the enemy row.
			if (this.enemyBattlePlayCard == null)
			{
				enemyBattlePlayCard = EnemyBattlePlayCardContainer.InstantiateChild<BattlePlayCard>(PlayCardPrefab, "EnemyPlayCard");

				enemyBattlePlayCard.AgeTransform.X = 0.0f;
				enemyBattlePlayCard.AgeTransform.Y = 0.0f;
			}
			return this.enemyBattlePlayCard;
		}
	}

	private Empire PlayerLeaderEmpire
	{
		get { return PlayerEncounterGroup.Leader.Empire; }
	}

	private Empire EnemyLeaderEmpire
	{
		get { return EnemyEncounterGroup.Leader.Empire; }
	}

	private IEnumerable<IEncounterShipRequestedData> PlayerShipsData
	{
		get;
		set;
	}

	private IEnumerable<IEncounterShipRequestedData> EnemyShipsData
	{
		get;
		set;
	}

	/// <summary>
	/// Passed to the 3D screen on every bind so its tutorial entries are grouped under this window.
	/// </summary>
	private string TutorialKeyPrefix
	{
		get { return "AdvancedPlay"; }
	}

	#endregion

	#region Overrides of GuiPanel

	/// <summary>
	/// Exit and right-click both switch the notification's GUI off before the base panel handles
	/// the input, so every route that closes the window also dismisses the notification.
	/// </summary>
	public override bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.Exit || inputAction == InputAction.RightClick)
		{
			Gui.GuiNotificationService.ToggleGuiNotification(NotificationBattleSetup, false);
		}

		return base.HandleInput(inputAction);
	}

	protected override void OnBeginShow(bool instant)
	{
		// Precondition: the notification must be set through the property before the window is
		// shown.
		Gui.AssertNotNull(this.NotificationBattleSetup);

		Encounter = NotificationBattleSetup.GetEncounter();

		// With no encounter the window hides itself and skips all binding.
		if (Encounter == null)
		{
			Gui.LogWarning("Trying to show a BattleSetupNotificationWindow without any encounter.");
			Gui.GuiService.HideWindow(this);
			return;
		}

		// The player sits on the left index and the enemy on the right index of the encounter's
		// groups.
		PlayerEncounterGroup = Encounter.Groups[NotificationBattleSetup.LeftEmpireGroupIndex];
		EnemyEncounterGroup = Encounter.Groups[NotificationBattleSetup.RightEmpireGroupIndex];

		// Paired with the unsubscription in OnBeginHide, so each show adds exactly one handler.
		PlayerEncounterGroup.Encounter.BattleAutoStart += EncounterContender_BattleAutoStart;

		// Must run after both groups are assigned, since these fill methods read
		// PlayerEncounterGroup, EnemyEncounterGroup and their leader empires.
		FillAvailablePlaysForPlayer(ref selectedPlayerPlayIndex, ref availablePlaysForPlayer);
		FillLastChosenPlaysForEnemy(out lastChosenPlaysForEnemy);

		// When the enemy has no play yet, it defaults to its most recently recorded play against
		// the player, else its first available play, else stays null.
		if (EnemyEncounterGroup.Setup.PlayDefinition == null)
		{
			EncounterPlayDefinition playDef = null;
			if (lastChosenPlaysForEnemy.Count > 0)
			{
				playDef = lastChosenPlaysForEnemy[0].GuiBattlePlayCard.EncounterPlayDefinition;
			}
			else if (EnemyEncounterGroup.AvailablePlays.Count > 0)
			{
				playDef = EnemyEncounterGroup.AvailablePlays[0];
			}

			EnemyEncounterGroup.SetSetupPlay(playDef);
		}

		// Each setup panel is bound with the opposing leader's empire so it can show matchups
		// against that side.
		PlayerBattleGroupSetupPanel.Bind(PlayerEncounterGroup, EnemyLeaderEmpire);
		EnemyBattleGroupSetupPanel.Bind(EnemyEncounterGroup, PlayerLeaderEmpire);

		base.OnBeginShow(instant);

		Dirty = true;

		Container3D.StartAllModifiers(true);

		// Setup panels start hidden; the fleet toggles open them through OnShowReinforcementsCb
		// and OnShowEnemyFleetsCb.
		PlayerBattleGroupSetupPanel.Hide(true);
		EnemyBattleGroupSetupPanel.Hide(true);

		PlayerBattleGroupInfoPanel.Bind(PlayerEncounterGroup);
		EnemyBattleGroupInfoPanel.Bind(EnemyEncounterGroup);
		PlayerBattleGroupInfoPanel.RefreshNow();
		EnemyBattleGroupInfoPanel.RefreshNow();

		PlayerBattleGroupInfoPanel.Show(true);
		EnemyBattleGroupInfoPanel.Show(true);

		#region Init play selection

		// Init Player play selection

		PlayerPlaySelectionTable.ReserveChildren(availablePlaysForPlayer.Count, PlayCardPrefab, "PlayerPlayCard");

		// Calls BindPlayCard once per entry with its position, which becomes the card's Index
		// compared in OnClickPlayCb.
		PlayerPlaySelectionTable.RefreshChildrenIList(availablePlaysForPlayer, BindPlayCard);

		PlayerPlaySelectionTable.ArrangeChildren();
		PlayerPlaySelectionTable.CenterOnParentHorizontally();

		// Restores the toggle of the play already chosen in the group's setup; BindPlayCard turned
		// every toggle off.
		if (selectedPlayerPlayIndex >= 0 && selectedPlayerPlayIndex < PlayerPlaySelectionTable.Children.Count)
		{
			BattlePlayCard playCard = PlayerPlaySelectionTable.Children[selectedPlayerPlayIndex].GetComponent<BattlePlayCard>();

			playCard.Toggle.State = true;
		}

		// Init Enemy play selection
		if (lastChosenPlaysForEnemy.Count > 0)
		{
			// The enemy row is shown only when at least one recorded play exists.
			EnemyDeckGroup.Visible = true;

			EnemyPlaySelectionTable.ReserveChildren(lastChosenPlaysForEnemy.Count, PlayCardSimplePrefab, "EnemyPlayCard");

			EnemyPlaySelectionTable.RefreshChildrenIList(lastChosenPlaysForEnemy, BindEnemyPlayCard);

			EnemyPlaySelectionTable.ArrangeChildren();

			// Places the hover card container just under the enemy row: row Y plus row height plus
			// the container's top margin.
			EnemyBattlePlayCardContainer.Y = EnemyPlaySelectionTable.Y + EnemyPlaySelectionTable.Height + EnemyBattlePlayCardContainer.PixelMarginTop;
		}
		else
		{
			EnemyDeckGroup.Visible = false;
		}

		#endregion

		// The final true argument is the same value every BindEncounterGroup call in this class
		// passes alongside the tutorial prefix.
		EncounterPlayScreen3D.OnShow(this, PlayerEncounterGroup, EnemyEncounterGroup, true, TutorialKeyPrefix);

		// The gauge is shown and the countdown started only for time-limited setups.
		TimerGauge.Visible = NotificationBattleSetup.IsTimeLimited;
		if (NotificationBattleSetup.IsTimeLimited)
		{
			LaunchTimer();
		}

		GuiBattleHelpers.RefreshLocationAndArena(Encounter, LocationLabel, LocationLabel.AgeTransform.AgeTooltip, ArenaNameLabel, ArenaNameLabel.AgeTransform.AgeTooltip);

		// Refresh player stats
		PlayerShipsData = this.PlayerEncounterGroup.Setup.GetShipsData();
		// These snapshots feed RefreshDamageStats, RefreshRangeStats and
		// RefreshFightersStanceRatio, so they must be taken before those calls.
		EnemyShipsData = this.EnemyEncounterGroup.Setup.GetShipsData();

		BattlePowerGauge.Refresh(this.PlayerEncounterGroup, this.EnemyEncounterGroup, true);
		RefreshDamageStats();
		RefreshRangeStats();
		
		// Close all panels
		for (int i = 0; i < StatsToggles.Length; i++)
		{
			// Closes every stats panel first so only the remembered one is open afterwards.
			StatsToggles[i].State = false;
			StatsPanels[i].Visible = false;
		}
		// Open the previously choosen panel
		StatsToggles[selectedStatsPanelIndex].State = true;
		StatsPanels[selectedStatsPanelIndex].Visible = true;

		StatsTogglesGroup.ArrangeChildren();
		StatsTogglesGroup.CenterOnParentHorizontally();

		RefreshFightersStanceRatio();

		// Content stays hidden during the show transition; OnEndShow makes it visible again.
		EncounterPlayScreen3D.AgeTransform.Visible = false;
		MainContainer.Visible = false;
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();

		MainContainer.Visible = true;
		EncounterPlayScreen3D.AgeTransform.Visible = true;

		// A new encounter replays the intro modifiers; reopening the same encounter resets them to
		// their end state instead.
		if (lastEncounterGUID != Encounter.GUID)
		{
			// Trigger 3D animations only for differents encounters
			this.MainContainer.StartAllModifiers(true, true);
			this.EncounterPlayScreen3D.AgeTransform.StartAllModifiers(true, true);
		}
		else
		{
			this.MainContainer.ResetAllModifiers(false, true, true);
			this.EncounterPlayScreen3D.AgeTransform.ResetAllModifiers(false, true, true);
		}

		// The coroutine runs up to its first yield right away, so its GUID check still sees the
		// previous encounter; the assignment below must stay after this call.
		StartCoroutine(DelayedRefresh());

		lastEncounterGUID = Encounter.GUID;
	}

	protected override void OnBeginHide(bool instant)
	{
		// Removes the handler added in OnBeginShow before hiding.
		PlayerEncounterGroup.Encounter.BattleAutoStart -= EncounterContender_BattleAutoStart;

		base.OnBeginHide(instant);

		// The 3D container plays its outro modifiers only on an animated hide.
		if (!instant)
		{
			Container3D.StartAllModifiers(false);
		}
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();

		// Turning both fleet toggles off means the setup panels start closed on the next show.
		ShowYourFleetsToggle.State = false;
		ShowEnemyFleetsToggle.State = false;

		if (this.EncounterPlayScreen3D != null)
		{
			this.EncounterPlayScreen3D.OnHide();
		}

		PlayerBattleGroupInfoPanel.Unbind();
		EnemyBattleGroupInfoPanel.Unbind();
		PlayerBattleGroupInfoPanel.Hide(true);
		EnemyBattleGroupInfoPanel.Hide(true);
	}

	protected override void Refresh()
	{
		base.Refresh();

		// The watch-battle choice is read from the registry key shared with
		// BattleSetupNotificationWindow, defaulting to false.
		WatchBattleToggle.State = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(BattleSetupNotificationWindow.WatchSpaceBattleToggleRegistryPath, false);

		this.EncounterPlayScreen3D.Refresh();

		// RefreshStrategySelection
		if (PlayerEncounterGroup.Setup.CurrentDistributionMethod != EncounterGroupSetup.ShipsDistributionMethod.Undefined)
		{
			SelectedDistributionMethodIcon.Visible = true;

			AgeTransform buttonContainer = null;
			// Picks the sorting button that matches the current distribution method; an unlisted
			// method leaves the icon at its previous position.
			switch (PlayerEncounterGroup.Setup.CurrentDistributionMethod)
			{
				case EncounterGroupSetup.ShipsDistributionMethod.Balanced:
					buttonContainer = BalancedSortingButton;
					break;
				case EncounterGroupSetup.ShipsDistributionMethod.BestRanges:
					buttonContainer = BestRangeSortingButton;
					break;
				case EncounterGroupSetup.ShipsDistributionMethod.Optimal:
					buttonContainer = OptimalSortingButton;
					break;
			}

			if (buttonContainer != null)
			{
				// Centers the icon on the button: a button at X 100 with width 60 and an icon of
				// width 20 gives 100 + 30 - 10 = 120.
				SelectedDistributionMethodIcon.X = buttonContainer.X + buttonContainer.Width * 0.5f - SelectedDistributionMethodIcon.Width * 0.5f;
			}
		}
		else
		{
			SelectedDistributionMethodIcon.Visible = false;
		}

		// Sorting is offered only when the player's setup has more than one valid flotilla.
		SortingButtonsGroup.Enable = PlayerEncounterGroup.Setup.ValidFlotillasCount > 1;
	}

	#endregion

	/// <summary>
	/// Each range's gauge position is the mean of the player and enemy efficiencies, min-max scaled
	/// across the three ranges; means of 0.2, 0.5 and 0.8 give 0, 0.5 and 1.
	/// </summary>
	private void RefreshRangeStats()
	{
		// Get the range impact
		float playerShortRange = GuiBattleHelpers.GetAverageRangeEfficiency(PlayerShipsData, GuiShip.ShipEfficiencyRange.Short.ToString());
		float enemyShortRange = GuiBattleHelpers.GetAverageRangeEfficiency(EnemyShipsData, GuiShip.ShipEfficiencyRange.Short.ToString());
		float playerMediumRange = GuiBattleHelpers.GetAverageRangeEfficiency(PlayerShipsData, GuiShip.ShipEfficiencyRange.Medium.ToString());
		float enemyMediumRange = GuiBattleHelpers.GetAverageRangeEfficiency(EnemyShipsData, GuiShip.ShipEfficiencyRange.Medium.ToString());
		float playerLongRange = GuiBattleHelpers.GetAverageRangeEfficiency(PlayerShipsData, GuiShip.ShipEfficiencyRange.Long.ToString());
		float enemyLongRange = GuiBattleHelpers.GetAverageRangeEfficiency(EnemyShipsData, GuiShip.ShipEfficiencyRange.Long.ToString());

		float shortRangeValueAverage = (playerShortRange + enemyShortRange) * 0.5f;
		float mediumRangeValueAverage = (playerMediumRange + enemyMediumRange) * 0.5f;
		float longRangeValueAverage = (playerLongRange + enemyLongRange) * 0.5f;

		// Compute the range of all average values
		float min = Mathf.Min(shortRangeValueAverage, mediumRangeValueAverage, longRangeValueAverage);
		float max = Mathf.Max(shortRangeValueAverage, mediumRangeValueAverage, longRangeValueAverage);

		// Update the three range gauges
		Color playerGaugColor = PlayerLeaderEmpire.Color;
		Color enemyGaugColor = EnemyLeaderEmpire.Color;

		// When all three means are equal, max equals min, so every gauge uses 0.5 instead of
		// dividing by zero.
		float shortRangeGaugeValue = max > min ? (shortRangeValueAverage - min) / (max - min) : 0.5f; // Normalize value between 0 and 1
		ShortRangePowerGauge.Refresh(playerShortRange, playerGaugColor, enemyShortRange, enemyGaugColor, shortRangeGaugeValue);
		float mediumRangeGaugeValue = max > min ? (mediumRangeValueAverage - min) / (max - min) : 0.5f; // Normalize value between 0 and 1
		MediumRangePowerGauge.Refresh(playerMediumRange, playerGaugColor, enemyMediumRange, enemyGaugColor, mediumRangeGaugeValue);
		float longRangeGaugeValue = max > min ? (longRangeValueAverage - min) / (max - min) : 0.5f; // Normalize value between 0 and 1
		LongRangePowerGauge.Refresh(playerLongRange, playerGaugColor, enemyLongRange, enemyGaugColor, longRangeGaugeValue);
	}

	/// <summary>
	/// For each damage type, a side's power is its offense minus the other side's defense, clamped
	/// at 0. The energy and physical totals are then divided by the larger of the two.
	/// </summary>
	private void RefreshDamageStats()
	{
		// Compute offensive and defensive powers for both players
		float playerEnergyOffensivePower;
		float playerEnergyDefensivePower;
		float playerPhysicalOffensivePower;
		float playerPhysicalDefensivePower;
		GetModulesPowerValuesByFleet(PlayerShipsData, out playerEnergyOffensivePower, out playerEnergyDefensivePower, out playerPhysicalOffensivePower, out playerPhysicalDefensivePower);

		float enemyEnergyOffensivePower;
		float enemyEnergyDefensivePower;
		float enemyPhysicalOffensivePower;
		float enemyPhysicalDefensivePower;
		GetModulesPowerValuesByFleet(EnemyShipsData, out enemyEnergyOffensivePower, out enemyEnergyDefensivePower, out enemyPhysicalOffensivePower, out enemyPhysicalDefensivePower);

		// Compare all powers
		float playerEnergyPower = Mathf.Max(0.0f, playerEnergyOffensivePower - enemyEnergyDefensivePower);
		float enemyEnergyPower = Mathf.Max(0.0f, enemyEnergyOffensivePower - playerEnergyDefensivePower);
		float energyPower = playerEnergyPower + enemyEnergyPower;
		float playerPhysicalPower = Mathf.Max(0.0f, playerPhysicalOffensivePower - enemyPhysicalDefensivePower);
		float enemyPhysicalPower = Mathf.Max(0.0f, enemyPhysicalOffensivePower - playerPhysicalDefensivePower);
		float physicalPower = playerPhysicalPower + enemyPhysicalPower;

		// Example: player energy offense 100 against enemy energy defense 40 gives 60, and enemy
		// 30 against player 50 gives 0, so energy is 60; a physical total of 30 then gives energy
		// 1 and physical 0.5. If both totals are 0, both use 0.5.
		float energyLocalMax = Mathf.Max(energyPower, physicalPower);
		float energyStaticMax = energyLocalMax > 0.0f
										? energyPower / energyLocalMax
										: 0.5f;
		float physicalStaticMax = energyLocalMax > 0.0f
										? physicalPower / energyLocalMax
										: 0.5f;

		// Update both gauges
		EnergyPowerGauge.Refresh(playerEnergyPower, PlayerLeaderEmpire.Color, enemyEnergyPower, EnemyLeaderEmpire.Color, energyStaticMax);
		PhysicalPowerGauge.Refresh(playerPhysicalPower, PlayerLeaderEmpire.Color, enemyPhysicalPower, EnemyLeaderEmpire.Color, physicalStaticMax);
	}

	/// <summary>
	/// Sums power over every module of every section of every ship. A module adds its offensive
	/// power to each weapon type whose flag property is above 0, and its defensive power to each
	/// defense type likewise, so a module flagged for both types counts in both.
	/// </summary>
	private void GetModulesPowerValuesByFleet(IEnumerable<IEncounterShipRequestedData> shipsData, out float energyOffensivePower, out float energyDefensivePower, out float physicalOffensivePower, out float physicalDefensivePower)
	{
		energyOffensivePower = 0.0f;
		energyDefensivePower = 0.0f;
		physicalOffensivePower = 0.0f;
		physicalDefensivePower = 0.0f;

		foreach (IEncounterShipRequestedData shipData in shipsData)
		{
			for (int sectionIndex = 0; sectionIndex < shipData.Ship.Sections.Length; sectionIndex++)
			{
				ShipSection section = shipData.Ship.Sections[sectionIndex];

				for (int moduleIndex = 0; moduleIndex < section.Modules.Count; moduleIndex++)
				{
					Module module = section.Modules[moduleIndex];

					float offensivePower = module.GetPropertyValue((StaticString)"OffensiveMilitaryPower");
					float defensivePower = module.GetPropertyValue((StaticString)"DefensiveMilitaryPower");

					if (module.GetPropertyValue((StaticString)"WeaponTypeEnergy") > 0)
					{
						energyOffensivePower += offensivePower;
					}

					if (module.GetPropertyValue((StaticString)"DefenseTypeEnergy") > 0)
					{
						energyDefensivePower += defensivePower;
					}

					if (module.GetPropertyValue((StaticString)"WeaponTypePhysical") > 0)
					{
						physicalOffensivePower += offensivePower;
					}

					if (module.GetPropertyValue((StaticString)"DefenseTypePhysical") > 0)
					{
						physicalDefensivePower += defensivePower;
					}
				}
			}
		}
	}

	/// <summary>
	/// The opposing empire is whichever leader does not own the card's group. Toggles start off so
	/// OnBeginShow can turn on only the selected one.
	/// </summary>
	private void BindPlayCard(AgeTransform tableItem, PlaySelectionData playSelectionData, int index)
	{
		BattlePlayCard battlePlayCard = tableItem.GetComponent<BattlePlayCard>();

		if (battlePlayCard != null)
		{
			Empire opposingEmpire = (playSelectionData.EncounterGroup == PlayerEncounterGroup) ? EnemyLeaderEmpire : PlayerLeaderEmpire;

			battlePlayCard.Bind(this, new GuiBattlePlaySlot(playSelectionData.GuiBattlePlayCard), playSelectionData.EncounterGroup.Leader.Empire, false, false, index, null, opposingEmpire, playSelectionData.EncounterGroup.Setup.FlotillaSetups);
			battlePlayCard.Toggle.Visible = true;
			battlePlayCard.Toggle.State = false;

			// Cards not owned by the player's empire route hover enter and leave by method name to
			// this window, which shows the enlarged card.
			if (playSelectionData.EncounterGroup.Leader.Empire != Gui.PlayerEmpire)
			{
				battlePlayCard.MyDraggableItem.DragArea.OnMouseEnterObject = this.gameObject;
				battlePlayCard.MyDraggableItem.DragArea.OnMouseEnterMethod = "OnMouseEnterEnemyPlayCb";
				battlePlayCard.MyDraggableItem.DragArea.OnMouseLeaveObject = this.gameObject;
				battlePlayCard.MyDraggableItem.DragArea.OnMouseLeaveMethod = "OnMouseLeaveEnemyPlayCb";
			}
		}
	}

	/// <summary>
	/// Enemy cards get the same binding plus a manually anchored tooltip.
	/// </summary>
	private void BindEnemyPlayCard(AgeTransform tableItem, PlaySelectionData playSelectionData, int index)
	{
		BindPlayCard(tableItem, playSelectionData, index);

		BattlePlayCard battlePlayCard = tableItem.GetComponent<BattlePlayCard>();
		if (battlePlayCard != null)
		{
			battlePlayCard.Tooltip.AnchorMode = AgeTooltipAnchorMode.Manual;
		}
	}

	/// <summary>
	/// Null definitions are skipped, so a list position can differ from the position in
	/// AvailablePlays. The selection is found by matching the setup's current play by name and
	/// falls back to 0 when nothing matches.
	/// </summary>
	private void FillAvailablePlaysForPlayer(ref int selectedPlayIndex, ref List<PlaySelectionData> availablePlays)
	{
		availablePlays = new List<PlaySelectionData>();

		for (int i = 0; i < PlayerEncounterGroup.AvailablePlays.Count; i++)
		{
			EncounterPlayDefinition playDef = PlayerEncounterGroup.AvailablePlays[i];
			if (playDef != null)
			{
				availablePlays.Add(new PlaySelectionData(PlayerEncounterGroup, Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(playDef)));
			}
		}

		if (availablePlays != null)
		{
			selectedPlayIndex = 0;
			for (int i = 0; i < availablePlays.Count; i++)
			{
				if (PlayerEncounterGroup.Setup.PlayDefinition != null && PlayerEncounterGroup.Setup.PlayDefinition.Name == availablePlays[i].GuiBattlePlayCard.Name)
				{
					selectedPlayIndex = i;
					break;
				}
			}
		}
	}

	/// <summary>
	/// A null history leaves the list empty. Otherwise it takes at most EnemyPlaysCount entries
	/// from the start of the history, resolving each by play name.
	/// </summary>
	private void FillLastChosenPlaysForEnemy(out List<PlaySelectionData> lastPlays)
	{
		lastPlays = new List<PlaySelectionData>();

		DepartmentOfDefense defenseAgency = EnemyLeaderEmpire.GetAgency<DepartmentOfDefense>();

		List<DepartmentOfDefense.PlaySelectionCounter> lastPlaysAgainstPlayer = defenseAgency.GetPlaySelectionsDataAgainstEmpire(PlayerLeaderEmpire.Index);
		if (lastPlaysAgainstPlayer != null)
		{
			int count = Mathf.Min(lastPlaysAgainstPlayer.Count, EnemyPlaysCount);

			for (int i = 0; i < count; i++)
			{
				lastPlays.Add(new PlaySelectionData(EnemyEncounterGroup, Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(lastPlaysAgainstPlayer[i].PlayName)));
			}
		}
	}

	/// <summary>
	/// The label appears only when at least one player ship has fighters and a play is selected.
	/// </summary>
	private void RefreshFightersStanceRatio()
	{
		// Check if the player has some fighters to display the line
		bool displayLine = false;
		foreach (IEncounterShipRequestedData shipData in PlayerShipsData)
		{
			if (shipData.GetPropertyValue(SimulationProperties.Ship.FighterUnitsCount) > 0)
			{
				displayLine = true;
				break;
			}
		}

		FightersStanceRatioLabel.Visible = displayLine && SelectedPlayerPlayDefinition != null;
		if (FightersStanceRatioLabel.Visible)
		{
			float fighterOffensiveRatio = 0;
			float fighterDefensiveRatio = 0;

			// Sums every single-value modifier that targets the offensive or defensive fighter
			// stance ratio, from the selected play's estimated modifiers with no enemy play given.
			foreach (SimulationDescriptor simDesc in SelectedPlayerPlayDefinition.GetEstimatedModifiersFromEnemyPlay(null))
			{
				for (int i = 0; i < simDesc.SimulationModifierDescriptors.Length; i++)
				{
					SimulationModifierDescriptors.SingleSimulationModifierDescriptor smd = simDesc.SimulationModifierDescriptors[i] as SimulationModifierDescriptors.SingleSimulationModifierDescriptor;
					if (smd != null)
					{
						if (smd.TargetPropertyName == SimulationProperties.EncounterGroup.FightersWithOffensiveStanceRatio)
						{
							fighterOffensiveRatio += smd.ValueAsFloat;
						}
						else if (smd.TargetPropertyName == SimulationProperties.EncounterGroup.FightersWithDefensiveStanceRatio)
						{
							fighterDefensiveRatio += smd.ValueAsFloat;
						}
					}
				}
			}

			FightersStanceRatioLabel.Text = Gui.Localize("%AdvancedPlayModalWindowFighterDistributionTitle", fighterOffensiveRatio.ToString(0, true, false), fighterDefensiveRatio.ToString(0, true, false));
		}
	}

	#region Timers

	/// <summary>
	/// Stops any running countdown first so two coroutines never update the gauge at once.
	/// </summary>
	void LaunchTimer()
	{
		if (this.timerCoroutine != null)
		{
			StopCoroutine(this.timerCoroutine);
			this.timerCoroutine = null;
		}

		this.timerCoroutine = StartCoroutine(UpdateTimer_Coroutine());
	}

	/// <summary>
	/// Runs once per frame while the window is shown. The gauge spans 50 ± 50 × the remaining
	/// ratio: 1 fills 0 to 100, 0.5 gives 25 to 75, and 0 collapses to 50.
	/// </summary>
	IEnumerator UpdateTimer_Coroutine()
	{
		while (Shown)
		{
			float remainingTimeRatio = NotificationBattleSetup.GetTimeLeftRatio();

			TimerGauge.PercentLeft = 50f - (50f * remainingTimeRatio);
			TimerGauge.PercentRight = 50f + (50f * remainingTimeRatio);

			yield return null;
		}

		this.timerCoroutine = null;
	}
	#endregion
	#region Events

	#region Play cards

	/// <summary>
	/// Clicking another card unchecks the previous one, writes the new play into the player's
	/// setup, and rebinds the 3D screen and fighter label. Clicking the current card only replays
	/// the sound and the tutorial event.
	/// </summary>
	void OnClickPlayCb(GameObject obj)
	{
		Gui.AssertNotNull(obj);

		BattlePlayCard battlePlayCard = obj.GetComponent<BattlePlayCard>();
		Gui.AssertNotNull(battlePlayCard);

		Gui.PlaySound(2377587757u);

		if (battlePlayCard.Index != selectedPlayerPlayIndex)
		{
			if (selectedPlayerPlayIndex >= 0 && selectedPlayerPlayIndex < this.PlayerPlaySelectionTable.Children.Count)
			{
				BattlePlayCard previousPlayCard = this.PlayerPlaySelectionTable.Children[selectedPlayerPlayIndex].GetComponent<BattlePlayCard>();
				previousPlayCard.Toggle.State = false;
			}

			selectedPlayerPlayIndex = battlePlayCard.Index;

			PlayerEncounterGroup.SetSetupPlay(battlePlayCard.GuiBattlePlaySlot.GuiCard.EncounterPlayDefinition);

			EncounterPlayScreen3D.BindEncounterGroup(PlayerEncounterGroup, EnemyEncounterGroup, true, TutorialKeyPrefix);
			RefreshFightersStanceRatio();
		}

		EventService eventService = Services.GetService<EventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventTutorial_AdvancedBattleSetupElementSelected(Gui.PlayerEmpire, EventTutorial_AdvancedBattleSetupElementSelected.ElementName.BattlePlan));
		}

		Dirty = true;
	}

	#endregion
	#region Header

	/// <summary>
	/// Goes through HandleInput so closing also dismisses the notification.
	/// </summary>
	void OnBackCb(GameObject obj = null)
	{
		HandleInput(InputAction.Exit);
	}

	#endregion

	#region Body

	/// <summary>
	/// The panel follows the toggle's state; the tutorial event fires only when the panel opens.
	/// </summary>
	void OnShowReinforcementsCb(GameObject obj = null)
	{
		if (ShowYourFleetsToggle.State)
		{
			PlayerBattleGroupSetupPanel.Show();

			EventService eventService = Services.GetService<EventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventTutorial_AdvancedBattleSetupElementSelected(Gui.PlayerEmpire, EventTutorial_AdvancedBattleSetupElementSelected.ElementName.Reinforcements));
			}
		}
		else
		{
			PlayerBattleGroupSetupPanel.Hide();
		}
	}

	/// <summary>
	/// Same as the player toggle, but for the enemy setup panel.
	/// </summary>
	void OnShowEnemyFleetsCb(GameObject obj = null)
	{
		if (ShowEnemyFleetsToggle.State)
		{
			EnemyBattleGroupSetupPanel.Show();

			EventService eventService = Services.GetService<EventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventTutorial_AdvancedBattleSetupElementSelected(Gui.PlayerEmpire, EventTutorial_AdvancedBattleSetupElementSelected.ElementName.EnemyFleets));
			}
		}
		else
		{
			EnemyBattleGroupSetupPanel.Hide();
		}
	}

	#endregion

	#region Footer

	/// <summary>
	/// Stores the toggle under the shared registry key that Refresh reads back.
	/// </summary>
	void OnSwitchWatchBattleCb(GameObject obj = null)
	{
		Cyrotor.Unity.Framework.Application.Registry.SetValue(BattleSetupNotificationWindow.WatchSpaceBattleToggleRegistryPath, WatchBattleToggle.State);
		Gui.PlaySound(1627673176u);
	}

	/// <summary>
	/// Passes the start request to the notification; the window closes once BattleStarted reaches
	/// NotificationBattleSetup_BattleStarted.
	/// </summary>
	void OnStartBattleCb(GameObject obj)
	{
		NotificationBattleSetup.StartBattle();
		Gui.PlaySound(1788294083u);
	}

	void OnRetreatCb(GameObject obj = null)
	{
		NotificationBattleSetup.Retreat();
		Gui.PlaySound(2815364156u);
	}

	#endregion

	#region Sorting

	/// <summary>
	/// The sorting callbacks share one pattern: change the setup, rebind the 3D screen so it shows
	/// the new layout, mark the window dirty, and report the Sorting tutorial element. Refresh
	/// moves the selection icon to match.
	/// </summary>
	void OnSortBestRangeCb(GameObject obj)
	{
		PlayerEncounterGroup.Setup.SetShipDistributionMethod(EncounterGroupSetup.ShipsDistributionMethod.BestRanges);
		EncounterPlayScreen3D.BindEncounterGroup(PlayerEncounterGroup, EnemyEncounterGroup, true, TutorialKeyPrefix);

		Dirty = true;
		Gui.PlaySound(904478815u);

		EventService eventService = Services.GetService<EventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventTutorial_AdvancedBattleSetupElementSelected(Gui.PlayerEmpire, EventTutorial_AdvancedBattleSetupElementSelected.ElementName.Sorting));
		}
	}

	void OnSortOptimalRangeCb(GameObject obj)
	{
		PlayerEncounterGroup.Setup.SetShipDistributionMethod(EncounterGroupSetup.ShipsDistributionMethod.Optimal);
		EncounterPlayScreen3D.BindEncounterGroup(PlayerEncounterGroup, EnemyEncounterGroup, true, TutorialKeyPrefix);

		Dirty = true;
		Gui.PlaySound(904478815u);

		EventService eventService = Services.GetService<EventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventTutorial_AdvancedBattleSetupElementSelected(Gui.PlayerEmpire, EventTutorial_AdvancedBattleSetupElementSelected.ElementName.Sorting));
		}
	}

	void OnSortBalancedRangeCb(GameObject obj)
	{
		PlayerEncounterGroup.Setup.SetShipDistributionMethod(EncounterGroupSetup.ShipsDistributionMethod.Balanced);
		EncounterPlayScreen3D.BindEncounterGroup(PlayerEncounterGroup, EnemyEncounterGroup, true, TutorialKeyPrefix);

		Dirty = true;
		Gui.PlaySound(904478815u);

		EventService eventService = Services.GetService<EventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventTutorial_AdvancedBattleSetupElementSelected(Gui.PlayerEmpire, EventTutorial_AdvancedBattleSetupElementSelected.ElementName.Sorting));
		}
	}

	/// <summary>
	/// Rebuilds the flotillas instead of choosing a method; the sound differs from the three
	/// sorting buttons.
	/// </summary>
	void OnResetSortingCb(GameObject obj = null)
	{
		PlayerEncounterGroup.Setup.ReorganizeAllFlotillas(true);
		EncounterPlayScreen3D.BindEncounterGroup(PlayerEncounterGroup, EnemyEncounterGroup, true, TutorialKeyPrefix);

		Dirty = true;
		Gui.PlaySound(990316616u);

		EventService eventService = Services.GetService<EventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventTutorial_AdvancedBattleSetupElementSelected(Gui.PlayerEmpire, EventTutorial_AdvancedBattleSetupElementSelected.ElementName.Sorting));
		}
	}

	#endregion

	/// <summary>
	/// An automatic battle start closes the window the same way a manual exit does.
	/// </summary>
	void EncounterContender_BattleAutoStart(object sender, EncounterBattleAutoStartEventArgs e)
	{
		HandleInput(InputAction.Exit);
	}

	void NotificationBattleSetup_BattleStarted()
	{
		HandleInput(InputAction.Exit);
	}

	/// <summary>
	/// Rebinds the one shared enlarged card with the hovered card's slot, empires, index and
	/// flotilla setups, then makes it visible.
	/// </summary>
	void OnMouseEnterEnemyPlayCb(GameObject obj = null)
	{
		BattlePlayCard battlePlayCard = obj.GetComponent<BattlePlayCard>();
		if (battlePlayCard != null)
		{
			EnemyBattlePlayCard.Bind(this, battlePlayCard.GuiBattlePlaySlot, battlePlayCard.Empire, false, false, battlePlayCard.Index, null, battlePlayCard.OpposingEmpire, battlePlayCard.FlotillaSetups);
			EnemyBattlePlayCard.Toggle.Visible = true;
			EnemyBattlePlayCard.Toggle.State = false;
			EnemyBattlePlayCard.AgeTransform.Visible = true;
		}
	}

	/// <summary>
	/// Hides and unbinds the shared card so the next hover starts from a clean binding.
	/// </summary>
	void OnMouseLeaveEnemyPlayCb(GameObject obj = null)
	{
		EnemyBattlePlayCard.AgeTransform.Visible = false;
		EnemyBattlePlayCard.Unbind();
	}

	/// <summary>
	/// Clicking the already active toggle forces it back on and returns without sound, so one panel
	/// always stays open. A different toggle from the array swaps panels by index.
	/// </summary>
	void OnChangeDisplayedStatsCb(GameObject obj)
	{
		AgeControlToggle toggle = obj.GetComponent<AgeControlToggle>();
		if (StatsToggles[selectedStatsPanelIndex] == toggle)
		{
			// Ensure that no panel is hidden
			toggle.State = true;
			return;
		}
		else if (toggle != null && StatsToggles.Contains(toggle))
		{
			StatsToggles[selectedStatsPanelIndex].State = false;
			StatsPanels[selectedStatsPanelIndex].Visible = false;

			selectedStatsPanelIndex = System.Array.IndexOf(StatsToggles, toggle);

			StatsToggles[selectedStatsPanelIndex].State = true;
			StatsPanels[selectedStatsPanelIndex].Visible = true;

			EventService eventService = Services.GetService<EventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventTutorial_AdvancedBattleSetupElementSelected(Gui.PlayerEmpire, EventTutorial_AdvancedBattleSetupElementSelected.ElementName.Stats));
			}
		}

		Gui.PlaySound(2801122287u);
	}

	#endregion

	#region Bug fix

	/// <summary>
	/// For a new encounter it waits 1.8 seconds while the intro modifiers from OnEndShow run;
	/// otherwise it waits one frame. It then refreshes the 3D screen.
	/// </summary>
	private IEnumerator DelayedRefresh()
	{
		if (lastEncounterGUID != Encounter.GUID)
		{
			yield return new WaitForSeconds(1.8f);
		}
		else
		{
			yield return null;
		}

		this.EncounterPlayScreen3D.Refresh();
	}
	#endregion

	#region Nested Types

	/// <summary>
	/// Pairs a play card with the group it belongs to. IsPlayer is fixed at construction by
	/// comparing the group's leader empire with the player's empire.
	/// </summary>
	class PlaySelectionData
	{
		#region Constructors

		public PlaySelectionData(EncounterGroup encounterGroup, GuiBattlePlayCard guiBattlePlayCard)
		{
			EncounterGroup = encounterGroup;
			GuiBattlePlayCard = guiBattlePlayCard;
			IsPlayer = encounterGroup.Leader.Empire == Gui.PlayerEmpire;
		}

		#endregion

		#region Fields

		public EncounterGroup EncounterGroup { get; private set; }
		public GuiBattlePlayCard GuiBattlePlayCard { get; private set; }

		public bool IsPlayer { get; private set; }

		#endregion
	}

	#endregion
}
