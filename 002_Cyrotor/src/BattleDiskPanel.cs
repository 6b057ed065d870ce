/*
 * Drives the round battle display, which shows elapsed-time progress, the two sides' relative
 * power and the encounter speed controls. Setting GalaxyEncounter attaches to its Encounter's
 * speed-change event. Setting the two encounter groups attaches to their refresh events, and each
 * of those handlers only flags the panel dirty. Refresh recolors and resizes the power gauges and
 * then updates the speed controls. SpecificUpdate advances the progress sector each frame. The
 * button callbacks update a local speed factor at once, so the labels change before the encounter
 * is asked to change speed. The encounter's own speed event later overwrites that value with the
 * real factor.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BattleDiskPanel : GuiPanel
{
	public AgePrimitiveSector ProgressSector;

	public AgePrimitiveSector LeftPowerGauge;

	public AgePrimitiveSector RightPowerGauge;

	public AgeControlToggle PlayPauseToggle;

	public AgeTransform ResetButtonAgeTransform;

	public AgePrimitiveLabel ResetButtonLabel;

	public AgeTransform FasterButtonAgeTransform;

	public AgeTooltip SlowerButtonTooltip;

	public AgeTooltip ResetButtonTooltip;

	public AgeTooltip FasterButtonTooltip;

	public AgeTooltip PlayPauseButtonTooltip;

	/// <summary>
	/// Set by the reset button's hover callbacks. While it is true, the reset label shows the reset
	/// target "=1" instead of the current factor.
	/// </summary>
	private bool isMouseInsideResetButton;

	private GalaxyEncounter privateGalaxyEncounter;

	private Encounter privateEncounter;

	private EncounterGroup privateLeftEncounterGroup;

	private EncounterGroup privateRightEncounterGroup;

	/// <summary>
	/// Local copy of the encounter speed factor, used for the reset label and the faster-button
	/// limit. Showing the panel resets it to 1, and the SpeedScaleChanged handler replaces it with
	/// the encounter's reported value.
	/// </summary>
	private float cachedEncounterSpeedScaleFactor = 1f;

	public GalaxyEncounter GalaxyEncounter
	{
		get
		{
			return privateGalaxyEncounter;
		}
		set
		{
			// Detaching the old encounter first removes the speed handler from it, so an old
			// encounter cannot keep updating this panel. Assigning null also hides the panel.
			if (privateGalaxyEncounter != null)
			{
				Encounter = null;
			}
			privateGalaxyEncounter = value;
			if (privateGalaxyEncounter != null)
			{
				Encounter = privateGalaxyEncounter.Encounter;
			}
			else
			{
				Hide(true);
			}
		}
	}

	public EncounterGroup LeftEncounterGroup
	{
		get
		{
			return privateLeftEncounterGroup;
		}
		set
		{
			// Unsubscribing before replacing the group keeps the Refreshed handler from being
			// attached twice, and it stops a replaced group from marking this panel dirty.
			if (privateLeftEncounterGroup != null)
			{
				privateLeftEncounterGroup.Refreshed -= EncounterGroup_Refreshed;
			}
			privateLeftEncounterGroup = value;
			if (privateLeftEncounterGroup != null)
			{
				privateLeftEncounterGroup.Refreshed += EncounterGroup_Refreshed;
			}
		}
	}

	public EncounterGroup RightEncounterGroup
	{
		get
		{
			return privateRightEncounterGroup;
		}
		set
		{
			if (privateRightEncounterGroup != null)
			{
				privateRightEncounterGroup.Refreshed -= EncounterGroup_Refreshed;
			}
			privateRightEncounterGroup = value;
			if (privateRightEncounterGroup != null)
			{
				privateRightEncounterGroup.Refreshed += EncounterGroup_Refreshed;
			}
		}
	}

	private Encounter Encounter
	{
		get
		{
			return privateEncounter;
		}
		set
		{
			if (privateEncounter != null)
			{
				privateEncounter.SpeedScaleChanged -= Encounter_SpeedScaleChanged;
			}
			privateEncounter = value;
			if (privateEncounter != null)
			{
				privateEncounter.SpeedScaleChanged += Encounter_SpeedScaleChanged;
			}
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Resets to normal speed each time the panel opens. Any other factor arrives later through
		// the SpeedScaleChanged handler.
		cachedEncounterSpeedScaleFactor = 1f;
		// Paired with the unsubscribe in OnBeginHide, so the handler is attached only while the
		// panel is shown.
		Gui.GuiGameWindowService.ScanViewSwitched += GuiGameWindowService_ScanViewSwitched;
		base.Dirty = true;
		IInputOptionsService inputOptionsService = Services.GetService<IInputOptionsService>();
		// Each tooltip text includes the key currently bound to that action, so the tooltips are
		// rebuilt on every show to pick up changes in the input options.
		SlowerButtonTooltip.Content = Gui.LocalizeWithShortcut("%BattleScreenSlowSpeedDescription", inputOptionsService.InputBindingsEncounterSlowDown);
		ResetButtonTooltip.Content = Gui.LocalizeWithShortcut("%BattleScreenResetSpeedDescription", inputOptionsService.InputBindingsEncounterResetSpeed);
		FasterButtonTooltip.Content = Gui.LocalizeWithShortcut("%BattleScreenIncreaseSpeedDescription", inputOptionsService.InputBindingsEncounterSpeedUp);
		PlayPauseButtonTooltip.Content = Gui.LocalizeWithShortcut("%BattleScreenPauseSpeedDescription", inputOptionsService.InputBindingsEncounterPause);
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		Gui.GuiGameWindowService.ScanViewSwitched -= GuiGameWindowService_ScanViewSwitched;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// In scan view, the sides use fixed player and enemy colors. Otherwise they use empire
		// colors, and the right side uses the leader's DisplayedEmpire rather than its Empire.
		if (Gui.GuiGameWindowService.IsInScanView)
		{
			LeftPowerGauge.TintColor = Gui.GetColor("ColorBattlePlayerSide");
			RightPowerGauge.TintColor = Gui.GetColor("ColorBattleEnemySide");
		}
		else
		{
			LeftPowerGauge.TintColor = LeftEncounterGroup.Leader.Empire.Color;
			RightPowerGauge.TintColor = RightEncounterGroup.Leader.DisplayedEmpire.Color;
		}
		float leftPower = LeftEncounterGroup.GetPropertyValue(SimulationProperties.Ship.MainRelativeMilitaryPower);
		float rightPower = RightEncounterGroup.GetPropertyValue(SimulationProperties.Ship.MainRelativeMilitaryPower);
		// Each gauge's arc is its side's share of the combined power times 180 degrees, plus the
		// 89 offset. For example, left 3 and right 1 give left 180*0.75+89 = 224 and right
		// 180*0.25+89 = 134.
		LeftPowerGauge.MaxAngle = 180f * (leftPower / (leftPower + rightPower)) + 89f;
		RightPowerGauge.MaxAngle = 180f * (rightPower / (leftPower + rightPower)) + 89f;
		RefreshTimeFlowGroup();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (GalaxyEncounter != null)
		{
			// Maps the battle time ratio onto a full circle. For example, a ratio of 0.5 gives 180
			// degrees.
			ProgressSector.MaxAngle = GalaxyEncounter.CurrentBattleTimeRatio * 360f;
		}
	}

	private void RefreshTimeFlowGroup()
	{
		PlayPauseToggle.State = GalaxyEncounter.IsPaused;
		if (isMouseInsideResetButton)
		{
			ResetButtonLabel.Text = "=1";
		}
		else
		{
			ResetButtonLabel.Text = cachedEncounterSpeedScaleFactor.ToString();
			// Factors between 0 and 1 that match 1/2 through 1/64 within 1E-05 are shown as
			// fractions. For example, 0.25 matches at i=4 and shows "1/4". Smaller halvings such
			// as 1/128, as well as 0 and values above 1, keep the plain ToString text.
			if (0f < cachedEncounterSpeedScaleFactor && cachedEncounterSpeedScaleFactor < 1f)
			{
				for (int i = 2; i < 128; i *= 2)
				{
					if (Mathf.Abs(cachedEncounterSpeedScaleFactor - 1f / i) < 1E-05f)
					{
						ResetButtonLabel.Text = "1/" + i;
						break;
					}
				}
			}
		}
		// The faster button is disabled once the local factor reaches the encounter's maximum
		// speed scale.
		FasterButtonAgeTransform.Enable = cachedEncounterSpeedScaleFactor < GalaxyEncounter.MaximumSpeedScale;
	}

	private void OnResetButtonCb()
	{
		GalaxyEncounter.ResetEncounterSpeed();
	}

	private void OnResetButtonMouseEnterCb()
	{
		isMouseInsideResetButton = true;
		RefreshTimeFlowGroup();
	}

	private void OnResetButtonMouseLeaveCb()
	{
		isMouseInsideResetButton = false;
		RefreshTimeFlowGroup();
	}

	private void OnSlowerButtonCb()
	{
		// Halving the local value first lets the label update before the encounter reports its new
		// speed. For example, 1 becomes 0.5, which is shown as "1/2".
		cachedEncounterSpeedScaleFactor *= 0.5f;
		RefreshTimeFlowGroup();
		GalaxyEncounter.DecreaseEncounterSpeed();
	}

	private void OnFasterButtonCb()
	{
		// Doubling is capped at MaximumSpeedScale. For example, with a maximum of 4, a factor of 2
		// becomes 4 and a factor of 4 stays 4.
		cachedEncounterSpeedScaleFactor = Mathf.Min(cachedEncounterSpeedScaleFactor * 2f, GalaxyEncounter.MaximumSpeedScale);
		RefreshTimeFlowGroup();
		GalaxyEncounter.IncreaseEncounterSpeed();
	}

	private void OnPlayPauseToggleSwitchCb()
	{
		// The local value is set from the state before the toggle: resuming from pause shows 1 and
		// pausing shows 0. The pause request is then sent with the opposite of the current
		// IsPaused.
		cachedEncounterSpeedScaleFactor = (GalaxyEncounter.IsPaused ? 1 : 0);
		RefreshTimeFlowGroup();
		GalaxyEncounter.RequestEncounterPaused(!GalaxyEncounter.IsPaused);
	}

	private void Encounter_SpeedScaleChanged(object sender, EncounterSpeedScaleChangedEventArgs args)
	{
		cachedEncounterSpeedScaleFactor = args.NewSpeedScaleFactor;
		RefreshTimeFlowGroup();
	}

	private void EncounterGroup_Refreshed(object sender)
	{
		base.Dirty = true;
	}

	private void GuiGameWindowService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
	{
		base.Dirty = true;
	}
}
