/*
 * Draws squadron battle cards whose health appears as circular gauges, plus title-only and stacked
 * variants. BattleSquadronCardDetailed splits the circle into one arc per base unit of the
 * squadron. For each unit it computes one target angle for current health and one for health
 * before recent damage, and hands each to a named angle animation. Every gauge item reads those
 * animations' current angles when refreshed. Bind must follow loading, and it builds the per-unit
 * names and animations before the base binding runs. The gauge component turns three angles into
 * three adjoining sectors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

/// <summary>
/// Shows one health arc per squadron unit, with a gap around each arc, plus numeric current and
/// maximum health labels.
/// </summary>
public class BattleSquadronCardDetailed : BattleSquadronCardBase
{
	[SerializeField]
	public AgePrimitiveLabel HealthLabel;

	[SerializeField]
	public AgePrimitiveLabel MaxHealthLabel;

	[SerializeField]
	public Transform HealthGaugePrefab;

	[SerializeField]
	public AgeTransform HealthGaugesTable;

	/// <summary>
	/// Gap in degrees left on each side of every unit arc; it is applied only when the squadron has
	/// more than one unit.
	/// </summary>
	[SerializeField]
	public float HealthGaugeJitter = 4f;

	/// <summary>
	/// Prefixes for the per-unit animation keys: unit index 2 gets CurrentUnitHealthAngle2 and
	/// LosingUnitHealthAngle2.
	/// </summary>
	public static string CurrentUnitHealthAngle;

	public static string LosingUnitHealthAngle;

	/// <summary>
	/// Held as a float, so the per-unit loops compare an int index against it; the four lists below
	/// hold one entry per unit, in index order.
	/// </summary>
	private float baseUnitCount;

	private List<StaticString> currentUnitHealthNames = new List<StaticString>();

	private List<StaticString> losingUnitHealthNames = new List<StaticString>();

	private List<float> targetUnitHealthAngles = new List<float>();

	private List<float> targetUnitDamageAngles = new List<float>();

	/// <summary>
	/// Span in degrees of one unit's arc; the field below holds the health one unit carries. Both
	/// are set in Bind.
	/// </summary>
	private float baseUnitHealthAngle;

	private float baseMaxUnitHealth;

	static BattleSquadronCardDetailed()
	{
		CurrentUnitHealthAngle = "CurrentUnitHealthAngle";
		LosingUnitHealthAngle = "LosingUnitHealthAngle";
	}

	public override void Bind(IGuiBattleCardHolder battleCardHolder, GalaxyEncounter galaxyEncounter, List<IGuiBattleCardHolder> visibilityObstacles)
	{
		if (!isLoaded)
		{
			Gui.LogError("Trying to bind an unloaded BattleSquadronCardDetailed. Please load it before binding it!");
			return;
		}
		baseUnitCount = battleCardHolder.EncounterEntity.GetPropertyValue(SimulationProperties.ShipModule_Squadron.BaseUnitsCount);
		// Per-unit state is rebuilt from scratch on every bind, so list indices match unit
		// indices.
		currentUnitHealthNames.Clear();
		losingUnitHealthNames.Clear();
		targetUnitHealthAngles.Clear();
		targetUnitDamageAngles.Clear();
		for (int i = 0; i < baseUnitCount; i++)
		{
			targetUnitHealthAngles.Add(0f);
			targetUnitDamageAngles.Add(0f);
			StaticString item = new StaticString(CurrentUnitHealthAngle + i);
			currentUnitHealthNames.Add(item);
			StaticString staticString = new StaticString(LosingUnitHealthAngle + i);
			losingUnitHealthNames.Add(staticString);
			// Animations persist in angleAnimationByName across bindings; a pair is added only
			// when the current-health key for this index is absent, and both keys are added
			// together.
			if (!angleAnimationByName.ContainsKey(item))
			{
				angleAnimationByName.Add(item, new AngleAnimation(0.5f));
				angleAnimationByName.Add(staticString, new AngleAnimation(0.5f));
			}
		}
		// Worked example: 3 units, jitter 4 and maximum health 900 give an arc of 360 / 3 - 8 =
		// 112 degrees and 300 health per unit. With one unit the arc is the full 360 degrees,
		// holds all health and has no gaps.
		baseUnitHealthAngle = 360f;
		baseMaxUnitHealth = battleCardHolder.EncounterEntity.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
		if (baseUnitCount > 1f)
		{
			baseUnitHealthAngle /= baseUnitCount;
			baseUnitHealthAngle -= HealthGaugeJitter * 2f;
			baseMaxUnitHealth /= baseUnitCount;
		}
		// The base binding runs last, once the per-unit lists and animations exist.
		base.Bind(battleCardHolder, galaxyEncounter, visibilityObstacles);
	}

	/// <summary>
	/// Only the name lists are cleared here; the health target list is cleared in Unload, and both
	/// target lists at the next Bind.
	/// </summary>
	public override void Unbind()
	{
		currentUnitHealthNames.Clear();
		losingUnitHealthNames.Clear();
		base.Unbind();
	}

	public override void Unload()
	{
		base.Unload();
		targetUnitHealthAngles.Clear();
	}

	protected override void Refresh()
	{
		base.Refresh();
		RefreshHealthLabel();
	}

	protected override void RefreshTitle()
	{
		GalaxyEncounterModule_Squadron galaxyEncounterModule_Squadron = GuiBattleCardHolder as GalaxyEncounterModule_Squadron;
		if (galaxyEncounterModule_Squadron == null)
		{
			Gui.LogError("The BattleSquadronCardDetailed's GuiBattleCardHolder is not a GalaxyEncounterModule_Squadron.");
			return;
		}
		SquadronModuleDefinition squadronModuleDefinition = galaxyEncounterModule_Squadron.EncounterModule.ModuleDefinition as SquadronModuleDefinition;
		if (squadronModuleDefinition == null)
		{
			Gui.LogError("The GalaxyEncounterSquadron's Module is not a SquadronModule.");
			return;
		}
		string text = squadronModuleDefinition.Type.ToString();
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(new StaticString("SubCategoryModuleSquadron" + text));
		ShipTitleLabel.Text = ((!(extendedGuiElement != null)) ? Gui.ColorizeText("Missing Gui Element: SubCategoryModuleSquadron" + text, "#E73C3C#") : $"{extendedGuiElement.SymbolString} {Gui.Localize(extendedGuiElement.Title)}");
		ShipTitleLabel.TintColor = ((GuiBattleCardHolder.Empire == Gui.PlayerEmpire) ? Gui.GetColor(new StaticString("ColorBattlePlayerSide")) : Gui.GetColor(new StaticString("ColorBattleEnemySide")));
	}

	/// <summary>
	/// Recomputes each unit's two target angles and calls SetTarget, stamped with the encounter
	/// time, only when a value differs from the stored target, so unchanged targets leave their
	/// animations alone.
	/// </summary>
	protected override void UpdateHealthGaugeAnimationStates()
	{
		float currentTime = (float)galaxyEncounter.CurrentTime;
		for (int i = 0; i < baseUnitCount; i++)
		{
			float unitHealthAngle = GetUnitHealthAngle(i);
			if (targetUnitHealthAngles[i] != unitHealthAngle)
			{
				targetUnitHealthAngles[i] = unitHealthAngle;
				angleAnimationByName[currentUnitHealthNames[i]].SetTarget(targetUnitHealthAngles[i], currentTime);
			}
			float unitDamageAngle = GetUnitDamageAngle(i);
			if (targetUnitDamageAngles[i] != unitDamageAngle)
			{
				targetUnitDamageAngles[i] = unitDamageAngle;
				angleAnimationByName[losingUnitHealthNames[i]].SetTarget(targetUnitDamageAngles[i], currentTime);
			}
		}
	}

	/// <summary>
	/// Advances both animations of every unit to the encounter's current time; the gauges then read
	/// the resulting CurrentAngle values.
	/// </summary>
	protected override void UpdateAnimationsCurrentAngles()
	{
		float currentTime = (float)galaxyEncounter.CurrentTime;
		for (int i = 0; i < baseUnitCount; i++)
		{
			angleAnimationByName[currentUnitHealthNames[i]].UpdateCurrentAngle(currentTime);
			angleAnimationByName[losingUnitHealthNames[i]].UpdateCurrentAngle(currentTime);
		}
	}

	protected override void RefreshHealthGauges(bool instant = false)
	{
		// One gauge child per unit, since the health target list has one entry per unit. The angle
		// passed to each item goes unused there; the gauge reads the animations instead.
		HealthGaugesTable.ReserveChildren(targetUnitHealthAngles.Count, HealthGaugePrefab, "UnitHealthGauge");
		HealthGaugesTable.RefreshChildrenIList(targetUnitHealthAngles, RefreshUnitHealthGauge);
	}

	private void RefreshUnitHealthGauge(AgeTransform tableItem, float angle, int index)
	{
		BattleSquadronCardUnitHealthGauge component = tableItem.GetComponent<BattleSquadronCardUnitHealthGauge>();
		if (component != null)
		{
			// With 3 units and jitter 4, unit 1 starts at 4 + 1 * (112 + 8) = 124 and ends at 236
			// degrees.
			float unitStartAngle = GetUnitStartAngle(index);
			float endAngle = unitStartAngle + baseUnitHealthAngle;
			float currentAngle = angleAnimationByName[currentUnitHealthNames[index]].CurrentAngle;
			float losingAngle = angleAnimationByName[losingUnitHealthNames[index]].CurrentAngle;
			component.Refresh(unitStartAngle, endAngle, currentAngle, losingAngle);
		}
	}

	private float GetUnitHealthAngle(int unitIndex)
	{
		// Health fills units in index order: with 450 health and 300 per unit, unit 0 is full,
		// unit 1 holds 150 and unit 2 holds 0. Unit 1's angle is then 124 + 112 * 0.5 = 180.
		float unitHealth = Mathf.Clamp(currentHealth - unitIndex * baseMaxUnitHealth, 0f, baseMaxUnitHealth);
		float fillRatio = Mathf.Clamp01(unitHealth / baseMaxUnitHealth);
		float unitStartAngle = GetUnitStartAngle(unitIndex);
		return unitStartAngle + baseUnitHealthAngle * fillRatio;
	}

	private float GetUnitDamageAngle(int unitIndex)
	{
		// Like the health angle, but with recently received damage added back, so it marks where
		// the arc stood before that damage. With 60 accumulated damage, unit 1 holds 210 of 300
		// and reaches 124 + 112 * 0.7 = 202.4 degrees.
		float accumulatedValue = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageReceived].AccumulatedValue;
		float unitHealth = Mathf.Clamp(currentHealth + accumulatedValue - unitIndex * baseMaxUnitHealth, 0f, baseMaxUnitHealth);
		float fillRatio = Mathf.Clamp01(unitHealth / baseMaxUnitHealth);
		float unitStartAngle = GetUnitStartAngle(unitIndex);
		return unitStartAngle + baseUnitHealthAngle * fillRatio;
	}

	private void RefreshHealthLabel()
	{
		HealthLabel.Text = currentHealth.ToString(0, false, false);
		MaxHealthLabel.Text = maximumHealth.ToString(0, false, false);
	}

	/// <summary>
	/// Each arc has one gap before it and one after: with 3 units and jitter 4 the starts are 4,
	/// 124 and 244, and the last arc ends at 356, leaving 4 degrees before 360. A single unit
	/// starts at 0.
	/// </summary>
	private float GetUnitStartAngle(int index)
	{
		if (baseUnitCount > 1f)
		{
			return HealthGaugeJitter + index * (baseUnitHealthAngle + HealthGaugeJitter * 2f);
		}
		return 0f;
	}
}
/// <summary>
/// Adds recording of the bound holder's damage and health-ratio changes to the simple card's title.
/// </summary>
public class BattleSquadronCardEscort : BattleSquadronCardSimple
{
	public override void Bind(IGuiBattleCardHolder battleCardHolder, GalaxyEncounter galaxyEncounter, List<IGuiBattleCardHolder> visibilityObstacles)
	{
		if (!isLoaded)
		{
			Gui.LogError("Trying to bind an unloaded BattleSquadronCardEscort. Please load it before binding it!");
			return;
		}
		// Subscribes after the base binding has set GuiBattleCardHolder; Unbind unsubscribes
		// before calling the base Unbind.
		base.Bind(battleCardHolder, galaxyEncounter, visibilityObstacles);
		GuiBattleCardHolder.SimulationPropertyChanged += GuiBattleCardHolder_SimulationPropertyChanged;
	}

	public override void Unbind()
	{
		GuiBattleCardHolder.SimulationPropertyChanged -= GuiBattleCardHolder_SimulationPropertyChanged;
		base.Unbind();
	}

	private void GuiBattleCardHolder_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
	{
		// Only these two properties are recorded, each with the delta value of the change.
		if (args.PropertyName == SimulationProperties.EncounterShip.DamageReceived || args.PropertyName == SimulationProperties.EncounterModule_Squadron.HealthRatio)
		{
			RecordPropertyValueChange(args.PropertyName, args.DeltaValue);
		}
	}
}
public class BattleSquadronCardPositionning : BattleEntityCardPositionning
{
}
/// <summary>
/// The title is just the squadron type's symbol, in the player color when the holder belongs to the
/// player's empire and in the enemy color otherwise.
/// </summary>
public class BattleSquadronCardSimple : BattleSquadronCardBase
{
	protected override void RefreshTitle()
	{
		GalaxyEncounterModule_Squadron galaxyEncounterModule_Squadron = GuiBattleCardHolder as GalaxyEncounterModule_Squadron;
		if (galaxyEncounterModule_Squadron == null)
		{
			Gui.LogError("The BattleSquadronCardSimple's GuiBattleCardHolder is not a GalaxyEncounterModule_Squadron.");
			return;
		}
		SquadronModuleDefinition squadronModuleDefinition = galaxyEncounterModule_Squadron.EncounterModule.ModuleDefinition as SquadronModuleDefinition;
		if (squadronModuleDefinition == null)
		{
			Gui.LogError("The GalaxyEncounterSquadron's Module is not a SquadronModule.");
			return;
		}
		string text = squadronModuleDefinition.Type.ToString();
		ShipTitleLabel.Text = Gui.GetSymbolString(new StaticString("SubCategoryModuleSquadron" + text));
		ShipTitleLabel.TintColor = ((GuiBattleCardHolder.Empire == Gui.PlayerEmpire) ? Gui.GetColor(new StaticString("ColorBattlePlayerSide")) : Gui.GetColor(new StaticString("ColorBattleEnemySide")));
	}
}
public class BattleSquadronCardStack : BattleEntityCardStack
{
	[SerializeField]
	public bool ShowFighterBomberSymbol = true;

	public override void Load()
	{
		base.Load();
		// Adds a recorder for the health ratio over the tracking duration, which the
		// property-changed handler below records into.
		recentValuesRecorderByProperty.Add(SimulationProperties.EncounterModule_Squadron.HealthRatio, new TimeSpanValuesRecorder(BattleEntityCard.TrackingDuration));
	}

	protected override void RefreshTitle()
	{
		// Counts fighters and bombers among the stacked holders, looking up each type's symbol
		// only once; holders that are not squadrons, or are neither type, are skipped.
		int fighterCount = 0;
		int bomberCount = 0;
		string fighterSymbol = string.Empty;
		string bomberSymbol = string.Empty;
		for (int i = 0; i < guiBattleCardHolders.Count; i++)
		{
			GalaxyEncounterModule_Squadron galaxyEncounterModule_Squadron = guiBattleCardHolders[i] as GalaxyEncounterModule_Squadron;
			if (galaxyEncounterModule_Squadron != null && galaxyEncounterModule_Squadron.EncounterModule.ModuleDefinition is SquadronModuleDefinition squadronModuleDefinition)
			{
				if (squadronModuleDefinition.Type == SquadronModuleDefinition.SquadronType.Fighter)
				{
					fighterCount++;
					if (string.IsNullOrEmpty(fighterSymbol))
					{
						fighterSymbol = Gui.GetSymbolString(new StaticString("SubCategoryModuleSquadron" + squadronModuleDefinition.Type.ToString()));
					}
				}
				else if (squadronModuleDefinition.Type == SquadronModuleDefinition.SquadronType.Bomber)
				{
					bomberCount++;
					if (string.IsNullOrEmpty(bomberSymbol))
					{
						bomberSymbol = Gui.GetSymbolString(new StaticString("SubCategoryModuleSquadron" + squadronModuleDefinition.Type.ToString()));
					}
				}
			}
		}
		// A stack with no fighters or bombers shows a magenta dash and logs an error.
		if (fighterCount == 0 && bomberCount == 0)
		{
			TitleLabel.Text = "-";
			TitleLabel.TintColor = Color.magenta;
			Gui.LogError("Trying to show a BattleSquadronCardStack with 0 fighters nor bomber");
			return;
		}
		// Mixed stacks show two lines, bombers first: 2 bombers and 3 fighters give +2 with the
		// bomber symbol, then +3 with the fighter symbol.
		if (fighterCount > 0 && bomberCount > 0)
		{
			TitleLabel.Text = "+" + bomberCount;
			if (ShowFighterBomberSymbol)
			{
				TitleLabel.Text += bomberSymbol;
			}
			AgePrimitiveLabel titleLabel = TitleLabel;
			titleLabel.Text = titleLabel.Text + "\n+" + fighterCount;
			if (ShowFighterBomberSymbol)
			{
				TitleLabel.Text += fighterSymbol;
			}
		}
		else if (bomberCount > 0)
		{
			TitleLabel.Text = "+" + bomberCount;
			if (ShowFighterBomberSymbol)
			{
				TitleLabel.Text += bomberSymbol;
			}
		}
		else if (fighterCount > 0)
		{
			TitleLabel.Text = "+" + fighterCount;
			if (ShowFighterBomberSymbol)
			{
				TitleLabel.Text += fighterSymbol;
			}
		}
		// At least one holder matched above, so index 0 exists; its empire decides the side color.
		TitleLabel.TintColor = ((guiBattleCardHolders[0].Empire == Gui.PlayerEmpire) ? Gui.GetColor(new StaticString("ColorBattlePlayerSide")) : Gui.GetColor(new StaticString("ColorBattleEnemySide")));
	}

	protected override void GuiBattleCardHolder_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
	{
		if (args.PropertyName == SimulationProperties.EncounterShip.DamageReceived || args.PropertyName == SimulationProperties.EncounterModule_Squadron.HealthRatio)
		{
			RecordPropertyValueChange(args.PropertyName, args.DeltaValue);
		}
	}
}
public class BattleSquadronCardUnitHealthGauge : GuiBehaviour
{
	[SerializeField]
	public AgePrimitiveSector CurrentHealthSector;

	[SerializeField]
	public AgePrimitiveSector LosingHealthSector;

	[SerializeField]
	public AgePrimitiveSector LostHealthSector;

	/// <summary>
	/// Three adjoining sectors: start to current is remaining health, current to losing is recently
	/// lost health, and losing to end is health lost earlier. The detailed card's damage angle is
	/// never below its health angle, so the sectors do not overlap.
	/// </summary>
	public void Refresh(float startAngle, float endAngle, float currentHealthAngle, float losingHealthAngle)
	{
		CurrentHealthSector.MinAngle = startAngle;
		CurrentHealthSector.MaxAngle = currentHealthAngle;
		LosingHealthSector.MinAngle = currentHealthAngle;
		LosingHealthSector.MaxAngle = losingHealthAngle;
		LostHealthSector.MinAngle = losingHealthAngle;
		LostHealthSector.MaxAngle = endAngle;
	}
}
