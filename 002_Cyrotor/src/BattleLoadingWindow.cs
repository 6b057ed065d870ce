/*
 * Shows the pre-battle loading screen for one encounter. On show it finds the group whose leader
 * belongs to the player's empire and binds that group to the left info panel, garrison and play
 * card. The other group goes to the right side, and both feed the power gauge and the 3D play
 * screen. It subscribes to the local contender's and the galaxy encounter's state events, which
 * only mark the window dirty so Refresh updates the caption and blink later. The global Progress
 * change event resets the eased bar that SpecificUpdate draws each frame. OnBeginHide removes
 * these subscriptions and unbinds the panels; Encounter is asserted non-null when the window
 * starts showing.
 */
using System.Linq;
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using System;
using UnityEngine;

public class BattleLoadingWindow : GuiWindow, ISelectedEncounterPlayProvider
{
	private const float Speed = 2f;

	public Transform BattlePlayCardPrefab;

	public AgePrimitiveLabel BattleTitle;

	public BattleGroupInfoPanel LeftBattleGroupInfoPanel;

	public BattleGroupInfoPanel RightBattleGroupInfoPanel;

	public BattlePowerGauge BattlePowerGauge;

	public AgeTransform LeftPlayCardContainer;

	public AgeTransform RightPlayCardContainer;

	public AgePrimitiveLabel Caption;

	public AgeTransform ProgressValue;

	public AgeTransform Container3D;

	public EncounterPlayScreen3D EncounterPlayScreen3D;

	/// <summary>
	/// Leader of the player's group, kept so its StateChanged handler can be detached again; set to
	/// null in OnBeginHide, and Refresh skips its caption and blink logic while it is null.
	/// </summary>
	private EncounterContender localContender;

	/// <summary>
	/// Fraction from 0 to 1 shown on the bar, eased toward Progress.Current in SpecificUpdate and
	/// reset to zero by UpdateProgressBar.
	/// </summary>
	private float currentProgress;

	private float lastProgress;

	/// <summary>
	/// Caption of the last progress report; a different caption counts as a new loading phase, so
	/// the bar starts over from zero.
	/// </summary>
	private string lastCaption = string.Empty;

	public AgeModifierSet BlinkModifier;

	public AgePrimitiveLabel FightersStanceRatioLabel;

	private BattlePlayCard leftPlayCard;

	private BattlePlayCard rightPlayCard;

	public Encounter Encounter
	{
		get;
		set;
	}

	public GalaxyEncounter GalaxyEncounter
	{
		get;
		set;
	}

	public EncounterGroup PlayerEncounterGroup
	{
		get;
		set;
	}

	public EncounterGroup EnemyEncounterGroup
	{
		get;
		set;
	}

	/// <summary>
	/// Reads through PlayerEncounterGroup, which OnBeginShow assigns, so this is usable only after
	/// the window has started showing.
	/// </summary>
	public GameEntityGUID PlayerEncounterEntityGUID
	{
		get
		{
			return this.PlayerEncounterGroup.EncounterEntityGUID;
		}
	}

	/// <summary>
	/// Taken from the group's Setup, while the play cards in OnBeginShow are built from the group's
	/// own PlayDefinition.
	/// </summary>
	public EncounterPlayDefinition SelectedPlayerPlayDefinition
	{
		get
		{
			return this.PlayerEncounterGroup.Setup.PlayDefinition;
		}
	}

	public EncounterPlayDefinition SelectedEnemyPlayDefinition
	{
		get
		{
			return this.EnemyEncounterGroup.Setup.PlayDefinition;
		}
	}

	public GuiBattleGarrison LeftGuiBattleGarrison
	{
		get;
		private set;
	}

	public GuiBattleGarrison RightGuiBattleGarrison
	{
		get;
		private set;
	}

	/// <summary>
	/// When true, Refresh leaves Caption as it is instead of switching it to the finished text;
	/// OnBeginShow resets it to false on each show.
	/// </summary>
	public bool ForbidCaptionTextRefresh
	{
		get;
		set;
	}

	/// <summary>
	/// Created from the prefab inside its container on first access and placed at the container
	/// origin; later shows reuse and rebind the same card.
	/// </summary>
	private BattlePlayCard LeftPlayCard
	{
		get
		{
			if (this.leftPlayCard == null)
			{
				this.leftPlayCard = this.LeftPlayCardContainer.InstantiateChild<BattlePlayCard>(this.BattlePlayCardPrefab, "LeftPlayCard");
				this.leftPlayCard.AgeTransform.X = 0f;
				this.leftPlayCard.AgeTransform.Y = 0f;
			}
			return this.leftPlayCard;
		}
	}

