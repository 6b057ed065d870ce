/*
 * Runs one empire's diplomacy. An array of DiplomaticRelation, indexed by empire index, holds the
 * state and abilities toward every other empire, and per-empire simulation wrappers carry
 * pressure, countdowns and minor-relation properties. State and ability changes go through
 * SetDiplomaticRelationState and the explicit IForeignAffairsManagement methods. These push
 * descriptors onto the other empire, start pressure effects and raise local and global events; a
 * change is one-sided, so callers that want symmetry apply it on both agencies. Turn passes
 * registered in OnInitialize advance faction pacts, science agreements, alliance renouncements,
 * pressure effects and, for minor empires, relation points, tiers and suzerainty. OnLoadGame
 * builds the relation array for a new game and creates the minor/major relation wrappers.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Base.Simulation.Game.Orders.DepartmentOfForeignAffairs;

/// <summary>
/// Each order type listed here has a Preprocessor that validates it and returns false on bad input,
/// and a Processor coroutine that checks again before acting. The serialization version 4 matches
/// the highest gate used in SerializeElements.
/// </summary>
[OrderProcessor(typeof(OrderCancelFactionPact), "CancelFactionPact")]
[OrderProcessor(typeof(OrderMoodMessage), "MoodMessage")]
[OrderProcessor(typeof(OrderSetMinorOwnership), "SetMinorOwnership")]
[OrderProcessor(typeof(OrderSetMinorRelationPoints), "SetMinorRelationPoints")]
[OrderProcessor(typeof(OrderUpdateAttitude), "UpdateAttitude")]
[SerializationVersion(4u)]
public class DepartmentOfForeignAffairs : Agency, IForeignAffairsManagement
{
    public DepartmentOfForeignAffairs(Empire owner) : base(owner)
    {
    }

    /// <summary>
    /// Registers a pending alliance renouncement and grants this empire CanRenounceAlliance toward
    /// the initiator. The entry stays until the end-turn pass expires it, a battle started by this
    /// empire against a concerned empire removes it, or OnAllianceRenounce consumes the list.
    /// Adding the same renouncement object twice trips the assert. An initiator GUID missing from
    /// the entity repository only logs an error, and nothing is stored.
    /// </summary>
    public void AddAllianceRenouncement(AllianceRenouncement allianceRenouncement)
    {
        Game.Assert(!this.possibleAllianceRenouncements.Contains(allianceRenouncement), null);
        IGameEntityRepositoryService gameEntityRepositoryService = global::Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService, null);
        Empire empire;
        if (gameEntityRepositoryService.TryGetValue<Empire>(allianceRenouncement.InitiatorGUID, out empire))
        {
            this.possibleAllianceRenouncements.Add(allianceRenouncement);
            IForeignAffairsManagement foreignAffairsManagement = this;
            // The ability is added only when missing, so a second renouncement from the same
            // initiator adds no second ability, though both renouncement objects are listed.
            if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(base.Empire as Empire, empire.Index, DiplomaticAbilityDefinition.Names.CanRenounceAlliance))
            {
                foreignAffairsManagement.AddDiplomaticRelationAbility(empire, DiplomaticAbilityDefinition.Names.CanRenounceAlliance);
            }
            this.empire.Refresh(false);
        }
        else
        {
            Game.LogError("[Diplo] could not find empire with GUID#{0} in the database when trying to instantiate an AllianceRenouncement.", new object[]
            {
                allianceRenouncement.InitiatorGUID
            });
        }
    }

    /// <summary>
    /// Consumes every pending renouncement at once. It gathers each of the renouncements' other
    /// empires that this empire is at War or HotWar with, widens each one to all members of its
    /// alliance, and moves both sides of each pair to newRelationStateName. Example: the pending
    /// renouncement names empires 3 and 5, this empire is at war with 3 only, and 3's alliance
    /// holds 3 and 4; then 3 and 4 change state toward this empire and back, while 5 is left alone.
    /// </summary>
    public void OnAllianceRenounce(StaticString newRelationStateName)
    {
        Game.Assert(this.allianceRepositoryService != null && this.allianceRepositoryService.Target != null && this.allianceRepositoryService.IsAlive, null);
        // The Contains checks keep each empire in the list once, even when several renouncements
        // or alliances name it.
        List<Empire> empiresToRenounce = new List<Empire>();
        for (int i = 0; i < this.possibleAllianceRenouncements.Count; i++)
        {
            AllianceRenouncement allianceRenouncement = this.possibleAllianceRenouncements[i];
            for (int j = 0; j < allianceRenouncement.OtherEmpires.Length; j++)
            {
                Empire empire = allianceRenouncement.OtherEmpires[j];
                DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(empire);
                if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.War || diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.HotWar)
                {
                    Alliance alliance = this.allianceRepositoryService.Target.FindAllianceOf(empire);
                    if (alliance != null)
                    {
                        foreach (AllianceEmpire allianceEmpire in alliance)
                        {
                            if (!empiresToRenounce.Contains(allianceEmpire.Empire))
                            {
                                empiresToRenounce.Add(allianceEmpire.Empire);
                            }
                        }
                    }
                    else if (!empiresToRenounce.Contains(empire))
                    {
                        empiresToRenounce.Add(empire);
                    }
                }
            }
        }
        if (empiresToRenounce.Count > 0)
        {
            // This empire's side is set with notify false. The listed empire's side toward this
            // empire is set with notify true.
            IForeignAffairsManagement foreignAffairsManagement = this.empire.GetAgency<DepartmentOfForeignAffairs>();
            for (int k = 0; k < empiresToRenounce.Count; k++)
            {
                Empire listedEmpire = empiresToRenounce[k];
                IForeignAffairsManagement listedEmpireForeignAffairs = listedEmpire.GetAgency<DepartmentOfForeignAffairs>();
                GameClient.AssertNotNull(listedEmpireForeignAffairs);
                foreignAffairsManagement.SetDiplomaticRelationState(listedEmpire, newRelationStateName, false, null);
                listedEmpireForeignAffairs.SetDiplomaticRelationState(this.empire, newRelationStateName, true, null);
            }
        }
        // The pending list is emptied on every call, whether or not any empire was found to
        // renounce.
        this.possibleAllianceRenouncements.Clear();
    }

    /// <summary>
    /// Drops one pending renouncement and withdraws CanRenounceAlliance toward its initiator when
    /// the relation still holds it.
    /// </summary>
    private void RemoveAllianceRenouncement(AllianceRenouncement allianceRenouncement)
    {
        this.possibleAllianceRenouncements.Remove(allianceRenouncement);
        IForeignAffairsManagement foreignAffairsManagement = this;
        if (DepartmentOfForeignAffairs.HasDiplomaticAbility(base.Empire as Empire, allianceRenouncement.Initiator.Index, DiplomaticAbilityDefinition.Names.CanRenounceAlliance))
        {
            foreignAffairsManagement.RemoveDiplomaticRelationAbility(allianceRenouncement.Initiator, DiplomaticAbilityDefinition.Names.CanRenounceAlliance);
        }
    }

    /// <summary>
    /// Expires renouncements whose EndTurn is at or before the current turn. With EndTurn 12 and
    /// turn 12 the entry is removed; with EndTurn 13 it stays one more turn. The loop runs
    /// backwards because RemoveAllianceRenouncement shrinks the list while it is walked.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpdateAllianceRenouncements(string context, string name)
    {
        IEndTurnService endTurnService = global::Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        int currentTurn = endTurnService.Turn;
        for (int i = this.possibleAllianceRenouncements.Count - 1; i >= 0; i--)
        {
            AllianceRenouncement allianceRenouncement = this.possibleAllianceRenouncements[i];
            if (allianceRenouncement.EndTurn <= currentTurn)
            {
                this.RemoveAllianceRenouncement(allianceRenouncement);
            }
        }
        yield break;
    }

    /// <summary>
    /// Cancels pending renouncements when this empire attacks an empire they concern. That is
    /// either as the Attacker group of a space encounter, scanning every defending contender, or as
    /// the attacker of a ground battle, checking the defender. Nothing is examined while the list
    /// is empty.
    /// </summary>
    private void CheckEventForAllianceRenouncement(GameEvent gameEvent)
    {
        if (this.possibleAllianceRenouncements.Count > 0)
        {
            EventBattleSetup encounterEvent;
            EventGroundBattleSetup groundBattleEvent;
            if ((encounterEvent = (gameEvent as EventBattleSetup)) != null)
            {
                IAllianceRepositoryService allianceRepositoryService = global::Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
                Game.AssertNotNull(allianceRepositoryService, null);
                EncounterGroup groupByEmpireIndex = encounterEvent.Encounter.GetGroupByEmpireIndex(this.empire.Index);
                // Only the Attacker role counts. If this empire defends or has no group in the
                // encounter, no renouncement is touched.
                if (groupByEmpireIndex != null && groupByEmpireIndex.Role == EncounterGroupRole.Attacker)
                {
                    foreach (EncounterGroup group in encounterEvent.Encounter.GetGroupsByRole(EncounterGroupRole.Defender))
                    {
                        for (int j = 0; j < group.Contenders.Count; j++)
                        {
                            EncounterContender encounterContender = group.Contenders[j];
                            GameEntityGUID empireGUID = encounterContender.Empire.GUID;
                            // Backwards so that a removal inside the loop does not skip the entry
                            // that slides into its place. Each defending contender is tested
                            // against every remaining renouncement.
                            for (int k = this.possibleAllianceRenouncements.Count - 1; k >= 0; k--)
                            {
                                AllianceRenouncement allianceRenouncement = this.possibleAllianceRenouncements[k];
                                if (this.IsEmpireConcernedByAllianceRenouncement(allianceRepositoryService, allianceRenouncement, empireGUID))
                                {
                                    this.RemoveAllianceRenouncement(allianceRenouncement);
                                }
                            }
                        }
                    }
                    // Ends the handling after the defender scan. For an encounter where this
                    // empire is not the attacker, control falls out without looking at ground
                    // battles, because the else-if is tied to the type test.
                    return;
                }
            }
            else if ((groundBattleEvent = (gameEvent as EventGroundBattleSetup)) != null && groundBattleEvent.GroundBattle.AttackerEmpireGUID == this.empire.GUID)
            {
                IAllianceRepositoryService allianceRepositoryService = global::Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
                Game.AssertNotNull(allianceRepositoryService, null);
                for (int l = this.possibleAllianceRenouncements.Count - 1; l >= 0; l--)
                {
                    AllianceRenouncement allianceRenouncement = this.possibleAllianceRenouncements[l];
                    if (this.IsEmpireConcernedByAllianceRenouncement(allianceRepositoryService, allianceRenouncement, groundBattleEvent.GroundBattle.DefenderEmpireGUID))
                    {
                        this.RemoveAllianceRenouncement(allianceRenouncement);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when empireGUID belongs to one of the renouncement's other empires. For an other empire
    /// that is in an alliance, a match with any member of that alliance counts. Example: other
    /// empires [3], and 3's alliance holds 3 and 4; the GUIDs of 3 and 4 return true and the GUID
    /// of 5 returns false.
    /// </summary>
    private bool IsEmpireConcernedByAllianceRenouncement(IAllianceRepositoryService allianceRepositoryService, AllianceRenouncement allianceRenouncement, GameEntityGUID empireGUID)
    {
        for (int i = 0; i < allianceRenouncement.OtherEmpireGUIDs.Length; i++)
        {
            Empire empire = allianceRenouncement.OtherEmpires[i];
            Alliance alliance = allianceRepositoryService.FindAllianceOf(empire);
            if (alliance != null)
            {
                foreach (AllianceEmpire allianceEmpire in alliance)
                {
                    if (allianceEmpire.Empire.GUID == empireGUID)
                    {
                        return true;
                    }
                }
            }
            else if (empire.GUID == empireGUID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Raised after a pact effect is actually added or removed, with that effect as the element.
    /// Duplicate adds and removals of unlisted effects raise nothing.
    /// </summary>
    public event EventHandler<CollectionChangeEventArgs> FactionPactCollectionChanged;

    /// <summary>
    /// The read-only wrapper is created once, on first read, over the list held at that moment.
    /// </summary>
    public ReadOnlyCollection<DiplomaticFactionPactEffect> DiplomaticFactionPacts
    {
        get
        {
            if (this.diplomaticFactionPactsReadOnly == null)
            {
                this.diplomaticFactionPactsReadOnly = this.diplomaticFactionPacts.AsReadOnly();
            }
            return this.diplomaticFactionPactsReadOnly;
        }
    }

    /// <summary>
    /// Adds a faction pact effect once; an effect already listed is ignored, with no refresh or
    /// event. The FactionPactTag descriptor and the definition's DescriptorsOnTarget go onto this
    /// empire's diplomatic wrapper for the pact partner, picked by the partner's empire index, so
    /// they act only in that pair's simulation.
    /// </summary>
    public void AddFactionPactEffect(DiplomaticFactionPactEffect effect)
    {
        if (!this.diplomaticFactionPacts.Contains(effect))
        {
            this.diplomaticFactionPacts.Add(effect);
            SimulationDescriptor descriptor;
            // If the database has no FactionPactTag descriptor, the effect is still listed,
            // refreshed and announced, but no descriptor is applied.
            if (this.simulationDatabase.TryGetValue(DepartmentOfForeignAffairs.FactionPactTag, out descriptor))
            {
                SimulationObjectWrapper simulationObjectWrapper = this.diplomaticEmpireSimulationObjects[effect.Empire.Index];
                simulationObjectWrapper.AddDescriptor(descriptor, false);
                for (int i = 0; i < effect.Definition.DescriptorsOnTarget.Length; i++)
                {
                    simulationObjectWrapper.AddDescriptor(effect.Definition.DescriptorsOnTarget[i], false);
                }
            }
            this.empire.Refresh(false);
            if (this.FactionPactCollectionChanged != null)
            {
                this.FactionPactCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, effect));
            }
        }
    }

    /// <summary>
    /// Reverses AddFactionPactEffect. The target descriptors are removed first, then the tag
    /// descriptor by name, then the list entry, followed by a refresh and the Remove event. Effects
    /// that are not listed are ignored.
    /// </summary>
    private void RemoveFactionPactEffect(DiplomaticFactionPactEffect effect)
    {
        if (this.diplomaticFactionPacts.Contains(effect))
        {
            SimulationObjectWrapper simulationObjectWrapper = this.diplomaticEmpireSimulationObjects[effect.Empire.Index];
            for (int i = 0; i < effect.Definition.DescriptorsOnTarget.Length; i++)
            {
                simulationObjectWrapper.RemoveDescriptor(effect.Definition.DescriptorsOnTarget[i]);
            }
            simulationObjectWrapper.RemoveDescriptorByName(DepartmentOfForeignAffairs.FactionPactTag);
            this.diplomaticFactionPacts.Remove(effect);
            this.empire.Refresh(false);
            if (this.FactionPactCollectionChanged != null)
            {
                this.FactionPactCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, effect));
            }
        }
    }

    /// <summary>
    /// Counts pact turns. On every diplomatic wrapper that has FactionPactCurrentTurn, the value is
    /// rounded and raised by one; for example 4.6 rounds to 5 and becomes 6. The null self slot and
    /// wrappers without the property are skipped.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpdateFactionPacts(string context, string name)
    {
        for (int i = 0; i < this.diplomaticEmpireSimulationObjects.Count; i++)
        {
            if (this.diplomaticEmpireSimulationObjects[i] != null)
            {
                if (this.diplomaticEmpireSimulationObjects[i].HasProperty(SimulationProperties.DiplomaticEmpire.FactionPactCurrentTurn))
                {
                    int factionPactTurn = (int)Math.Round((double)this.diplomaticEmpireSimulationObjects[i].GetPropertyValue(SimulationProperties.DiplomaticEmpire.FactionPactCurrentTurn));
                    this.diplomaticEmpireSimulationObjects[i].SetPropertyBaseValue(SimulationProperties.DiplomaticEmpire.FactionPactCurrentTurn, (float)(factionPactTurn + 1));
                    this.diplomaticEmpireSimulationObjects[i].Refresh(false);
                }
            }
        }
        this.empire.Refresh(false);
        yield break;
    }

    /// <summary>
    /// Subscribed in OnLoadGame and removed in OnRelease. Losing FactionPact or AllowFactionPacts
    /// toward an empire removes every pact effect tied to that empire; additions and other ability
    /// names are ignored. The loop runs backwards because RemoveFactionPactEffect removes from the
    /// list.
    /// </summary>
    private void FactionPacts_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
    {
        StaticString name = e.DiplomaticAbilityDefinition.Name;
        if (e.Action == DiplomaticAbilityChangeEventArgs.ChangeAction.Remove && (name == DiplomaticAbilityDefinition.Names.FactionPact || name == DiplomaticAbilityDefinition.Names.AllowFactionPacts))
        {
            Empire empireWithWhichTheAbilityChanged = e.EmpireWithWhichTheAbilityChanged;
            for (int i = this.diplomaticFactionPacts.Count - 1; i >= 0; i--)
            {
                DiplomaticFactionPactEffect diplomaticFactionPactEffect = this.diplomaticFactionPacts[i];
                if (diplomaticFactionPactEffect.Empire == empireWithWhichTheAbilityChanged)
                {
                    this.RemoveFactionPactEffect(diplomaticFactionPactEffect);
                }
            }
        }
    }

    /// <summary>
    /// Static test of whether ownerEmpire's relation toward the given index holds the named
    /// ability. An empire counts as having every ability toward itself, and this test runs before
    /// the name check, so a null name with the owner's own index returns true. An owner without
    /// this agency, or an index outside its relation array, gives false.
    /// </summary>
    public static bool HasDiplomaticAbility(Empire ownerEmpire, int otherEmpireIndex, StaticString diplomaticAbilityName)
    {
        if (ownerEmpire == null)
        {
            throw new ArgumentNullException("ownerEmpire");
        }
        if (ownerEmpire.Index == otherEmpireIndex)
        {
            return true;
        }
        if (StaticString.IsNullOrEmpty(diplomaticAbilityName))
        {
            throw new ArgumentNullException("diplomaticAbilityName");
        }
        DepartmentOfForeignAffairs departmentOfForeignAffairs = ownerEmpire.GetAgency<DepartmentOfForeignAffairs>();
        if (departmentOfForeignAffairs == null)
        {
            return false;
        }
        DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(otherEmpireIndex);
        return diplomaticRelation != null && diplomaticRelation.HasAbility(diplomaticAbilityName);
    }

    /// <summary>
    /// Null-checks otherEmpire, then defers to the index overload using its Index.
    /// </summary>
    public static bool HasDiplomaticAbility(Empire ownerEmpire, Empire otherEmpire, StaticString diplomaticAbilityName)
    {
        if (otherEmpire == null)
        {
            throw new ArgumentNullException("otherEmpire");
        }
        return DepartmentOfForeignAffairs.HasDiplomaticAbility(ownerEmpire, otherEmpire.Index, diplomaticAbilityName);
    }

    /// <summary>
    /// Checks a term in order: two structural rules on who proposes versus who provides, then
    /// PrerequisiteHelper on the proposer, then the term's diplomatic prerequisites through
    /// CheckConstructiblePrerequisites. Each failure adds entries to failureInfos when a list is
    /// given, and the first failure decides the result.
    /// </summary>
    public static bool CheckDiplomaticTermPrerequisites(DiplomaticTermDefinition termDefinition, IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, string[] flags = null, List<FailureInfo> failureInfos = null)
    {
        if (termDefinition == null)
        {
            throw new ArgumentNullException("termDefinition");
        }
        if (empireWhichProvides == null)
        {
            throw new ArgumentNullException("empireWhichProvides");
        }
        if (empireWhichReceives == null)
        {
            throw new ArgumentNullException("empireWhichReceives");
        }
        Game.AssertNotNull(empireWhichProposes, null);
        // A Symmetrical term fails when the proposer is not the provider, but only when flags is
        // null or contains SymmetricalFailureTag; flags that omit the tag skip the rule. Example:
        // proposer 1, provider 2 and flags = TermPrerequisiteCheckTags give a Discard failure and
        // false.
        if (termDefinition.ApplicationMethod == DiplomaticTerm.ApplicationMethod.Symmetrical && empireWhichProposes.Index != empireWhichProvides.Index && (flags == null || Array.Exists<string>(flags, (string flag) => (StaticString)flag == DepartmentOfForeignAffairs.SymmetricalFailureTag)))
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            return false;
        }
        // The same rule for ProviderToReceiver or ProviderOnly terms proposed by Declaration: the
        // provider has to be the proposer. This one is gated by
        // EmpireWhichProvidesMustBeEmpireWhichProposesTag.
        if ((termDefinition.ApplicationMethod == DiplomaticTerm.ApplicationMethod.ProviderToReceiver || termDefinition.ApplicationMethod == DiplomaticTerm.ApplicationMethod.ProviderOnly) && termDefinition.PropositionMethod == DiplomaticTerm.PropositionMethod.Declaration && empireWhichProposes.Index != empireWhichProvides.Index && (flags == null || Array.Exists<string>(flags, (string flag) => (StaticString)flag == DepartmentOfForeignAffairs.EmpireWhichProvidesMustBeEmpireWhichProposesTag)))
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            return false;
        }
        // The && short-circuits, so the diplomatic prerequisites are evaluated only after the
        // proposer passes the generic ones.
        return PrerequisiteHelper.CheckPrerequisites(empireWhichProposes, termDefinition, flags, failureInfos) && DepartmentOfForeignAffairs.CheckConstructiblePrerequisites(diplomaticContract, diplomaticOption, empireWhichProvides, empireWhichReceives, termDefinition, flags, failureInfos);
    }

    /// <summary>
    /// A null prerequisite array passes. With flags null or empty, every prerequisite is checked;
    /// otherwise a prerequisite runs only if one of its own Flags equals one of the given flags,
    /// and one with no Flags is skipped. The first failing prerequisite adds its flags to
    /// failureInfos and ends the scan with false. Example: for flags {"Prerequisite"}, a failing
    /// prerequisite flagged {"Prerequisite"} returns false, while one flagged {"Other"} is not run.
    /// </summary>
    public static bool CheckConstructiblePrerequisites(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives, ForeignAffairsConstructibleElement constructibleElement, string[] flags, List<FailureInfo> failureInfos)
    {
        if (empireWhichProvides == null)
        {
            throw new ArgumentNullException("empireWhichProvides");
        }
        if (empireWhichReceives == null)
        {
            throw new ArgumentNullException("empireWhichReceives");
        }
        if (constructibleElement == null)
        {
            throw new ArgumentNullException("constructibleElement");
        }
        if (constructibleElement.DiplomaticPrerequisites == null)
        {
            return true;
        }
        for (int i = 0; i < constructibleElement.DiplomaticPrerequisites.Length; i++)
        {
            IDiplomaticPrerequisite diplomaticPrerequisite = constructibleElement.DiplomaticPrerequisites[i];
            if (diplomaticPrerequisite != null && (flags == null || flags.Length <= 0 || (diplomaticPrerequisite.Flags != null && Array.Exists<string>(diplomaticPrerequisite.Flags, (string prerequisiteFlag) => Array.Exists<string>(flags, (string flag) => flag == prerequisiteFlag)))) && !diplomaticPrerequisite.Check(diplomaticContract, diplomaticOption, empireWhichProvides, empireWhichReceives))
            {
                FailureInfo.AddFlags(diplomaticPrerequisite.Flags, failureInfos, null);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the first definition whose PopulationAffinity equals the affinity name of the
    /// empire's major population. It returns null when the empire has no agency, the agency's
    /// database is unset, or nothing matches. The database comes from the empire's own agency, so
    /// it is available only once that agency has run OnInitialize.
    /// </summary>
    public static DiplomaticFactionPactEffectDefinition GetFactionPactEffectDefinitionFromEmpire(Empire empire)
    {
        DepartmentOfForeignAffairs empireForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
        if (empireForeignAffairs != null && empireForeignAffairs.DiplomaticFactionPactEffectDatabase != null)
        {
            string populationAffinityName = empire.Faction.FindMajorPopulation().GetPopulationAffinityName();
            foreach (DiplomaticFactionPactEffectDefinition diplomaticFactionPactEffectDefinition in empireForeignAffairs.DiplomaticFactionPactEffectDatabase.GetValues())
            {
                if (diplomaticFactionPactEffectDefinition.PopulationAffinity == (StaticString)populationAffinityName)
                {
                    return diplomaticFactionPactEffectDefinition;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Appends the concrete terms a definition yields for this contract, option and pair. This
    /// happens only if the definition passes CheckDiplomaticTermPrerequisites with the contract's
    /// proposer and TermPrerequisiteCheckTags, and then only for terms whose CanApplyTerm accepts
    /// the same tags. The list is appended to and never cleared; a failing definition leaves it
    /// unchanged.
    /// </summary>
    public static void GetDiplomaticTerms(DiplomaticTermDefinition termDefinition, IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives, ref List<DiplomaticTerm> diplomaticTerms)
    {
        if (termDefinition == null)
        {
            throw new ArgumentNullException("termDefinition");
        }
        if (diplomaticContract == null)
        {
            throw new ArgumentNullException("diplomaticContract");
        }
        if (empireWhichProvides == null)
        {
            throw new ArgumentNullException("empireWhichProvides");
        }
        if (empireWhichReceives == null)
        {
            throw new ArgumentNullException("empireWhichReceives");
        }
        if (!DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(termDefinition, diplomaticContract, diplomaticOption, diplomaticContract.EmpireWhichProposes, empireWhichProvides, empireWhichReceives, DepartmentOfForeignAffairs.TermPrerequisiteCheckTags, null))
        {
            return;
        }
        foreach (DiplomaticTerm diplomaticTerm in termDefinition.GetTerms(diplomaticContract, diplomaticOption, empireWhichProvides, empireWhichReceives, true))
        {
            DepartmentOfForeignAffairs.AddDiplomaticTermToList(diplomaticTerm, diplomaticContract, diplomaticOption, ref diplomaticTerms);
        }
    }

    /// <summary>
    /// Filters one generated term through CanApplyTerm with the same tag set used for the
    /// definition check.
    /// </summary>
    private static void AddDiplomaticTermToList(DiplomaticTerm diplomaticTerm, IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, ref List<DiplomaticTerm> diplomaticTerms)
    {
        if (diplomaticTerm.CanApplyTerm(diplomaticContract, diplomaticOption, DepartmentOfForeignAffairs.TermPrerequisiteCheckTags))
        {
            diplomaticTerms.Add(diplomaticTerm);
        }
    }

    /// <summary>
    /// Appends one line per relation after the base dump. For example, index 2 with state S and
    /// abilities A and B gives indent + "[Empire#2] S (A,B)" and a CRLF. A null state prints
    /// "null", and a relation without abilities prints "()".
    /// </summary>
    public override void DumpAsText(StringBuilder content, string indent)
    {
        base.DumpAsText(content, indent);
        for (int i = 0; i < this.diplomaticRelations.Length; i++)
        {
            string abilityNames = string.Empty;
            for (int j = 0; j < this.diplomaticRelations[i].DiplomaticAbilities.Count; j++)
            {
                abilityNames = abilityNames + (j > 0 ? "," : string.Empty) + this.diplomaticRelations[i].DiplomaticAbilities[j].Name.ToString();
            }
            content.AppendFormat("{0}[Empire#{1}] {2} ({3})\r\n", new object[]
            {
                indent,
                this.diplomaticRelations[i].OtherEmpireIndex,
                (this.diplomaticRelations[i].State != null) ? this.diplomaticRelations[i].State.Name.ToString() : "null",
                abilityNames
            });
        }
    }

    /// <summary>
    /// Binary counterpart of DumpAsText: the base bytes, then for each relation the other empire's
    /// index, the state name or "null", and each ability name. BinaryWriter puts a length prefix
    /// before each string, but no ability count is written, and the base bytes go in raw.
    /// </summary>
    public override byte[] DumpAsBytes()
    {
        MemoryStream memoryStream = new MemoryStream();
        using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
        {
            binaryWriter.Write(base.DumpAsBytes());
            for (int i = 0; i < this.diplomaticRelations.Length; i++)
            {
                binaryWriter.Write(this.diplomaticRelations[i].OtherEmpireIndex);
                binaryWriter.Write((this.diplomaticRelations[i].State != null) ? this.diplomaticRelations[i].State.Name.ToString() : "null");
                for (int j = 0; j < this.diplomaticRelations[i].DiplomaticAbilities.Count; j++)
                {
                    binaryWriter.Write((string)this.diplomaticRelations[i].DiplomaticAbilities[j].Name);
                }
            }
        }
        // ToArray on a MemoryStream still returns its contents after the BinaryWriter's dispose
        // has closed it.
        byte[] result = memoryStream.ToArray();
        memoryStream.Close();
        return result;
    }

    /// <summary>
    /// Sums the EmpireEmpirePoint costs of one term for referenceEmpire. Costs in other resources
    /// are ignored, and a negative cost counts as 0. Example: costs of 30 and -5 empire points plus
    /// 10 of another resource give 30. A term without costs gives 0.
    /// </summary>
    public static float GetEmpirePointCost(DiplomaticTerm diplomaticTerm, Empire referenceEmpire)
    {
        if (diplomaticTerm == null)
        {
            throw new ArgumentNullException("diplomaticTerm");
        }
        float empirePointCost = 0f;
        IDiplomaticCost[] diplomaticCosts = diplomaticTerm.DiplomaticCosts;
        if (diplomaticCosts != null)
        {
            for (int i = 0; i < diplomaticCosts.Length; i++)
            {
                IDiplomaticCost diplomaticCost = diplomaticCosts[i];
                // The negated inequality means only costs whose resource is EmpireEmpirePoint are
                // summed.
                if (!(diplomaticCost.ResourceName != DepartmentOfTheTreasury.Resources.EmpireEmpirePoint))
                {
                    float valueFor = diplomaticCost.GetValueFor(referenceEmpire, diplomaticTerm);
                    empirePointCost += Math.Max(0f, valueFor);
                }
            }
        }
        return empirePointCost;
    }

    /// <summary>
    /// Contract total for one side: the term costs of option 0 only, minus the investment made by
    /// referenceEmpire's side. Example: terms costing 30 and 20 with a proposer investment of 15
    /// give 35 for the proposer. The result goes below zero when the investment exceeds the cost.
    /// </summary>
    public static float GetEmpirePointCost(DiplomaticContract diplomaticContract, Empire referenceEmpire)
    {
        if (diplomaticContract == null)
        {
            throw new ArgumentNullException("diplomaticContract");
        }
        float empirePointCost = 0f;
        for (int i = 0; i < diplomaticContract.Options[0].Terms.Count; i++)
        {
            DiplomaticTerm diplomaticTerm = diplomaticContract.Options[0].Terms[i];
            empirePointCost += DepartmentOfForeignAffairs.GetEmpirePointCost(diplomaticTerm, referenceEmpire);
        }
        // Any reference other than the proposer is charged the receiver's investment.
        if (diplomaticContract.EmpireWhichProposes == referenceEmpire)
        {
            empirePointCost -= diplomaticContract.EmpireWhichProposesEmpirePointInvestment;
        }
        else
        {
            empirePointCost -= diplomaticContract.EmpireWhichReceivesEmpirePointInvestment;
        }
        return empirePointCost;
    }

    /// <summary>
    /// Applies one ability change coming from a relation state or an order, but only when its
    /// prerequisites pass in prerequisiteContext; failing prerequisites make the call a silent
    /// no-op. Operations other than Add or Remove do nothing.
    /// </summary>
    void IForeignAffairsManagement.ApplyDiplomaticRelationAbilityChange(Empire empireWithWhichTheAbilityChange, DiplomaticAbilityChange diplomaticAbilityChange, PrerequisiteContext prerequisiteContext)
    {
        if (diplomaticAbilityChange == null)
        {
            throw new ArgumentNullException("diplomaticAbilityChange");
        }
        if (!global::Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, diplomaticAbilityChange))
        {
            return;
        }
        if (diplomaticAbilityChange.Operation == DiplomaticAbilityChange.AbilityOperation.Add)
        {
            ((IForeignAffairsManagement)this).AddDiplomaticRelationAbility(empireWithWhichTheAbilityChange, diplomaticAbilityChange.DiplomaticAbilityReference);
            return;
        }
        if (diplomaticAbilityChange.Operation == DiplomaticAbilityChange.AbilityOperation.Remove)
        {
            ((IForeignAffairsManagement)this).RemoveDiplomaticRelationAbility(empireWithWhichTheAbilityChange, diplomaticAbilityChange.DiplomaticAbilityReference);
        }
    }

    /// <summary>
    /// Grants an ability in this empire's relation toward another empire. An unknown name logs and
    /// returns, and an ability already held returns before any side effect, so a repeated add
    /// changes nothing. Otherwise, in order, it records the ability, puts its Descriptors on the
    /// other empire, and puts its DiplomaticEmpireDescriptors on the other agency's wrapper for
    /// this empire. It then refreshes, starts any pressure effect, raises the change events, and
    /// notifies visibility for this empire when the definition asks.
    /// </summary>
    void IForeignAffairsManagement.AddDiplomaticRelationAbility(Empire empireWithWhichTheAbilityChange, StaticString diplomaticAbilityReference)
    {
        if (empireWithWhichTheAbilityChange == null)
        {
            throw new ArgumentNullException("empireWithWhichTheAbilityChange");
        }
        if (StaticString.IsNullOrEmpty(diplomaticAbilityReference))
        {
            throw new ArgumentException("The diplomatic ability reference name must be valid", "diplomaticAbilityReference");
        }
        DiplomaticAbilityDefinition diplomaticAbilityDefinition;
        if (!this.diplomaticAbilityStateDatabase.TryGetValue(diplomaticAbilityReference, out diplomaticAbilityDefinition))
        {
            Diagnostics.LogError("Can't retrieve the element {0}.", new object[]
            {
                diplomaticAbilityReference
            });
            return;
        }
        // Indexed by empire index; the relation array has one slot per empire.
        DiplomaticRelation diplomaticRelation = this.diplomaticRelations[empireWithWhichTheAbilityChange.Index];
        if (diplomaticRelation.HasAbility(diplomaticAbilityDefinition.Name))
        {
            return;
        }
        ((IDiplomaticRelationManagment)diplomaticRelation).AddDiplomaticAbility(diplomaticAbilityDefinition);
        if (diplomaticAbilityDefinition.Descriptors != null)
        {
            for (int i = 0; i < diplomaticAbilityDefinition.Descriptors.Length; i++)
            {
                SimulationDescriptor simulationDescriptor = diplomaticAbilityDefinition.Descriptors[i];
                empireWithWhichTheAbilityChange.AddDescriptor(simulationDescriptor, false);
            }
        }
        if (diplomaticAbilityDefinition.DiplomaticEmpireDescriptors != null)
        {
            DepartmentOfForeignAffairs otherForeignAffairs = empireWithWhichTheAbilityChange.GetAgency<DepartmentOfForeignAffairs>();
            if (otherForeignAffairs != null)
            {
                // The lookup gives null when the other agency has no wrapper for this empire's
                // index, and then those descriptors are skipped.
                SimulationObjectWrapper diplomaticEmpireSimulationObject = otherForeignAffairs.GetDiplomaticEmpireSimulationObject(this.empire.Index);
                if (diplomaticEmpireSimulationObject != null)
                {
                    for (int j = 0; j < diplomaticAbilityDefinition.DiplomaticEmpireDescriptors.Length; j++)
                    {
                        SimulationDescriptor diplomaticEmpireDescriptor = diplomaticAbilityDefinition.DiplomaticEmpireDescriptors[j];
                        diplomaticEmpireSimulationObject.AddDescriptor(diplomaticEmpireDescriptor, false);
                    }
                }
            }
        }
        empireWithWhichTheAbilityChange.Refresh(false);
        // The pressure effect gets (this empire, other empire, ability name) as arguments. A
        // definition without a pressure effect is ignored inside ApplyDiplomaticPressureEffect.
        this.ApplyDiplomaticPressureEffect(diplomaticAbilityDefinition, new object[]
        {
            this.empire,
            empireWithWhichTheAbilityChange,
            diplomaticAbilityDefinition.Name
        });
        // Events come after descriptors and refresh, so listeners observe the updated simulation.
        this.NotifyDiplomaticAbilityChange(empireWithWhichTheAbilityChange, diplomaticAbilityDefinition, DiplomaticAbilityChangeEventArgs.ChangeAction.Add);
        if (diplomaticAbilityDefinition.NotifyVisibilityHasChanged)
        {
            IVisibilityService visibilityService = global::Cyrotor.Unity.Framework.Services.GetService<IVisibilityService>();
            visibilityService.NotifyVisibilityHasChanged(base.Empire as Empire);
        }
    }

    /// <summary>
    /// Adds a score modifier definition to the relation toward the given empire, passing 1 as the
    /// second argument. Unknown names log and return. Nothing is refreshed or announced here.
    /// </summary>
    void IForeignAffairsManagement.AddDiplomaticRelationScoreModifier(Empire empireWithWhichTheAbilityChange, StaticString diplomaticRelationScoreModifierReference)
    {
        if (empireWithWhichTheAbilityChange == null)
        {
            throw new ArgumentNullException("empireWithWhichTheAbilityChange");
        }
        if (StaticString.IsNullOrEmpty(diplomaticRelationScoreModifierReference))
        {
            throw new ArgumentException("The diplomatic relation score reference name must be valid", "diplomaticRelationScoreModifierReference");
        }
        ScoreCalculatorModifierDefinition scoreCalculatorModifierDefinition;
        if (!this.scoreModifierDatabase.TryGetValue(diplomaticRelationScoreModifierReference, out scoreCalculatorModifierDefinition))
        {
            Diagnostics.LogError("Can't retrieve the element {0}.", new object[]
            {
                diplomaticRelationScoreModifierReference
            });
            return;
        }
        ((IDiplomaticRelationManagment)this.diplomaticRelations[empireWithWhichTheAbilityChange.Index]).AddScoreModifier(scoreCalculatorModifierDefinition, 1f);
    }

    /// <summary>
    /// Mirror of AddDiplomaticRelationAbility. Side effects run only if the relation actually held
    /// the ability, so removing a missing one stops after the lookup. Descriptors leave the same
    /// two places they were added to, then the other empire refreshes, visibility is notified for
    /// the other empire, and the Remove events fire. No pressure effect is started on removal.
    /// </summary>
    void IForeignAffairsManagement.RemoveDiplomaticRelationAbility(Empire empireWithWhichTheAbilityChange, StaticString diplomaticAbilityReference)
    {
        if (empireWithWhichTheAbilityChange == null)
        {
            throw new ArgumentNullException("empireWithWhichTheAbilityChange");
        }
        if (StaticString.IsNullOrEmpty(diplomaticAbilityReference))
        {
            throw new ArgumentException("The diplomatic ability reference name must be valid", "diplomaticAbilityReference");
        }
        DiplomaticAbilityDefinition diplomaticAbilityDefinition;
        if (!this.diplomaticAbilityStateDatabase.TryGetValue(diplomaticAbilityReference, out diplomaticAbilityDefinition))
        {
            Diagnostics.LogError("Can't retrieve the element {0}.", new object[]
            {
                diplomaticAbilityReference
            });
            return;
        }
        DiplomaticRelation diplomaticRelation = this.diplomaticRelations[empireWithWhichTheAbilityChange.Index];
        if (((IDiplomaticRelationManagment)diplomaticRelation).RemoveDiplomaticAbility(diplomaticAbilityDefinition))
        {
            if (diplomaticAbilityDefinition.Descriptors != null)
            {
                for (int i = 0; i < diplomaticAbilityDefinition.Descriptors.Length; i++)
                {
                    SimulationDescriptor simulationDescriptor = diplomaticAbilityDefinition.Descriptors[i];
                    empireWithWhichTheAbilityChange.RemoveDescriptor(simulationDescriptor);
                }
            }
            if (diplomaticAbilityDefinition.DiplomaticEmpireDescriptors != null)
            {
                DepartmentOfForeignAffairs otherForeignAffairs = empireWithWhichTheAbilityChange.GetAgency<DepartmentOfForeignAffairs>();
                if (otherForeignAffairs != null)
                {
                    SimulationObjectWrapper diplomaticEmpireSimulationObject = otherForeignAffairs.GetDiplomaticEmpireSimulationObject(this.empire.Index);
                    if (diplomaticEmpireSimulationObject != null)
                    {
                        for (int j = 0; j < diplomaticAbilityDefinition.DiplomaticEmpireDescriptors.Length; j++)
                        {
                            SimulationDescriptor diplomaticEmpireDescriptor = diplomaticAbilityDefinition.DiplomaticEmpireDescriptors[j];
                            diplomaticEmpireSimulationObject.RemoveDescriptor(diplomaticEmpireDescriptor);
                        }
                    }
                }
            }
            empireWithWhichTheAbilityChange.Refresh(false);
            if (diplomaticAbilityDefinition.NotifyVisibilityHasChanged)
            {
                IVisibilityService visibilityService = global::Cyrotor.Unity.Framework.Services.GetService<IVisibilityService>();
                visibilityService.NotifyVisibilityHasChanged(empireWithWhichTheAbilityChange);
            }
            this.NotifyDiplomaticAbilityChange(empireWithWhichTheAbilityChange, diplomaticAbilityDefinition, DiplomaticAbilityChangeEventArgs.ChangeAction.Remove);
        }
    }

    /// <summary>
    /// Moves this empire's side of one relation to a named state; the other empire's side is not
    /// touched. Self-targeting, an unknown state name and a missing relation array log and return.
    /// Setting the state already held returns quietly.
    /// </summary>
    public void SetDiplomaticRelationState(Empire empireWithWhichTheStatusChange, StaticString diplomaticRelationStateName, bool notify = false, Empire initiator = null)
    {
        if (empireWithWhichTheStatusChange == null)
        {
            throw new ArgumentNullException("empireWithWhichTheStatusChange");
        }
        if (StaticString.IsNullOrEmpty(diplomaticRelationStateName))
        {
            throw new ArgumentException("The diplomatic relation state name must be valid", "diplomaticRelationStateName");
        }
        if (base.Empire.Index == empireWithWhichTheStatusChange.Index)
        {
            Diagnostics.LogError("Can't change the status with yourself.");
            return;
        }
        DiplomaticRelationState diplomaticRelationState;
        if (!this.diplomaticRelationStateDatabase.TryGetValue(diplomaticRelationStateName, out diplomaticRelationState))
        {
            Diagnostics.LogError("Can't retrieve the diplomatic status {0}.", new object[]
            {
                diplomaticRelationStateName
            });
            return;
        }
        if (this.diplomaticRelations == null)
        {
            Diagnostics.LogError("There is no status between empires.");
            return;
        }
        DiplomaticRelation diplomaticRelation = this.diplomaticRelations[empireWithWhichTheStatusChange.Index];
        DiplomaticRelationState state = diplomaticRelation.State;
        // A relation with no state yet compares as the empty name, so the first real state is
        // applied; OnLoadGame seeds every pair this way.
        StaticString staticString = (state != null) ? state.Name : StaticString.Empty;
        if (staticString == diplomaticRelationStateName)
        {
            return;
        }
        ((IDiplomaticRelationManagment)diplomaticRelation).SetDiplomaticRelationState(diplomaticRelationState, notify);
        // Entering any war state affects a minor empire only. If the enemy held it in Slavery, it
        // becomes self-owned, and every active minor-relation temporary effect marked StopOnWar
        // ends.
        if (diplomaticRelation.State.IsWarState)
        {
            MinorEmpire minorEmpire = this.empire as MinorEmpire;
            if (minorEmpire != null)
            {
                if (minorEmpire.Owner == empireWithWhichTheStatusChange && minorEmpire.OwnershipType == MinorEmpireOwnershipType.Slavery)
                {
                    minorEmpire.SetOwner(minorEmpire, MinorEmpireOwnershipType.Self);
                }
                DepartmentOfDevelopment departmentOfDevelopment = this.empire.GetAgency<DepartmentOfDevelopment>();
                // Iterates a copy of the active effects, so ending one during the loop does not
                // change the list being walked.
                List<TemporaryEffect> activeEffects = new List<TemporaryEffect>(departmentOfDevelopment.ActiveTemporaryEffects);
                for (int i = 0; i < activeEffects.Count; i++)
                {
                    TemporaryEffect temporaryEffect = activeEffects[i];
                    TemporaryEffectMinorRelationDefinition temporaryEffectMinorRelationDefinition = temporaryEffect.Definition as TemporaryEffectMinorRelationDefinition;
                    if (temporaryEffectMinorRelationDefinition != null && temporaryEffectMinorRelationDefinition.StopOnWar)
                    {
                        departmentOfDevelopment.EndTemporaryEffect(temporaryEffect, false);
                    }
                }
            }
        }
        if (diplomaticRelationState.DiplomaticAbilityChanges != null)
        {
            // The prerequisites of the new state's ability changes are evaluated against the other
            // empire.
            PrerequisiteContext prerequisiteContext = new PrerequisiteContext(empireWithWhichTheStatusChange);
            for (int j = 0; j < diplomaticRelationState.DiplomaticAbilityChanges.Length; j++)
            {
                DiplomaticAbilityChange diplomaticAbilityChange = diplomaticRelationState.DiplomaticAbilityChanges[j];
                ((IForeignAffairsManagement)this).ApplyDiplomaticRelationAbilityChange(empireWithWhichTheStatusChange, diplomaticAbilityChange, prerequisiteContext);
            }
        }
        this.ApplyDiplomaticPressureEffect(diplomaticRelationState, new object[]
        {
            this.empire,
            empireWithWhichTheStatusChange,
            diplomaticRelationStateName
        });
        // The previous state is passed on so listeners and the war-end check can see which state
        // was left.
        this.OnDiplomaticRelationStateChange(empireWithWhichTheStatusChange, diplomaticRelationState, state, notify, initiator);
    }

    /// <summary>
    /// Fans out one ability change to the DepartmentOfCommerce static hook and the local
    /// OnDiplomaticAbilityChanged event, which the faction-pact handler listens to. Additions also
    /// raise a global EventDiplomaticAbilityGained; removals raise no global event.
    /// </summary>
    private void NotifyDiplomaticAbilityChange(Empire empireWithWhichTheAbilityChange, DiplomaticAbilityDefinition diplomaticAbilityDefinition, DiplomaticAbilityChangeEventArgs.ChangeAction action)
    {
        DepartmentOfCommerce.NotifyDiplomaticAbilityChange(this.empire, empireWithWhichTheAbilityChange, diplomaticAbilityDefinition);
        if (this.OnDiplomaticAbilityChanged != null)
        {
            this.OnDiplomaticAbilityChanged(this, new DiplomaticAbilityChangeEventArgs(this.empire, empireWithWhichTheAbilityChange, diplomaticAbilityDefinition, action));
        }
        if (action == DiplomaticAbilityChangeEventArgs.ChangeAction.Add)
        {
            IEventService globalEventService = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
            globalEventService.Notify(new EventDiplomaticAbilityGained(this.empire, empireWithWhichTheAbilityChange, diplomaticAbilityDefinition));
        }
    }

    /// <summary>
    /// Counts turns under a science agreement. For each pair whose relation holds ScienceAgreement,
    /// ScienceAgreementDuration is rounded and raised by one, so 2.4 becomes 3. Pairs without the
    /// ability keep their value, and null slots are skipped.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpdateScienceAgreementsDuration(string context, string name)
    {
        for (int i = 0; i < this.diplomaticEmpireSimulationObjects.Count; i++)
        {
            if (this.diplomaticEmpireSimulationObjects[i] != null)
            {
                DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(i);
                if (diplomaticRelation != null && diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.ScienceAgreement))
                {
                    int scienceAgreementDuration = (int)Math.Round((double)this.diplomaticEmpireSimulationObjects[i].GetPropertyValue(SimulationProperties.Diplomacy.ScienceAgreementDuration));
                    this.diplomaticEmpireSimulationObjects[i].SetPropertyBaseValue(SimulationProperties.Diplomacy.ScienceAgreementDuration, (float)(scienceAgreementDuration + 1));
                    this.diplomaticEmpireSimulationObjects[i].Refresh(false);
                }
            }
        }
        this.empire.Refresh(false);
        yield break;
    }

    /// <summary>
    /// checkPressure is read from the save, then forced false for saves older than version 2
    /// whatever was read. New games keep the field's default of true.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        uint versionNumber = versionProvider.GetVersionNumber();
        this.checkPressure = serializer.SerializeAttribute<bool>("CheckPressure", this.checkPressure);
        if (versionNumber < 2u)
        {
            this.checkPressure = false;
        }
    }

    /// <summary>
    /// The element names form the save format. Version gates: relation wrappers from version 1,
    /// faction pacts from 3, renouncements from 4. Older saves leave those fields as constructed,
    /// either empty lists or null, and OnLoadGame's Create*RelationsSimulation rebuilds null
    /// wrappers.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.diplomaticRelations = serializer.SerializeElement<DiplomaticRelation>("DiplomaticRelationWithOtherMajorEmpires", this.diplomaticRelations, "DiplomaticRelation", SerializationOption.SerializeTypeName | SerializationOption.Mandatory);
        this.privateMinorFactionsGameplayUnlocked = serializer.SerializeElement<bool>("CanInteractWithMinors", this.privateMinorFactionsGameplayUnlocked);
        this.diplomaticPressureEffects = serializer.SerializeElement<DiplomaticPressureEffect>("DiplomaticPressureEffects", this.diplomaticPressureEffects, "DiplomaticPressureEffect", SerializationOption.SerializeTypeName | SerializationOption.Mandatory);
        this.diplomacySimulationObject = serializer.SerializeElement<SimulationObjectWrapper>("DiplomacySimulationObject", this.diplomacySimulationObject);
        this.diplomaticEmpireSimulationObjects = serializer.SerializeElement<SimulationObjectWrapper>("DiplomaticEmpireSimulationObjects", this.diplomaticEmpireSimulationObjects, "DiplomaticEmpireSimulationObject");
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
        {
            this.relationSimulationWrappers = serializer.SerializeElement<SimulationObjectWrapper>("MinorRelationSimulationObjects", this.relationSimulationWrappers, "MinorRelationSimulationObject");
        }
        if (versionNumber >= 3u)
        {
            this.diplomaticFactionPacts = serializer.SerializeElement<DiplomaticFactionPactEffect>("DiplomaticFactionPacts", this.diplomaticFactionPacts);
        }
        if (versionNumber >= 4u)
        {
            this.possibleAllianceRenouncements = serializer.SerializeElement<AllianceRenouncement>("possibleAllianceRenouncements", this.possibleAllianceRenouncements);
        }
    }

    /// <summary>
    /// Raised by SetMinorRelationPoint with the major whose points changed.
    /// </summary>
    public event Action<MajorEmpire> OnRelationPointsChanged;

    /// <summary>
    /// Known means this empire's relation toward that empire holds the IsKnown ability.
    /// </summary>
    public bool IsEmpireKnown(Empire otherEmpire)
    {
        DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(otherEmpire);
        return diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.IsKnown);
    }

    /// <summary>
    /// On a minor's agency, the wrapper for a major sits at that major's empire index, matching the
    /// order in which CreateMinorRelationsSimulation builds the list from the non-eliminated
    /// majors.
    /// </summary>
    public SimulationObjectWrapper GetMinorRelationSimulationWrapper(MajorEmpire majorEmpire)
    {
        return this.relationSimulationWrappers[majorEmpire.Index];
    }

    /// <summary>
    /// On a major's agency, wrappers follow EnumerableMinorEmpires order, so the minor's index is
    /// shifted down by MajorEmpiresCount. Example: with 4 majors, the minor at index 6 uses wrapper
    /// 2.
    /// </summary>
    public SimulationObjectWrapper GetMajorRelationSimulationWrapper(MinorEmpire minorEmpire)
    {
        int index = minorEmpire.Index - this.Game.MajorEmpiresCount;
        return this.relationSimulationWrappers[index];
    }

    /// <summary>
    /// For a minor empire: relations may change while it is not eliminated and its ownership type
    /// ranks below Integration.
    /// </summary>
    public bool CanModifyMinorRelations()
    {
        MinorEmpire minorEmpire = this.empire as MinorEmpire;
        return !minorEmpire.HasBeenEliminated && minorEmpire.OwnershipType < MinorEmpireOwnershipType.Integration;
    }

    /// <summary>
    /// Points as seen for a major: the RelationPoint property, raised to MinimumRelationPoint when
    /// below it. Example: points 12 and minimum 20 give 20; points 35 and minimum 20 give 35.
    /// </summary>
    public float GetMinorRelationPoints(MajorEmpire majorEmpire)
    {
        SimulationObject minorRelationSimulationWrapper = this.GetMinorRelationSimulationWrapper(majorEmpire);
        float relationPoints = minorRelationSimulationWrapper.GetPropertyValue(SimulationProperties.MinorRelation.RelationPoint);
        float minimumRelationPoints = minorRelationSimulationWrapper.GetPropertyValue(SimulationProperties.MinorRelation.MinimumRelationPoint);
        return Mathf.Max(minimumRelationPoints, relationPoints);
    }

    /// <summary>
    /// Sets the base RelationPoint for a major, refreshes the wrapper, and copies the resulting
    /// property into the relation's RelationPoints. The optional wrapper and relation arguments
    /// spare the turn pass repeated lookups. With refresh true, tiers and suzerainty are recomputed
    /// at once. OnRelationPointsChanged fires whenever the wrapper was found.
    /// </summary>
    public void SetMinorRelationPoint(float value, MajorEmpire majorEmpire, bool refresh = true, SimulationObjectWrapper relationSimulationObjectWrapper = null, MinorDiplomaticRelation relation = null)
    {
        // Negative input is clamped, so -3 becomes 0.
        value = Mathf.Max(0f, value);
        if (relationSimulationObjectWrapper == null)
        {
            relationSimulationObjectWrapper = this.GetMinorRelationSimulationWrapper(majorEmpire);
            if (relationSimulationObjectWrapper == null)
            {
                Diagnostics.LogError("There is no MinorRelationSimulationObject in {0} for {1}", new object[]
                {
                    this.empire,
                    majorEmpire
                });
                return;
            }
        }
        relationSimulationObjectWrapper.SetPropertyBaseValue(SimulationProperties.MinorRelation.RelationPoint, value);
        relationSimulationObjectWrapper.Refresh(false);
        // Reads back the refreshed value, which modifiers on the wrapper may have moved away from
        // the base just set.
        value = relationSimulationObjectWrapper.GetPropertyValue(SimulationProperties.MinorRelation.RelationPoint);
        if (relation == null)
        {
            relation = (this.GetDiplomaticRelation(majorEmpire) as MinorDiplomaticRelation);
        }
        relation.RelationPoints = value;
        if (refresh)
        {
            this.RefreshMinorRelationsSimulation(null);
        }
        if (this.OnRelationPointsChanged != null)
        {
            this.OnRelationPointsChanged(majorEmpire);
        }
    }

    /// <summary>
    /// Per-turn change of points between this minor and a major: the minor's Trend plus the major's
    /// Trend for this minor, raised to the larger of both sides' MinimumTrend. Example: trends 2
    /// and -5 with minimums -1 and 0 give max(-3, -1, 0) = 0.
    /// </summary>
    public float GetMinorRelationTrend(MajorEmpire majorEmpire)
    {
        SimulationObject minorRelationSimulationWrapper = this.GetMinorRelationSimulationWrapper(majorEmpire);
        float minorTrend = minorRelationSimulationWrapper.GetPropertyValue(SimulationProperties.MinorRelation.Trend);
        float minorMinimumTrend = minorRelationSimulationWrapper.GetPropertyValue(SimulationProperties.MinorRelation.MinimumTrend);
        DepartmentOfForeignAffairs majorForeignAffairs = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(majorForeignAffairs, null);
        SimulationObject majorRelationSimulationWrapper = majorForeignAffairs.GetMajorRelationSimulationWrapper((MinorEmpire)this.empire);
        float majorTrend = majorRelationSimulationWrapper.GetPropertyValue(SimulationProperties.MinorRelation.Trend);
        float majorMinimumTrend = majorRelationSimulationWrapper.GetPropertyValue(SimulationProperties.MinorRelation.MinimumTrend);
        return Mathf.Max(new float[]
        {
            minorTrend + majorTrend,
            minorMinimumTrend,
            majorMinimumTrend
        });
    }

    /// <summary>
    /// Returns false only for the minor War and Brainwashed states. For these,
    /// RefreshMinorRelationSimulation uses a fixed special descriptor instead of the point tier,
    /// and CreateMinorRelationsSimulation collects exactly these states for that map.
    /// </summary>
    public bool CanTransitionFromMinorDiplomaticRelation(StaticString relationName)
    {
        return relationName != DiplomaticRelationState.Names.Minor.War && relationName != DiplomaticRelationState.Names.Minor.Brainwashed;
    }

    /// <summary>
    /// Recomputes every major's tier, then picks the suzerain. Among majors whose wrapper has
    /// HasSuzerain above 0, the highest relation points win, a tie goes to the current owner, and
    /// the minor itself is the fallback. Ownership changes only while the type is at most
    /// Suzerainty. Example: if A with 40 and B with 55 qualify, B wins; if A owns and both have 55,
    /// A stays.
    /// </summary>
    public void RefreshMinorRelationsSimulation(MajorEmpire forcedRefreshEmpire = null)
    {
        if (!this.CanModifyMinorRelations())
        {
            return;
        }
        MinorEmpire minorEmpire = this.empire as MinorEmpire;
        // Starting from float.MinValue with the minor as key, any qualifying major beats it, and
        // with none the minor keeps itself.
        KeyValuePair<Empire, float> bestSuzerain = new KeyValuePair<Empire, float>(minorEmpire, float.MinValue);
        foreach (MajorEmpire majorEmpire in this.Game.EnumerableNonEliminatedMajorEmpires)
        {
            DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(majorEmpire);
            if (diplomaticRelation == null)
            {
                continue;
            }
            // Unknown relations, and Brainwashed ones toward the current owner, are skipped unless
            // this major is forcedRefreshEmpire, as SetMinorOwnershipProcessor passes right after
            // changing the state.
            if (!(majorEmpire == forcedRefreshEmpire))
            {
                if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.Unknown || (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.Brainwashed && minorEmpire.Owner == majorEmpire))
                {
                    continue;
                }
            }
            SimulationObjectWrapper simulationObjectWrapper = this.relationSimulationWrappers[majorEmpire.Index];
            float value = this.RefreshMinorRelationSimulation(simulationObjectWrapper, majorEmpire, diplomaticRelation);
            if (minorEmpire.OwnershipType <= MinorEmpireOwnershipType.Suzerainty && simulationObjectWrapper.GetPropertyValue(SimulationProperties.MinorRelation.HasSuzerain) > 0f && (value > bestSuzerain.Value || (value == bestSuzerain.Value && minorEmpire.Owner == majorEmpire)))
            {
                bestSuzerain = new KeyValuePair<Empire, float>(majorEmpire, value);
            }
        }
        // Nothing happens when the best candidate already owns the minor, so a repeated call
        // raises no events.
        if (minorEmpire.OwnershipType <= MinorEmpireOwnershipType.Suzerainty && bestSuzerain.Key != minorEmpire.Owner)
        {
            Empire owner = minorEmpire.Owner;
            // Self ownership when no major qualified, Suzerainty otherwise.
            minorEmpire.SetOwner(bestSuzerain.Key, (bestSuzerain.Key != minorEmpire) ? MinorEmpireOwnershipType.Suzerainty : MinorEmpireOwnershipType.Self);
            // The previous owner, unless it was the minor itself, and the new key each get an
            // EventSuzerainChanged addressed to them; the new key can be the minor itself.
            if (owner != null && owner != minorEmpire)
            {
                EventSuzerainChanged message = new EventSuzerainChanged(owner, owner, bestSuzerain.Key, minorEmpire);
                this.eventService.Notify(message);
            }
            if (bestSuzerain.Key != null)
            {
                EventSuzerainChanged message = new EventSuzerainChanged(bestSuzerain.Key, owner, bestSuzerain.Key, minorEmpire);
                this.eventService.Notify(message);
            }
        }
    }

    /// <summary>
    /// Major side: one wrapper per minor, in EnumerableMinorEmpires order, built only when none
    /// came from the save. The class descriptor is cached in a static field shared by every agency.
    /// Loaded or new, the wrappers are attached as children of the empire on each call.
    /// </summary>
    private void CreateMajorRelationsSimulation()
    {
        if (DepartmentOfForeignAffairs.majorRelationClassSimulationDescriptor == null)
        {
            DepartmentOfForeignAffairs.majorRelationClassSimulationDescriptor = this.simulationDatabase.GetValue("ClassMajorRelationWithMinor");
        }
        if (this.relationSimulationWrappers == null)
        {
            this.relationSimulationWrappers = new List<SimulationObjectWrapper>();
            foreach (MinorEmpire minorEmpire in this.Game.EnumerableMinorEmpires)
            {
                SimulationObjectWrapper simulationObjectWrapper = new SimulationObjectWrapper("MajorRelationWithMinor" + minorEmpire.Index);
                simulationObjectWrapper.AddDescriptor(DepartmentOfForeignAffairs.majorRelationClassSimulationDescriptor, false);
                simulationObjectWrapper.Refresh(false);
                this.relationSimulationWrappers.Add(simulationObjectWrapper);
            }
        }
        for (int i = 0; i < this.relationSimulationWrappers.Count; i++)
        {
            SimulationObjectWrapper relationWrapper = this.relationSimulationWrappers[i];
            this.empire.AddChild(relationWrapper);
        }
    }

    /// <summary>
    /// Minor side: fills the static descriptor caches once for all agencies and resolves this
    /// minor's ideology descriptor. It creates one wrapper per non-eliminated major when none was
    /// loaded, then attaches every wrapper to the empire and subscribes to its Refreshed event.
    /// </summary>
    private void CreateMinorRelationsSimulation()
    {
        MinorEmpire minorEmpire = this.empire as MinorEmpire;
        if (DepartmentOfForeignAffairs.minorRelationClassSimulationDescriptor == null)
        {
            DepartmentOfForeignAffairs.minorRelationClassSimulationDescriptor = this.simulationDatabase.GetValue("ClassMinorRelationWithMajor");
        }
        if (DepartmentOfForeignAffairs.minorRelationUnderInfluenceDescriptor == null)
        {
            DepartmentOfForeignAffairs.minorRelationUnderInfluenceDescriptor = this.simulationDatabase.GetValue("MinorRelationUnderInfluence");
        }
        if (DepartmentOfForeignAffairs.specialMinorRelationStateSimulationDescriptors == null)
        {
            DepartmentOfForeignAffairs.specialMinorRelationStateSimulationDescriptors = new Dictionary<StaticString, SimulationDescriptor>();
            DiplomaticRelationState[] values = Databases.GetDatabase<DiplomaticRelationState>(false).GetValues();
            for (int i = 0; i < values.Length; i++)
            {
                StaticString name = values[i].Name;
                // Only War and Brainwashed pass this test. Each one's descriptor is named after
                // the state with "Diplomatic" removed; RefreshMinorRelationSimulation prefixes
                // "Diplomatic" to tier descriptor names to get state names.
                if (!this.CanTransitionFromMinorDiplomaticRelation(name))
                {
                    SimulationDescriptor value = this.simulationDatabase.GetValue(name.ToString().Replace("Diplomatic", string.Empty));
                    DepartmentOfForeignAffairs.specialMinorRelationStateSimulationDescriptors.Add(name, value);
                }
            }
        }
        // The tier list holds every descriptor of type RelationStateMinor whose name lacks
        // "Advanced", in database order. That order sets the point tiers.
        if (DepartmentOfForeignAffairs.minorRelationStateDescriptors == null)
        {
            DepartmentOfForeignAffairs.minorRelationStateDescriptors = new List<SimulationDescriptor>();
            SimulationDescriptor[] allDescriptors = this.simulationDatabase.GetValues();
            for (int j = 0; j < allDescriptors.Length; j++)
            {
                if (allDescriptors[j].Type == DepartmentOfForeignAffairs.MinorRelationStateDescriptorType && !allDescriptors[j].Name.ToString().Contains("Advanced"))
                {
                    DepartmentOfForeignAffairs.minorRelationStateDescriptors.Add(allDescriptors[j]);
                }
            }
        }
        if (DepartmentOfForeignAffairs.minorRelationLeechedDescriptor == null)
        {
            DepartmentOfForeignAffairs.minorRelationLeechedDescriptor = this.simulationDatabase.GetValue("MinorRelationLeeched");
        }
        Faction empireFaction = Databases.GetDatabase<Faction>(false).GetValue(this.empire.Faction.Name);
        // The ideology key is the personality's major trait name without "PersonalityTrait". The
        // descriptor looked up is the ideology type name followed by that key. A missing
        // descriptor only logs, and the ideology step below is then skipped.
        this.ideologyName = (empireFaction as MinorFaction).PersonalityDefinition.MajorTrait.Name.ToString().Replace("PersonalityTrait", string.Empty);
        this.ideologySimulationDescriptor = this.simulationDatabase.GetValue((string)DepartmentOfForeignAffairs.MinorIdeologyDescriptorType + (string)this.ideologyName);
        if (this.ideologySimulationDescriptor == null)
        {
            Diagnostics.LogError("Cannot find descriptor " + (string)DepartmentOfForeignAffairs.MinorIdeologyDescriptorType + (string)this.ideologyName);
        }
        if (this.relationSimulationWrappers == null)
        {
            this.relationSimulationWrappers = new List<SimulationObjectWrapper>();
            foreach (MajorEmpire majorEmpire in this.Game.EnumerableNonEliminatedMajorEmpires)
            {
                SimulationObjectWrapper simulationObjectWrapper = new SimulationObjectWrapper("MinorRelationWithMajor" + majorEmpire.Index);
                simulationObjectWrapper.AddDescriptor(DepartmentOfForeignAffairs.minorRelationClassSimulationDescriptor, false);
                this.relationSimulationWrappers.Add(simulationObjectWrapper);
            }
            // This runs before the wrappers are attached to the empire below, so tiers and owner
            // are seeded from the freshly built wrappers.
            this.RefreshMinorRelationsSimulation(null);
        }
        for (int k = 0; k < this.relationSimulationWrappers.Count; k++)
        {
            SimulationObjectWrapper relationWrapper = this.relationSimulationWrappers[k];
            // Any previous ideology descriptor is removed first, so one stays per wrapper;
            // integrated minors get none.
            if (this.ideologySimulationDescriptor != null && minorEmpire.OwnershipType < MinorEmpireOwnershipType.Integration)
            {
                relationWrapper.SimulationObject.RemoveDescriptorsByType(DepartmentOfForeignAffairs.MinorIdeologyDescriptorType);
                relationWrapper.AddDescriptor(this.ideologySimulationDescriptor, false);
            }
            this.empire.SimulationObject.AddChild(relationWrapper);
            // Each wrapper refresh pushes its sealed properties to the matching major through
            // MinorRelationWithMajor_Refreshed; OnRelease unsubscribes.
            relationWrapper.Refreshed += this.MinorRelationWithMajor_Refreshed;
        }
        this.empire.Refresh(false);
    }

    /// <summary>
    /// Updates one major's wrapper. It re-evaluates the under-influence descriptor, picks the state
    /// descriptor from the points or from the special map, and when that changes syncs both sides'
    /// relation state. It returns RelationPoint as read before any tier change, which the caller
    /// uses to pick the suzerain.
    /// </summary>
    private float RefreshMinorRelationSimulation(SimulationObjectWrapper simulationObjectWrapper, MajorEmpire majorEmpire, DiplomaticRelation relation)
    {
        MinorEmpire minorEmpire = this.empire as MinorEmpire;
        ColonizedStarSystem homeSystem = this.departmentOfTheInterior.HomeSystem;
        // Removing first and re-adding only while still influenced makes the descriptor follow the
        // home system's current influencer. The returned flag detects a newly gained influence, so
        // the event fires on the change rather than every turn.
        bool wasUnderInfluence = simulationObjectWrapper.SimulationObject.RemoveDescriptor(DepartmentOfForeignAffairs.minorRelationUnderInfluenceDescriptor);
        if (homeSystem != null && homeSystem.SystemWhichInfluences != null && homeSystem.SystemWhichInfluences.Empire == majorEmpire)
        {
            simulationObjectWrapper.AddDescriptor(DepartmentOfForeignAffairs.minorRelationUnderInfluenceDescriptor, false);
            simulationObjectWrapper.Refresh(false);
            if (!wasUnderInfluence)
            {
                EventMinorEmpireUnderInfluence message = new EventMinorEmpireUnderInfluence(majorEmpire, minorEmpire, true);
                this.eventService.Notify(message);
            }
        }
        SimulationProperty property = simulationObjectWrapper.SimulationObject.GetProperty(SimulationProperties.MinorRelation.RelationPoint);
        float value = property.Value;
        SimulationDescriptor descriptorFromType = simulationObjectWrapper.GetDescriptorFromType(DepartmentOfForeignAffairs.MinorRelationStateDescriptorType);
        bool canTransition = this.CanTransitionFromMinorDiplomaticRelation(relation.State.Name);
        SimulationDescriptor simulationDescriptor;
        if (canTransition)
        {
            // Points map linearly onto the tier list over 0 to 100. Example with 5 tiers: 45 gives
            // floor(0.45 × 5) = 2, the third tier; 100 gives 5, capped to index 4.
            float f = value / 100f;
            int index = Mathf.Min(Mathf.FloorToInt(f * minorRelationStateDescriptors.Count), DepartmentOfForeignAffairs.minorRelationStateDescriptors.Count - 1);
            simulationDescriptor = DepartmentOfForeignAffairs.minorRelationStateDescriptors[index];
        }
        else
        {
            simulationDescriptor = DepartmentOfForeignAffairs.specialMinorRelationStateSimulationDescriptors[relation.State.Name];
        }
        // The swap happens only when the descriptor differs, so state changes and their events
        // occur on tier crossings.
        if (descriptorFromType == null || descriptorFromType.Name != simulationDescriptor.Name)
        {
            if (descriptorFromType != null)
            {
                simulationObjectWrapper.RemoveDescriptor(descriptorFromType);
            }
            simulationObjectWrapper.AddDescriptor(simulationDescriptor, false);
            simulationObjectWrapper.Refresh(false);
            if (canTransition)
            {
                // The tier descriptor name prefixed with "Diplomatic" serves as the relation state
                // name. The major's side is set with notify true and the minor's side with notify
                // false.
                string diplomaticRelationStateName = "Diplomatic" + (string)simulationDescriptor.Name;
                DepartmentOfForeignAffairs majorForeignAffairs = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
                majorForeignAffairs.SetDiplomaticRelationState(this.empire, diplomaticRelationStateName, true, null);
                this.SetDiplomaticRelationState(majorEmpire, diplomaticRelationStateName, false, null);
            }
        }
        return value;
    }

    /// <summary>
    /// Per-turn pass for minors. For each known relation it adds the trend to the points without
    /// refreshing suzerainty, then updates the tier. Suzerainty is recomputed once for all majors
    /// at the end. The wrapper is picked by major empire index.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpdateMinorRelationsSimulation(string context, string name)
    {
        if (!this.CanModifyMinorRelations())
        {
            yield break;
        }
        foreach (MajorEmpire majorEmpire in this.Game.EnumerableNonEliminatedMajorEmpires)
        {
            if (!majorEmpire.HasBeenEliminated)
            {
                MinorDiplomaticRelation minorDiplomaticRelation = this.GetDiplomaticRelation(majorEmpire) as MinorDiplomaticRelation;
                // Unknown relations neither gain trend nor change tier.
                if (minorDiplomaticRelation.State.Name != DiplomaticRelationState.Names.Minor.Unknown)
                {
                    SimulationObjectWrapper relationSimulationObjectWrapper = this.GetMinorRelationSimulationWrapper(majorEmpire);
                    float minorRelationTrend = this.GetMinorRelationTrend(majorEmpire);
                    float value = relationSimulationObjectWrapper.GetPropertyValue(SimulationProperties.MinorRelation.RelationPoint);
                    // The trend is added to the raw RelationPoint property, not to the
                    // minimum-raised value of GetMinorRelationPoints, and the total is clamped at
                    // 0 inside SetMinorRelationPoint. Example: points 30 with trend -4 give 26;
                    // points 2 with trend -4 give 0.
                    this.SetMinorRelationPoint(value + minorRelationTrend, majorEmpire, false, relationSimulationObjectWrapper, minorDiplomaticRelation);
                    this.RefreshMinorRelationSimulation(relationSimulationObjectWrapper, majorEmpire, minorDiplomaticRelation);
                }
            }
        }
        this.RefreshMinorRelationsSimulation(null);
        yield break;
    }

    /// <summary>
    /// Copies, for each non-eliminated major, the sealed relation properties held in this minor's
    /// wrapper for that major.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_RefreshResourceTransferToMajor(string context, string name)
    {
        if (!this.CanModifyMinorRelations())
        {
            yield break;
        }
        foreach (MajorEmpire majorEmpire in this.Game.EnumerableNonEliminatedMajorEmpires)
        {
            this.RefreshResourceTransferToMajor(majorEmpire, this.relationSimulationWrappers[majorEmpire.Index]);
        }
        yield break;
    }

    /// <summary>
    /// For every sealed property on the major's wrapper for this minor, it sets the base value from
    /// the same-named property of the minor's wrapper, then refreshes the major. A sealed property
    /// missing on the minor side logs a warning and is skipped. Integrated minors transfer nothing.
    /// </summary>
    private void RefreshResourceTransferToMajor(MajorEmpire majorEmpire, SimulationObject minorRelationSimulationObject)
    {
        MinorEmpire minorEmpire = this.empire as MinorEmpire;
        if (minorEmpire.OwnershipType == MinorEmpireOwnershipType.Integration)
        {
            return;
        }
        DepartmentOfForeignAffairs majorForeignAffairs = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        SimulationObject majorRelationSimulationWrapper = majorForeignAffairs.GetMajorRelationSimulationWrapper(base.Empire as MinorEmpire);
        foreach (object propertyEntry in majorRelationSimulationWrapper.Properties)
        {
            SimulationProperty simulationProperty = (SimulationProperty)propertyEntry;
            if (simulationProperty != null && simulationProperty.PropertyDescriptor != null)
            {
                if (simulationProperty.PropertyDescriptor.IsSealed)
                {
                    SimulationProperty property = minorRelationSimulationObject.GetProperty(simulationProperty.Name);
                    if (property == null)
                    {
                        Diagnostics.LogWarning("Simulation property '{0}' is present in ClassMajorRelation but not in ClassMinorRelation", new object[]
                        {
                            simulationProperty.Name
                        });
                    }
                    else
                    {
                        majorRelationSimulationWrapper.SetPropertyBaseValue(property.Name, property.Value);
                    }
                }
            }
        }
        majorEmpire.Refresh(false);
    }

    /// <summary>
    /// Maps the refreshed wrapper to a major by its position in relationSimulationWrappers, used as
    /// an index into Game.Empires, then copies its sealed properties. Senders that are not listed
    /// wrappers, and integrated minors, are ignored.
    /// </summary>
    private void MinorRelationWithMajor_Refreshed(object sender)
    {
        MinorEmpire minorEmpire = this.empire as MinorEmpire;
        if (minorEmpire.OwnershipType == MinorEmpireOwnershipType.Integration)
        {
            return;
        }
        SimulationObjectWrapper simulationObjectWrapper = sender as SimulationObjectWrapper;
        if (simulationObjectWrapper != null)
        {
            for (int i = 0; i < this.relationSimulationWrappers.Count; i++)
            {
                SimulationObjectWrapper simulationObject = this.relationSimulationWrappers[i];
                if (simulationObject == simulationObjectWrapper)
                {
                    MajorEmpire majorEmpire = this.Game.Empires[i] as MajorEmpire;
                    this.RefreshResourceTransferToMajor(majorEmpire, simulationObject);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// On integration, strips every descriptor from the minor's wrapper for each non-eliminated
    /// major and from that major's wrapper for this minor, so no tier, ideology or transfer
    /// remains. The minor-side wrapper is refreshed directly, the major side through
    /// majorEmpire.Refresh.
    /// </summary>
    private void OnEmpireIntegrated()
    {
        MinorEmpire minorEmpire = this.empire as MinorEmpire;
        foreach (MajorEmpire majorEmpire in this.Game.EnumerableNonEliminatedMajorEmpires)
        {
            SimulationObjectWrapper minorRelationSimulationWrapper = this.GetMinorRelationSimulationWrapper(majorEmpire);
            minorRelationSimulationWrapper.SimulationObject.RemoveAllDescriptors();
            minorRelationSimulationWrapper.Refresh(false);
            minorRelationSimulationWrapper = majorEmpire.GetAgency<DepartmentOfForeignAffairs>().GetMajorRelationSimulationWrapper(minorEmpire);
            minorRelationSimulationWrapper.SimulationObject.RemoveAllDescriptors();
            majorEmpire.Refresh(false);
        }
    }

    private void OnScoreProviderEventCaught(IScoreProviderEvent scoreProviderEvent)
    {
        if (scoreProviderEvent.Empire.Index != base.Empire.Index || scoreProviderEvent.Instigator.Index != base.Empire.Index)
        {
            return;
        }
        MajorEmpire majorEmpire = ((base.Empire.Index != scoreProviderEvent.Empire.Index) ? scoreProviderEvent.Empire : scoreProviderEvent.Instigator) as MajorEmpire;
        if (majorEmpire == null)
        {
            return;
        }
        ScoreProviderListDefinition scoreProviderListDefinition = ScoreProviderEvent.GetScoreProviderListDefinition(scoreProviderEvent);
        if (scoreProviderListDefinition != null && scoreProviderListDefinition.ScoreProviders != null && scoreProviderListDefinition.ScoreProviders.Length > 0)
        {
            for (int i = 0; i < scoreProviderListDefinition.ScoreProviders.Length; i++)
            {
                ScoreProviderListDefinition.ScoreProvider scoreProvider = scoreProviderListDefinition.ScoreProviders[i];
                if ((StaticString)scoreProvider.VariableName != DepartmentOfForeignAffairs.MinorEmpireEventVariableName)
                {
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Accepts the order only when the target index is in range and this empire holds a pact effect
    /// tied to that empire.
    /// </summary>
    private bool CancelFactionPactPreprocessor(OrderCancelFactionPact order)
    {
        Game.AssertNotNull(order, null);
        if (order.TargetEmpireIndex < 0 || order.TargetEmpireIndex >= this.Game.Empires.Length)
        {
            Game.LogWarning("Preprocessor failed because the TargetedEmpireIndex is out of range.", new object[0]);
            return false;
        }
        bool pactFound = false;
        for (int i = 0; i < this.diplomaticFactionPacts.Count; i++)
        {
            if (this.diplomaticFactionPacts[i].Empire.Index == order.TargetEmpireIndex)
            {
                pactFound = true;
                break;
            }
        }
        if (!pactFound)
        {
            Game.LogWarning("Preprocessor failed because the empire#{0} has no faction pact with the empire#{1}", new object[]
            {
                base.Empire.Index,
                order.TargetEmpireIndex
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Removes the FactionPact ability on both sides, with no prerequisites on the change. Each
    /// removal raises OnDiplomaticAbilityChanged, whose faction-pact handler drops the pact effects
    /// tied to the other empire. The global cancellation event names the target first and this
    /// empire second.
    /// </summary>
    private IEnumerator CancelFactionPactProcessor(OrderCancelFactionPact order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        order.Log();
        if (order.TargetEmpireIndex < 0 || order.TargetEmpireIndex >= this.Game.Empires.Length)
        {
            Game.LogError("Processor failed because the TargetedEmpireIndex is out of range.", new object[0]);
        }
        else
        {
            IDatabase<DiplomaticAbilityDefinition> database = Databases.GetDatabase<DiplomaticAbilityDefinition>(false);
            Game.AssertNotNull(database, null);
            DiplomaticAbilityDefinition diplomaticAbilityDefinition;
            if (!database.TryGetValue(DiplomaticAbilityDefinition.Names.FactionPact, out diplomaticAbilityDefinition))
            {
                Game.LogError("Processor failed because the ability could not be found in the database.", new object[0]);
            }
            else
            {
                Empire empire = this.Game.Empires[order.TargetEmpireIndex];
                DiplomaticAbilityChange diplomaticAbilityChange = new DiplomaticAbilityChange
                {
                    DiplomaticAbilityReference = DiplomaticAbilityDefinition.Names.FactionPact,
                    Operation = DiplomaticAbilityChange.AbilityOperation.Remove,
                    Prerequisites = null
                };
                IForeignAffairsManagement foreignAffairsManagement = this;
                foreignAffairsManagement.ApplyDiplomaticRelationAbilityChange(empire, diplomaticAbilityChange, this.prerequisiteContext);
                IForeignAffairsManagement otherForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
                otherForeignAffairs.ApplyDiplomaticRelationAbilityChange(this.empire, diplomaticAbilityChange, this.prerequisiteContext);
                IEventService globalEventService = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                if (globalEventService != null)
                {
                    globalEventService.Notify(new EventFactionPactCancelled(empire, this.empire));
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Rejects empty mood message IDs and out-of-range targets; no diplomatic state is checked.
    /// </summary>
    private bool MoodMessagePreprocessor(OrderMoodMessage order)
    {
        Game.AssertNotNull(order, null);
        if (string.IsNullOrEmpty(order.MoodMessageID))
        {
            Game.LogWarning("Preprocessor failed because the MoodMessageID is null or empty.", new object[0]);
            return false;
        }
        if (order.TargetEmpireIndex < 0 || order.TargetEmpireIndex >= this.Game.Empires.Length)
        {
            Game.LogWarning("Preprocessor failed because the TargetedEmpireIndex is out of range.", new object[0]);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Turns the order into a global EventDiplomaticMoodMessage from the order's sender empire to
    /// the target; no state changes.
    /// </summary>
    private IEnumerator MoodMessageProcessor(OrderMoodMessage order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        order.Log();
        if (string.IsNullOrEmpty(order.MoodMessageID))
        {
            Game.LogError("Processor failed because the MoodMessageID is null or empty.", new object[0]);
        }
        else if (order.TargetEmpireIndex < 0 || order.TargetEmpireIndex >= this.Game.Empires.Length)
        {
            Game.LogError("Processor failed because the TargetedEmpireIndex is out of range.", new object[0]);
        }
        else
        {
            Empire empire = this.Game.Empires[order.TargetEmpireIndex];
            IEventService globalEventService = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
            globalEventService.Notify(new EventDiplomaticMoodMessage(empire, this.Game.Empires[order.EmpireIndex], order.MoodMessageID));
        }
        yield break;
    }

    /// <summary>
    /// Checks that the minor index is in range, that the entry is a minor (by assert only), that
    /// the target state is not empty, and that the issuing empire is a major.
    /// </summary>
    private bool SetMinorOwnershipPreprocessor(OrderSetMinorOwnership order)
    {
        Game.AssertNotNull(order, null);
        if (order.MinorEmpireIndex < 0 || order.MinorEmpireIndex >= this.Game.Empires.Length)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid MinorEmpireIndex {2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.MinorEmpireIndex
            });
            return false;
        }
        MinorEmpire minorEmpire = this.Game.Empires[order.MinorEmpireIndex] as MinorEmpire;
        Game.AssertNotNull(minorEmpire, null);
        if (StaticString.IsNullOrEmpty(order.RelationState))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid RelationState", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        if (!(this.empire is MajorEmpire))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Empire is not a MajorEmpire", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Makes this major the owner with the requested ownership type, sets the requested state on
    /// both sides, and forces the minor to re-evaluate this major even when that state would
    /// normally be skipped. SetOwner runs before the state change, so the war-state slavery release
    /// in SetDiplomaticRelationState sees the new owner.
    /// </summary>
    private IEnumerator SetMinorOwnershipProcessor(OrderSetMinorOwnership order)
    {
        Game.AssertNotNull(order, null);
        order.Log();
        if (order.MinorEmpireIndex < 0 || order.MinorEmpireIndex >= this.Game.Empires.Length)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid MinorEmpireIndex {2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.MinorEmpireIndex
            });
        }
        else
        {
            MinorEmpire minorEmpire = this.Game.Empires[order.MinorEmpireIndex] as MinorEmpire;
            Game.AssertNotNull(minorEmpire, null);
            minorEmpire.SetOwner(this.empire, order.OwnershipType);
            MajorEmpire majorEmpire = this.empire as MajorEmpire;
            Game.AssertNotNull(majorEmpire, null);
            DepartmentOfForeignAffairs minorForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            minorForeignAffairs.SetDiplomaticRelationState(majorEmpire, order.RelationState, false, null);
            this.SetDiplomaticRelationState(minorEmpire, order.RelationState, false, null);
            minorForeignAffairs.RefreshMinorRelationsSimulation(majorEmpire);
        }
        yield break;
    }

    /// <summary>
    /// Accepts only an index in range that holds a MinorEmpire.
    /// </summary>
    private bool SetMinorRelationPointsPreprocessor(OrderSetMinorRelationPoints order)
    {
        Game.AssertNotNull(order, null);
        if (order.MinorEmpireIndex < 0 || order.MinorEmpireIndex >= this.Game.Empires.Length)
        {
            Game.LogWarning("Preprocessor failed because the MinorEmpireIndex is invalid.", new object[0]);
            return false;
        }
        if (!(this.Game.Empires[order.MinorEmpireIndex] as MinorEmpire != null))
        {
            Game.LogWarning("Preprocessor failed because the MinorEmpireIndex {0} does not correspond to a minor empire : {1}", new object[]
            {
                order.MinorEmpireIndex,
                this.Game.Empires[order.MinorEmpireIndex]
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Writes the points on the minor's agency for this empire as major, with refresh on, so tier
    /// and suzerainty update at once; the value is clamped to at least 0 there.
    /// </summary>
    private IEnumerator SetMinorRelationPointsProcessor(OrderSetMinorRelationPoints order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        order.Log();
        if (order.MinorEmpireIndex < 0 || order.MinorEmpireIndex >= this.Game.Empires.Length)
        {
            Game.LogError("Processor failed because the MinorEmpireIndex is invalid.", new object[0]);
        }
        else
        {
            MinorEmpire minorEmpire = this.Game.Empires[order.MinorEmpireIndex] as MinorEmpire;
            if (minorEmpire == null)
            {
                Game.LogError("Processor failed because the MinorEmpireIndex {0} does not correspond to a minor empire : {1}", new object[]
                {
                    order.MinorEmpireIndex,
                    this.Game.Empires[order.MinorEmpireIndex]
                });
            }
            else
            {
                DepartmentOfForeignAffairs minorForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
                Game.AssertNotNull(minorForeignAffairs, null);
                minorForeignAffairs.SetMinorRelationPoint(order.RelationPoints, this.empire as MajorEmpire, true, null, null);
            }
        }
        yield break;
    }

    /// <summary>
    /// Validates only the attitude name and the target index, logging failures as errors.
    /// </summary>
    private bool UpdateAttitudePreprocessor(OrderUpdateAttitude order)
    {
        Game.AssertNotNull(order, null);
        if (string.IsNullOrEmpty(order.AttitudeName))
        {
            Game.LogError("Preprocessor failed because the AttitudeName is null or empty.", new object[0]);
            return false;
        }
        if (order.TargetEmpireIndex < 0 || order.TargetEmpireIndex >= this.Game.Empires.Length)
        {
            Game.LogError("Preprocessor failed because the TargetedEmpireIndex is out of range.", new object[0]);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stores the attitude and annotations on the relation of the order's sender toward the target,
    /// read from the sender's agency, then calls the relation's attitude-changed hook.
    /// </summary>
    private IEnumerator UpdateAttitudeProcessor(OrderUpdateAttitude order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        order.Log();
        if (string.IsNullOrEmpty(order.AttitudeName))
        {
            Game.LogError("Processor failed because the AttitudeName is null or empty.", new object[0]);
        }
        else if (order.TargetEmpireIndex < 0 || order.TargetEmpireIndex >= this.Game.Empires.Length)
        {
            Game.LogError("Processor failed because the TargetedEmpireIndex is out of range.", new object[0]);
        }
        else
        {
            DepartmentOfForeignAffairs senderForeignAffairs = this.Game.Empires[order.EmpireIndex].GetAgency<DepartmentOfForeignAffairs>();
            DiplomaticRelation diplomaticRelation = senderForeignAffairs.GetDiplomaticRelation(order.TargetEmpireIndex);
            diplomaticRelation.AttitudeName = order.AttitudeName;
            diplomaticRelation.AttitudeAnnotations = order.Annotations;
            diplomaticRelation.OnAttitudeChanged();
        }
        yield break;
    }

    public SimulationObjectWrapper DiplomacySimulationObject
    {
        get
        {
            return this.diplomacySimulationObject;
        }
    }

    public float GetDiplomaticPressureValueTowardEmpire(Empire otherEmpire)
    {
        return this.GetDiplomaticPressureValueTowardEmpire(otherEmpire.Index);
    }

    /// <summary>
    /// Reads any named property from the diplomatic wrapper for another empire. An out-of-range
    /// index or the null self slot logs an error and gives 0.
    /// </summary>
    public float GetDiplomaticSimulationProperty(int otherEmpireIndex, string propertyName)
    {
        if (otherEmpireIndex < 0 || otherEmpireIndex >= this.diplomaticEmpireSimulationObjects.Count)
        {
            Game.LogError("Empire index {0} is out of bound.", new object[]
            {
                otherEmpireIndex
            });
            return 0f;
        }
        if (this.diplomaticEmpireSimulationObjects[otherEmpireIndex] == null)
        {
            Game.LogError("Pressure simulation object of empire {0} is null.", new object[]
            {
                otherEmpireIndex
            });
            return 0f;
        }
        return this.diplomaticEmpireSimulationObjects[otherEmpireIndex].GetPropertyValue(propertyName);
    }

    /// <summary>
    /// PressureValue for one pair; the self slot or an out-of-range index logs an error and gives
    /// 0.
    /// </summary>
    public float GetDiplomaticPressureValueTowardEmpire(int otherEmpireIndex)
    {
        if (otherEmpireIndex < 0 || otherEmpireIndex >= this.diplomaticEmpireSimulationObjects.Count)
        {
            Game.LogError("Empire index {0} is out of bound.", new object[]
            {
                otherEmpireIndex
            });
            return 0f;
        }
        if (this.diplomaticEmpireSimulationObjects[otherEmpireIndex] == null)
        {
            Game.LogError("Pressure simulation object of empire {0} is null.", new object[]
            {
                otherEmpireIndex
            });
            return 0f;
        }
        return this.diplomaticEmpireSimulationObjects[otherEmpireIndex].GetPropertyValue(SimulationProperties.Diplomacy.PressureValue);
    }

    /// <summary>
    /// Adds value to this side's PressureValue base, for example 5 + 2 = 7, then refreshes. The
    /// other empire's wrapper for this empire is not changed here.
    /// </summary>
    public void AddDiplomaticPressureValueTowardEmpire(int otherEmpireIndex, float value)
    {
        if (otherEmpireIndex < 0 || otherEmpireIndex >= this.diplomaticEmpireSimulationObjects.Count)
        {
            Game.LogError("Empire index {0} is out of bound.", new object[]
            {
                otherEmpireIndex
            });
            return;
        }
        if (this.diplomaticEmpireSimulationObjects[otherEmpireIndex] == null)
        {
            Game.LogError("Pressure simulation object of empire {0} is null.", new object[]
            {
                otherEmpireIndex
            });
            return;
        }
        SimulationObjectWrapper simulationObjectWrapper = this.diplomaticEmpireSimulationObjects[otherEmpireIndex];
        float pressureValue = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Diplomacy.PressureValue);
        simulationObjectWrapper.SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, pressureValue + value);
        simulationObjectWrapper.Refresh(false);
    }

    /// <summary>
    /// Sets this side's PressureValue base to 0, refreshes, and raises OnPressureReset; the other
    /// empire's wrapper is left unchanged. An index outside the list logs an error and returns.
    /// </summary>
    public void ResetDiplomaticPressureValueTowardEmpire(Empire otherEmpire)
    {
        if (otherEmpire == null)
        {
            throw new ArgumentNullException("otherEmpire");
        }
        if (otherEmpire.Index < 0 || otherEmpire.Index >= this.diplomaticEmpireSimulationObjects.Count)
        {
            Game.LogError("Empire does not have a DiplomaticEmpire registered.", new object[0]);
            return;
        }
        this.diplomaticEmpireSimulationObjects[otherEmpire.Index].SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, 0f);
        this.diplomaticEmpireSimulationObjects[otherEmpire.Index].Refresh(false);
        if (this.OnPressureReset != null)
        {
            this.OnPressureReset(this, new EventArgs());
        }
    }

    /// <summary>
    /// Starts a pressure effect from a state or ability definition; no definition means no-op. If
    /// creation throws, the exception is logged and the call returns, so the change that triggered
    /// it still completes. Effects without a valid context are dropped. Kept ones are listed,
    /// watched for their Ended state, and started.
    /// </summary>
    public void ApplyDiplomaticPressureEffect(IDiplomaticPressureEffectProvider diplomaticPressureEffectProvider, params object[] args)
    {
        if (diplomaticPressureEffectProvider.DiplomaticPressureEffectDefinition == null)
        {
            return;
        }
        DiplomaticPressureEffect diplomaticPressureEffect = null;
        try
        {
            diplomaticPressureEffect = diplomaticPressureEffectProvider.DiplomaticPressureEffectDefinition.CreateDiplomaticPressureEffect(args);
        }
        catch (Exception ex)
        {
            Game.LogException(ex);
            return;
        }
        if (diplomaticPressureEffect.HasValidContext)
        {
            this.diplomaticPressureEffects.Add(diplomaticPressureEffect);
            diplomaticPressureEffect.OnStateChanged += this.DiplomaticPressureEffect_OnStateChanged;
            diplomaticPressureEffect.Start(false);
        }
    }

    public event EventHandler<EventArgs> OnPressureReset;

    /// <summary>
    /// Gives null for an index outside the list; the list itself holds null in the self slot, so
    /// callers treat null as no pair.
    /// </summary>
    public SimulationObjectWrapper GetDiplomaticEmpireSimulationObject(int empireIndex)
    {
        if (empireIndex < 0 || empireIndex >= this.diplomaticEmpireSimulationObjects.Count)
        {
            return null;
        }
        return this.diplomaticEmpireSimulationObjects[empireIndex];
    }

    /// <summary>
    /// Copies this empire's BasePressure and multiplier into each other major's wrapper for this
    /// empire as TheirBasePressure values. The loop stops at the first entry in Game.Empires that
    /// is not a MajorEmpire, so only the leading run of majors is updated. Nothing happens while
    /// Game is unset.
    /// </summary>
    public void RefreshBasePressureOnOtherEmpires()
    {
        if (this.Game == null)
        {
            return;
        }
        float basePressure = this.diplomacySimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.BasePressure);
        float basePressureMultiplier = this.diplomacySimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.BasePressureMultiplier);
        for (int i = 0; i < this.Game.Empires.Length; i++)
        {
            if (i != base.Empire.Index)
            {
                MajorEmpire majorEmpire = this.Game.Empires[i] as MajorEmpire;
                if (majorEmpire == null)
                {
                    break;
                }
                DepartmentOfForeignAffairs majorForeignAffairs = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
                Game.AssertNotNull(majorForeignAffairs, null);
                SimulationObjectWrapper diplomaticEmpireSimulationObject = majorForeignAffairs.GetDiplomaticEmpireSimulationObject(base.Empire.Index);
                if (!(diplomaticEmpireSimulationObject == null))
                {
                    diplomaticEmpireSimulationObject.SetPropertyBaseValue(SimulationProperties.Diplomacy.TheirBasePressure, basePressure);
                    diplomaticEmpireSimulationObject.SetPropertyBaseValue(SimulationProperties.Diplomacy.TheirBasePressureMultiplier, basePressureMultiplier);
                    diplomaticEmpireSimulationObject.Refresh(false);
                }
            }
        }
    }

    /// <summary>
    /// Per-turn update of all pair wrappers. Each pair's pressure is advanced once, by the
    /// lower-index empire, which writes the new value on its side and its negation on the other,
    /// keeping the pair summing to zero. Example: empire 1 toward 3 with value 5 and trend 2 gives
    /// 7 on 1's side and -7 on 3's side. The five permission countdowns drop by 1 on every non-null
    /// wrapper.
    /// </summary>
    public void ComputePressure()
    {
        for (int i = 0; i < this.diplomaticEmpireSimulationObjects.Count; i++)
        {
            SimulationObjectWrapper simulationObjectWrapper = this.diplomaticEmpireSimulationObjects[i];
            if (simulationObjectWrapper != null)
            {
                // The higher-index empire of a pair skips this block, so the trend is applied once
                // per pair per turn.
                if (i > this.empire.Index)
                {
                    Empire empire = this.Game.Empires[i];
                    DepartmentOfForeignAffairs otherForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
                    Game.AssertNotNull(otherForeignAffairs, null);
                    SimulationObjectWrapper diplomaticEmpireSimulationObject = otherForeignAffairs.GetDiplomaticEmpireSimulationObject(this.empire.Index);
                    float pressureTrend = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Diplomacy.PressureTrend);
                    float pressureValue = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Diplomacy.PressureValue);
                    float newPressureValue = pressureValue + pressureTrend;
                    simulationObjectWrapper.SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, newPressureValue);
                    diplomaticEmpireSimulationObject.SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, -newPressureValue);
                }
                // The countdowns keep falling below zero; checks such as CanAttack and
                // CanColonizeNeighbours treat any value at or below 0 as elapsed.
                float turnsBeforeNeighbourColonization = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeNeighbourColonizationIsAllowed);
                turnsBeforeNeighbourColonization -= 1f;
                simulationObjectWrapper.SetPropertyBaseValue(SimulationProperties.Diplomacy.TurnsBeforeNeighbourColonizationIsAllowed, turnsBeforeNeighbourColonization);
                float turnsBeforeAttack = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeAttackIsAllowed);
                turnsBeforeAttack -= 1f;
                simulationObjectWrapper.SetPropertyBaseValue(SimulationProperties.Diplomacy.TurnsBeforeAttackIsAllowed, turnsBeforeAttack);
                float turnsBeforeLeeching = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeLeechingIsAllowed);
                turnsBeforeLeeching -= 1f;
                simulationObjectWrapper.SetPropertyBaseValue(SimulationProperties.Diplomacy.TurnsBeforeLeechingIsAllowed, turnsBeforeLeeching);
                float turnsBeforeTimeBubbles = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeTimeBubblesAreAllowed);
                turnsBeforeTimeBubbles -= 1f;
                simulationObjectWrapper.SetPropertyBaseValue(SimulationProperties.Diplomacy.TurnsBeforeTimeBubblesAreAllowed, turnsBeforeTimeBubbles);
                float turnsBeforeRooting = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeRootingIsAllowed);
                turnsBeforeRooting -= 1f;
                simulationObjectWrapper.SetPropertyBaseValue(SimulationProperties.Diplomacy.TurnsBeforeRootingIsAllowed, turnsBeforeRooting);
            }
        }
        this.empire.Refresh(false);
    }

    /// <summary>
    /// Consistency check that runs only when checkPressure is set. For each higher-index partner in
    /// the same state, both the value sum and the trend sum of the two sides must lie within 0.01
    /// of zero. Otherwise an error is logged that shows each side's value as seen from this empire.
    /// </summary>
    public void CheckPressureSynchronizationState()
    {
        if (!this.checkPressure)
        {
            return;
        }
        for (int i = this.empire.Index + 1; i < this.diplomaticEmpireSimulationObjects.Count; i++)
        {
            Empire empire = this.Game.Empires[i];
            DepartmentOfForeignAffairs otherForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(otherForeignAffairs, null);
            if (!(this.GetDiplomaticRelation(empire).State.Name != otherForeignAffairs.GetDiplomaticRelation(this.empire).State.Name))
            {
                float pressureValue = this.diplomaticEmpireSimulationObjects[i].GetPropertyValue(SimulationProperties.Diplomacy.PressureValue);
                float theirPressureValue = otherForeignAffairs.diplomaticEmpireSimulationObjects[this.empire.Index].GetPropertyValue(SimulationProperties.Diplomacy.PressureValue);
                float pressureSum = pressureValue + theirPressureValue;
                float pressureTrend = this.diplomaticEmpireSimulationObjects[i].GetPropertyValue(SimulationProperties.Diplomacy.PressureTrend);
                float theirPressureTrend = otherForeignAffairs.diplomaticEmpireSimulationObjects[this.empire.Index].GetPropertyValue(SimulationProperties.Diplomacy.PressureTrend);
                float trendSum = pressureTrend + theirPressureTrend;
                // Example: 7 and -6.98 sum to 0.02 and are logged; 7 and -6.995 pass.
                if (Math.Abs(pressureSum) > 0.01f)
                {
                    Game.LogError("{0} and {1} do not have the same pressure value ({2} & {3})", new object[]
                    {
                        this.empire,
                        empire,
                        pressureValue,
                        -theirPressureValue
                    });
                }
                if (Math.Abs(trendSum) > 0.01f)
                {
                    Game.LogError("{0} and {1} do not have the same pressure trend ({2} & {3})", new object[]
                    {
                        this.empire,
                        empire,
                        pressureTrend,
                        -theirPressureTrend
                    });
                }
            }
        }
    }

    public float GetPressureGainForResourceExchangeWithEmpire(Empire otherEmpire, StaticString resourceName, float amount)
    {
        return 0f;
    }

    /// <summary>
    /// Detaches from an effect once it reports Ended; the end-turn pass disposes it and drops it
    /// from the list.
    /// </summary>
    private void DiplomaticPressureEffect_OnStateChanged(object sender, DiplomaticPressureEffectStateChangeEventArgs e)
    {
        if (e.DiplomaticPressureEffect.CurrentState == DiplomaticPressureEffect.State.Ended)
        {
            e.DiplomaticPressureEffect.OnStateChanged -= this.DiplomaticPressureEffect_OnStateChanged;
        }
    }

    /// <summary>
    /// Builds or restores the Diplomacy simulation object under the empire, with one
    /// DiplomaticEmpire child per major, indexed by major index and null in this empire's slot.
    /// Wrappers loaded from the save are only re-attached.
    /// </summary>
    private void CreateDiplomaticEmpiresSimulation()
    {
        SimulationDescriptor descriptor = null;
        if (this.diplomacySimulationObject == null)
        {
            this.simulationDatabase.TryGetValue(DepartmentOfForeignAffairs.ReadOnlyClassDiplomacy, out descriptor);
            Game.AssertNotNull(descriptor, null);
            this.diplomacySimulationObject = new SimulationObjectWrapper("Diplomacy");
            this.diplomacySimulationObject.AddDescriptor(descriptor, false);
        }
        base.Empire.SimulationObject.AddChild(this.diplomacySimulationObject);
        this.diplomacySimulationObject.Refresh(false);
        if (this.diplomaticEmpireSimulationObjects == null)
        {
            this.diplomaticEmpireSimulationObjects = new List<SimulationObjectWrapper>();
            this.simulationDatabase.TryGetValue(DepartmentOfForeignAffairs.ReadOnlyClassDiplomaticEmpire, out descriptor);
            Game.AssertNotNull(descriptor, null);
            Game game = (Game)global::Cyrotor.Unity.Framework.Services.GetService<IGameService>().Game;
            foreach (MajorEmpire majorEmpire in game.EnumerableMajorEmpires)
            {
                if (majorEmpire.Index == base.Empire.Index)
                {
                    // The null placeholder keeps list positions equal to empire indices.
                    this.diplomaticEmpireSimulationObjects.Add(null);
                }
                else
                {
                    SimulationObjectWrapper simulationObjectWrapper = new SimulationObjectWrapper(string.Format("DiplomaticEmpire#{0}", majorEmpire.Index));
                    simulationObjectWrapper.AddDescriptor(descriptor, false);
                    this.diplomacySimulationObject.AddChild(simulationObjectWrapper);
                    this.diplomaticEmpireSimulationObjects.Add(simulationObjectWrapper);
                    simulationObjectWrapper.Refresh(false);
                }
            }
            return;
        }
        for (int i = 0; i < this.diplomaticEmpireSimulationObjects.Count; i++)
        {
            if (this.diplomaticEmpireSimulationObjects[i] != null)
            {
                this.diplomacySimulationObject.AddChild(this.diplomaticEmpireSimulationObjects[i]);
                this.diplomacySimulationObject.Refresh(false);
            }
        }
    }

    /// <summary>
    /// Gives each pressure effect its end-of-turn step, then disposes and removes those that ended.
    /// It runs backwards so RemoveAt does not shift unvisited entries.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_EndDiplomaticPressureEffects(string context, string name)
    {
        for (int i = this.diplomaticPressureEffects.Count - 1; i >= 0; i--)
        {
            this.diplomaticPressureEffects[i].ClientEndTurn();
            if (this.diplomaticPressureEffects[i].CurrentState == DiplomaticPressureEffect.State.Ended)
            {
                this.diplomaticPressureEffects[i].Dispose();
                this.diplomaticPressureEffects.RemoveAt(i);
            }
        }
        yield break;
    }

    /// <summary>
    /// Pushes base pressure to other empires only when BasePressure × multiplier differs from the
    /// last push. The starting value of -1000 makes the first refresh push unless the product is
    /// exactly -1000. Example: 10 × 1.5 = 15 differs from -1000, so it is pushed and stored.
    /// </summary>
    private void Empire_Refreshed(object sender)
    {
        float basePressure = this.diplomacySimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.BasePressure);
        basePressure *= this.diplomacySimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.BasePressureMultiplier);
        if (basePressure != this.lastObservedBasePressure)
        {
            this.lastObservedBasePressure = basePressure;
            this.RefreshBasePressureOnOtherEmpires();
        }
    }

    public event EventHandler<DiplomaticRelationStateChangeEventArgs> DiplomaticRelationStateChange;

    /// <summary>
    /// Built on first read from a copy of the relation array taken at that moment.
    /// </summary>
    public ReadOnlyCollection<DiplomaticRelation> DiplomaticRelations
    {
        get
        {
            if (this.readOnlyDiplomaticRelations == null)
            {
                this.readOnlyDiplomaticRelations = this.diplomaticRelations.ToList<DiplomaticRelation>().AsReadOnly();
            }
            return this.readOnlyDiplomaticRelations;
        }
    }

    public event EventHandler<DiplomaticAbilityChangeEventArgs> OnDiplomaticAbilityChanged;

    /// <summary>
    /// True once any relation holds IsKnown. OnEmpireSeen reads it before recording a meeting, to
    /// detect the very first one.
    /// </summary>
    public bool HasMetAnyEmpire
    {
        get
        {
            for (int i = 0; i < this.diplomaticRelations.Length; i++)
            {
                if (this.diplomaticRelations[i] != null && this.diplomaticRelations[i].HasAbility(DiplomaticAbilityDefinition.Names.IsKnown))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool HasMetAnyMajorEmpire
    {
        get
        {
            for (int i = 0; i < this.diplomaticRelations.Length; i++)
            {
                if (this.diplomaticRelations[i] != null && this.diplomaticRelations[i].GetOtherEmpire() is MajorEmpire && this.diplomaticRelations[i].HasAbility(DiplomaticAbilityDefinition.Names.IsKnown))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Reads the empire property rounded to the nearest integer; only 1 counts as unlocked, so 0.6
    /// counts and 1.6 does not.
    /// </summary>
    public bool MinorFactionsGameplayUnlocked
    {
        get
        {
            return Mathf.RoundToInt(this.empire.GetPropertyValue(SimulationProperties.Empire.MinorFactionsGameplayUnlocked)) == 1;
        }
    }

    public IDatabase<DiplomaticFactionPactEffectDefinition> DiplomaticFactionPactEffectDatabase
    {
        get
        {
            return this.diplomaticFactionPactEffectDatabase;
        }
    }

    private Game Game { get; set; }

    public DiplomaticRelation GetDiplomaticRelation(Empire empire)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }
        return this.GetDiplomaticRelation(empire.Index);
    }

    /// <summary>
    /// Out-of-range indices give null rather than throwing; the array has one slot per empire, this
    /// one included.
    /// </summary>
    public DiplomaticRelation GetDiplomaticRelation(int empireIndex)
    {
        Game.AssertNotNull(this.diplomaticRelations, null);
        if (empireIndex >= this.diplomaticRelations.Length || empireIndex < 0)
        {
            return null;
        }
        return this.diplomaticRelations[empireIndex];
    }

    /// <summary>
    /// For a minor, returns the relation toward its owner when another empire owns it. Otherwise it
    /// returns the minor relation with the highest RelationPoints, where ties keep the first in
    /// index order, or null when there is none. On a major it logs and returns null.
    /// </summary>
    public DiplomaticRelation GetBestDiplomaticRelation()
    {
        MinorEmpire minorEmpire = this.empire as MinorEmpire;
        if (minorEmpire == null)
        {
            Game.LogError("Cannot retrieve best diplomatic relation from a major empire point of view.", new object[0]);
            return null;
        }
        if (minorEmpire.Owner != null && minorEmpire.Owner.Index != minorEmpire.Index)
        {
            return this.GetDiplomaticRelation(minorEmpire.Owner);
        }
        float highestRelationPoints = float.MinValue;
        MinorDiplomaticRelation minorDiplomaticRelation = null;
        for (int i = 0; i < this.diplomaticRelations.Length; i++)
        {
            if (i != base.Empire.Index)
            {
                MinorDiplomaticRelation candidateRelation = this.diplomaticRelations[i] as MinorDiplomaticRelation;
                if (candidateRelation != null)
                {
                    if (candidateRelation.RelationPoints > highestRelationPoints)
                    {
                        highestRelationPoints = candidateRelation.RelationPoints;
                        minorDiplomaticRelation = candidateRelation;
                    }
                }
            }
        }
        return minorDiplomaticRelation;
    }

    /// <summary>
    /// True when there is no influencing system, when this empire owns it, or when the relation
    /// toward its owner holds requiredInfluenceAbility. Otherwise false, and when a GUI wrapper
    /// exists for that owner, a failure carrying its leader-and-faction text is recorded.
    /// </summary>
    public bool CanAttackUnderSystemInfluence(ColonizedStarSystem influencingSystem, StaticString requiredInfluenceAbility, List<FailureInfo> failureInfos)
    {
        if (influencingSystem == null)
        {
            return true;
        }
        Empire empire = influencingSystem.Empire;
        if (empire == this.empire)
        {
            return true;
        }
        DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(empire);
        if (diplomaticRelation.HasAbility(requiredInfluenceAbility))
        {
            return true;
        }
        GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
        if (guiEmpire != null)
        {
            string leaderAndFaction = Gui.GuiWrapperProviderService.GetGuiEmpire(empire).GetLeaderAndFaction(influencingSystem.GUID, this.empire, false, false);
            FailureInfo.Add(2, FailureFlags.CannotAttackUnderEnemyInfluence, leaderAndFaction, failureInfos);
        }
        return false;
    }

    /// <summary>
    /// Checks in order: the system is not this empire's own, the relation toward its owner holds
    /// AttackOwnedSystems, then influence on the system itself and on its influencing system when
    /// different. The first failing check decides.
    /// </summary>
    public bool CanAttack(ColonizedStarSystem opponentSystem, Fleet attackerFleet = null, List<FailureInfo> failureInfos = null)
    {
        if (opponentSystem == null)
        {
            throw new ArgumentNullException("opponentGameEntity");
        }
        Empire empire = opponentSystem.Empire;
        if (empire == this.empire)
        {
            FailureInfo.Add(FailureFlags.CannotAttackOwnSystem, failureInfos);
            return false;
        }
        DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(empire);
        if (!diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.AttackOwnedSystems))
        {
            FailureInfo.Add(1, FailureFlags.CannotAttackForDiplomaticReason, failureInfos);
            return false;
        }
        // Privateering fleets and empires that ignore cold war rules skip both influence checks.
        if ((attackerFleet == null || !attackerFleet.IsPrivateering) && !this.empire.IgnoresColdWarRules && (!this.CanAttackUnderSystemInfluence(opponentSystem, DiplomaticAbilityDefinition.Names.AttackInfluencedSystems, failureInfos) || (opponentSystem != opponentSystem.SystemWhichInfluences && !this.CanAttackUnderSystemInfluence(opponentSystem.SystemWhichInfluences, DiplomaticAbilityDefinition.Names.AttackInfluencedSystems, failureInfos))))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Siege counterpart of the system CanAttack, using the Siege abilities and with no
    /// privateering exemption.
    /// </summary>
    public bool CanSiege(ColonizedStarSystem opponentSystem, List<FailureInfo> failureInfos = null)
    {
        if (opponentSystem == null)
        {
            throw new ArgumentNullException("opponentGameEntity");
        }
        Empire empire = opponentSystem.Empire;
        if (empire == this.empire)
        {
            FailureInfo.Add(FailureFlags.CannotAttackOwnSystem, failureInfos);
            return false;
        }
        DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(empire);
        if (!diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.SiegeOwnedSystems))
        {
            FailureInfo.Add(FailureFlags.CannotAttackForDiplomaticReason, failureInfos);
            return false;
        }
        if (!this.empire.IgnoresColdWarRules && (!this.CanAttackUnderSystemInfluence(opponentSystem, DiplomaticAbilityDefinition.Names.SiegeInfluencedSystems, failureInfos) || (opponentSystem != opponentSystem.SystemWhichInfluences && !this.CanAttackUnderSystemInfluence(opponentSystem.SystemWhichInfluences, DiplomaticAbilityDefinition.Names.SiegeInfluencedSystems, failureInfos))))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fleet-against-fleet check. Invalid or identical targets and same-side fleets fail. Regular
    /// fleets need AttackOwnedFleets toward a non-automated target's displayed empire and, unless
    /// cold war rules are ignored, influence permission where the attacker stands. Privateers are
    /// judged through their displayed empire's agency. Then this empire's attack countdown toward
    /// the target's displayed empire, and protection by the empire influencing the target's
    /// position, are checked.
    /// </summary>
    public bool CanAttack(Fleet attackerFleet, Fleet opponentFleet, List<FailureInfo> failureInfos = null)
    {
        if (opponentFleet == null || opponentFleet.Destroyed || opponentFleet.IsEmpty)
        {
            Game.LogWarning("Checking attack for invalid fleet {0}", new object[]
            {
                opponentFleet
            });
            return false;
        }
        if (opponentFleet == attackerFleet)
        {
            return false;
        }
        // For a privateer against an automated fleet, only the displayed empires are compared; in
        // every other case the target's real owner is compared with this empire.
        if (attackerFleet.IsPrivateering && opponentFleet.IsAutomated)
        {
            if (opponentFleet.DisplayedEmpire == attackerFleet.DisplayedEmpire)
            {
                FailureInfo.Add(1, FailureFlags.FleetIsAllied, failureInfos);
                return false;
            }
        }
        else if (opponentFleet.Empire == this.empire)
        {
            FailureInfo.Add(1, FailureFlags.FleetIsAllied, failureInfos);
            return false;
        }
        Empire displayedEmpire = opponentFleet.DisplayedEmpire;
        if (!attackerFleet.IsPrivateering)
        {
            if (!opponentFleet.IsAutomated)
            {
                DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(displayedEmpire);
                if (!diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.AttackOwnedFleets))
                {
                    FailureInfo.Add(1, FailureFlags.FleetIsAllied, failureInfos);
                    return false;
                }
            }
            if (!this.empire.IgnoresColdWarRules && !this.CanAttackUnderSystemInfluence(attackerFleet.SystemWhichInfluences, DiplomaticAbilityDefinition.Names.AttackInfluencedFleets, failureInfos))
            {
                return false;
            }
        }
        else
        {
            DepartmentOfForeignAffairs displayedForeignAffairs = attackerFleet.DisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(displayedForeignAffairs, null);
            if (attackerFleet.DisplayedEmpire == opponentFleet.DisplayedEmpire)
            {
                FailureInfo.Add(1, FailureFlags.PrivateersCannotAttackPirates, failureInfos);
                return false;
            }
            DiplomaticRelation displayedEmpireRelation = displayedForeignAffairs.GetDiplomaticRelation(displayedEmpire);
            if (!displayedEmpireRelation.HasAbility(DiplomaticAbilityDefinition.Names.AttackOwnedFleets))
            {
                FailureInfo.Add(1, FailureFlags.FleetIsAllied, failureInfos);
                return false;
            }
            if (!displayedForeignAffairs.CanAttackUnderSystemInfluence(attackerFleet.SystemWhichInfluences, DiplomaticAbilityDefinition.Names.AttackInfluencedFleets, failureInfos))
            {
                return false;
            }
        }
        // The countdown is read from this empire's wrapper even for privateering fleets. Example:
        // 0.5 turns left blocks with a failure carrying 0.5; 0 or less lets the attack through.
        SimulationObjectWrapper simulationObjectWrapper = this.GetDiplomaticEmpireSimulationObject(displayedEmpire.Index);
        if (simulationObjectWrapper != null)
        {
            float turnsBeforeAttackIsAllowed = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeAttackIsAllowed);
            if (turnsBeforeAttackIsAllowed > 0f)
            {
                FailureInfo.Add(2, FailureFlags.CannotAttackEmpireBecauseContextualDiplomacy, turnsBeforeAttackIsAllowed, failureInfos);
                return false;
            }
        }
        // A target fleet under a third empire's influence is protected when that empire holds
        // ProtectFleetsUnderInfluence toward the fleet's owner.
        if (!opponentFleet.IsAutomated && opponentFleet.SystemWhichInfluences != null && opponentFleet.SystemWhichInfluences.Empire != null && opponentFleet.SystemWhichInfluences.Empire != opponentFleet.Empire && DepartmentOfForeignAffairs.HasDiplomaticAbility(opponentFleet.SystemWhichInfluences.Empire, opponentFleet.Empire, DiplomaticAbilityDefinition.Names.ProtectFleetsUnderInfluence))
        {
            FailureInfo.Add(2, FailureFlags.CannotAttackEmpireBecauseTrespassingTermIsPending, failureInfos);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fails with NotAtWarWithEmpire when no war instance opposes the two empires, otherwise defers
    /// to the war-instance overload.
    /// </summary>
    public bool CanForceTruce(Empire otherEmpire, List<FailureInfo> failureInfos = null)
    {
        IDiplomaticWarRepositoryService diplomaticWarRepositoryService = global::Cyrotor.Unity.Framework.Services.GetService<IDiplomaticWarRepositoryService>();
        Game.AssertNotNull(diplomaticWarRepositoryService, null);
        WarInstance warInstance = null;
        if (!diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(this.empire, otherEmpire, out warInstance))
        {
            if (failureInfos != null)
            {
                FailureInfo.Add(FailureFlags.NotAtWarWithEmpire, failureInfos);
            }
            return false;
        }
        return this.CanForceTruce(warInstance, failureInfos);
    }

    /// <summary>
    /// A forced truce needs this empire in the war, war exhaustion outside the open interval
    /// between the low and high thresholds, a ready cooldown, and no unfinished forced truce.
    /// Example with thresholds 20 and 80: exhaustion 50 fails, while 20 or 85 passes this test.
    /// failureInfos may be null.
    /// </summary>
    public bool CanForceTruce(WarInstance warInstance, List<FailureInfo> failureInfos = null)
    {
        if (warInstance == null)
        {
            throw new ArgumentNullException("warInstance");
        }
        float forcedTruceLowThreshold = base.Empire.GetPropertyValue(SimulationProperties.Diplomacy.ForcedTruceLowThreshold);
        float forcedTruceHighThreshold = base.Empire.GetPropertyValue(SimulationProperties.Diplomacy.ForcedTruceHighThreshold);
        WarGroup warGroup = warInstance.GetWarGroup(this.empire.Index);
        if (warGroup == null)
        {
            if (failureInfos != null)
            {
                FailureInfo.Add(FailureFlags.NotAtWarWithEmpire, failureInfos);
            }
            return false;
        }
        float warExhaust = warGroup.WarExhaust;
        if (warExhaust > forcedTruceLowThreshold && warExhaust < forcedTruceHighThreshold)
        {
            if (failureInfos != null)
            {
                FailureInfo.Add(FailureFlags.ForcedTruceThreshold, failureInfos);
            }
            return false;
        }
        if (!warGroup.ForceTruceCooldownReady)
        {
            if (failureInfos != null)
            {
                FailureInfo.Add(FailureFlags.ForcedTruceCooldown, failureInfos);
            }
            return false;
        }
        if (warInstance.ForceTruce != null && warInstance.ForceTruce.CurrentState != ForceTruce.State.Finished)
        {
            if (failureInfos != null)
            {
                FailureInfo.Add(FailureFlags.ForcedTruceAlreadyPending, failureInfos);
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Allowed once the countdown toward that empire has reached 0. A null wrapper, for the self
    /// slot or an index outside the list, allows it. Example: 2 turns left gives false with 2 in
    /// the failure.
    /// </summary>
    public bool CanColonizeNeighbours(Empire otherEmpire, List<FailureInfo> failureInfos = null)
    {
        SimulationObjectWrapper diplomaticEmpireSimulationObject = this.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
        if (diplomaticEmpireSimulationObject == null)
        {
            return true;
        }
        float turnsBeforeNeighbourColonizationIsAllowed = diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeNeighbourColonizationIsAllowed);
        if (turnsBeforeNeighbourColonizationIsAllowed > 0f)
        {
            FailureInfo.Add(FailureFlags.CannotColonizeNeighboursOfEmpire, turnsBeforeNeighbourColonizationIsAllowed, failureInfos);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Scans the non-lost systems of other empires on the node. The first whose pair countdown is
    /// positive blocks and reports it rounded up, so 0.3 becomes 1. When nothing blocks, the out
    /// value is 0.
    /// </summary>
    public bool CanPlaceTimeBubble(GameNode node, out int turnsBeforeTimeBubblesAreAllowed)
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = global::Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService, null);
        foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(node.NodePosition))
        {
            if (colonizedStarSystem.State != StarSystemState.Lost)
            {
                if (colonizedStarSystem.Empire != this.empire)
                {
                    SimulationObjectWrapper diplomaticEmpireSimulationObject = this.GetDiplomaticEmpireSimulationObject(colonizedStarSystem.Empire.Index);
                    if (!(diplomaticEmpireSimulationObject == null))
                    {
                        turnsBeforeTimeBubblesAreAllowed = (int)Math.Ceiling((double)diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeTimeBubblesAreAllowed));
                        if (turnsBeforeTimeBubblesAreAllowed > 0)
                        {
                            return false;
                        }
                    }
                }
            }
        }
        turnsBeforeTimeBubblesAreAllowed = 0;
        return true;
    }

    /// <summary>
    /// Follows automatic transitions from the current state until none applies. After each applied
    /// transition the scan restarts with the new state's transitions, and visited states are never
    /// entered again. So a cycle A to B to A stops after one step, and the loop is bounded by the
    /// number of distinct states.
    /// </summary>
    public void ClientComputeStateTransitions(Empire otherEmpire)
    {
        DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(otherEmpire);
        if (diplomaticRelation.State == null || diplomaticRelation.State.AutomaticTransitions == null)
        {
            return;
        }
        List<StaticString> visitedStates = new List<StaticString>
        {
            diplomaticRelation.State.Name
        };
        bool transitionApplied = true;
        while (transitionApplied)
        {
            transitionApplied = false;
            for (int i = 0; i < diplomaticRelation.State.AutomaticTransitions.Length; i++)
            {
                DiplomaticRelationStateTransition diplomaticRelationStateTransition = diplomaticRelation.State.AutomaticTransitions[i];
                if (!visitedStates.Contains(diplomaticRelationStateTransition.DestinationState) && diplomaticRelationStateTransition.IsApplicable(diplomaticRelation))
                {
                    this.SetDiplomaticRelationState(otherEmpire, diplomaticRelationStateTransition.DestinationState, false, null);
                    visitedStates.Add(diplomaticRelationStateTransition.DestinationState);
                    transitionApplied = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// When this empire is the one eliminated and authorized, it posts orders to leave its alliance
    /// and to set a Dead state toward every other major and every minor; the changes happen when
    /// those orders are processed. When another empire is eliminated unauthorized, and a war
    /// opposing it to this empire has a single-member attacker group that contains it, that war is
    /// destroyed and WarsWon rises by 1.
    /// </summary>
    public void OnEmpireEliminated(Empire empire, bool authorized)
    {
        if (empire.Index == base.Empire.Index)
        {
            if (authorized)
            {
                Game.Assert(this.allianceRepositoryService != null && this.allianceRepositoryService.IsAlive, null);
                if (this.allianceRepositoryService.Target.FindAllianceOf(this.empire) != null)
                {
                    Cyrotor.Unity.Game.Orders.Order order = new OrderLeaveAlliance(true, new int[]
                    {
                        base.Empire.Index
                    });
                    this.empire.PlayerControllers.Server.PostOrder(order);
                }
                foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
                {
                    if (!(majorEmpire == this.empire))
                    {
                        OrderChangeDiplomaticRelationState deadRelationOrder = new OrderChangeDiplomaticRelationState(this.empire.Index, majorEmpire.Index, DiplomaticRelationState.Names.Major.Dead, false);
                        this.empire.PlayerControllers.Server.PostOrder(deadRelationOrder);
                    }
                }
                foreach (MinorEmpire minorEmpire in this.Game.EnumerableMinorEmpires)
                {
                    OrderChangeDiplomaticRelationState deadRelationOrder = new OrderChangeDiplomaticRelationState(this.empire.Index, minorEmpire.Index, DiplomaticRelationState.Names.Minor.Dead, false);
                    this.empire.PlayerControllers.Server.PostOrder(deadRelationOrder);
                }
            }
        }
        else if (!authorized)
        {
            IDiplomaticWarRepositoryService diplomaticWarRepositoryService = global::Cyrotor.Unity.Framework.Services.GetService<IDiplomaticWarRepositoryService>();
            Game.AssertNotNull(diplomaticWarRepositoryService, null);
            WarInstance warInstance;
            if (diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(this.empire, empire, out warInstance) && warInstance.AttackerGroup.EmpireCount == 1 && warInstance.GetWarGroup((WarGroup warGroup) => warGroup.GetWarEmpire(empire) != null) != null)
            {
                IDiplomaticWarRepositoryControl diplomaticWarRepositoryControl = diplomaticWarRepositoryService as IDiplomaticWarRepositoryControl;
                Game.AssertNotNull(diplomaticWarRepositoryControl, null);
                diplomaticWarRepositoryControl.DestroyWarInstance(warInstance.GUID, true);
                float warsWon = this.empire.GetPropertyValue(SimulationProperties.Empire.WarsWon);
                this.empire.SetPropertyBaseValue(SimulationProperties.Empire.WarsWon, warsWon + 1f);
                this.empire.Refresh(false);
            }
        }
        // This block runs whichever empire was eliminated: a major returns each minor it holds in
        // Slavery to self-ownership.
        MajorEmpire thisMajorEmpire = this.empire as MajorEmpire;
        if (thisMajorEmpire != null)
        {
            foreach (MinorEmpire heldMinorEmpire in this.Game.EnumerableNonIntegratedMinorEmpires)
            {
                if (heldMinorEmpire.Owner == thisMajorEmpire && heldMinorEmpire.OwnershipType == MinorEmpireOwnershipType.Slavery)
                {
                    heldMinorEmpire.SetOwner(heldMinorEmpire, MinorEmpireOwnershipType.Self);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing for empires already known. A first meeting with anyone raises the diplomacy
    /// unlock event before the relation changes. Events: none for BasicEmpire, MinorEmpireMet when
    /// the seen empire is a minor, MajorEmpireMet from a minor's view, and for two majors a pair of
    /// MajorEmpireMet events only when the looking player knows both.
    /// </summary>
    public void OnEmpireSeen(Empire empireSeen, IGameEntityWithVision witness = null)
    {
        if (DepartmentOfForeignAffairs.HasDiplomaticAbility(this.empire, empireSeen, DiplomaticAbilityDefinition.Names.IsKnown))
        {
            return;
        }
        if (!this.HasMetAnyEmpire)
        {
            this.NotifyDiplomacyGameplayUnlocked();
        }
        this.OnEmpireMet(empireSeen);
        IEventService globalEventService = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        if (empireSeen is BasicEmpire)
        {
            return;
        }
        if (empireSeen is MinorEmpire)
        {
            globalEventService.Notify(new EventMinorEmpireMet(this.empire, empireSeen, witness));
        }
        else if (this.empire is MinorEmpire)
        {
            globalEventService.Notify(new EventMajorEmpireMet(this.empire, empireSeen, witness));
        }
        else if (GuiEmpire.IsKnownByLookingPlayer(this.empire, empireSeen) && GuiEmpire.IsKnownByLookingPlayer(empireSeen, this.empire))
        {
            globalEventService.Notify(new EventMajorEmpireMet(this.empire, empireSeen, witness));
            globalEventService.Notify(new EventMajorEmpireMet(empireSeen, this.empire, witness));
        }
    }

    /// <summary>
    /// Caches the databases and services and registers minor-only turn passes. It subscribes to
    /// global events and technology unlocks, then registers the passes common to all empires.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        this.diplomaticRelationStateDatabase = Databases.GetDatabase<DiplomaticRelationState>(false);
        this.diplomaticAbilityStateDatabase = Databases.GetDatabase<DiplomaticAbilityDefinition>(false);
        this.diplomaticFactionPactEffectDatabase = Databases.GetDatabase<DiplomaticFactionPactEffectDefinition>(false);
        this.diplomaticTermDatabase = Databases.GetDatabase<DiplomaticTermDefinition>(false);
        this.scoreModifierDatabase = Databases.GetDatabase<ScoreCalculatorModifierDefinition>(false);
        this.simulationDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        this.allianceRepositoryService = global::Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IAllianceRepositoryService>();
        Game.Assert(this.allianceRepositoryService.IsAlive, null);
        this.gameEntityRepositoryService = global::Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IGameEntityRepositoryService>();
        Game.Assert(this.gameEntityRepositoryService.IsAlive, null);
        // The curiosity effect definition is static, resolved once for all agencies.
        if (DepartmentOfForeignAffairs.temporaryEffectCuriosityDiscovered == null)
        {
            IDatabase<TemporaryEffectDefinition> database = Databases.GetDatabase<TemporaryEffectDefinition>(false);
            DepartmentOfForeignAffairs.temporaryEffectCuriosityDiscovered = database.GetValue("MinorRelationWithMajorCuriosityRevealed");
        }
        // Minor-only passes, each registered with the named pass in its string array: relation
        // points with CollectLateResources, resource transfer with UpdateTemporaryActions.
        if (this.empire is MinorEmpire)
        {
            base.Empire.RegisterPass("GameClientState_Turn_End", "UpdateMinorRelationsSimulation", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateMinorRelationsSimulation), new string[]
            {
                "CollectLateResources"
            });
            base.Empire.RegisterPass("GameClientState_Turn_End", "RefreshResourceTransferToMajor", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_RefreshResourceTransferToMajor), new string[]
            {
                "UpdateTemporaryActions"
            });
        }
        this.eventService = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        this.eventService.EventRaised += this.EventService_EventRaised;
        this.departmentOfScience = this.empire.GetAgency<DepartmentOfScience>();
        if (this.departmentOfScience != null)
        {
            this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
        }
        this.departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
        // The common passes are registered in the GameClientState_Turn_PreResourceCollection phase
        // with no named passes.
        base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "EndDiplomaticPressureEffects", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_EndDiplomaticPressureEffects), new string[0]);
        base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateScienceAgreementsDuration", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateScienceAgreementsDuration), new string[0]);
        base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateFactionPacts", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateFactionPacts), new string[0]);
        base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateAllianceRenouncements", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateAllianceRenouncements), new string[0]);
        yield break;
    }

    /// <summary>
    /// Undoes OnInitialize, OnLoad and OnLoadGame. It unsubscribes handlers, disposes pressure
    /// effects, removes each pact effect so its descriptors leave the wrappers, and drops cached
    /// references. Pact removal raises FactionPactCollectionChanged once per pact.
    /// </summary>
    protected override void OnRelease()
    {
        base.OnRelease();
        IEventService globalEventService = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        globalEventService.EventRaised -= this.EventService_EventRaised;
        this.OnDiplomaticAbilityChanged -= this.FactionPacts_OnDiplomaticAbilityChanged;
        this.gameEntityRepositoryService = null;
        this.allianceRepositoryService = null;
        if (this.departmentOfScience != null)
        {
            this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
            this.departmentOfScience = null;
        }
        if (this.departmentOfTheInterior != null)
        {
            this.departmentOfTheInterior = null;
        }
        this.simulationDatabase = null;
        this.diplomaticAbilityStateDatabase = null;
        this.diplomaticFactionPactEffectDatabase = null;
        this.diplomaticTermDatabase = null;
        this.diplomaticRelationStateDatabase = null;
        this.scoreModifierDatabase = null;
        if (this.relationSimulationWrappers != null && this.empire is MinorEmpire)
        {
            for (int i = 0; i < this.relationSimulationWrappers.Count; i++)
            {
                this.relationSimulationWrappers[i].Refreshed -= this.MinorRelationWithMajor_Refreshed;
            }
        }
        this.relationSimulationWrappers = null;
        this.ideologyName = null;
        this.ideologySimulationDescriptor = null;
        if (DepartmentOfForeignAffairs.interpreterContext != null)
        {
            DepartmentOfForeignAffairs.interpreterContext.Clear();
        }
        for (int j = this.diplomaticPressureEffects.Count - 1; j >= 0; j--)
        {
            this.diplomaticPressureEffects[j].Dispose();
        }
        this.diplomaticPressureEffects.Clear();
        // Backwards because RemoveFactionPactEffect removes from the list.
        for (int k = this.diplomaticFactionPacts.Count - 1; k >= 0; k--)
        {
            this.RemoveFactionPactEffect(this.diplomaticFactionPacts[k]);
        }
        this.diplomaticFactionPacts.Clear();
        this.Game = null;
        if (this.empire != null)
        {
            this.empire.Refreshed -= this.Empire_Refreshed;
        }
    }

    /// <summary>
    /// Creates or re-attaches the simulation objects, restores loaded pressure effects with their
    /// Ended handler, and starts watching empire refreshes for base pressure changes.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.CreateDiplomaticEmpiresSimulation();
        for (int i = 0; i < this.diplomaticPressureEffects.Count; i++)
        {
            this.diplomaticPressureEffects[i].Load();
            this.diplomaticPressureEffects[i].OnStateChanged += this.DiplomaticPressureEffect_OnStateChanged;
        }
        this.empire.Refreshed += this.Empire_Refreshed;
        yield break;
    }

    /// <summary>
    /// Binds the game and restores loaded effects, pacts and renouncements, then subscribes the
    /// pact handler. On a new game it builds the relation array by empire kind and seeds each
    /// pair's first state. Last, it creates the minor or major relation wrappers.
    /// </summary>
    protected override IEnumerator OnLoadGame(global::Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);
        this.Game = (game as Game);
        Game.AssertNotNull(this.Game, null);
        for (int i = 0; i < this.diplomaticPressureEffects.Count; i++)
        {
            this.diplomaticPressureEffects[i].LoadGame(this.Game);
        }
        for (int j = 0; j < this.diplomaticFactionPacts.Count; j++)
        {
            this.diplomaticFactionPacts[j].LoadGame(this.Game);
        }
        for (int k = 0; k < this.possibleAllianceRenouncements.Count; k++)
        {
            this.possibleAllianceRenouncements[k].LoadGame();
        }
        this.OnDiplomaticAbilityChanged += this.FactionPacts_OnDiplomaticAbilityChanged;
        if (this.diplomaticRelations == null)
        {
            int empiresCount = this.Game.EmpiresCount;
            this.diplomaticRelations = new DiplomaticRelation[empiresCount];
            for (int l = 0; l < empiresCount; l++)
            {
                Empire empire = this.Game.Empires[l];
                // The relation class depends on both kinds: pirate toward major, minor toward
                // major, major toward major; every other pairing gets the base class. The self
                // slot is built too but receives no state.
                if (this.empire is PirateEmpire && empire is MajorEmpire)
                {
                    this.diplomaticRelations[l] = new PirateDiplomaticRelation(base.Empire.Index, l, 1f, PiratesManager.AverageRelationPoints);
                }
                else if (this.empire is MinorEmpire && empire is MajorEmpire)
                {
                    this.diplomaticRelations[l] = new MinorDiplomaticRelation(base.Empire.Index, l, 1f);
                }
                else if (this.empire is MajorEmpire && empire is MajorEmpire)
                {
                    this.diplomaticRelations[l] = new MajorDiplomaticRelation(base.Empire.Index, l, 1f);
                }
                else
                {
                    this.diplomaticRelations[l] = new DiplomaticRelation(base.Empire.Index, l, 1f);
                }
                if (base.Empire.Index != l)
                {
                    // Priority of first states: pirate pairings, then any pairing with a minor,
                    // then lesser empires, else major Unknown.
                    if (this.empire is PirateEmpire && empire is MajorEmpire || this.empire is MajorEmpire && empire is PirateEmpire)
                    {
                        this.SetDiplomaticRelationState(empire, DiplomaticRelationState.Names.Pirate.WithMajor, false, null);
                    }
                    else if (this.empire is PirateEmpire && empire is MinorEmpire || this.empire is MinorEmpire && empire is PirateEmpire)
                    {
                        this.SetDiplomaticRelationState(empire, DiplomaticRelationState.Names.Pirate.WithMinor, false, null);
                    }
                    else if (this.empire is MinorEmpire || empire is MinorEmpire)
                    {
                        this.SetDiplomaticRelationState(empire, DiplomaticRelationState.Names.Minor.Unknown, false, null);
                    }
                    else if (this.empire is LesserEmpire || empire is LesserEmpire)
                    {
                        this.SetDiplomaticRelationState(empire, DiplomaticRelationState.Names.Lesser.Default, false, null);
                    }
                    else
                    {
                        this.SetDiplomaticRelationState(empire, DiplomaticRelationState.Names.Major.Unknown, false, null);
                    }
                }
            }
        }
        else if (this.empire is PirateEmpire && !(this.diplomaticRelations[0] is PirateDiplomaticRelation))
        {
            foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
            {
                this.diplomaticRelations[majorEmpire.Index] = new PirateDiplomaticRelation(this.diplomaticRelations[majorEmpire.Index], PiratesManager.AverageRelationPoints);
            }
        }
        if (this.empire is MinorEmpire)
        {
            this.CreateMinorRelationsSimulation();
        }
        else if (this.empire is MajorEmpire)
        {
            this.CreateMajorRelationsSimulation();
        }
        yield break;
    }

    private void NotifyDiplomacyGameplayUnlocked()
    {
        IEventService globalEventService = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        Game.AssertNotNull(globalEventService, null);
        globalEventService.Notify(new EventGameplayUnlockedDiplomacy(this.empire));
    }

    private void NotifyMinorFactionGameplayUnlocked()
    {
        IEventService globalEventService = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        Game.AssertNotNull(globalEventService, null);
        globalEventService.Notify(new EventGameplayUnlockedMinorFaction(this.empire));
    }

    /// <summary>
    /// Raises the local DiplomaticRelationStateChange event with the old and new state. The global
    /// EventDiplomaticRelationChange follows only when a previous state existed, so seeding in
    /// OnLoadGame raises no global event. Leaving a war state also raises EventWarEnd with both
    /// sides' war exhaustion, or logs a warning when no war instance is found.
    /// </summary>
    private void OnDiplomaticRelationStateChange(Empire empireWithWhichTheStatusChange, DiplomaticRelationState diplomaticRelationState, DiplomaticRelationState previousRelationState, bool notify, Empire initiator)
    {
        if (diplomaticRelationState == null)
        {
            throw new ArgumentNullException("diplomaticRelationState");
        }
        Empire empire = base.Empire as Empire;
        if (this.DiplomaticRelationStateChange != null)
        {
            DiplomaticRelationStateChangeEventArgs e = new DiplomaticRelationStateChangeEventArgs(empire, empireWithWhichTheStatusChange, diplomaticRelationState, previousRelationState);
            this.DiplomaticRelationStateChange(this, e);
        }
        if (this.eventService != null && previousRelationState != null)
        {
            this.eventService.Notify(new EventDiplomaticRelationChange(empire, empireWithWhichTheStatusChange, diplomaticRelationState.Name, previousRelationState.Name, notify, initiator));
            if (previousRelationState.IsWarState)
            {
                IDiplomaticWarRepositoryService diplomaticWarRepositoryService = global::Cyrotor.Unity.Framework.Services.GetService<IDiplomaticWarRepositoryService>();
                Game.AssertNotNull(diplomaticWarRepositoryService, null);
                WarInstance warInstance;
                if (diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(this.empire, empireWithWhichTheStatusChange, out warInstance))
                {
                    WarGroup warGroup = warInstance.GetWarGroup(empire.Index);
                    WarGroup otherWarGroup = warInstance.GetWarGroup(empireWithWhichTheStatusChange.Index);
                    this.eventService.Notify(new EventWarEnd(empire, empireWithWhichTheStatusChange, warGroup.WarExhaust, otherWarGroup.WarExhaust));
                }
                else
                {
                    Diagnostics.LogWarning("Impossible to send the WarEnd event because we can't retrieve the war instance.");
                }
            }
        }
    }

    /// <summary>
    /// Sets the first-contact state by pair kind: major–major ColdWar, major–minor and minor–major
    /// Neutral, minor–minor OtherMinor. Other pairings get nothing, and an already-known empire
    /// only logs a warning.
    /// </summary>
    private void OnEmpireMet(Empire otherEmpire)
    {
        if (DepartmentOfForeignAffairs.HasDiplomaticAbility(this.empire, otherEmpire, DiplomaticAbilityDefinition.Names.IsKnown))
        {
            Game.LogWarning("Empire was already considered as known.", new object[0]);
            return;
        }
        StaticString diplomaticRelationStateName = StaticString.Empty;
        if (base.Empire is MajorEmpire)
        {
            if (otherEmpire is MajorEmpire)
            {
                diplomaticRelationStateName = DiplomaticRelationState.Names.Major.ColdWar;
            }
            else if (otherEmpire is MinorEmpire)
            {
                diplomaticRelationStateName = DiplomaticRelationState.Names.Minor.Neutral;
            }
        }
        else if (base.Empire is MinorEmpire)
        {
            if (otherEmpire is MajorEmpire)
            {
                diplomaticRelationStateName = DiplomaticRelationState.Names.Minor.Neutral;
            }
            else if (otherEmpire is MinorEmpire)
            {
                diplomaticRelationStateName = DiplomaticRelationState.Names.Minor.OtherMinor;
            }
        }
        if (!StaticString.IsNullOrEmpty(diplomaticRelationStateName))
        {
            this.SetDiplomaticRelationState(otherEmpire, diplomaticRelationStateName, false, null);
            // Automatic transitions can move the relation past the first-contact state within this
            // same call.
            this.ClientComputeStateTransitions(otherEmpire);
        }
    }

    /// <summary>
    /// The war points that an event of this empire gives (a battle, a blockade...) go to its war.
    /// An empire-seen event ends the handling. For a minor empire with a home system, two more
    /// cases also end it. A curiosity found on the home node starts a relation effect for the
    /// discovering major, scaled by game speed. A resource transfer started or stopped on the home
    /// node toggles the Leeched descriptor for the instigating major. Integration is checked last.
    /// </summary>
    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        IScoreProviderEvent scoreProviderEvent = e.RaisedEvent as IScoreProviderEvent;
        if (scoreProviderEvent != null)
        {
            this.OnScoreProviderEventCaught(scoreProviderEvent);
        }
        IWarPointsProvider warPointsProvider = e.RaisedEvent as IWarPointsProvider;
        // War points are applied only for events of this empire, so of all the agencies only the
        // owner's applies them.
        if (warPointsProvider != null && ((EmpireEvent)e.RaisedEvent).Empire == base.Empire)
        {
            warPointsProvider.TryApplyWarPointsGain();
        }
        // Runs for every event; the method filters by type itself.
        this.CheckEventForAllianceRenouncement(e.RaisedEvent);
        EventEmpireSeen eventEmpireSeen = e.RaisedEvent as EventEmpireSeen;
        if (eventEmpireSeen != null && eventEmpireSeen.EmpireWhoSaw == base.Empire && eventEmpireSeen.EmpireWhoHasBeenSeen != base.Empire)
        {
            this.OnEmpireSeen((Empire)eventEmpireSeen.EmpireWhoHasBeenSeen, eventEmpireSeen.Witness);
            return;
        }
        if (this.departmentOfTheInterior.HomeSystem != null && this.empire is MinorEmpire)
        {
            EventCuriosityDiscovered eventCuriosityDiscovered = e.RaisedEvent as EventCuriosityDiscovered;
            if (eventCuriosityDiscovered != null && eventCuriosityDiscovered.GameNode == this.departmentOfTheInterior.HomeSystemNode)
            {
                MajorEmpire majorEmpire = eventCuriosityDiscovered.Empire as MajorEmpire;
                if (majorEmpire != null)
                {
                    SimulationObjectWrapper minorRelationSimulationWrapper = this.GetMinorRelationSimulationWrapper(majorEmpire);
                    TemporaryEffectRelation temporaryEffectRelation = new TemporaryEffectRelation(DepartmentOfForeignAffairs.temporaryEffectCuriosityDiscovered, minorRelationSimulationWrapper, this.empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier), majorEmpire.Index);
                    DepartmentOfDevelopment departmentOfDevelopment = this.empire.GetAgency<DepartmentOfDevelopment>();
                    departmentOfDevelopment.StartTemporaryEffect(temporaryEffectRelation);
                    return;
                }
            }
            EventResourcesTransferOnSystem eventResourcesTransferOnSystem = e.RaisedEvent as EventResourcesTransferOnSystem;
            if (eventResourcesTransferOnSystem != null && eventResourcesTransferOnSystem.GameNode == this.departmentOfTheInterior.HomeSystemNode)
            {
                MajorEmpire instigator = eventResourcesTransferOnSystem.Instigator as MajorEmpire;
                if (instigator != null)
                {
                    SimulationObjectWrapper instigatorRelationWrapper = this.GetMinorRelationSimulationWrapper(instigator);
                    if (eventResourcesTransferOnSystem is EventResourcesTransferStartedOnSystem)
                    {
                        instigatorRelationWrapper.AddDescriptor(DepartmentOfForeignAffairs.minorRelationLeechedDescriptor, false);
                    }
                    else if (eventResourcesTransferOnSystem is EventResourcesTransferStoppedOnSystem)
                    {
                        instigatorRelationWrapper.RemoveDescriptor(DepartmentOfForeignAffairs.minorRelationLeechedDescriptor);
                    }
                    instigatorRelationWrapper.Refresh(false);
                    return;
                }
            }
        }
        EventMinorEmpireIntegrated eventMinorEmpireIntegrated = e.RaisedEvent as EventMinorEmpireIntegrated;
        if (eventMinorEmpireIntegrated != null && eventMinorEmpireIntegrated.IntegratedMinorEmpire == this.empire)
        {
            this.OnEmpireIntegrated();
        }
    }

    /// <summary>
    /// The first technology unlock that finds the property set raises the minor faction unlock
    /// event. The flag is saved as CanInteractWithMinors, so the event is not raised again after
    /// loading.
    /// </summary>
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
    {
        if (this.MinorFactionsGameplayUnlocked && !this.privateMinorFactionsGameplayUnlocked)
        {
            this.privateMinorFactionsGameplayUnlocked = true;
            this.NotifyMinorFactionGameplayUnlocked();
        }
    }

    /// <summary>
    /// Name of the descriptor added to a partner's wrapper for each pact, and removed by that name
    /// in RemoveFactionPactEffect.
    /// </summary>
    private static readonly StaticString FactionPactTag = "FactionPact";

    public static StaticString SymmetricalFailureTag = "SymmetricalFailure";

    public static StaticString InvalidPropositionMethodTag = "InvalidPropositionMethod";

    public static StaticString UnicityFailureTag = "UnicityFailure";

    public static StaticString EmpireWhichProvidesMustBeEmpireWhichProposesTag = "EmpireWhichProvidesMustBeEmpireWhichProposesTag";

    /// <summary>
    /// Tag set used by GetDiplomaticTerms and AddDiplomaticTermToList. It includes both structural
    /// failure tags, so those rules in CheckDiplomaticTermPrerequisites apply, plus the generic
    /// Prerequisite flag.
    /// </summary>
    public static string[] TermPrerequisiteCheckTags = new string[]
    {
        (string)ConstructionFlags.Prerequisite,
        (string)DepartmentOfForeignAffairs.SymmetricalFailureTag,
        (string)DepartmentOfForeignAffairs.InvalidPropositionMethodTag,
        (string)DepartmentOfForeignAffairs.UnicityFailureTag,
        (string)DepartmentOfForeignAffairs.EmpireWhichProvidesMustBeEmpireWhichProposesTag
    };

    private static readonly StaticString MinorEmpireEventVariableName = "MinorEmpireRelationPoints";

    private static readonly StaticString MinorRelationStateDescriptorType = "RelationStateMinor";

    private static readonly StaticString MinorIdeologyDescriptorType = "RelationIdeologyMinor";

    /// <summary>
    /// Shared by all agencies; OnRelease clears it.
    /// </summary>
    private static InterpreterContext interpreterContext = new InterpreterContext();

    private static TemporaryEffectDefinition temporaryEffectCuriosityDiscovered;

    private static SimulationDescriptor majorRelationClassSimulationDescriptor;

    private static SimulationDescriptor minorRelationClassSimulationDescriptor;

    private static SimulationDescriptor minorRelationUnderInfluenceDescriptor;

    private static SimulationDescriptor minorRelationLeechedDescriptor;

    /// <summary>
    /// Maps the minor War and Brainwashed state names to their fixed descriptors; built once for
    /// all minor agencies.
    /// </summary>
    private static Dictionary<StaticString, SimulationDescriptor> specialMinorRelationStateSimulationDescriptors;

    /// <summary>
    /// Point tiers in database order, shared by all minor agencies once the first one builds them.
    /// </summary>
    private static List<SimulationDescriptor> minorRelationStateDescriptors;

    private static readonly StaticString ReadOnlyClassDiplomacy = "ClassDiplomacy";

    private static readonly StaticString ReadOnlyClassDiplomaticEmpire = "ClassDiplomaticEmpire";

    public static readonly StaticString MinorFactionUnlockTechnologyDescriptor = "TechnologyMinorFactionsGameplay";

    public static readonly StaticString[] DiplomaticCostReductionFromEmpirePropertyNames = new StaticString[]
    {
        "DiplomaticCostReduction0",
        "DiplomaticCostReduction1",
        "DiplomaticCostReduction2",
        "DiplomaticCostReduction3",
        "DiplomaticCostReduction4",
        "DiplomaticCostReduction5",
        "DiplomaticCostReduction6",
        "DiplomaticCostReduction7",
        "DiplomaticCostReduction8",
        "DiplomaticCostReduction9",
        "DiplomaticCostReduction10",
        "DiplomaticCostReduction11"
    };

    private ReadOnlyCollection<DiplomaticFactionPactEffect> diplomaticFactionPactsReadOnly;

    private StaticString ideologyName;

    private SimulationDescriptor ideologySimulationDescriptor;

    /// <summary>
    /// On a minor: one wrapper per major, by major index. On a major: one per minor, by minor index
    /// minus MajorEmpiresCount. Saved from version 1.
    /// </summary>
    private List<SimulationObjectWrapper> relationSimulationWrappers;

    /// <summary>
    /// Pair wrappers indexed by major empire index, with null in this empire's own slot.
    /// </summary>
    private List<SimulationObjectWrapper> diplomaticEmpireSimulationObjects;

    private SimulationObjectWrapper diplomacySimulationObject;

    /// <summary>
    /// One relation per entry of Game.Empires, by index, including a slot for this empire.
    /// </summary>
    private DiplomaticRelation[] diplomaticRelations;

    private ReadOnlyCollection<DiplomaticRelation> readOnlyDiplomaticRelations;

    private IDatabase<DiplomaticRelationState> diplomaticRelationStateDatabase;

    private IDatabase<DiplomaticAbilityDefinition> diplomaticAbilityStateDatabase;

    private IDatabase<DiplomaticFactionPactEffectDefinition> diplomaticFactionPactEffectDatabase;

    private IDatabase<DiplomaticTermDefinition> diplomaticTermDatabase;

    private IDatabase<ScoreCalculatorModifierDefinition> scoreModifierDatabase;

    private IDatabase<SimulationDescriptor> simulationDatabase;

    private global::Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;

    private global::Cyrotor.WeakReference<IAllianceRepositoryService> allianceRepositoryService;

    private IEventService eventService;

    private DepartmentOfScience departmentOfScience;

    private DepartmentOfTheInterior departmentOfTheInterior;

    /// <summary>
    /// Saved flag that keeps the minor-faction unlock event to one firing.
    /// </summary>
    private bool privateMinorFactionsGameplayUnlocked;

    private List<AllianceRenouncement> possibleAllianceRenouncements = new List<AllianceRenouncement>();

    private List<DiplomaticFactionPactEffect> diplomaticFactionPacts = new List<DiplomaticFactionPactEffect>();

    /// <summary>
    /// Empty context used by CancelFactionPactProcessor for its ability changes without
    /// prerequisites.
    /// </summary>
    private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

    private List<DiplomaticPressureEffect> diplomaticPressureEffects = new List<DiplomaticPressureEffect>();

    /// <summary>
    /// Enables CheckPressureSynchronizationState; saved, and forced false for saves older than
    /// version 2.
    /// </summary>
    private bool checkPressure = true;

    /// <summary>
    /// Product last pushed by Empire_Refreshed; the start value -1000 makes the first refresh push.
    /// </summary>
    private float lastObservedBasePressure = -1000f;

    private bool refreshBasePressureOnOtherEmpiresOnEmpireRefresh = true;
}
