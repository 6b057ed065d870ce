/*
 * Models a hero whose health, experience, level and assignment timers are properties of a wrapped
 * simulation object, with states such as injured, cooling down, ranks and skills shown by adding
 * or removing descriptors. Load(empire) runs the setup in a fixed order: definition, then skills,
 * then levels and ranks, then ship, then role. ComputePerTurnProperties advances experience,
 * healing, cooldown and lockdown each turn. Positive experience gains are forwarded to the
 * HeroShip through the SetPropertyBaseValue override. The serialize methods read or write fields
 * depending on the save version, and skills, encounter plays and ranks feed descriptors back into
 * the simulation object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Runtime;
using Cyrotor.Serialization;

/// <summary>
/// SerializeAttributes and SerializeElements branch on version numbers up to 5, so a field saved
/// under a higher version needs this attribute raised together with a matching version check.
/// </summary>
[SerializationVersion(5u)]
public class Hero : SimulationObjectWrapper, IComparable, IComparable<Hero>, IParallelRankHolder, Cyrotor.Serialization.ISerializable, IPropertiesProvider, IDescriptorEffectSetProvider, IGameEntity, ILocalizedNameProvider, IAnimationDataProvider, IRankHolder, ILevelHolder
{
	/// <summary>
	/// Each value can be passed as formulaName to ReceiveExperienceFromFormula or
	/// GetExperienceFromFormula, which append it to the DepartmentOfEducation registry path to find
	/// the formula text.
	/// </summary>
	public static class ExperienceFormulas
	{
		public static readonly StaticString ConstructionComplete = "ConstructionCompleteExperienceFormula";

		public static readonly StaticString NodeDiscovered = "NodeDiscoveredExperienceFormula";

		public static readonly StaticString CuriosityDiscovered = "CuriosityDiscoveredExperienceFormula";
	}

	/// <summary>
	/// These names serve as descriptor keys and as tags: IsCoolingDownAssignation and IsInjured
	/// test SimulationObject.Tags for them, so having the descriptor is the state.
	/// </summary>
	private static readonly StaticString HeroAssignationCoolingDownDescriptorName = "HeroAssignationCoolingDown";

	private static readonly StaticString HeroInjuredDescriptorName = "HeroInjured";

	/// <summary>
	/// Static caches filled lazily by the properties below and shared by all heroes.
	/// </summary>
	private static SimulationDescriptor heroAssignationCoolingDownDescriptor;

	private static SimulationDescriptor heroInjuredDescriptor;

	/// <summary>
	/// Reverse Polish tokens of the heal cost formula, parsed on the first GetHealCost call and
	/// reused by every hero afterwards.
	/// </summary>
	private static object[] heroHealCostFormulaTokens;

	/// <summary>
	/// One context per hero; callers lock it because Register changes it just before
	/// Interpreter.Execute reads it.
	/// </summary>
	private readonly InterpreterContext interpreterContext = new InterpreterContext();

	/// <summary>
	/// Ranks whose descriptors are currently applied; ApplyRank and UnapplyRank update this list
	/// and the descriptors together.
	/// </summary>
	private List<RankDefinition> activeRanks = new List<RankDefinition>();

	private ReadOnlyCollection<RankDefinition> readOnlyActiveRanks;

	/// <summary>
	/// Loaded from the database on the first UpdateRanks call and kept for later calls.
	/// </summary>
	private RankPatternDefinition[] rankPatternDefinitions;

	/// <summary>
	/// Built by BuildPrerequisiteContext in LoadLevels; UpdateRanks passes it to each rank
	/// pattern's CheckPrerequisites.
	/// </summary>
	protected PrerequisiteContext prerequisiteContext;

	/// <summary>
	/// Must be non-null before UnlockedSkills is first read, because that wrapper is created from
	/// this list; LoadSkillsFromDefinition, InitializeCopy or SerializeElements fill it.
	/// </summary>
	private List<HeroSkill> unlockedSkills;

	private string userName = string.Empty;

	/// <summary>
	/// Cleared and rebuilt by ComputeAvailableSkills each time skills load or change.
	/// </summary>
	private List<Cyrotor.StaticString> availableSkillDefinitionNames = new List<Cyrotor.StaticString>();

	/// <summary>
	/// Static scratch list that all heroes share while serializing unlocked plays;
	/// SerializeElements clears it before each use.
	/// </summary>
	private static List<Cyrotor.StaticString> unlockedPlayDefinitionsSerializationList = new List<Cyrotor.StaticString>();

	public HeroDefinition Definition;

	/// <summary>
	/// Filled with the plays of each skill unlocked through UnlockSkill, without duplicates, and
	/// restored by name when loading.
	/// </summary>
	private List<EncounterPlayDefinition> unlockedEncounterPlayDefinitions = new List<EncounterPlayDefinition>();

	private ReadOnlyCollection<EncounterPlayDefinition> unlockedEncounterPlayDefinitionsAsReadOnly;

	private ReadOnlyCollection<HeroSkill> unlockedSkillsAsReadOnly;

	/// <summary>
	/// Raised by OnAssign at the end of every SetRole call, including unassignment.
	/// </summary>
	public event EventHandler OnAssigned;

	public event EventHandler<HeroLevelupEventArgs> HeroLevelUp;

	public virtual HeroRole Role { get; protected set; }

	/// <summary>
	/// A null Role means unassigned; SetRole is the only place here that changes it outside loading
	/// and disposal.
	/// </summary>
	public bool IsAssigned => Role != null;

	public float Upkeep => GetPropertyValue(SimulationProperties.Hero.Upkeep);

	/// <summary>
	/// Setter is private; SetHealth is the entry point that keeps the injured descriptor, role and
	/// events in step with the value, using 100 as the healthy threshold.
	/// </summary>
	public float Health
	{
		get
		{
			return GetPropertyValue(SimulationProperties.Hero.Health);
		}
		private set
		{
			SetPropertyBaseValue(SimulationProperties.Hero.Health, value);
		}
	}

	public bool CanBeAssignedOutOfTerritory => GetPropertyValue(SimulationProperties.Hero.CanBeAssignedOutOfTerritory) > 0f;

	/// <summary>
	/// Reset to 0 by OnAssign and increased by ComputePerTurnProperties on each turn the hero is
	/// unassigned and assignable.
	/// </summary>
	public int TurnSinceLastAssigned { get; private set; }

	/// <summary>
	/// If the database has no descriptor under this name, the field stays null and the lookup is
	/// retried on each access.
	/// </summary>
	private static SimulationDescriptor HeroAssignationCoolingDownDescriptor
	{
		get
		{
			if (heroAssignationCoolingDownDescriptor == null)
			{
				SimulationDescriptor result = null;
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				if (database.TryGetValue(HeroAssignationCoolingDownDescriptorName, out result))
				{
					heroAssignationCoolingDownDescriptor = result;
				}
			}
			return heroAssignationCoolingDownDescriptor;
		}
	}

	private static SimulationDescriptor HeroInjuredDescriptor
	{
		get
		{
			if (heroInjuredDescriptor == null)
			{
				SimulationDescriptor result = null;
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				if (database.TryGetValue(HeroInjuredDescriptorName, out result))
				{
					heroInjuredDescriptor = result;
				}
			}
			return heroInjuredDescriptor;
		}
	}

	/// <summary>
	/// Definition is assigned before BuildSimulationObject because that method reads its affinity,
	/// class and politics; the level is written only after those descriptors are applied.
	/// </summary>
	public Hero(HeroDefinition heroDefinition, GameEntityGUID heroGuid, HeroShip ship, int level, int instanceNumber)
		: base(string.Format("Hero#{0}", heroGuid))
	{
		Definition = heroDefinition;
		GUID = heroGuid;
		HeroShip = ship;
		BuildSimulationObject();
		this.Level = level;
		InstanceNumber = instanceNumber;
	}

	/// <summary>
	/// Leaves Definition, HeroShip and the skill list unset, so they must be filled (for example by
	/// the serialize methods or InitializeDummy) before Load runs.
	/// </summary>
	public Hero()
	{
	}

	public bool CanBeAssigned()
	{
		FailureInfo failureInfo = null;
		return CanBeAssigned(out failureInfo);
	}

	/// <summary>
	/// Checks run in a fixed order and the first failure wins: the current role must allow
	/// unassignment, then lockdown, cooldown, injury and a locked garrison. Lockdown is rounded up,
	/// so a value of 0.2 becomes 1 and blocks assignment with 1 reported. When the role check
	/// fails, failureInfo is whatever CanBeUnassignedFrom set.
	/// </summary>
	public bool CanBeAssigned(out FailureInfo failureInfo)
	{
		if (Role != null && !Role.Assignation.CanBeUnassignedFrom(out failureInfo))
		{
			return false;
		}
		int lockdownDuration = (int)Math.Ceiling(GetPropertyValue(SimulationProperties.Hero.AssignmentLockdownDuration));
		if (Math.Max(lockdownDuration, 0) > 0)
		{
			failureInfo = new FailureInfo(FailureFlags.HeroAssignmentLockedBecauseContextualDiplomacy, lockdownDuration);
			return false;
		}
		if (IsCoolingDownAssignation())
		{
			failureInfo = new FailureInfo(FailureFlags.HeroAssignmentOnCooldown, GetAssignmentCooldown());
			return false;
		}
		if (IsInjured())
		{
			failureInfo = new FailureInfo(FailureFlags.HeroIsInjured);
			return false;
		}
		if (HeroShip != null && HeroShip.Garrison != null && HeroShip.Garrison.IsLocked)
		{
			failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
			return false;
		}
		failureInfo = null;
		return true;
	}

	public bool CanBeAssignedWithoutFailure()
	{
		FailureInfo failureInfo = null;
		return CanBeAssigned(out failureInfo);
	}

	/// <summary>
	/// Both conditions must hold: a positive rounded-up cooldown and the cooling-down tag. A raw
	/// cooldown of 0.3 rounds to 1 and still counts.
	/// </summary>
	public bool IsCoolingDownAssignation()
	{
		return GetAssignmentCooldown() > 0 && base.SimulationObject.Tags.Contains(HeroAssignationCoolingDownDescriptorName);
	}

	/// <summary>
	/// Rounds up, so 2.1 becomes 3. A missing property logs an error and reports 0, which reads as
	/// no cooldown.
	/// </summary>
	public int GetAssignmentCooldown()
	{
		if (!HasProperty(SimulationProperties.Hero.AssignmentCooldown))
		{
			Game.LogError("Hero has no property named '{0}'", SimulationProperties.Hero.AssignmentCooldown);
			return 0;
		}
		return Mathf.CeilToInt(GetPropertyValue(SimulationProperties.Hero.AssignmentCooldown));
	}

	/// <summary>
	/// Unrounded value, used by RefreshHeroSkillDescriptors to rescale the cooldown without losing
	/// fractions.
	/// </summary>
	public float GetAssignmentCooldownRaw()
	{
		if (!HasProperty(SimulationProperties.Hero.AssignmentCooldown))
		{
			Game.LogError("Hero has no property named '{0}'", SimulationProperties.Hero.AssignmentCooldown);
			return 0f;
		}
		return GetPropertyValue(SimulationProperties.Hero.AssignmentCooldown);
	}

	/// <summary>
	/// Turns left are the rounded-up cooldown divided by the per-turn decrement, rounded up again:
	/// a cooldown of 5 with a decrement of 2 gives ceil(2.5) = 3. A zero decrement returns the
	/// cooldown itself instead of dividing.
	/// </summary>
	public int GetAssignmentCooldownTurnsRemaining()
	{
		int assignmentCooldown = GetAssignmentCooldown();
		float decrementPerTurn = GetPropertyValue(SimulationProperties.Hero.AssignmentCooldownDecrementPerTurn);
		if (decrementPerTurn != 0f)
		{
			return Mathf.CeilToInt(assignmentCooldown / decrementPerTurn);
		}
		return assignmentCooldown;
	}

	/// <summary>
	/// Restarts the cooldown at the base duration property, which descriptors such as skills can
	/// change.
	/// </summary>
	public void RefreshAssignmentCooldown()
	{
		if (!HasProperty(SimulationProperties.Hero.AssignmentCooldownBaseDuration))
		{
			Game.LogError("Hero has no property named '{0}'", SimulationProperties.Hero.AssignmentCooldownBaseDuration);
			return;
		}
		float assignmentCooldownBaseDuration = GetPropertyValue(SimulationProperties.Hero.AssignmentCooldownBaseDuration);
		SetAssignmentCooldown(assignmentCooldownBaseDuration);
	}

	/// <summary>
	/// The descriptor follows the value: a positive duration applies the cooling-down descriptor,
	/// and zero or less removes it. Refresh then recomputes properties before HeroPropertyChange
	/// listeners read them.
	/// </summary>
	public void SetAssignmentCooldown(float duration)
	{
		if (!HasProperty(SimulationProperties.Hero.AssignmentCooldown))
		{
			Game.LogError("Hero has no property named '{0}'", SimulationProperties.Hero.AssignmentCooldown);
			return;
		}
		SetPropertyBaseValue(SimulationProperties.Hero.AssignmentCooldown, duration);
		if (duration > 0f)
		{
			SwapDescriptor(HeroAssignationCoolingDownDescriptor);
		}
		else
		{
			RemoveDescriptor(HeroAssignationCoolingDownDescriptor);
		}
		Refresh();
		OnHeroPropertiesChange();
	}

	public bool IsInjured()
	{
		return base.SimulationObject.Tags.Contains(HeroInjuredDescriptorName);
	}

	public void Injure()
	{
		SetHealth(0f);
	}

	/// <summary>
	/// Does nothing when the new value is within Mathf.Epsilon of the current health. Below 100 the
	/// hero gets the injured descriptor and loses its role. EventHeroInjured fires only when
	/// crossing down from 100 or more, and EventHeroRecovered only when crossing back up. For
	/// example, 100 to 40 fires injured, 40 to 70 fires nothing, and 70 to 100 fires recovered.
	/// </summary>
	public void SetHealth(float value)
	{
		if (!(Math.Abs(Health - value) < Mathf.Epsilon))
		{
			// Read before Health changes, so the events below compare the old state with the new
			// one.
			bool wasHealthy = Health >= 100f;
			Health = value;
			if (value < 100f)
			{
				SwapDescriptor(HeroInjuredDescriptor);
				if (Role != null)
				{
					// Unassigning through SetRole does not start an assignment cooldown and still
					// notifies DepartmentOfEducation.
					SetRole(null);
				}
				if (wasHealthy)
				{
					IEventService eventService = Services.GetService<IEventService>();
					Game.AssertNotNull(eventService);
					eventService.Notify(new EventHeroInjured(Empire, this));
				}
			}
			else
			{
				RemoveDescriptor(HeroInjuredDescriptor);
				if (!wasHealthy)
				{
					IEventService eventService = Services.GetService<IEventService>();
					Game.AssertNotNull(eventService);
					eventService.Notify(new EventHeroRecovered(Empire, this));
				}
			}
			Refresh();
			OnHeroPropertiesChange();
			if (this.OnAnimationDataChanged != null)
			{
				this.OnAnimationDataChanged();
			}
		}
	}

	/// <summary>
	/// Restores the hero to 100 health and calls the ship's own SetHealth with 1; the asserts
	/// require a ship with sections.
	/// </summary>
	public void FullyHeal()
	{
		SetHealth(100f);
		Game.AssertNotNull(HeroShip);
		Game.AssertNotNull(HeroShip.Sections);
		HeroShip.SetHealth(1f);
	}

	/// <summary>
	/// The formula text is read from the registry and parsed only once, on the first call; parse
	/// errors reach the caller. The hero's simulation object is registered as "Hero" and the
	/// formula is executed under the context lock. An execution error logs a warning and returns 0.
	/// </summary>
	public float GetHealCost()
	{
		float result = 0f;
		if (heroHealCostFormulaTokens == null)
		{
			string value = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfEducation/HeroHealCostFormula");
			try
			{
				heroHealCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
			}
			catch (Exception)
			{
				throw;
			}
		}
		lock (interpreterContext)
		{
			interpreterContext.Register("Hero", base.SimulationObject);
			try
			{
				result = (float)Interpreter.Execute(heroHealCostFormulaTokens, interpreterContext);
			}
			catch (Exception ex)
			{
				Diagnostics.LogWarning("An exception has been raised while executing the HeroHealCost formula : {0}", ex.ToString());
			}
			return result;
		}
	}

	/// <summary>
	/// With a role, the role reloads itself against this hero. Without one, the hero becomes a
	/// child of the Empire and its ship is bound to the DepartmentOfDefense phantom garrison, so
	/// Empire must already be set.
	/// </summary>
	public void LoadRole()
	{
		if (this.Role != null)
		{
			this.Role.Load(this);
		}
		else
		{
            Empire.AddChild(this);
			Empire.GetAgency<DepartmentOfDefense>().BindShipToPhantomGarrison(this.HeroShip);
		}
	}

	/// <summary>
	/// The old role is unbound before the new one is bound, so a hero is never bound to two roles.
	/// The cooldown restarts only when assigning to a non-null role with free false. OnAssign runs
	/// in every case.
	/// </summary>
	public virtual void SetRole(HeroRole role, bool free = false)
	{
		if (Role != null)
		{
			Role.Unbind(this);
		}
		Role = role;
		if (Role != null)
		{
			Role.Bind(this);
		}
		if (!free && Role != null)
		{
			RefreshAssignmentCooldown();
		}
		OnAssign();
	}

	/// <summary>
	/// A fleet assignment yields the fleet's next valid node and a colonized star system yields its
	/// own node. Anything else, including no role, yields NodePosition.Invalid.
	/// </summary>
	public NodePosition GetNextValidNodePosition()
	{
		if (Role != null)
		{
			Fleet fleet = Role.Assignation as Fleet;
			if (fleet != null)
			{
				return fleet.Position.NextValidNodePosition;
			}
			ColonizedStarSystem colonizedStarSystem = Role.Assignation as ColonizedStarSystem;
			if (colonizedStarSystem != null)
			{
				return colonizedStarSystem.NodePosition;
			}
		}
		return NodePosition.Invalid;
	}

	/// <summary>
	/// Tells DepartmentOfEducation about the new assignation or about the unassignment, then raises
	/// OnAssigned.
	/// </summary>
	private void OnAssign()
	{
		TurnSinceLastAssigned = 0;
		DepartmentOfEducation departmentOfEducation = Empire.GetAgency<DepartmentOfEducation>();
		if (Role != null)
		{
			departmentOfEducation.OnHeroAssigned(this, Role.Assignation);
		}
		else
		{
			departmentOfEducation.OnHeroUnAssigned(this);
		}
		if (this.OnAssigned != null)
		{
			this.OnAssigned(this, new EventArgs());
		}
	}

	public int CompareTo(object obj)
	{
		return CompareTo((Hero)obj);
	}

	/// <summary>
	/// Sorts by GUID in descending order. A null other returns -1, so non-null heroes come before
	/// null, and the same reference returns 0.
	/// </summary>
	public int CompareTo(Hero other)
	{
		if (other == null)
		{
			return -1;
		}
		if (other == this)
		{
			return 0;
		}
		return -GUID.CompareTo(other.GUID);
	}

	/// <summary>
	/// Sorts by upkeep in descending order, so the most costly hero comes first.
	/// </summary>
	public int CompareTo_ForBailiff(Hero other)
	{
		if (other == null)
		{
			return -1;
		}
		if (other == this)
		{
			return 0;
		}
		return -Upkeep.CompareTo(other.Upkeep);
	}

	public int CompareTo_ForSenate(Hero other)
	{
		return CompareTo(other);
	}

	public event EventHandler<EventArgs> HeroPropertyChange;

	/// <summary>
	/// Set only through SetLevelUpRule; while it is null, UpdateLevel never raises the level.
	/// </summary>
	public LevelUpRuleDefinition LevelUpRule { get; private set; }

	/// <summary>
	/// Level is stored as a float property and rounded to the nearest integer when read.
	/// </summary>
	public int Level
	{
		get
		{
			return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.Hero.Level));
		}
		set
		{
			SetPropertyBaseValue(SimulationProperties.Hero.Level, value);
		}
	}

	/// <summary>
	/// Lazily created read-only view over activeRanks; the list is never replaced, so the view
	/// tracks later changes.
	/// </summary>
	public ReadOnlyCollection<RankDefinition> ActiveRanks => readOnlyActiveRanks ?? (readOnlyActiveRanks = activeRanks.AsReadOnly());

	public float Experience => GetPropertyValue(ExperiencePropertyName);

	public float NextLevelRequestedExperience => GetPropertyValue(SimulationProperties.Hero.NextLevelRequestedExperience);

	public Cyrotor.StaticString ExperiencePropertyName => SimulationProperties.Hero.Experience;

	/// <summary>
	/// Experience gains on the hero are mirrored to the HeroShip through this link.
	/// </summary>
	public IParallelRankHolder OtherHalf => HeroShip;

	/// <summary>
	/// Restored from saves and added to experience by ReceiveUnreceivedExperience.
	/// </summary>
	public float UnreceivedExperience { get; private set; }

	/// <summary>
	/// Only positive gains are forwarded; losses and zero stay on the hero.
	/// </summary>
	public void OnExperienceGained(float value)
	{
		if (!(value <= 0f))
		{
			OtherHalf.ReceiveExperienceFromOtherHalf(value);
		}
	}

	public void ReceiveExperienceFromOtherHalf(float value)
	{
		// Writes through SimulationObject directly rather than the override in this class, so
		// experience arriving from the ship is not forwarded back to it.
		float currentExperience = base.SimulationObject.GetPropertyValue(ExperiencePropertyName);
		float newValue = currentExperience + value;
		base.SimulationObject.SetPropertyBaseValue(ExperiencePropertyName, newValue);
		Refresh(true);
		UpdateLevel();
	}

	/// <summary>
	/// Uses the same direct write as ReceiveExperienceFromOtherHalf, so the ship does not receive
	/// this experience, and then clears the pending amount to 0.
	/// </summary>
	public void ReceiveUnreceivedExperience()
	{
		if (UnreceivedExperience != 0f)
		{
			float currentExperience = base.SimulationObject.GetPropertyValue(ExperiencePropertyName);
			float value = currentExperience + UnreceivedExperience;
			base.SimulationObject.SetPropertyBaseValue(ExperiencePropertyName, value);
			Refresh(true);
			UpdateLevel();
			UnreceivedExperience = 0f;
		}
	}

	/// <summary>
	/// Goes through the override, so a positive difference from the current experience is also
	/// forwarded to the ship.
	/// </summary>
	public void SetExperience(float value)
	{
		SetPropertyBaseValue(ExperiencePropertyName, value);
		Refresh();
		UpdateLevel();
	}

	/// <summary>
	/// Refresh first so properties are current, then build the prerequisite context that
	/// UpdateRanks needs before levels and ranks are evaluated.
	/// </summary>
	public void LoadLevels()
	{
		Refresh();
		BuildPrerequisiteContext();
		UpdateLevel();
		UpdateRanks();
	}

	/// <summary>
	/// The old rule's descriptors are removed before the new rule's are added; passing null just
	/// clears them.
	/// </summary>
	public void SetLevelUpRule(LevelUpRuleDefinition levelUpRule)
	{
		if (LevelUpRule != null)
		{
			foreach (SimulationDescriptor descriptor in LevelUpRule.GetDescriptors())
			{
				RemoveDescriptor(descriptor);
			}
		}
		LevelUpRule = levelUpRule;
		if (LevelUpRule != null)
		{
			foreach (SimulationDescriptor descriptor in LevelUpRule.GetDescriptors())
			{
				AddDescriptor(descriptor, false);
			}
		}
	}

	public void UpdateLevel()
	{
		UpdateLevel(silent: false);
	}

	/// <summary>
	/// Each pass subtracts the requirement, writes the new level and refreshes so
	/// NextLevelRequestedExperience reflects that level. For example, 250 experience with needs of
	/// 100 then 120 ends two levels up with 30 left. A zero requirement logs an error and stops.
	/// silent suppresses only EventHeroLevelup; the HeroLevelUp event still fires.
	/// </summary>
	public void UpdateLevel(bool silent)
	{
		int previousLevel = Level;
		int newLevel = Level;
		if (LevelUpRule != null)
		{
			float experience = GetPropertyValue(SimulationProperties.Hero.Experience);
			float requiredExperience = GetPropertyValue(SimulationProperties.Hero.NextLevelRequestedExperience);
			if (requiredExperience == 0f)
			{
				Game.LogError("{0}'s NextLevelExperience is equal to 0.", Name);
				return;
			}
			bool leveledUp = false;
			while (experience >= requiredExperience && LevelUpRule.CanLevelUp(newLevel))
			{
				leveledUp = true;
				newLevel++;
				experience -= requiredExperience;
				Level = newLevel;
				Refresh(true);
				UpdateRanks();
				requiredExperience = GetPropertyValue(SimulationProperties.Hero.NextLevelRequestedExperience);
				if (requiredExperience == 0f)
				{
					Game.LogError("{0}'s NextLevelExperience is equal to 0.", Name);
					break;
				}
			}
			if (leveledUp)
			{
				// The leftover is written directly to the SimulationObject, so the drop in
				// experience does not pass through the override.
				base.SimulationObject.SetPropertyBaseValue(SimulationProperties.Hero.Experience, experience);
				Refresh();
				if (!silent)
				{
					IEventService eventService = Services.GetService<IEventService>();
					eventService.Notify(new EventHeroLevelup(Empire, this));
				}
				OnLevelup(previousLevel, newLevel);
			}
		}
		OnHeroPropertiesChange();
	}

	/// <summary>
	/// Invalid ranks are removed first, walking backwards because UnapplyRank removes from the
	/// list. Then every pattern whose prerequisites pass applies its ranks for the current level.
	/// ApplyRank skips ranks already active. Refresh runs once per phase instead of once per rank.
	/// When the database is missing, only the removal pass happens.
	/// </summary>
	public void UpdateRanks()
	{
		for (int index = activeRanks.Count - 1; index >= 0; index--)
		{
			if (!activeRanks[index].IsLevelValid(Level))
			{
				UnapplyRank(activeRanks[index], refresh: false);
			}
		}
		Refresh(true);
		if (rankPatternDefinitions == null)
		{
			IDatabase<RankPatternDefinition> database = Databases.GetDatabase<RankPatternDefinition>(false);
			if (database == null)
			{
				return;
			}
			rankPatternDefinitions = database.GetValues();
		}
		for (int i = 0; i < rankPatternDefinitions.Length; i++)
		{
			if (!rankPatternDefinitions[i].CheckPrerequisites(prerequisiteContext))
			{
				continue;
			}
			foreach (RankDefinition availableRank in rankPatternDefinitions[i].GetAvailableRanks(Level))
			{
				ApplyRank(availableRank, refresh: false);
			}
		}
		Refresh();
	}

	/// <summary>
	/// Does nothing when the rank is already active, so its descriptors are never stacked.
	/// </summary>
	public void ApplyRank(RankDefinition rankDefinition, bool refresh = true)
	{
		if (!ActiveRanks.Contains(rankDefinition))
		{
			foreach (SimulationDescriptor descriptor in rankDefinition.GetDescriptors())
			{
				SwapDescriptor(descriptor);
			}
			activeRanks.Add(rankDefinition);
			if (refresh)
			{
				Refresh();
			}
		}
	}

	/// <summary>
	/// Remove returns false for a rank that is not active, so its descriptors are left alone.
	/// </summary>
	public void UnapplyRank(RankDefinition rankDefinition, bool refresh = true)
	{
		if (activeRanks.Remove(rankDefinition))
		{
			foreach (SimulationDescriptor descriptor in rankDefinition.GetDescriptors())
			{
				RemoveDescriptor(descriptor);
			}
			if (refresh)
			{
				Refresh();
			}
		}
	}

	/// <summary>
	/// The formula is parsed again on every call. A parse or execution failure logs a warning and
	/// returns without changing experience or calling UpdateLevel. Parameter is registered only
	/// when it is given.
	/// </summary>
	public void ReceiveExperienceFromFormula(Cyrotor.StaticString formulaName, object parameter = null)
	{
		string value = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfEducation/" + (string)formulaName);
		object[] formula;
		try
		{
			formula = Interpreter.TokenizeToReversePolishNotation(value);
		}
		catch (Exception ex)
		{
			Diagnostics.LogWarning("An exception has been raised while parsing the {0} formula : {1}", formulaName, ex.ToString());
			return;
		}
		lock (interpreterContext)
		{
			interpreterContext.Register("Hero", base.SimulationObject);
			if (parameter != null)
			{
				interpreterContext.Register("Parameter", parameter);
			}
			float gainedExperience = 0f;
			try
			{
				gainedExperience = (float)Interpreter.Execute(formula, interpreterContext);
			}
			catch (Exception ex)
			{
				Diagnostics.LogWarning("An exception has been raised while executing the {0} formula : {1}", formulaName, ex.ToString());
				return;
			}
			// Goes through the override, so a positive gain is also forwarded to the ship;
			// UpdateLevel runs after the lock is released.
			SetPropertyBaseValue(SimulationProperties.Hero.Experience, Experience + gainedExperience);
			Refresh();
		}
		UpdateLevel();
	}

	/// <summary>
	/// Same lookup and evaluation as ReceiveExperienceFromFormula, but it only returns the amount
	/// and changes no state; any failure returns 0.
	/// </summary>
	public float GetExperienceFromFormula(Cyrotor.StaticString formulaName, object parameter = null)
	{
		string value = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfEducation/" + (string)formulaName);
		object[] formula;
		try
		{
			formula = Interpreter.TokenizeToReversePolishNotation(value);
		}
		catch (Exception ex)
		{
			Diagnostics.LogWarning("An exception has been raised while parsing the {0} formula : {1}", formulaName, ex.ToString());
			return 0f;
		}
		lock (interpreterContext)
		{
			interpreterContext.Register("Hero", base.SimulationObject);
			if (parameter != null)
			{
				interpreterContext.Register("Parameter", parameter);
			}
			try
			{
				return (float)Interpreter.Execute(formula, interpreterContext);
			}
			catch (Exception ex)
			{
				Diagnostics.LogWarning("An exception has been raised while executing the {0} formula : {1}", formulaName, ex.ToString());
				return 0f;
			}
		}
	}

	/// <summary>
	/// For the experience property, the gain is the new value minus the current one and is
	/// forwarded before writing: 40 to 55 forwards 15 to the ship. Other properties are written
	/// unchanged.
	/// </summary>
	public override void SetPropertyBaseValue(Cyrotor.StaticString propertyName, float value)
	{
		if (propertyName == ExperiencePropertyName)
		{
			float gain = value - GetPropertyValue(ExperiencePropertyName);
			OnExperienceGained(gain);
		}
		base.SetPropertyBaseValue(propertyName, value);
	}

	public void OnHeroPropertiesChange()
	{
		if (this.HeroPropertyChange != null)
		{
			this.HeroPropertyChange(this, new EventArgs());
		}
	}

	private void OnLevelup(int previousLevel, int newLevel)
	{
		if (this.HeroLevelUp != null)
		{
			this.HeroLevelUp(this, new HeroLevelupEventArgs(this, previousLevel, newLevel));
		}
	}

	/// <summary>
	/// Registers the simulation object under InterpreterContext.ContextName so prerequisite
	/// formulas can read hero properties.
	/// </summary>
	private void BuildPrerequisiteContext()
	{
		prerequisiteContext = new PrerequisiteContext(base.SimulationObject);
		prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, base.SimulationObject);
	}

	public event System.ComponentModel.CollectionChangeEventHandler SkillsUpdated;

	/// <summary>
	/// The GUID is saved in every version. Before version 3 the definition was stored as a name
	/// attribute and looked up in the HeroDefinition database; later versions store it as an
	/// element. UserName is saved only from version 5.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		GUID = (GameEntityGUID)serializer.SerializeAttribute<ulong>("GUID", (ulong)GUID);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber < 3)
		{
			string definitionName = serializer.SerializeAttribute("Definition", string.Empty);
			IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(false);
			Game.AssertNotNull(database);
			Definition = database.GetValue(definitionName);
		}
		if (versionNumber >= 5)
		{
			userName = serializer.SerializeAttribute("UserName", userName);
		}
	}

	/// <summary>
	/// Elements are read and written in this sequence, so the order must not change for existing
	/// save versions. Role is stored as a reference, and later fields are gated by version.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		Role = serializer.SerializeElement("Role", Role, SerializationOption.IsReference);
		unlockedSkills = serializer.SerializeElement("UnlockedSkills", unlockedSkills, "Skill");
		HeroShip = serializer.SerializeElement("Ship", HeroShip);
		UnreceivedExperience = serializer.SerializeElement("UnreceivedExperience", UnreceivedExperience);
		SpentSkillPoints = serializer.SerializeElement("SpentSkillPoints", SpentSkillPoints);
		SpentSpecializationPoints = serializer.SerializeElement("SpentSpecializationPoints", SpentSpecializationPoints);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1)
		{
			InstanceNumber = serializer.SerializeElement("InstanceNumber", InstanceNumber);
		}
		if (versionNumber >= 2)
		{
			TurnSinceLastAssigned = serializer.SerializeElement("TurnSinceLastAssigned", TurnSinceLastAssigned);
		}
		if (versionNumber >= 3)
		{
			Definition = (HeroDefinition)serializer.SerializeElement("Definition", new DatabaseElementSerializer<HeroDefinition>(Definition, Databases.GetDatabase<HeroDefinition>(false)));
		}
		if (versionNumber >= 4)
		{
			// The shared static list is cleared first. When writing, it holds play names; when
			// reading, the names are resolved through the database, and any name not found there
			// is dropped.
			unlockedPlayDefinitionsSerializationList.Clear();
			if (serializer.Mode == Serializer.SerializationMode.Write)
			{
				for (int i = 0; i < unlockedEncounterPlayDefinitions.Count; i++)
				{
					unlockedPlayDefinitionsSerializationList.Add(unlockedEncounterPlayDefinitions[i].Name);
				}
			}
			unlockedPlayDefinitionsSerializationList = serializer.SerializeElement("UnlockedPlays", unlockedPlayDefinitionsSerializationList, "Play");
			if (serializer.Mode == Serializer.SerializationMode.Read)
			{
				unlockedEncounterPlayDefinitions.Clear();
				IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
				EncounterPlayDefinition value = null;
				for (int j = 0; j < unlockedPlayDefinitionsSerializationList.Count; j++)
				{
					Cyrotor.StaticString key = unlockedPlayDefinitionsSerializationList[j];
					if (database != null && database.TryGetValue(key, out value))
					{
						unlockedEncounterPlayDefinitions.Add(value);
					}
				}
			}
		}
	}

	public HeroShip HeroShip { get; private set; }

	public Ship Ship => HeroShip;

	/// <summary>
	/// The ship is registered in the repository only if absent, then loaded with this hero before
	/// its design binds the hero.
	/// </summary>
	private void LoadShip()
	{
		Game.Assert(HeroShip != null);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.Assert(gameEntityRepositoryService != null);
		if (!gameEntityRepositoryService.Contains(HeroShip.GUID))
		{
			gameEntityRepositoryService.Register(HeroShip);
		}
		HeroShip.Load(this);
		HeroShip.ShipDesign.BindHero(this);
	}

	/// <summary>
	/// Reverses LoadShip: the ship is unregistered and unloaded, then added as a child of this
	/// hero.
	/// </summary>
	private void UnloadShip()
	{
		Game.Assert(HeroShip != null);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.Assert(gameEntityRepositoryService != null);
		gameEntityRepositoryService.Unregister(HeroShip);
		HeroShip.Unload();
		AddChild(HeroShip);
	}

	/// <summary>
	/// Lazily created wrapper over unlockedSkills, which must therefore exist before the first
	/// read.
	/// </summary>
	public ReadOnlyCollection<HeroSkill> UnlockedSkills => unlockedSkillsAsReadOnly ?? (unlockedSkillsAsReadOnly = unlockedSkills.AsReadOnly());

	public ReadOnlyCollection<EncounterPlayDefinition> UnlockedEncounterPlayDefinitions => unlockedEncounterPlayDefinitionsAsReadOnly ?? (unlockedEncounterPlayDefinitionsAsReadOnly = unlockedEncounterPlayDefinitions.AsReadOnly());

	public HeroSkillTreeDefinition[] SkillTrees { get; private set; }

	/// <summary>
	/// Rounded down; a missing property logs an error and returns 0.
	/// </summary>
	public int SkillPoints
	{
		get
		{
			if (!HasProperty(SimulationProperties.Hero.SkillPoints))
			{
				Game.LogError("Could not retrieve property '{0}' from {1}", SimulationProperties.Hero.SkillPoints, this);
				return 0;
			}
			return (int)Math.Floor(GetPropertyValue(SimulationProperties.Hero.SkillPoints));
		}
	}

	public int SpentSkillPoints { get; private set; }

	public int AvailableSkillPoints => SkillPoints - SpentSkillPoints;

	public int SpecializationPoints
	{
		get
		{
			if (!HasProperty(SimulationProperties.Hero.SpecializationPoints))
			{
				Game.LogError("Could not retrieve property '{0}' from {1}", SimulationProperties.Hero.SpecializationPoints, this);
				return 0;
			}
			return (int)Math.Floor(GetPropertyValue(SimulationProperties.Hero.SpecializationPoints));
		}
	}

	public int SpentSpecializationPoints { get; private set; }

	public int AvailableSpecializationPoints => SpecializationPoints - SpentSpecializationPoints;

	/// <summary>
	/// Sets the definition and resets skills to the definition's defaults at level 0, with no ship
	/// or simulation setup.
	/// </summary>
	public static void InitializeDummy(HeroDefinition definition, Hero dummyHero)
	{
		dummyHero.Definition = definition;
		dummyHero.LoadSkillsFromDefinition();
	}

	/// <summary>
	/// Copies each unlocked skill and its level onto the dummy with forFree, so the dummy's spent
	/// points are unchanged.
	/// </summary>
	public static void InitializeCopy(Hero initial, Hero dummyHero)
	{
		if (dummyHero.unlockedSkills == null)
		{
			dummyHero.unlockedSkills = new List<HeroSkill>();
		}
		dummyHero.unlockedSkills.Clear();
		for (int i = 0; i < initial.UnlockedSkills.Count; i++)
		{
			dummyHero.UnlockSkill(initial.UnlockedSkills[i].Definition, initial.UnlockedSkills[i].Level, forFree: true);
		}
	}

	/// <summary>
	/// Returns -1 when the skill is not unlocked.
	/// </summary>
	public int GetSkillLevel(HeroSkillDefinition definition)
	{
		for (int i = 0; i < UnlockedSkills.Count; i++)
		{
			if (UnlockedSkills[i].Definition == definition)
			{
				return UnlockedSkills[i].Level;
			}
		}
		return -1;
	}

	/// <summary>
	/// Lowers the level by one for skills listed in Definition.SkillDefinitions; any other skill
	/// returns GetSkillLevel unchanged, including -1.
	/// </summary>
	public int GetManuallyLeveledSkillLevel(HeroSkillDefinition definition)
	{
		int skillLevel = GetSkillLevel(definition);
		if (Definition.SkillDefinitions != null)
		{
			for (int i = 0; i < Definition.SkillDefinitions.Length; i++)
			{
				if (definition == Definition.SkillDefinitions[i])
				{
					skillLevel--;
					return skillLevel;
				}
			}
		}
		return skillLevel;
	}

	public List<HeroSkillDefinition> GetUnlockedSkillsDefinitions()
	{
		List<HeroSkillDefinition> list = new List<HeroSkillDefinition>();
		for (int i = 0; i < UnlockedSkills.Count; i++)
		{
			list.Add(UnlockedSkills[i].Definition);
		}
		return list;
	}

	public HeroSkillDefinition.HeroSkillLevelDefinition GetCurrentSkillLevelFromDefinition(HeroSkillDefinition skillDefinition)
	{
		for (int i = 0; i < UnlockedSkills.Count; i++)
		{
			if (UnlockedSkills[i].Definition == skillDefinition)
			{
				return UnlockedSkills[i].GetCurrentSkillLevelDefinition();
			}
		}
		return null;
	}

	/// <summary>
	/// A skill that is not unlocked falls back to its first level definition; a null SkillLevels
	/// array logs a message and returns null.
	/// </summary>
	public HeroSkillDefinition.HeroSkillLevelDefinition GetNextSkillLevelFromDefinition(HeroSkillDefinition skillDefinition)
	{
		for (int i = 0; i < UnlockedSkills.Count; i++)
		{
			if (UnlockedSkills[i].Definition == skillDefinition)
			{
				return UnlockedSkills[i].GetNextSkillLevelDefinition();
			}
		}
		if (skillDefinition.SkillLevels != null)
		{
			return skillDefinition.SkillLevels[0];
		}
		Game.Log("[Heroes] Null!");
		return null;
	}

	/// <summary>
	/// Sums the mastery level that each unlocked skill's current level grants for this name.
	/// </summary>
	public int GetMasteryLevel(Cyrotor.StaticString masteryName)
	{
		int masteryLevel = 0;
		for (int i = 0; i < UnlockedSkills.Count; i++)
		{
			masteryLevel += UnlockedSkills[i].GetCurrentSkillLevelDefinition().GetMasteryLevel(masteryName);
		}
		return masteryLevel;
	}

	/// <summary>
	/// Only the Hero effect set is supported; any other logs an error and returns null. Groups are
	/// added in the order hero, senate, ship, system, and empty groups are skipped.
	/// </summary>
	public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
	{
		if (demandedSet != PanelFeatureEffectsSets.EffectSet.Hero)
		{
			Gui.LogError("Hero can not provide '{0}' descriptor sets.", demandedSet);
			return null;
		}
		List<DescriptorEffectSet> list = new List<DescriptorEffectSet>();
		if (UnlockedSkills.Count > 0)
		{
			List<SimulationDescriptor> heroSkillDescriptors = GetHeroSkillDescriptors();
			if (heroSkillDescriptors.Count > 0)
			{
				list.Add(new DescriptorEffectSet("%OnHero", "ClassHero", heroSkillDescriptors));
			}
			List<SimulationDescriptor> senateSkillDescriptors = GetSenateSkillDescriptors();
			if (senateSkillDescriptors.Count > 0)
			{
				list.Add(new DescriptorEffectSet("%OnSenate", "ClassCharacterSenator", senateSkillDescriptors));
			}
			List<SimulationDescriptor> shipSkillDescriptors = GetShipSkillDescriptors();
			if (shipSkillDescriptors.Count > 0)
			{
				list.Add(new DescriptorEffectSet("%OnShip", "ClassShip", shipSkillDescriptors));
			}
			List<SimulationDescriptor> systemSkillDescriptors = GetSystemSkillDescriptors();
			if (systemSkillDescriptors.Count > 0)
			{
				list.Add(new DescriptorEffectSet("%OnSystem", "ClassColonizedStarSystem", systemSkillDescriptors));
			}
		}
		return list;
	}

	/// <summary>
	/// Concatenates in unlock order and keeps duplicates; the three methods below work the same way
	/// for their own targets.
	/// </summary>
	public List<SimulationDescriptor> GetHeroSkillDescriptors()
	{
		List<SimulationDescriptor> list = new List<SimulationDescriptor>();
		for (int i = 0; i < UnlockedSkills.Count; i++)
		{
			list.AddRange(UnlockedSkills[i].HeroDescriptors);
		}
		return list;
	}

	public List<SimulationDescriptor> GetSenateSkillDescriptors()
	{
		List<SimulationDescriptor> list = new List<SimulationDescriptor>();
		for (int i = 0; i < UnlockedSkills.Count; i++)
		{
			list.AddRange(UnlockedSkills[i].SenateDescriptors);
		}
		return list;
	}

	public List<SimulationDescriptor> GetShipSkillDescriptors()
	{
		List<SimulationDescriptor> list = new List<SimulationDescriptor>();
		for (int i = 0; i < UnlockedSkills.Count; i++)
		{
			list.AddRange(UnlockedSkills[i].ShipDescriptors);
		}
		return list;
	}

	public List<SimulationDescriptor> GetSystemSkillDescriptors()
	{
		List<SimulationDescriptor> list = new List<SimulationDescriptor>();
		for (int i = 0; i < UnlockedSkills.Count; i++)
		{
			list.AddRange(UnlockedSkills[i].SystemDescriptors);
		}
		return list;
	}

	/// <summary>
	/// The cost is computed before the level changes, so it covers only the difference. An existing
	/// skill is set to the new level; otherwise a new skill is added. Encounter plays are added
	/// once each, and null plays are logged. Points go to the specialization pool or the skill pool
	/// unless forFree is set.
	/// </summary>
	public void UnlockSkill(HeroSkillDefinition definition, int level, bool forFree = false, bool spendSpecializationPoints = false)
	{
		int skillUnlockCost = GetSkillUnlockCost(definition, level);
		HeroSkill heroSkill = null;
		for (int i = 0; i < UnlockedSkills.Count; i++)
		{
			if (UnlockedSkills[i].Definition == definition)
			{
				heroSkill = unlockedSkills[i];
				heroSkill.Level = level;
				break;
			}
		}
		if (heroSkill == null)
		{
			heroSkill = new HeroSkill(definition, level);
			unlockedSkills.Add(heroSkill);
		}
		EncounterPlayDefinition[] encounterPlayDefinitions = heroSkill.EncounterPlayDefinitions;
		if (encounterPlayDefinitions != null)
		{
			for (int j = 0; j < encounterPlayDefinitions.Length; j++)
			{
				EncounterPlayDefinition item = encounterPlayDefinitions[j];
				if (item == null)
				{
					Game.LogError("HeroSkill {0} has an invalid EncounterPlay reference.", definition.Name);
				}
				else if (!unlockedEncounterPlayDefinitions.Contains(item))
				{
					unlockedEncounterPlayDefinitions.Add(item);
				}
			}
		}
		if (!forFree)
		{
			if (spendSpecializationPoints)
			{
				SpentSpecializationPoints += skillUnlockCost;
			}
			else
			{
				SpentSkillPoints += skillUnlockCost;
			}
		}
		ComputeAvailableSkills();
		OnSkillsUpdated(System.ComponentModel.CollectionChangeAction.Add, heroSkill);
	}

	/// <summary>
	/// A level costs level + 1 points in total. Upgrading an owned skill subtracts what its current
	/// level cost: from 0 to 2 costs 3 - 1 = 2. A new skill at level 2 costs 3, and a target at or
	/// below the current level costs 0.
	/// </summary>
	public int GetSkillUnlockCost(HeroSkillDefinition definition, int level)
	{
		int cost = level + 1;
		for (int i = 0; i < UnlockedSkills.Count; i++)
		{
			if (UnlockedSkills[i].Definition == definition)
			{
				if (UnlockedSkills[i].Level < level)
				{
					cost -= unlockedSkills[i].Level + 1;
				}
				else
				{
					cost = 0;
				}
				break;
			}
		}
		return cost;
	}

	/// <summary>
	/// Counts the levels of every tree skill and scores (ship levels - other levels) / total,
	/// giving a value from -1 to 1: 6 ship and 2 other levels give 0.5. No trees or no levels give
	/// 0.
	/// </summary>
	private float ComputeAdmiralFitness()
	{
		if (SkillTrees == null)
		{
			return 0f;
		}
		float totalLevels = 0f;
		float shipLevels = 0f;
		for (int i = 0; i < SkillTrees.Length; i++)
		{
			HeroSkillTreeDefinition heroSkillTreeDefinition = SkillTrees[i];
			if (heroSkillTreeDefinition.Stages == null)
			{
				continue;
			}
			for (int j = 0; j < heroSkillTreeDefinition.Stages.Length; j++)
			{
				HeroSkillTreeStage heroSkillTreeStage = heroSkillTreeDefinition.Stages[j];
				if (heroSkillTreeStage.Skills == null)
				{
					continue;
				}
				for (int k = 0; k < heroSkillTreeStage.Skills.Length; k++)
				{
					HeroSkillTreeSkill heroSkillTreeSkill = heroSkillTreeStage.Skills[k];
					HeroSkillDefinition skillDefinitionForHero = heroSkillTreeSkill.GetSkillDefinitionForHero(this);
					if (skillDefinitionForHero.IsShipSkill())
					{
						shipLevels += skillDefinitionForHero.SkillLevels.Length;
					}
					totalLevels += skillDefinitionForHero.SkillLevels.Length;
				}
			}
		}
		if (totalLevels == 0f)
		{
			return 0f;
		}
		float otherLevels = totalLevels - shipLevels;
		return (shipLevels - otherLevels) / totalLevels;
	}

	/// <summary>
	/// A stage opens once SpentSkillPoints reaches its RequiredLevel, and every skill in an open
	/// stage is listed by name, duplicates included. Null trees leave the list empty.
	/// </summary>
	private void ComputeAvailableSkills()
	{
		availableSkillDefinitionNames.Clear();
		if (SkillTrees == null)
		{
			return;
		}
		for (int i = 0; i < SkillTrees.Length; i++)
		{
			HeroSkillTreeDefinition heroSkillTreeDefinition = SkillTrees[i];
			if (heroSkillTreeDefinition.Stages == null)
			{
				continue;
			}
			for (int j = 0; j < heroSkillTreeDefinition.Stages.Length; j++)
			{
				HeroSkillTreeStage heroSkillTreeStage = heroSkillTreeDefinition.Stages[j];
				if (heroSkillTreeStage.Skills != null && SpentSkillPoints >= heroSkillTreeStage.RequiredLevel)
				{
					for (int k = 0; k < heroSkillTreeStage.Skills.Length; k++)
					{
						HeroSkillTreeSkill heroSkillTreeSkill = heroSkillTreeStage.Skills[k];
						HeroSkillDefinition skillDefinitionForHero = heroSkillTreeSkill.GetSkillDefinitionForHero(this);
						availableSkillDefinitionNames.Add(skillDefinitionForHero.Name);
					}
				}
			}
		}
	}

	/// <summary>
	/// Reuses the list when it exists and replaces its contents with the definition's default
	/// skills at level 0.
	/// </summary>
	private void LoadSkillsFromDefinition()
	{
		if (unlockedSkills == null)
		{
			unlockedSkills = new List<HeroSkill>();
		}
		unlockedSkills.Clear();
		List<HeroSkillDefinition> defaultUnlockedSkills = Definition.GetDefaultUnlockedSkills();
		if (defaultUnlockedSkills != null)
		{
			for (int i = 0; i < defaultUnlockedSkills.Count; i++)
			{
				unlockedSkills.Add(new HeroSkill(defaultUnlockedSkills[i], 0));
			}
		}
	}

	/// <summary>
	/// Strips descriptors of all four skill types, reloads each skill, caches the trees from the
	/// definition on first use, then re-adds the hero-target descriptors and recomputes the
	/// available skills.
	/// </summary>
	private void LoadSkills()
	{
		RemoveDescriptorByType("HeroSkill");
		RemoveDescriptorByType("HeroSkillSenator");
		RemoveDescriptorByType("HeroSkillShip");
		RemoveDescriptorByType("HeroSkillSystem");
		if (UnlockedSkills != null)
		{
			for (int i = 0; i < UnlockedSkills.Count; i++)
			{
				UnlockedSkills[i].Load();
			}
		}
		if (SkillTrees == null)
		{
			SkillTrees = Definition.GetSkillTrees();
		}
		RefreshHeroSkillDescriptors();
		ComputeAvailableSkills();
	}

	private void OnSkillsUpdated(System.ComponentModel.CollectionChangeAction action, HeroSkill element)
	{
		RefreshHeroSkillDescriptors();
		if (this.SkillsUpdated != null)
		{
			this.SkillsUpdated(this, new System.ComponentModel.CollectionChangeEventArgs(action, element));
		}
	}

	/// <summary>
	/// Rebuilds the HeroSkill descriptors and refreshes through the Empire when one is set,
	/// otherwise only this object. If skills changed the base cooldown duration, the remaining
	/// cooldown is scaled in proportion: 3 remaining with a base going from 6 to 4 becomes 2. A
	/// previous base of 0 skips the scaling.
	/// </summary>
	private void RefreshHeroSkillDescriptors()
	{
		if (base.SimulationObject == null)
		{
			return;
		}
		float previousBaseDuration = GetPropertyValue(SimulationProperties.Hero.AssignmentCooldownBaseDuration);
		RemoveAllHeroSkillDescriptors();
		List<SimulationDescriptor> heroSkillDescriptors = GetHeroSkillDescriptors();
		for (int i = 0; i < heroSkillDescriptors.Count; i++)
		{
			// Only the HeroSkill type is removed before re-adding, and this method rebuilds these
			// descriptors from the skills, so both asserts keep that cycle consistent.
			Game.Assert(heroSkillDescriptors[i].Type == "HeroSkill", "The SimulationDescriptor '{0}' must be of type 'HeroSkill'", heroSkillDescriptors[i].Name);
			Game.Assert(!heroSkillDescriptors[i].IsSerializable, "The SimulationDescriptor '{0}' must NOT be serializable", heroSkillDescriptors[i].Name);
			AddDescriptor(heroSkillDescriptors[i], false);
		}
		if (Empire != null)
		{
            Empire.Refresh(false);
		}
		else
		{
			Refresh();
		}
		float newBaseDuration = GetPropertyValue(SimulationProperties.Hero.AssignmentCooldownBaseDuration);
		if (previousBaseDuration > 0f && previousBaseDuration != newBaseDuration)
		{
			SetAssignmentCooldown(GetAssignmentCooldownRaw() * newBaseDuration / previousBaseDuration);
			Refresh();
		}
	}

	private void RemoveAllHeroSkillDescriptors()
	{
		if (base.SimulationObject != null)
		{
			RemoveDescriptorByType("HeroSkill");
			Refresh();
		}
	}

	public GameEntityGUID GUID { get; private set; }

	public Empire Empire { get; protected set; }

	/// <summary>
	/// A user-set name takes priority; otherwise a positive InstanceNumber appends a localized
	/// suffix to the definition's name.
	/// </summary>
	public string LocalizedName
	{
		get
		{
			Game.AssertNotNull(Definition);
			if (!string.IsNullOrEmpty(UserName))
			{
				return UserName;
			}
			if (InstanceNumber > 0)
			{
				return string.Format("{0} {1}", Definition.LocalizedName, Gui.Localize("%HeroNb" + InstanceNumber));
			}
			return Definition.LocalizedName;
		}
	}

	public string UserName
	{
		get
		{
			return userName;
		}
		set
		{
			// Rename notifications fire only when a non-empty name changes, so setting the first
			// name is silent.
			bool renamed = !Cyrotor.StaticString.IsNullOrEmpty(userName) && value != userName;
			userName = value;
			if (renamed)
			{
				Cyrotor.Unity.Event.IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
				if (eventService != null)
				{
					eventService.Notify(new EventLocalizedNameChanged(this));
				}
				if (this.OnRenamed != null)
				{
					this.OnRenamed();
				}
			}
		}
	}

	public int InstanceNumber { get; private set; }

	public event Action OnRenamed;

	public event Action OnAnimationDataChanged;

	/// <summary>
	/// Order matters: the definition supplies default skills and the level-up rule, skills add
	/// their descriptors before levels and ranks are computed, and the ship loads last.
	/// </summary>
	public void Load()
	{
		LoadDefinition();
		LoadSkills();
		LoadLevels();
		LoadShip();
	}

	public void Load(Empire empire)
	{
		// Empire is set before Load because LoadRole and skill descriptor refreshes use it.
		Empire = empire;
		Load();
		LoadRole();
	}

	public void Unload()
	{
		Empire = null;
		UnloadShip();
	}

	/// <summary>
	/// Adds ExperiencePerTurn through the override, so a positive gain is also forwarded to the
	/// ship, then levels up. An injured hero heals toward a cap of 100. The cooldown starts from
	/// its rounded-up value, so 2.5 with a decrement of 1 becomes 2, floored at 0. Lockdown is
	/// rounded up and reduced by one, and CanBeAssigned treats values at or below zero as no
	/// lockdown.
	/// </summary>
	public void ComputePerTurnProperties()
	{
		float experience = Experience;
		float experiencePerTurn = GetPropertyValue(SimulationProperties.Hero.ExperiencePerTurn);
		float value = experience + experiencePerTurn;
		SetPropertyBaseValue(SimulationProperties.Hero.Experience, value);
		Refresh(true);
		UpdateLevel();
		if (IsInjured())
		{
			float health = GetPropertyValue(SimulationProperties.Hero.Health);
			float healthPerTurn = GetPropertyValue(SimulationProperties.Hero.HealthPerTurn);
			float newHealth = Math.Min(health + healthPerTurn, 100f);
			SetHealth(newHealth);
		}
		if (IsCoolingDownAssignation())
		{
			float assignmentCooldown = GetAssignmentCooldown();
			float decrementPerTurn = GetPropertyValue(SimulationProperties.Hero.AssignmentCooldownDecrementPerTurn);
			float duration = Math.Max(assignmentCooldown - decrementPerTurn, 0f);
			SetAssignmentCooldown(duration);
		}
		int lockdownDuration = (int)Math.Ceiling(GetPropertyValue(SimulationProperties.Hero.AssignmentLockdownDuration));
		lockdownDuration--;
		SetPropertyBaseValue(SimulationProperties.Hero.AssignmentLockdownDuration, lockdownDuration);
		if (!IsAssigned && CanBeAssigned())
		{
			TurnSinceLastAssigned++;
		}
		Refresh();
	}

	/// <summary>
	/// A single instance is reused, and its value is refreshed from IsInjured each time
	/// GetAnimationDatas is enumerated.
	/// </summary>
	private AnimationData animationData = new AnimationData
	{
		Name = "Sick",
		Type = AnimationEventType.Boolean
	};

	public IEnumerable<AnimationData> GetAnimationDatas(IAnimationDataReceiver receiver)
	{
		animationData.Value = IsInjured();
		yield return animationData;
	}

	/// <summary>
	/// A second call returns at once. The base is disposed first, and the role and ship are
	/// disposed and released only on an explicit dispose.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposed)
		{
			return;
		}
		base.Dispose(disposing);
		if (!disposing)
		{
			return;
		}
		Empire = null;
		LevelUpRule = null;
		if (Role != null)
		{
			Role.Dispose();
			Role = null;
		}
		if (HeroShip != null)
		{
			HeroShip.Dispose();
			HeroShip = null;
		}
	}

	/// <summary>
	/// Default skills come from the definition only when none were loaded, so deserialized skills
	/// are kept.
	/// </summary>
	private void LoadDefinition()
	{
		if (unlockedSkills == null)
		{
			LoadSkillsFromDefinition();
		}
		SetLevelUpRule(Definition.GetLevelUpRule());
	}

	/// <summary>
	/// The class descriptor is added when the database has it; the definition's affinity, class and
	/// politics are asserted non-null and then apply their own descriptors.
	/// </summary>
	private void BuildSimulationObject()
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (database.TryGetValue(ClassName, out SimulationDescriptor classDescriptor))
		{
			AddDescriptor(classDescriptor, false);
		}
		Game.AssertNotNull(Definition.HeroAffinity);
		Definition.HeroAffinity.ApplyDescriptors(this);
		Game.AssertNotNull(Definition.Class);
		Definition.Class.ApplyDescriptors(this);
		Game.AssertNotNull(Definition.HeroPolitics);
		Definition.HeroPolitics.ApplyDescriptors(this);
	}

	private static readonly Cyrotor.StaticString ClassName = "ClassHero";
}