	private BattlePlayCard RightPlayCard
	{
		get
		{
			if (this.rightPlayCard == null)
			{
				this.rightPlayCard = this.RightPlayCardContainer.InstantiateChild<BattlePlayCard>(this.BattlePlayCardPrefab, "LeftPlayCard");
				this.rightPlayCard.AgeTransform.X = 0f;
				this.rightPlayCard.AgeTransform.Y = 0f;
			}
			return this.rightPlayCard;
		}
	}

	/// <summary>
	/// Window setup runs in dependency order: groups first, then panels, garrisons, gauge, cards
	/// and the 3D screen, because each later step reads the assigned groups.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.ForbidCaptionTextRefresh = false;
		this.Container3D.StartAllModifiers(true, false);
		Gui.AssertNotNull(this.Encounter);
		GameNode orbit = this.Encounter.Arena.Orbit;
		Gui.AssertNotNull(orbit);
		// The title is formatted with the localized name of the arena's orbit node.
		this.BattleTitle.Text = Gui.Localize("%NotificationBattleSetupTitleFormat", new object[]
		{
			orbit.LocalizedName
		});
		// The first caption text comes from the GUI element registered under this window's type
		// name.
		LoadingWindowGuiElement loadingWindowGuiElement = Gui.GetGuiElement(base.GetType().ToString()) as LoadingWindowGuiElement;
		Gui.AssertNotNull(loadingWindowGuiElement);
		this.Caption.Text = loadingWindowGuiElement.Title;
		// Detaches a handler left from an earlier show, so showing again without a hide in between
		// does not stack a second subscription.
		if (this.localContender != null)
		{
			this.localContender.StateChanged -= new EventHandler<EncounterContenderStateChangedEventArgs>(this.EncounterContender_StateChanged);
		}
		this.currentProgress = 0f;
		// Detached again in OnBeginHide.
		Progress.ProgressChange += new EventHandler(this.Progress_ProgressChange);
		int playerGroupIndex = 0;
		int enemyGroupIndex = 0;
		// Every group is scanned, so if several are led by the player's empire the last one wins.
		// If none is, playerGroupIndex stays 0.
		for (int i = 0; i < this.Encounter.Groups.Length; i++)
		{
			if (this.Encounter.Groups[i].Leader.Empire == Gui.PlayerEmpire)
			{
				playerGroupIndex = i;
				this.localContender = this.Encounter.Groups[i].Leader;
				this.localContender.StateChanged += new EventHandler<EncounterContenderStateChangedEventArgs>(this.EncounterContender_StateChanged);
			}
		}
		if (this.GalaxyEncounter != null)
		{
			this.GalaxyEncounter.StateChanged += new EventHandler<GalaxyEncounterStateChangedEventArgs>(this.GalaxyEncounter_StateChanged);
		}
		// Example: a player group at index 0 makes index 1 the enemy, and a player group at any
		// other index makes index 0 the enemy; at least two groups are needed.
		enemyGroupIndex = ((playerGroupIndex == 0) ? 1 : 0);
		this.PlayerEncounterGroup = this.Encounter.Groups[playerGroupIndex];
		this.EnemyEncounterGroup = this.Encounter.Groups[enemyGroupIndex];
		this.LeftBattleGroupInfoPanel.Bind(this.PlayerEncounterGroup);
		this.RightBattleGroupInfoPanel.Bind(this.EnemyEncounterGroup);
		this.LeftBattleGroupInfoPanel.RefreshNow();
		this.RightBattleGroupInfoPanel.RefreshNow();
		this.LeftBattleGroupInfoPanel.Show(true);
		this.RightBattleGroupInfoPanel.Show(true);
		this.LeftGuiBattleGarrison = this.CreateBattleGarrison(this.PlayerEncounterGroup.Leader);
		this.RightGuiBattleGarrison = this.CreateBattleGarrison(this.EnemyEncounterGroup.Leader);
		// The third argument is true except on the encounter's initial execution.
		this.BattlePowerGauge.Refresh(this.PlayerEncounterGroup, this.EnemyEncounterGroup, !this.Encounter.IsInitialExecution, false);
		GuiBattlePlaySlot playerSlot = new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.PlayerEncounterGroup.PlayDefinition));
		// Each card gets its own side's empire, the opposing empire and its side's flotilla
		// setups.
		this.LeftPlayCard.Bind(this, playerSlot, this.PlayerEncounterGroup.Leader.Empire, false, false, 0, null, this.EnemyEncounterGroup.Leader.Empire, this.PlayerEncounterGroup.Setup.FlotillaSetups);
		GuiBattlePlaySlot enemySlot = new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.EnemyEncounterGroup.PlayDefinition));
		this.RightPlayCard.Bind(this, enemySlot, this.EnemyEncounterGroup.Leader.Empire, false, false, 0, null, this.PlayerEncounterGroup.Leader.Empire, this.EnemyEncounterGroup.Setup.FlotillaSetups);
		this.RefreshFightersStanceRatio();
		this.EncounterPlayScreen3D.AgeTransform.Visible = true;
		this.EncounterPlayScreen3D.OnShow(this, this.PlayerEncounterGroup, this.EnemyEncounterGroup, true, "BattleLoading");
		this.RefreshNow();
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		this.RefreshNow();
	}

	protected override void OnBeginHide(bool instant)
	{
		if (this.GalaxyEncounter != null)
		{
			this.GalaxyEncounter.StateChanged -= new EventHandler<GalaxyEncounterStateChangedEventArgs>(this.GalaxyEncounter_StateChanged);
		}
		if (this.localContender != null)
		{
			this.localContender.StateChanged -= new EventHandler<EncounterContenderStateChangedEventArgs>(this.EncounterContender_StateChanged);
		}
		this.localContender = null;
		Progress.ProgressChange -= new EventHandler(this.Progress_ProgressChange);
		this.LeftBattleGroupInfoPanel.Unbind();
		this.RightBattleGroupInfoPanel.Unbind();
		this.LeftBattleGroupInfoPanel.Hide(true);
		this.RightBattleGroupInfoPanel.Hide(true);
		if (!instant)
		{
			this.Container3D.StartAllModifiers(false, false);
		}
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		if (this.EncounterPlayScreen3D != null)
		{
			this.EncounterPlayScreen3D.OnHide();
		}
	}

	/// <summary>
	/// Caption and blink logic runs only while a local contender exists. When blinking stops, each
	/// paused modifier also resets the caption alpha to 1, so the text is not left faded partway
	/// through a blink.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		if (this.localContender != null)
		{
			string captionText;
			if (!this.ForbidCaptionTextRefresh && this.GalaxyEncounter.State == global::GalaxyEncounter.GalaxyEncounterState.LoadingWaitForPlayer && Gui.TryLocalize("%EncounterContenderStateLoadingBattleFinishedTitle", out captionText))
			{
				this.Caption.Text = captionText;
			}
			if (this.GalaxyEncounter.State == global::GalaxyEncounter.GalaxyEncounterState.PrepareRunning)
			{
				this.BlinkModifier.StartModifiers(true);
			}
			else
			{
				foreach (AgeModifierItem modifierItem in this.BlinkModifier.ModifierItems)
				{
					modifierItem.PauseAnimation();
					this.Caption.AgeTransform.Alpha = 1f;
				}
			}
		}
		if (this.EncounterPlayScreen3D != null)
		{
			this.EncounterPlayScreen3D.Refresh();
		}
	}

	/// <summary>
	/// Wraps every garrison of the contender and returns the last one that is not a reinforcement,
	/// or null when there are no garrisons or all are reinforcements. The second constructor
	/// argument is true when the contender's group has status Destroyed.
	/// </summary>
	protected GuiBattleGarrison CreateBattleGarrison(EncounterContender contender)
	{
		GuiBattleGarrison guiBattleGarrison = null;
		for (int i = 0; i < contender.Garrisons.Length; i++)
		{
			GuiBattleGarrison candidateGarrison = new GuiBattleGarrison(contender.Garrisons[i], contender.Group.Status == EncounterEntityStatus.Destroyed, true);
			if (!candidateGarrison.IsReinforcement)
			{
				guiBattleGarrison = candidateGarrison;
			}
		}
		return guiBattleGarrison;
	}

	/// <summary>
	/// Moves the bar by 2 units per second, capped at Progress.Current. Example: at 60 frames per
	/// second a step is about 0.033, so going from 0 to a Current of 0.5 takes about 15 frames, and
	/// the bar then shows 50 percent.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (base.Visible && Progress.IsProgressing)
		{
			if (this.currentProgress != Progress.Current)
			{
				this.currentProgress += 2f * Time.deltaTime;
				this.currentProgress = Mathf.Min(Progress.Current, this.currentProgress);
			}
			this.ProgressValue.PercentRight = 100f * this.currentProgress;
		}
	}

	private void Progress_ProgressChange(object sender, EventArgs e)
	{
		this.UpdateProgressBar();
	}

	/// <summary>
	/// Called on every global progress change. Zeroing currentProgress makes the eased bar restart
	/// instead of carrying over the value from the previous phase.
	/// </summary>
	private void UpdateProgressBar()
	{
		if (this.lastCaption != Progress.Caption)
		{
			this.currentProgress = 0f;
		}
		else if (this.lastProgress > Progress.Current)
		{
			this.currentProgress = 0f;
		}
		else if (this.lastProgress == 1f)
		{
			this.currentProgress = 0f;
		}
		this.lastCaption = Progress.Caption;
	}

	/// <summary>
	/// The label is shown only when at least one requested ship in the player's setup has a
	/// positive fighter unit count and a player play is selected. It then shows summed offensive
	/// and defensive stance ratios from the play's estimated modifiers, asked for with a null
	/// argument.
	/// </summary>
	private void RefreshFightersStanceRatio()
	{
		bool hasFighters = false;
		IEncounterShipRequestedData[] shipsData = this.PlayerEncounterGroup.Setup.GetShipsData().ToArray();
		IEncounterShipRequestedData[] array = shipsData;
		for (int i = 0; i < array.Length; i++)
		{
			IEncounterShipRequestedData encounterShipRequestedData = array[i];
			// The loop stops at the first ship with fighters; one is enough to show the label.
			if (encounterShipRequestedData.GetPropertyValue(SimulationProperties.Ship.FighterUnitsCount) > 0f)
			{
				hasFighters = true;
				break;
			}
		}
		this.FightersStanceRatioLabel.Visible = (hasFighters && this.SelectedPlayerPlayDefinition != null);
		if (this.FightersStanceRatioLabel.Visible)
		{
			float offensiveStanceRatio = 0f;
			float defensiveStanceRatio = 0f;
			SimulationDescriptor[] estimatedModifiersFromEnemyPlay = this.SelectedPlayerPlayDefinition.GetEstimatedModifiersFromEnemyPlay(null).ToArray();
			SimulationDescriptor[] estimatedDescriptors = estimatedModifiersFromEnemyPlay;
			for (int j = 0; j < estimatedDescriptors.Length; j++)
			{
				SimulationDescriptor simulationDescriptor = estimatedDescriptors[j];
				for (int k = 0; k < simulationDescriptor.SimulationModifierDescriptors.Length; k++)
				{
					// Only single modifiers are counted, and values targeting the same ratio add
					// up. Example: two modifiers of 0.3 and 0.2 on the offensive ratio give 0.5.
					SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = simulationDescriptor.SimulationModifierDescriptors[k] as SingleSimulationModifierDescriptor;
					if (singleSimulationModifierDescriptor != null)
					{
						if (singleSimulationModifierDescriptor.TargetPropertyName == SimulationProperties.EncounterGroup.FightersWithOffensiveStanceRatio)
						{
							offensiveStanceRatio += singleSimulationModifierDescriptor.ValueAsFloat;
						}
						else if (singleSimulationModifierDescriptor.TargetPropertyName == SimulationProperties.EncounterGroup.FightersWithDefensiveStanceRatio)
						{
							defensiveStanceRatio += singleSimulationModifierDescriptor.ValueAsFloat;
						}
					}
				}
			}
			this.FightersStanceRatioLabel.Text = Gui.Localize("%AdvancedPlayModalWindowFighterDistributionTitle", new object[]
			{
				Cyrotor.Extensions.FloatExtensions.ToString(offensiveStanceRatio, 0, true, false),
				Cyrotor.Extensions.FloatExtensions.ToString(defensiveStanceRatio, 0, true, false)
			});
		}
	}

	/// <summary>
	/// Only flags the window dirty; the state checks themselves happen in Refresh.
	/// </summary>
	private void EncounterContender_StateChanged(object sender, EncounterContenderStateChangedEventArgs e)
	{
		base.Dirty = true;
	}

	private void GalaxyEncounter_StateChanged(object sender, GalaxyEncounterStateChangedEventArgs args)
	{
		base.Dirty = true;
	}
}
