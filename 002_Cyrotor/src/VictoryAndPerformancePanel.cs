/*
 * Lays out up to MaxVictoryCount victory-condition sectors around a hexagonal frame and keeps them
 * refreshed for the inspected empire. Load turns child hex heights into ring radii. OnGameCreated
 * collects the non-hidden definitions, trims the list, and binds one sector per definition at
 * successive angles. OnPlayerEmpireChanged matches each visible definition to the empire's
 * VictoryCondition of the same name. Sectors are redrawn either through the Dirty flag, which
 * calls Refresh, or through dirtyData, which SpecificUpdate checks. Rank events and a five-second
 * coroutine that runs while the panel is shown both set dirtyData.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VictoryAndPerformancePanel : GuiPanel
{
	public Transform VictoryConditionSectorPrefab;

	public AgeTransform MainFrame;

	public AgeTransform PerformanceCircle;

	public AgeTransform VictorySectorsContainer;

	public AgeTransform BackgroundHex;

	public AgeTransform CheckPointsHex;

	public AgeTransform RanksHex;

	public AgeTransform VictoryTypeHex;

	public AgeTransform CenterHex;

	private float angle;

	/// <summary>
	/// Six sectors of 60 degrees each fill the full circle, which matches MaxVictoryCount.
	/// </summary>
	private float angleSpread = 60f;

	/// <summary>
	/// These four radius values are only defaults; Load replaces all of them with values taken from
	/// the hex sizes.
	/// </summary>
	private float victoryTypeRadius = 0.1f;

	private float victoryRankRadius = 0.3f;

	private float objectivesRadius = 0.6f;

	private float performanceRadius = 0.8f;

	private IVictoryManagementService victoryManagementService;

	private MajorEmpire privateInspectedEmpire;

	private bool dirtyData;

	private bool doRefreshVictory;

	private IDatabase<VictoryConditionDefinition> victoryConditionDefinitionDatabase;

	private List<VictoryConditionDefinition> activeVictoryConditionDefinitions = new List<VictoryConditionDefinition>();

	private List<VictoryConditionDefinition> visibleVictoryConditionDefinitions = new List<VictoryConditionDefinition>();

	private bool empireProcessed;

	public readonly int MaxVictoryCount = 6;

	private List<VictoryCondition> victoryConditions = new List<VictoryCondition>();

	public MajorEmpire InspectedEmpire
	{
		get
		{
			return privateInspectedEmpire;
		}
		// The setter moves both event subscriptions from the old empire to the new one, so only
		// the inspected empire's events reach this panel.
		private set
		{
			if (privateInspectedEmpire != null)
			{
				privateInspectedEmpire.Refreshed -= Empire_Refreshed;
				privateInspectedEmpire.VictoryRankRefreshed -= Empire_VictoryRankRefreshed;
			}
			privateInspectedEmpire = value;
			if (privateInspectedEmpire != null)
			{
				privateInspectedEmpire.Refreshed += Empire_Refreshed;
				privateInspectedEmpire.VictoryRankRefreshed += Empire_VictoryRankRefreshed;
			}
		}
	}

	public override void Load()
	{
		base.Load();
		victoryConditionDefinitionDatabase = Databases.GetDatabase<VictoryConditionDefinition>(false);
		// Each ring radius is the mean of two hex heights, expressed as a fraction of MainFrame's
		// height. For example, CenterHex 100, VictoryTypeHex 300 and MainFrame 1000 give 0.5 * 400
		// / 1000 = 0.2. The performance radius is instead half of the circle's height, in the
		// circle's own units.
		victoryTypeRadius = 0.5f * (CenterHex.Height + VictoryTypeHex.Height) / MainFrame.Height;
		victoryRankRadius = 0.5f * (VictoryTypeHex.Height + RanksHex.Height) / MainFrame.Height;
		objectivesRadius = 0.5f * (BackgroundHex.Height + CheckPointsHex.Height) / MainFrame.Height;
		performanceRadius = PerformanceCircle.Height * 0.5f;
		VictorySectorsContainer.StrictVisibility = true;
	}

	public void OnGameCreated()
	{
		victoryManagementService = Services.GetService<IVictoryManagementService>();
		Gui.AssertNotNull(victoryManagementService);
		victoryManagementService.EmpireRanksUpdated += VictoryManagementService_EmpireRanksUpdated;
		visibleVictoryConditionDefinitions.Clear();
		foreach (VictoryConditionDefinition item in victoryConditionDefinitionDatabase)
		{
			if (!item.Hidden)
			{
				visibleVictoryConditionDefinitions.Add(item);
			}
		}
		activeVictoryConditionDefinitions.Clear();
		foreach (VictoryConditionDefinition victoryConditionDefinition in victoryManagementService.VictoryConditionsEnabledThisGame)
		{
			if (!victoryConditionDefinition.Hidden)
			{
				activeVictoryConditionDefinitions.Add(victoryConditionDefinition);
			}
		}
		// Extra definitions are removed from the end of the list and each one is logged, so
		// database order decides which six remain.
		if (visibleVictoryConditionDefinitions.Count > MaxVictoryCount)
		{
			Gui.LogWarning("[EmpireScreen] Found {0} enabled VictoryConditions. Can only display {1} of them. Will not be feedback:", visibleVictoryConditionDefinitions.Count, MaxVictoryCount);
			for (int index = visibleVictoryConditionDefinitions.Count - 1; index >= MaxVictoryCount; index--)
			{
				Gui.LogWarning("[EmpireScreen]     - {0}", visibleVictoryConditionDefinitions[index]);
				visibleVictoryConditionDefinitions.RemoveAt(index);
			}
		}
		// The angle is reset because BindSector advances it by one spread per sector. With a
		// 60-degree spread, the sectors start at -30, 30, 90 and so on.
		angle = -0.5f * angleSpread;
		VictorySectorsContainer.ReserveChildren(visibleVictoryConditionDefinitions.Count, VictoryConditionSectorPrefab, "VictorySector");
		VictorySectorsContainer.RefreshChildrenIList(visibleVictoryConditionDefinitions, BindSector);
		if (empireProcessed)
		{
			OnPlayerEmpireChanged(Gui.PlayerEmpire);
		}
	}

	public void OnGameReleasing()
	{
		empireProcessed = false;
		victoryConditions.Clear();
		if (victoryManagementService != null)
		{
			victoryManagementService.EmpireRanksUpdated -= VictoryManagementService_EmpireRanksUpdated;
			victoryManagementService = null;
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		RefreshNow();
		// The coroutine sets dirtyData every five seconds until OnBeginHide clears
		// doRefreshVictory. It stops after its next wait.
		StartCoroutine(RefreshVictory());
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(tutorialManagementService);
		// The tutorial key is the panel's runtime type name, and OnEndHide removes the same key.
		tutorialManagementService.AddKey(GetType().ToString());
	}

	protected override void OnBeginHide(bool instant)
	{
		doRefreshVictory = false;
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(tutorialManagementService);
		tutorialManagementService.RemoveKey(GetType().ToString());
	}

	protected override void Refresh()
	{
		base.Refresh();
		RefreshAllSectors();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (dirtyData)
		{
			RefreshAllSectors();
		}
	}

	private IEnumerator RefreshVictory()
	{
		doRefreshVictory = true;
		while (doRefreshVictory)
		{
			yield return new WaitForSeconds(5f);
			dirtyData = true;
		}
	}

	private void BindSector(AgeTransform tableItem, VictoryConditionDefinition victoryCondition, int index)
	{
		VictoryConditionSector component = tableItem.GetComponent<VictoryConditionSector>();
		bool isActive = activeVictoryConditionDefinitions.Contains(victoryCondition);
		component.Bind(victoryCondition, isActive, angle, angleSpread, victoryTypeRadius, victoryRankRadius, objectivesRadius, performanceRadius);
		angle += angleSpread;
	}

	private void RefreshAllSectors()
	{
		// victoryConditions follows the same order as visibleVictoryConditionDefinitions, so each
		// entry refreshes the sector bound to its definition.
		VictorySectorsContainer.RefreshChildrenIList(victoryConditions, RefreshSector);
		dirtyData = false;
	}

	private void RefreshSector(AgeTransform tableItem, VictoryCondition victoryCondition, int index)
	{
		VictoryConditionSector component = tableItem.GetComponent<VictoryConditionSector>();
		component.Refresh(victoryCondition);
		component.RefreshPerformances();
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		victoryConditions.Clear();
		InspectedEmpire = (playerEmpire as MajorEmpire);
		if (!(InspectedEmpire == null))
		{
			empireProcessed = true;
			// Each visible definition gets exactly one entry: the first condition with a matching
			// name, or null when the empire has none.
			for (int i = 0; i < visibleVictoryConditionDefinitions.Count; i++)
			{
				VictoryCondition victoryCondition = null;
				foreach (VictoryCondition candidate in InspectedEmpire.VictoryConditions)
				{
					if (candidate.VictoryConditionDefinitionName == visibleVictoryConditionDefinitions[i].Name)
					{
						victoryCondition = candidate;
						break;
					}
				}
				victoryConditions.Add(victoryCondition);
			}
			Dirty = true;
		}
	}

	private void Empire_VictoryRankRefreshed(object sender, EventArgs e)
	{
		// Rank changes set dirtyData only while the panel is visible. On the next show,
		// OnBeginShow refreshes the panel directly.
		if (base.Visible)
		{
			dirtyData = true;
		}
	}

	private void Empire_Refreshed(object sender)
	{
		Dirty = true;
	}

	private void VictoryManagementService_EmpireRanksUpdated(object sender, EventArgs e)
	{
		Dirty = true;
	}

	private void OnApplyHighDefinition(float scale)
	{
		// The scale multiplies the current value, so it compounds: two calls with a scale of 2
		// quadruple the radius.
		performanceRadius *= scale;
	}
}
