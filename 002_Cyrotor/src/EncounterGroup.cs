/*
 * Holds one side of an encounter: its contenders and their leader, the flotillas and inactive
 * ships built from a setup, the rewards for the leader's empire, and the plays the group may pick.
 * The constructor sets the role from the index, builds the simulation object and tries to choose a
 * default play. ResetPlayPrerequisiteContext fills the prerequisite context from the leader, then
 * rebuilds the available plays and resets the default play. ParseSetup turns a chosen setup into
 * registered flotilla entities, hands every ship to the contenders' garrisons, adds mode
 * descriptors and counts, and charges the play's costs. Setup switches between the initial and
 * final setup depending on the encounter's state.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// The group is an encounter entity whose sub-entities are its flotillas; it also supplies rewards
/// for the leader's empire and battle actions taken from the leader's defense agency.
/// </summary>
public class EncounterGroup : EncounterEntity, IEncounterEmpireRewardHolder, IBattleActionProvider
{
	/// <summary>
	/// Raised with no arguments after SetInitialSetup or SetFinalSetup stores a setup; changes made
	/// inside an existing setup object, such as through SetSetupPlay, do not raise it.
	/// </summary>
	public event Action OnSetupModified;

	public Encounter Encounter { get; private set; }

	public int Index { get; private set; }

	public EncounterGroupStatus GroupStatus { get; set; }

	public EncounterGroupRole Role { get; private set; }

	/// <summary>
	/// Kept in the order AddContender received them; AddShipInGarrison offers each ship to them in
	/// this order, so earlier contenders get the first chance at every ship.
	/// </summary>
	public List<EncounterContender> Contenders { get; private set; }

	/// <summary>
	/// Null until ParseSetup runs; after it, main flotillas come first and reinforcement flotillas
	/// follow. The ship enumerators treat null as empty, while GetFlotillaByIndex,
	/// GetDPSFromWeaponType and ComputeDefenseScores index it directly and need it built.
	/// </summary>
	public EncounterFlotilla[] Flotillas { get; private set; }

	public EncounterShipInactive[] UnassignedShips { get; private set; }

	public EncounterShipInactive[] UnassignedReinforcementShips { get; private set; }

	/// <summary>
	/// The first contender added with the GroupLeader role; later leader contenders are still kept
	/// in Contenders but do not replace it.
	/// </summary>
	public EncounterContender Leader { get; private set; }

	/// <summary>
	/// In Setup state, and in Loading state when the encounter is not in its initial execution,
	/// this is the editable initial setup; in every other state it is the final setup, which stays
	/// null until SetFinalSetup stores one, so callers in those states can get null.
	/// </summary>
	public EncounterGroupSetup Setup
	{
		get
		{
			if (this.Encounter.State == EncounterState.Setup || (!this.Encounter.IsInitialExecution && this.Encounter.State == EncounterState.Loading))
			{
				return this.initialSetup;
			}
			return this.finalSetup;
		}
	}

	public EncounterGroupSetup InitialSetup
	{
		get
		{
			return this.initialSetup;
		}
	}

	public EncounterGroupSetup FinalSetup
	{
		get
		{
			return this.finalSetup;
		}
	}

	/// <summary>
	/// True once SetFinalSetup has stored a non-null setup; GetPlayEfficiencies uses it to skip its
	/// computation.
	/// </summary>
	public bool HasSetupBeenValidated
	{
		get
		{
			return this.finalSetup != null;
		}
	}

	public EncounterPlaybookDefinition PlaybookDefinition { get; private set; }

	public List<EncounterEmpireReward> EmpireRewards
	{
		get
		{
			return this.empireRewards;
		}
	}

	/// <summary>
	/// The wrapper is created once over the live list, so later rebuilds of availablePlays show
	/// through it without creating a new wrapper.
	/// </summary>
	public ReadOnlyCollection<EncounterPlayDefinition> AvailablePlays
	{
		get
		{
			if (this.cachedAvailablePlays == null)
			{
				this.cachedAvailablePlays = this.availablePlays.AsReadOnly();
			}
			return this.cachedAvailablePlays;
		}
	}

	public EncounterPlayDefinition PlayDefinition { get; private set; }

	public EncounterPlayStatusTags PlayStatus { get; private set; }

	public PrerequisiteContext PlayPrerequisiteContext
	{
		get
		{
			return this.playPrerequisiteContext;
		}
	}

	public bool IsReady { get; private set; }

	public override EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.Group;
		}
	}

	public override EncounterEntityType SubEntityType
	{
		get
		{
			return EncounterEntityType.Flotilla;
		}
	}

	public override IEnumerable<IEncounterEntity> SubEntities
	{
		get
		{
			return this.Flotillas;
		}
	}

	public override StaticString SimulationObjectDefaultDescriptor
	{
		get
		{
			return EncounterGroup.defaultSimulationClass;
		}
	}

	/// <summary>
	/// The simulation property is a float rounded to the nearest integer; Unity rounds halves to
	/// the even neighbour, so 2.5 gives 2 and 2.6 gives 3.
	/// </summary>
	public int VictoryLevel
	{
		get
		{
			int value = Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.EncounterGroup.VictoryLevel));
			return value;
		}
	}

	/// <summary>
	/// Index 0 is the attacker, 1 the defender and any other index a spectator. Role is set before
	/// the setups and the simulation object because EncounterGroupSetup takes the role and
	/// AddDefaultDescriptor chooses the role descriptor from it. ResetSetupDefaultPlay runs last;
	/// with availablePlays normally still empty here, no play is found and the initial setup's play
	/// is left as it is.
	/// </summary>
	public EncounterGroup(GameEntityGUID encounterEntityGUID, Encounter encounter, int index, EncounterPlaybookDefinition playbookDefinition) : base(encounterEntityGUID, null)
	{
		this.Index = index;
		if (index == 0)
		{
			this.Role = EncounterGroupRole.Attacker;
		}
		else if (index == 1)
		{
			this.Role = EncounterGroupRole.Defender;
		}
		else
		{
			this.Role = EncounterGroupRole.Spectator;
		}
		this.GroupEncounterGUID = encounterEntityGUID;
		this.Encounter = encounter;
		this.PlayDefinition = null;
		this.PlayStatus = EncounterPlayStatusTags.Undefined;
		this.GroupStatus = EncounterGroupStatus.Undefined;
		this.Contenders = new List<EncounterContender>();
		this.Flotillas = null;
		this.UnassignedShips = null;
		this.initialSetup = new EncounterGroupSetup(this.Role);
		this.aiSetup = new EncounterGroupSetup(this.Role);
		this.PlaybookDefinition = playbookDefinition;
		// The name combines the group index and the encounter GUID, so group 1 gets a name
		// starting "Group#1 (" followed by that GUID.
		this.BuildSimulationObject(string.Format("Group#{0} ({1})", this.Index, this.Encounter.GUID));
		this.ResetSetupDefaultPlay();
	}

	/// <summary>
	/// Scans Encounter.Groups in order and returns the leader of the first other group whose role
	/// is attacker or defender. Returns null once Encounter has been cleared by Dispose or when no
	/// such group exists; the returned leader may itself be null if that group has none.
	/// </summary>
	public EncounterContender GetOpponentLeader()
	{
		if (this.Encounter == null)
		{
			return null;
		}
		for (int i = 0; i < this.Encounter.Groups.Length; i++)
		{
			EncounterGroup encounterGroup = this.Encounter.Groups[i];
			if (encounterGroup == this)
			{
				continue;
			}
			if (encounterGroup.Role != EncounterGroupRole.Spectator && encounterGroup.Role != EncounterGroupRole.Undefined)
			{
				return encounterGroup.Leader;
			}
		}
		return null;
	}

	public void AddReward(EncounterEmpireReward reward)
	{
		this.empireRewards.Add(reward);
	}

	/// <summary>
	/// Applies each stored reward to the leader's empire on the client side, and does nothing when
	/// that empire is null. The rewards stay in the list afterwards; they are disposed and removed
	/// in ClearRewards, which Dispose calls.
	/// </summary>
	public void ClientApplyRewards(Encounter encounter)
	{
		Empire empire = this.Leader.Empire;
		if (empire == null)
		{
			return;
		}
		for (int i = 0; i < this.empireRewards.Count; i++)
		{
			this.empireRewards[i].ClientApplyReward(empire, encounter);
		}
	}

	/// <summary>
	/// Server-side counterpart of ClientApplyRewards with the same empire check and the same order
	/// over the reward list.
	/// </summary>
	public void ServerApplyRewards(Encounter encounter)
	{
		Empire empire = this.Leader.Empire;
		if (empire == null)
		{
			return;
		}
		for (int i = 0; i < this.empireRewards.Count; i++)
		{
			this.empireRewards[i].ServerApplyReward(empire, encounter);
		}
	}

	private void ClearRewards()
	{
		// Each reward is disposed before the list is cleared, so no disposed reward stays
		// reachable through EmpireRewards.
		for (int i = 0; i < this.empireRewards.Count; i++)
		{
			this.empireRewards[i].Dispose();
		}
		this.empireRewards.Clear();
	}

	/// <summary>
	/// Adding a contender already in the list does nothing. A second GroupLeader contender logs a
	/// warning and the existing leader stays, but the newcomer is still added and still gets Group
	/// set to this group.
	/// </summary>
	public void AddContender(EncounterContender contender)
	{
		if (this.Contenders.Contains(contender))
		{
			return;
		}
		this.Contenders.Add(contender);
		if (contender.Role == EncounterContenderRole.GroupLeader)
		{
			if (this.Leader != null)
			{
				Encounter.LogWarning("A contender associated to the empire #{0} is already defined as leader for the group #{1}. Operation aborted", new object[]
				{
					this.Leader.Empire.Index,
					this.Index
				});
			}
			else
			{
				this.Leader = contender;
			}
		}
		contender.Group = this;
	}

	/// <summary>
	/// False for a null play or a missing leader; otherwise the treasury decides from the leader's
	/// empire and the prerequisite interpreter context, so playPrerequisiteContext must exist,
	/// which ResetPlayPrerequisiteContext ensures.
	/// </summary>
	public bool CanAffordPlay(EncounterPlayDefinition play)
	{
		return play != null && this.Leader != null && DepartmentOfTheTreasury.CanAffordCosts(this.Leader.Empire, play, this.playPrerequisiteContext.InterpreterContext);
	}

	/// <summary>
	/// Three checks in order: any contender in Retreat mode, then the group's GroupMode descriptor
	/// being the retreat one, then a scan of flotilla ships. Because hasEngagedShip wins over
	/// everything, any alive ship makes the scan return false; otherwise it returns true only if
	/// some deactivated ship cannot be captured after the encounter. Example: one destroyed ship
	/// and one uncapturable deactivated ship give true. With no flotillas the scan sees no ships
	/// and gives false.
	/// </summary>
	public bool HasRetreated()
	{
		for (int i = 0; i < this.Contenders.Count; i++)
		{
			if (this.Contenders[i].EncounterMode == EncounterMode.Retreat)
			{
				return true;
			}
		}
		if (base.SimulationObject.GetDescriptorNameFromType(EncounterGroup.modeDescriptorType) == EncounterGroup.modeRetreatDescriptorName)
		{
			return true;
		}
		bool hasEngagedShip = false;
		bool hasUncapturableDeactivatedShip = false;
		foreach (EncounterShip encounterShip in this.GetEncounterShips())
		{
			if (encounterShip.Status == EncounterEntityStatus.Alive)
			{
				hasEngagedShip = true;
				break;
			}
			if (encounterShip.Status != EncounterEntityStatus.Destroyed)
			{
				if (encounterShip.Status == EncounterEntityStatus.Deactivated)
				{
					if (!encounterShip.Ship.CanBeCapturedAfterEncounter)
					{
						hasUncapturableDeactivatedShip = true;
					}
				}
			}
		}
		return hasUncapturableDeactivatedShip && !hasEngagedShip;
	}

	/// <summary>
	/// Storing a final setup makes HasSetupBeenValidated true and makes Setup return this object
	/// outside the setup and loading states.
	/// </summary>
	public void SetFinalSetup(EncounterGroupSetup setup)
	{
		this.finalSetup = setup;
		if (this.OnSetupModified != null)
		{
			this.OnSetupModified();
		}
	}

	/// <summary>
	/// The new object is what Setup returns during setup state; aiSetup is not touched here.
	/// </summary>
	public void SetInitialSetup(EncounterGroupSetup setup)
	{
		this.initialSetup = setup;
		if (this.OnSetupModified != null)
		{
			this.OnSetupModified();
		}
	}

	/// <summary>
	/// Throws for a null setup or one without a play, and reads Leader's mode and empire
	/// unconditionally, so a leader must be set. Contenders parse their own setups before any ship
	/// is offered to AddShipInGarrison. Each flotilla gets a fresh GUID from the repository, is
	/// registered, parses its own setup and becomes a child entity before its ships are handed out.
	/// </summary>
	public void ParseSetup(EncounterGroupSetup setup, IEncounterEntityRepository encounterEntityRepository)
	{
		if (setup == null)
		{
			throw new ArgumentNullException("setup");
		}
		if (setup.PlayDefinition == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The setup does not provide a valid play.");
		}
		this.PlayDefinition = setup.PlayDefinition;
		// Main flotillas fill the array first and reinforcements follow. The shared counter flotillaIndex
		// keeps the positions contiguous.
		this.Flotillas = new EncounterFlotilla[setup.FlotillaSetups.Count + setup.ReinforcementFlotillaSetups.Count];
		bool hasMainShips = false;
		for (int i = 0; i < this.Contenders.Count; i++)
		{
			// The contender's empire index is the key used to find its contender setup.
			EncounterContenderSetup contenderSetupByContenderIndex = setup.GetContenderSetupByContenderIndex(this.Contenders[i].Empire.Index);
			this.Contenders[i].ParseSetup(contenderSetupByContenderIndex);
		}
		int flotillaIndex = 0;
		// The theoretical count covers every main flotilla setup, while the effective count covers
		// only flotillas that ended up with ships; three main setups with one empty give 3 and 2,
		// which SetFlotillasCount stores below.
		int theoreticalCount = setup.FlotillaSetups.Count;
		int effectiveCount = 0;
		for (int j = 0; j < setup.FlotillaSetups.Count; j++)
		{
			GameEntityGUID guid = (GameEntityGUID)encounterEntityRepository.GenerateEncounterEntityGUID();
			// Main flotillas take their position j in the main list as Index, and reinforcement
			// flotillas below restart at 0, so a main and a reinforcement flotilla can share an
			// Index; GetFlotillaByIndex then returns the main one, since it comes first in the
			// array.
			EncounterFlotilla encounterFlotilla = new EncounterFlotilla(guid, setup.FlotillaSetups[j].FlotillaDefinition, j, this, false);
			encounterEntityRepository.Register(encounterFlotilla);
			encounterFlotilla.ParseSetup(setup.FlotillaSetups[j], encounterEntityRepository);
			this.Flotillas[flotillaIndex] = encounterFlotilla;
			base.AddChild(encounterFlotilla);
			if (encounterFlotilla.Ships.Length > 0)
			{
				effectiveCount++;
				// Only main flotillas with ships decide validity; a group whose ships are all in
				// reinforcements or unassigned lists is marked Invalid below.
				hasMainShips = true;
				for (int k = 0; k < encounterFlotilla.Ships.Length; k++)
				{
					this.AddShipInGarrison(encounterFlotilla.Ships[k]);
				}
			}
			flotillaIndex++;
		}
		int reinforcementTheoreticalCount = setup.ReinforcementFlotillaSetups.Count;
		int reinforcementEffectiveCount = 0;
		for (int l = 0; l < setup.ReinforcementFlotillaSetups.Count; l++)
		{
			GameEntityGUID reinforcementGuid = (GameEntityGUID)encounterEntityRepository.GenerateEncounterEntityGUID();
			EncounterFlotilla reinforcementFlotilla = new EncounterFlotilla(reinforcementGuid, setup.ReinforcementFlotillaSetups[l].FlotillaDefinition, l, this, true);
			encounterEntityRepository.Register(reinforcementFlotilla);
			reinforcementFlotilla.ParseSetup(setup.ReinforcementFlotillaSetups[l], encounterEntityRepository);
			// Every reinforcement flotilla gets the same spawn parameters, chosen from the play by
			// the setup's ReinforcementSpawnParametersIndex.
			reinforcementFlotilla.SetSpawnParametersDefinition(setup.PlayDefinition.GetReinforcementSpawnParameters(setup.ReinforcementSpawnParametersIndex));
			this.Flotillas[flotillaIndex] = reinforcementFlotilla;
			base.AddChild(reinforcementFlotilla);
			if (reinforcementFlotilla.Ships.Length > 0)
			{
				reinforcementEffectiveCount++;
				for (int m = 0; m < reinforcementFlotilla.Ships.Length; m++)
				{
					this.AddShipInGarrison(reinforcementFlotilla.Ships[m]);
				}
			}
			flotillaIndex++;
		}
		// Unassigned ships, main and reinforcement, are built as inactive ships and still offered
		// to the garrisons, so garrisons receive ships that sit in no flotilla.
		this.UnassignedShips = setup.UnassignedShipList.BuildInactiveEncounterShips();
		for (int n = 0; n < this.UnassignedShips.Length; n++)
		{
			this.AddShipInGarrison(this.UnassignedShips[n]);
		}
		this.UnassignedReinforcementShips = setup.UnassignedReinforcementShipList.BuildInactiveEncounterShips();
		for (int reinforcementShipIndex = 0; reinforcementShipIndex < this.UnassignedReinforcementShips.Length; reinforcementShipIndex++)
		{
			this.AddShipInGarrison(this.UnassignedReinforcementShips[reinforcementShipIndex]);
		}
		// A mode other than Auto, Manual or Retreat leaves the name null and no mode descriptor is
		// added; HasRetreated later reads the GroupMode descriptor added here.
		StaticString modeDescriptorName = null;
		switch (this.Leader.EncounterMode)
		{
		case EncounterMode.Auto:
			modeDescriptorName = EncounterGroup.modeAutoDescriptorName;
			break;
		case EncounterMode.Manual:
			modeDescriptorName = EncounterGroup.modeManualDescriptorName;
			break;
		case EncounterMode.Retreat:
			modeDescriptorName = EncounterGroup.modeRetreatDescriptorName;
			break;
		}
		this.SetFlotillasCount(theoreticalCount, effectiveCount, reinforcementTheoreticalCount, reinforcementEffectiveCount);
		if (modeDescriptorName != null)
		{
			// A mode descriptor name missing from the database is skipped without a warning.
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
			global::Encounter.AssertNotNull(database);
			SimulationDescriptor modeDescriptor;
			if (database.TryGetValue(modeDescriptorName, out modeDescriptor))
			{
				this.AddDescriptor(modeDescriptor, false);
			}
		}
		// The refresh runs after the counts and the mode descriptor are in place and before the
		// status is set.
		this.Refresh(false);
		if (hasMainShips)
		{
			this.GroupStatus = EncounterGroupStatus.Valid;
		}
		else
		{
			this.GroupStatus = EncounterGroupStatus.Invalid;
		}
		// Each cost is evaluated in the prerequisite interpreter context and paid by transferring
		// its negated value from the leader's empire, so a cost of 20 becomes a transfer of -20.
		// Nothing is charged when the leader's empire has no treasury agency.
		if (this.PlayDefinition != null && this.PlayDefinition.Costs != null)
		{
			DepartmentOfTheTreasury leaderTreasury = this.Leader.Empire.GetAgency<DepartmentOfTheTreasury>();
			if (leaderTreasury != null)
			{
				for (int costIndex = 0; costIndex < this.PlayDefinition.Costs.Length; costIndex++)
				{
					leaderTreasury.TryTransferResources(this.Leader.Empire, this.PlayDefinition.Costs[costIndex].ResourceName, -this.PlayDefinition.Costs[costIndex].GetValue(this.playPrerequisiteContext.InterpreterContext));
				}
			}
		}
		// The setup's distribution method is copied to every non-reinforcement garrison of the
		// leader and stored in the leader's defense agency as the last selected method.
		if (this.Leader != null)
		{
			for (int garrisonIndex = 0; garrisonIndex < this.Leader.Garrisons.Length; garrisonIndex++)
			{
				if (!this.Leader.Garrisons[garrisonIndex].Reinforcement)
				{
					this.Leader.Garrisons[garrisonIndex].Garrison.PreferredEncounterShipsDistributionMethod = setup.CurrentDistributionMethod;
				}
			}
			DepartmentOfDefense departmentOfDefense = this.Leader.Empire.GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense != null)
			{
				departmentOfDefense.LastSelectedEncounterShipDistributionMethod = setup.CurrentDistributionMethod;
			}
		}
	}

	/// <summary>
	/// Clears the list, then collects plays from three sources in order: filled slots of the source
	/// empire's play deck, plays unlocked by heroes on the hero ship setups of the current Setup,
	/// and playbook plays whose prerequisites pass. Deck plays are added without a duplicate check,
	/// while the other two skip plays already present. Playbook plays are not filtered when no
	/// prerequisite context exists yet. A null source empire leaves the list empty with no
	/// fallback.
	/// </summary>
	public void BuildAvailablePlays(Empire sourceEmpire)
	{
		this.availablePlays.Clear();
		if (sourceEmpire == null)
		{
			return;
		}
		DepartmentOfDefense sourceDefense = sourceEmpire.GetAgency<DepartmentOfDefense>();
		if (sourceDefense != null)
		{
			EncounterPlayDeck playDeck = sourceDefense.PlayDeck;
			if (playDeck != null)
			{
				for (int i = 0; i < playDeck.Slots.Length; i++)
				{
					if (playDeck.Slots[i].State == EncounterPlayDeckSlot.SlotState.Filled)
					{
						this.availablePlays.Add(playDeck.Slots[i].Play);
					}
				}
			}
		}
		foreach (EncounterShipSetup encounterShipSetup in this.Setup.GetHeroShipSetups())
		{
			HeroShip heroShip = encounterShipSetup.Ship as HeroShip;
			if (heroShip != null && heroShip.Hero != null)
			{
				for (int j = 0; j < heroShip.Hero.UnlockedEncounterPlayDefinitions.Count; j++)
				{
					if (!this.availablePlays.Contains(heroShip.Hero.UnlockedEncounterPlayDefinitions[j]))
					{
						this.availablePlays.Add(heroShip.Hero.UnlockedEncounterPlayDefinitions[j]);
					}
				}
			}
		}
		if (this.PlaybookDefinition != null && this.PlaybookDefinition.Plays != null)
		{
			for (int k = 0; k < this.PlaybookDefinition.Plays.Length; k++)
			{
				EncounterPlayDefinition playDefinition = this.PlaybookDefinition.Plays[k].GetPlayDefinition();
				if (playDefinition != null)
				{
					if (this.playPrerequisiteContext == null || Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(this.playPrerequisiteContext, playDefinition, EncounterPlayDefinition.Tags.Discard))
					{
						if (!this.availablePlays.Contains(playDefinition))
						{
							this.availablePlays.Add(playDefinition);
						}
					}
				}
			}
		}
		// The fallback runs only when all three sources gave nothing; the registry value names the
		// play, and if the database lacks it the list stays empty.
		if (this.availablePlays.Count == 0)
		{
			EncounterPlayDefinition fallbackPlay = null;
			StaticString name = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(EncounterGroup.FallbackPlayRegistryKey);
			IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>();
			if (database != null && database.TryGetValue(name, out fallbackPlay))
			{
				this.availablePlays.Add(fallbackPlay);
			}
		}
	}

	/// <summary>
	/// Among affordable plays, keeps the one the leader's defense agency reports the most
	/// selections for. Starting at -1 lets a play with zero selections win, and the strict
	/// comparison keeps the earlier play on ties: selection counts 0, 3, 3 pick the second play.
	/// Null when no play is affordable or the leader has no defense agency.
	/// </summary>
	public EncounterPlayDefinition GetBestFullyAvailablePlay()
	{
		int bestSelectionsCount = -1;
		EncounterPlayDefinition result = null;
		for (int i = 0; i < this.availablePlays.Count; i++)
		{
			EncounterPlayDefinition encounterPlayDefinition = this.availablePlays[i];
			if (!(encounterPlayDefinition == null))
			{
				if (this.CanAffordPlay(encounterPlayDefinition))
				{
					if (this.Leader != null)
					{
						DepartmentOfDefense leaderDefense = this.Leader.Empire.GetAgency<DepartmentOfDefense>();
						if (leaderDefense != null)
						{
							int playSelectionsCount = leaderDefense.GetPlaySelectionsCount(encounterPlayDefinition.Name);
							if (playSelectionsCount > bestSelectionsCount)
							{
								bestSelectionsCount = playSelectionsCount;
								result = encounterPlayDefinition;
							}
						}
					}
					else
					{
						return encounterPlayDefinition;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Lazily walks flotillas in array order, main before reinforcement, and yields each ship;
	/// unassigned ships are not included. A null Flotillas array yields nothing.
	/// </summary>
	public IEnumerable<EncounterShip> GetEncounterShips()
	{
		int flotillaIndex = 0;
		while (this.Flotillas != null && flotillaIndex < this.Flotillas.Length)
		{
			EncounterFlotilla flotilla = this.Flotillas[flotillaIndex];
			int shipIndex = 0;
			while (shipIndex < flotilla.Ships.Length)
			{
				yield return flotilla.Ships[shipIndex];
				shipIndex++;
			}
			flotillaIndex++;
		}
		yield break;
	}

	/// <summary>
	/// For each available play, the AI scratch setup is switched to that play and the average, over
	/// all its ship setups, of each ship's efficiency at its flotilla's optimal range is appended,
	/// so the result lines up index by index with availablePlays. Example: ships at 0.8 and 0.4
	/// give 0.6. Once a final setup exists the returned list is empty. The returned list is the
	/// shared field, refilled on the next call, and the lock covers clearing and filling it.
	/// </summary>
	public List<float> GetPlayEfficiencies()
	{
		if (this.Encounter != null && this.Encounter.IsSimpleEncounter)
		{
			// Simple encounters get zeros, one per available play.
			return Enumerable.Repeat(0f, this.availablePlays.Count).ToList<float>();
		}
		List<float> result;
		lock (this.efficiencies)
		{
			this.efficiencies.Clear();
			if (this.HasSetupBeenValidated)
			{
				result = this.efficiencies;
			}
			else
			{
				Dictionary<StaticString, float> efficienciesByRange = new Dictionary<StaticString, float>();
				for (int i = 0; i < this.availablePlays.Count; i++)
				{
					EncounterPlayDefinition encounterPlayDefinition = this.availablePlays[i];
					float efficiencySum = 0f;
					float shipCount = 0f;
					this.aiSetup.SetPlay(encounterPlayDefinition, this);
					for (int j = 0; j < this.aiSetup.FlotillaSetups.Count; j++)
					{
						EncounterFlotillaSetup encounterFlotillaSetup = this.aiSetup.FlotillaSetups[j];
						for (int k = 0; k < encounterFlotillaSetup.ShipSetups.Count; k++)
						{
							EncounterShipSetup encounterShipSetup = encounterFlotillaSetup.ShipSetups[k];
							// The dictionary is reused and cleared per ship;
							// ComputeRangeEfficiencies must fill an entry for the flotilla's
							// optimal range name, because the lookup below throws if that key is
							// missing.
							efficienciesByRange.Clear();
							encounterShipSetup.Ship.ComputeRangeEfficiencies(efficienciesByRange);
							efficiencySum += efficienciesByRange[encounterFlotillaSetup.FlotillaDefinition.OptimalRangeName];
							shipCount += 1f;
						}
					}
					this.efficiencies.Add(efficiencySum / shipCount);
				}
				result = this.efficiencies;
			}
		}
		return result;
	}

	/// <summary>
	/// Reads InitialSetup whatever the encounter state, main flotilla setups only, in flotilla then
	/// ship order; reinforcement flotilla setups and unassigned ships are not included.
	/// </summary>
	public List<Ship> GetInitialSetupShips()
	{
		List<Ship> ships = new List<Ship>();
		for (int i = 0; i < this.InitialSetup.FlotillaSetups.Count; i++)
		{
			EncounterFlotillaSetup encounterFlotillaSetup = this.InitialSetup.FlotillaSetups[i];
			for (int j = 0; j < encounterFlotillaSetup.ShipSetups.Count; j++)
			{
				ships.Add(encounterFlotillaSetup.ShipSetups[j].Ship);
			}
		}
		return ships;
	}

	/// <summary>
	/// Same walk as GetInitialSetupShips, returning the ship setups instead of their ships.
	/// </summary>
	public List<EncounterShipSetup> GetInitialSetupShipSetups()
	{
		List<EncounterShipSetup> shipSetups = new List<EncounterShipSetup>();
		for (int i = 0; i < this.InitialSetup.FlotillaSetups.Count; i++)
		{
			EncounterFlotillaSetup encounterFlotillaSetup = this.InitialSetup.FlotillaSetups[i];
			for (int j = 0; j < encounterFlotillaSetup.ShipSetups.Count; j++)
			{
				shipSetups.Add(encounterFlotillaSetup.ShipSetups[j]);
			}
		}
		return shipSetups;
	}

	/// <summary>
	/// Same walk as GetEncounterShips, keeping only ships that are not HeroShip; together with
	/// GetHeroEncounterShips it splits that sequence in two.
	/// </summary>
	public IEnumerable<EncounterShip> GetNonHeroEncounterShips()
	{
		int flotillaIndex = 0;
		while (this.Flotillas != null && flotillaIndex < this.Flotillas.Length)
		{
			EncounterFlotilla flotilla = this.Flotillas[flotillaIndex];
			int shipIndex = 0;
			while (shipIndex < flotilla.Ships.Length)
			{
				EncounterShip encounterShip = flotilla.Ships[shipIndex];
				if (!(encounterShip.Ship is HeroShip))
				{
					yield return encounterShip;
				}
				shipIndex++;
			}
			flotillaIndex++;
		}
		yield break;
	}

	/// <summary>
	/// Same walk as GetEncounterShips, keeping only ships whose Ship is a HeroShip.
	/// </summary>
	public IEnumerable<EncounterShip> GetHeroEncounterShips()
	{
		int flotillaIndex = 0;
		while (this.Flotillas != null && flotillaIndex < this.Flotillas.Length)
		{
			EncounterFlotilla flotilla = this.Flotillas[flotillaIndex];
			int shipIndex = 0;
			while (shipIndex < flotilla.Ships.Length)
			{
				EncounterShip encounterShip = flotilla.Ships[shipIndex];
				if (encounterShip.Ship is HeroShip)
				{
					yield return encounterShip;
				}
				shipIndex++;
			}
			flotillaIndex++;
		}
		yield break;
	}

	/// <summary>
	/// Returns the first contender whose empire has the given index, or null.
	/// </summary>
	public EncounterContender GetContenderByEmpireIndex(int empireIndex)
	{
		for (int i = 0; i < this.Contenders.Count; i++)
		{
			if (this.Contenders[i].Empire.Index == empireIndex)
			{
				return this.Contenders[i];
			}
		}
		return null;
	}

	public EncounterGarrison GetMainGarrison()
	{
		if (this.Leader != null)
		{
			return this.Leader.GetMainGarrison();
		}
		return null;
	}

	/// <summary>
	/// Tries every WeaponType value and keeps the one with the strictly highest summed DPS, so ties
	/// go to the earlier enum value. Undefined contributes 0, and when no type exceeds 0 the result
	/// is Undefined with bestDPS 0.
	/// </summary>
	public WeaponType GetBestWeaponType(out float bestDPS)
	{
		bestDPS = 0f;
		WeaponType result = WeaponType.Undefined;
		WeaponType[] weaponTypes = Enum.GetValues(typeof(WeaponType)) as WeaponType[];
		if (weaponTypes != null)
		{
			for (int i = 0; i < weaponTypes.Length; i++)
			{
				float dpsfromWeaponType = this.GetDPSFromWeaponType(weaponTypes[i]);
				if (dpsfromWeaponType > bestDPS)
				{
					bestDPS = dpsfromWeaponType;
					result = weaponTypes[i];
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Picks the defense module definition with the highest summed DefenseCore; scores of 0 or
	/// below never win, so the result is null when no defense module scores above 0.
	/// </summary>
	public ModuleDefinition GetBestDefense()
	{
		float bestScore = 0f;
		ModuleDefinition result = null;
		Dictionary<ModuleDefinition, float> defenseScores = this.ComputeDefenseScores();
		foreach (KeyValuePair<ModuleDefinition, float> keyValuePair in defenseScores)
		{
			if (keyValuePair.Value > bestScore)
			{
				bestScore = keyValuePair.Value;
				result = keyValuePair.Key;
			}
		}
		return result;
	}

	/// <summary>
	/// Matches the flotilla's own Index, not its array position; see ParseSetup for how main and
	/// reinforcement flotillas share index values.
	/// </summary>
	public EncounterFlotilla GetFlotillaByIndex(int flotillaIndex)
	{
		for (int i = 0; i < this.Flotillas.Length; i++)
		{
			if (this.Flotillas[i].Index == flotillaIndex)
			{
				return this.Flotillas[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Appends the index to the flotilla's optimal range name, so range "Long" at index 2 gives
	/// "Long2". Null for a null play or an index outside the play's flotillas.
	/// </summary>
	public StaticString GetFlotillaSchematicTrajectoryName(EncounterPlayDefinition playDefinition, int flotillaIndex)
	{
		if (playDefinition == null)
		{
			return null;
		}
		if (flotillaIndex < 0 || flotillaIndex >= playDefinition.Flotillas.Length)
		{
			return null;
		}
		EncounterFlotillaDefinition encounterFlotillaDefinition = playDefinition.Flotillas[flotillaIndex];
		return new StaticString(string.Format("{0}{1}", encounterFlotillaDefinition.OptimalRangeName, flotillaIndex));
	}

	public void SetPlayStatus(EncounterPlayStatusTags playStatus)
	{
		this.PlayStatus = playStatus;
	}

	public void SetIsReady(bool ready)
	{
		this.IsReady = ready;
	}

	/// <summary>
	/// Writes the four base values and then refreshes so properties derived from them update.
	/// </summary>
	public void SetFlotillasCount(int theoreticalCount, int effectiveCount, int reinforcementTheoreticalCount, int reinforcementEffectiveCount)
	{
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialFlotillasCount, (float)theoreticalCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialEffectiveFlotillasCount, (float)effectiveCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialReinforcementFlotillasCount, (float)reinforcementTheoreticalCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialEffectiveReinforcementFlotillasCount, (float)reinforcementEffectiveCount);
		this.Refresh(true);
	}

	/// <summary>
	/// Same as SetFlotillasCount but into the opponent properties, so the caller passes the other
	/// group's counts.
	/// </summary>
	public void SetOpponentFlotillasCount(int theoreticalCount, int effectiveCount, int reinforcementTheoreticalCount, int reinforcementEffectiveCount)
	{
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialOpponentFlotillasCount, (float)theoreticalCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialOpponentEffectiveFlotillasCount, (float)effectiveCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialOpponentReinforcementFlotillasCount, (float)reinforcementTheoreticalCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialOpponentEffectiveReinforcementFlotillasCount, (float)reinforcementEffectiveCount);
		this.Refresh(true);
	}

	/// <summary>
	/// Searches only the available plays, so a name not currently available gives null, which
	/// SetSetupPlay then ignores.
	/// </summary>
	public EncounterPlayDefinition GetPlayDefinitionFromName(StaticString playName)
	{
		for (int i = 0; i < this.availablePlays.Count; i++)
		{
			if (this.availablePlays[i].Name == playName)
			{
				return this.availablePlays[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Matches playbook entries by the name of the play they reference, whether or not that play is
	/// currently available; null when there is no playbook.
	/// </summary>
	public EncounterPlayConfigurationDefinition GetPlayConfigurationDefinitionFromName(StaticString playName)
	{
		if (this.PlaybookDefinition == null)
		{
			return null;
		}
		for (int i = 0; i < this.PlaybookDefinition.Plays.Length; i++)
		{
			if (this.PlaybookDefinition.Plays[i].PlayReference.Name == playName)
			{
				return this.PlaybookDefinition.Plays[i];
			}
		}
		return null;
	}

	public void SetSetupPlay(StaticString playName)
	{
		this.SetSetupPlay(this.GetPlayDefinitionFromName(playName));
	}

	/// <summary>
	/// Applies the play to whichever setup Setup currently returns; nothing happens when that setup
	/// or the play is null.
	/// </summary>
	public void SetSetupPlay(EncounterPlayDefinition playDefinition)
	{
		if (this.Setup == null)
		{
			return;
		}
		if (playDefinition == null)
		{
			return;
		}
		this.Setup.SetPlay(playDefinition, this);
	}

	/// <summary>
	/// Only attacker and defender groups give actions, taken lazily from the defense agency of each
	/// GroupLeader contender in list order.
	/// </summary>
	public IEnumerable<BattleActionDefinition> GetBattleActions()
	{
		if (this.Role == EncounterGroupRole.Attacker || this.Role == EncounterGroupRole.Defender)
		{
			int i = 0;
			while (i < this.Contenders.Count)
			{
				if (this.Contenders[i].Role == EncounterContenderRole.GroupLeader)
				{
					DepartmentOfDefense departmentOfDefense = this.Contenders[i].Empire.GetAgency<DepartmentOfDefense>();
					if (departmentOfDefense != null)
					{
						foreach (BattleActionDefinition entry in departmentOfDefense.GetBattleActions())
						{
							yield return entry;
						}
					}
				}
				i++;
			}
		}
		yield break;
	}

	/// <summary>
	/// The same contender setup goes into both initialSetup and aiSetup, so GetPlayEfficiencies
	/// rates the same ships the player's setup holds.
	/// </summary>
	public void RegisterContenderSetup(EncounterContenderSetup contenderSetupToAdd, bool refreshFlotillas = false)
	{
		this.initialSetup.AddContenderSetup(contenderSetupToAdd, refreshFlotillas);
		this.aiSetup.AddContenderSetup(contenderSetupToAdd, refreshFlotillas);
	}

	/// <summary>
	/// Reuses the context object, clearing its registrations, or creates it on first use. With a
	/// leader, it registers the leader's empire, the first non-reinforcement garrison, and the
	/// setup's command points and ship count, then rebuilds plays and resets the default play.
	/// Plays come from the garrison's base empire when it has one, otherwise from the leader's
	/// empire. Without a leader the context stays empty and plays are not rebuilt.
	/// </summary>
	public void ResetPlayPrerequisiteContext()
	{
		if (this.playPrerequisiteContext != null)
		{
			this.playPrerequisiteContext.InterpreterContext.Clear();
			this.playPrerequisiteContext.SimulationObject = null;
		}
		else
		{
			this.playPrerequisiteContext = new PrerequisiteContext();
		}
		if (this.Leader != null)
		{
			Empire empire = this.Leader.Empire;
			this.playPrerequisiteContext.SimulationObject = this.Leader.Empire.SimulationObject;
			this.playPrerequisiteContext.InterpreterContext.Register("Empire", this.Leader.Empire.SimulationObject);
			EncounterContenderSetup contenderSetupByContenderIndex = this.Setup.GetContenderSetupByContenderIndex(this.Leader.Empire.Index);
			Garrison garrison = null;
			if (contenderSetupByContenderIndex != null)
			{
				for (int i = 0; i < contenderSetupByContenderIndex.GarrisonSetups.Count; i++)
				{
					if (!contenderSetupByContenderIndex.GarrisonSetups[i].Reinforcement)
					{
						garrison = contenderSetupByContenderIndex.GarrisonSetups[i].Garrison;
						break;
					}
				}
			}
			if (garrison != null)
			{
				if (garrison.BaseEmpire != null)
				{
					empire = garrison.BaseEmpire;
				}
				this.playPrerequisiteContext.InterpreterContext.Register("Garrison", garrison.SimulationObject);
			}
			if (this.Setup != null)
			{
				this.playPrerequisiteContext.InterpreterContext.Register("CommandPoints", this.Setup.OverallCommandPoints);
				this.playPrerequisiteContext.InterpreterContext.Register("ShipsCount", this.Setup.AvailableShipsCount);
			}
			this.BuildAvailablePlays(empire);
			this.ResetSetupDefaultPlay();
		}
	}

	/// <summary>
	/// Both the base default descriptor and the role descriptor follow the add flag.
	/// </summary>
	protected override void AddDefaultDescriptor(bool add = true)
	{
		base.AddDefaultDescriptor(add);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
		global::Encounter.AssertNotNull(database);
		StaticString name = null;
		// Spectator and undefined roles leave the name null, so no role descriptor is added or
		// removed for them.
		if (this.Role == EncounterGroupRole.Attacker)
		{
			name = EncounterGroup.attackerDescriptorName;
		}
		else if (this.Role == EncounterGroupRole.Defender)
		{
			name = EncounterGroup.defenderDescriptorName;
		}
		SimulationDescriptor roleDescriptor;
		if (name != null && database.TryGetValue(name, out roleDescriptor))
		{
			if (add)
			{
				this.AddDescriptor(roleDescriptor, false);
			}
			else
			{
				this.RemoveDescriptor(roleDescriptor);
			}
		}
	}

	/// <summary>
	/// Runs once: after the base class, it disposes the contenders, every flotilla, both unassigned
	/// ship arrays, all three setups and the rewards, and drops the references to them.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		base.Dispose(disposing);
		if (disposing)
		{
			this.Encounter = null;
			if (this.Leader != null)
			{
				this.Leader = null;
			}
			for (int i = 0; i < this.Contenders.Count; i++)
			{
				this.Contenders[i].Dispose();
			}
			this.Contenders.Clear();
			if (this.Flotillas != null)
			{
				for (int j = 0; j < this.Flotillas.Length; j++)
				{
					this.Flotillas[j].Dispose();
				}
				this.Flotillas = null;
			}
			if (this.UnassignedShips != null)
			{
				for (int k = 0; k < this.UnassignedShips.Length; k++)
				{
					this.UnassignedShips[k].Dispose();
				}
				this.UnassignedShips = null;
			}
			if (this.UnassignedReinforcementShips != null)
			{
				for (int l = 0; l < this.UnassignedReinforcementShips.Length; l++)
				{
					this.UnassignedReinforcementShips[l].Dispose();
				}
				this.UnassignedReinforcementShips = null;
			}
			if (this.initialSetup != null)
			{
				this.initialSetup.Dispose();
				this.initialSetup = null;
			}
			if (this.aiSetup != null)
			{
				this.aiSetup.Dispose();
				this.aiSetup = null;
			}
			if (this.finalSetup != null)
			{
				this.finalSetup.Dispose();
				this.finalSetup = null;
			}
			this.ClearRewards();
			this.availablePlays.Clear();
			this.disposed = true;
		}
	}

	/// <summary>
	/// Sums the DPS property of every weapon module of the given type over all sections of all
	/// flotilla ships; unassigned ships are not counted.
	/// </summary>
	private float GetDPSFromWeaponType(WeaponType weaponType)
	{
		if (weaponType == WeaponType.Undefined)
		{
			return 0f;
		}
		float totalDamagePerSecond = 0f;
		for (int i = 0; i < this.Flotillas.Length; i++)
		{
			EncounterFlotilla encounterFlotilla = this.Flotillas[i];
			for (int j = 0; j < encounterFlotilla.Ships.Length; j++)
			{
				EncounterShip encounterShip = encounterFlotilla.Ships[j];
				for (int k = 0; k < encounterShip.Sections.Length; k++)
				{
					EncounterShipSection encounterShipSection = encounterShip.Sections[k];
					for (int l = 0; l < encounterShipSection.Modules.Length; l++)
					{
						EncounterModule encounterModule = encounterShipSection.Modules[l];
						WeaponModuleDefinition weaponModuleDefinition = encounterModule.ModuleDefinition as WeaponModuleDefinition;
						if (weaponModuleDefinition != null && weaponModuleDefinition.Type == weaponType)
						{
							totalDamagePerSecond += encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Weapon.DamagePerSecond);
						}
					}
				}
			}
		}
		return totalDamagePerSecond;
	}

	/// <summary>
	/// The key is the module definition, so identical modules on different ships add into one
	/// score: two modules of one definition with cores 5 and 7 score 12.
	/// </summary>
	private Dictionary<ModuleDefinition, float> ComputeDefenseScores()
	{
		Dictionary<ModuleDefinition, float> defenseScores = new Dictionary<ModuleDefinition, float>();
		for (int i = 0; i < this.Flotillas.Length; i++)
		{
			EncounterFlotilla encounterFlotilla = this.Flotillas[i];
			for (int j = 0; j < encounterFlotilla.Ships.Length; j++)
			{
				EncounterShip encounterShip = encounterFlotilla.Ships[j];
				for (int k = 0; k < encounterShip.Sections.Length; k++)
				{
					EncounterShipSection encounterShipSection = encounterShip.Sections[k];
					for (int l = 0; l < encounterShipSection.Modules.Length; l++)
					{
						EncounterModule encounterModule = encounterShipSection.Modules[l];
						if (encounterModule.ModuleDefinition.Category == ModuleCategory.Defense)
						{
							if (!defenseScores.ContainsKey(encounterModule.ModuleDefinition))
							{
								defenseScores.Add(encounterModule.ModuleDefinition, encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Defense.DefenseCore));
							}
							else
							{
								defenseScores[encounterModule.ModuleDefinition] += encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Defense.DefenseCore);
							}
						}
					}
				}
			}
		}
		return defenseScores;
	}

	/// <summary>
	/// Offers the ship to contenders in list order and stops at the first that accepts, so a ship
	/// lands in at most one contender's garrison; if none accepts, nothing happens.
	/// </summary>
	private void AddShipInGarrison(IEncounterShipRequestedData encounterShip)
	{
		if (encounterShip == null || this.Contenders == null)
		{
			return;
		}
		for (int i = 0; i < this.Contenders.Count; i++)
		{
			if (this.Contenders[i].AddShipInGarrison(encounterShip))
			{
				break;
			}
		}
	}

	/// <summary>
	/// Applies the most selected affordable play to Setup; when none qualifies, the setup keeps its
	/// current play.
	/// </summary>
	private void ResetSetupDefaultPlay()
	{
		EncounterPlayDefinition bestFullyAvailablePlay = this.GetBestFullyAvailablePlay();
		this.SetSetupPlay(bestFullyAvailablePlay);
	}

	private static StaticString defaultSimulationClass = "ClassGroup";

	private static StaticString attackerDescriptorName = "GroupRoleAttacker";

	private static StaticString defenderDescriptorName = "GroupRoleDefender";

	/// <summary>
	/// The descriptor type HasRetreated queries; ParseSetup adds one of the three mode descriptors
	/// below.
	/// </summary>
	private static StaticString modeDescriptorType = "GroupMode";

	private static StaticString modeAutoDescriptorName = "GroupModeAuto";

	private static StaticString modeManualDescriptorName = "GroupModeManual";

	private static StaticString modeRetreatDescriptorName = "GroupModeRetreat";

	/// <summary>
	/// Registry key whose value names the play BuildAvailablePlays falls back on when no other
	/// source gave any.
	/// </summary>
	private static readonly string FallbackPlayRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfDefense/FallbackPlayName";

	/// <summary>
	/// Null until ResetPlayPrerequisiteContext first runs; the same object is reused after that.
	/// </summary>
	private PrerequisiteContext playPrerequisiteContext;

	private List<EncounterEmpireReward> empireRewards = new List<EncounterEmpireReward>();

	private ReadOnlyCollection<EncounterPlayDefinition> cachedAvailablePlays;

	private List<EncounterPlayDefinition> availablePlays = new List<EncounterPlayDefinition>();

	/// <summary>
	/// Shared result list of GetPlayEfficiencies, also used as its lock object.
	/// </summary>
	private List<float> efficiencies = new List<float>();

	private EncounterGroupSetup initialSetup;

	/// <summary>
	/// Scratch setup for GetPlayEfficiencies; each play is set on it in turn, so it is left on the
	/// last available play.
	/// </summary>
	private EncounterGroupSetup aiSetup;

	private EncounterGroupSetup finalSetup;
}
