/*
 * Tracks which contestant, one major empire or one alliance, owns a single constellation, and
 * grants bonus descriptors to that owner's colonies on the key star systems. The contestants array
 * has one slot per empire index; an alliance fills every slot of its members with the same object,
 * and ownerIndex records the first slot holding the owner. Update recounts colonies through the
 * contestants' accumulators, picks the leader, moves ownership, adds or removes descriptors and
 * raises owner-changed events. Load must run after construction or deserialization; Dispose
 * unsubscribes and drops all state.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

using UnityEngine;
using Cyrotor.Unity.Gui;
#endregion

public class ConstellationOwnershipStatus : ISerializable, IConstellationOwnershipStatus
{
    #region Fields

    private GameEntityGUID constellationGuid = GameEntityGUID.Zero;

    /// <summary>
    /// Slot index of the current owner in contestants, or -1 when unowned; serialized as
    /// OwnerIndex.
    /// </summary>
    private int ownerIndex = -1;

    /// <summary>
    /// Resolved from constellationGuid in Load; the Constellation property returns null once the
    /// target is gone.
    /// </summary>
    private Cyrotor.WeakReference<Constellation> weakConstellation;

    private SimulationDescriptor[] colonyBonusSimDesc;

    private IConstellationOwnershipStatusClient client;

    /// <summary>
    /// Indexed by empire index. Alliance contestants appear in several slots, so reference
    /// equality, not slot position, identifies a contestant.
    /// </summary>
    private ConstellationOwnershipContestant[] contestants;

    #endregion

    #region Constructors

    public ConstellationOwnershipStatus()
    {
    }

    public ConstellationOwnershipStatus(Constellation constellation, ConstellationOwnershipBonusDefinition bonus, IConstellationOwnershipStatusClient client)
    {
        this.constellationGuid = constellation.GUID;
        this.Bonus = bonus;
        // Load runs first because BuildContestants and Update read the client and the
        // constellation that it sets.
        this.Load(client);
        // One slot per major empire; BuildContestants then fills every slot.
        this.contestants = new ConstellationOwnershipContestant[this.client.Game.MajorEmpiresCount];
        this.BuildContestants();
        this.Update();
    }

    #endregion

    #region ISerializable Members

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.constellationGuid = serializer.SerializeAttribute<GameEntityGUID>("ConstellationGuid", this.constellationGuid);
        this.ownerIndex = serializer.SerializeAttribute<int>("OwnerIndex", this.ownerIndex);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        if (serializer.Mode == Serializer.SerializationMode.Write)
        {
            // Deduplicates by reference so an alliance occupying several slots is written only
            // once.
            List<ConstellationOwnershipContestant> lalaland = new List<ConstellationOwnershipContestant>();
            for (int i = 0; i < this.contestants.Length; i++)
            {
                if (!lalaland.Contains(this.contestants[i]))
                {
                    lalaland.Add(this.contestants[i]);
                }
            }

            serializer.SerializeElement<ConstellationOwnershipContestant>("Contestants", lalaland.ToArray(), SerializationOption.SerializeTypeName | SerializationOption.Compress);
        }
        else
        {
            ConstellationOwnershipContestant[] dudes = null;
            dudes = serializer.SerializeElement<ConstellationOwnershipContestant>("Contestants", dudes, SerializationOption.SerializeTypeName | SerializationOption.Compress);
            if (dudes != null)
            {
                // Reading rebuilds the slots from the member indices each contestant reports.
                // Example: an alliance of empires 0 and 2 plus empire 1 yields three slots, with 0
                // and 2 sharing the alliance object. Slots that no contestant claims stay null.
                int biggestEmpireIndex = -1;
                for (int i = 0; i < dudes.Length; i++)
                {
                    int[] indices = dudes[i].GetContestantIndices();
                    for (int j = 0; j < indices.Length; j++)
                    {
                        if (indices[j] > biggestEmpireIndex)
                        {
                            biggestEmpireIndex = indices[j];
                        }
                    }
                }

                this.contestants = new ConstellationOwnershipContestant[biggestEmpireIndex + 1];
                for (int i = 0; i < dudes.Length; i++)
                {
                    int[] indices = dudes[i].GetContestantIndices();
                    for (int j = 0; j < indices.Length; j++)
                    {
                        this.contestants[indices[j]] = dudes[i];
                    }
                }
            }
        }

        this.Bonus = serializer.SerializeElement<ConstellationOwnershipBonusDefinition>("Bonus", this.Bonus);
    }

    #endregion

    #region Events

    public event Action OnOwnerChanged;

    public event Action OnDisposed;

    #endregion

    #region Properties

    public Constellation Constellation
    {
        get
        {
            Diagnostics.Assert(this.weakConstellation != null && this.weakConstellation.Target != null, "ConstellationOwnershipStatus somehow rotten?");
            if (this.weakConstellation != null && this.weakConstellation.Target != null)
            {
                return this.weakConstellation.Target;
            }

            return null;
        }
    }

    public ConstellationOwnershipBonusDefinition Bonus { get; private set; }

    public SimulationDescriptor[] ColonyBonusSimulationDescriptors
    {
        get
        {
            if (this.colonyBonusSimDesc == null)
            {
                // Filled once; a null Bonus yields an empty array so callers can loop without
                // checks.
                this.colonyBonusSimDesc = this.Bonus != null ? this.Bonus.ColonizedStarSystemDescriptors : new SimulationDescriptor[0];
            }

            return this.colonyBonusSimDesc;
        }
    }

    private ConstellationOwnershipContestant CurrentOwner
    {
        get
        {
            if (0 <= this.ownerIndex && this.ownerIndex < this.contestants.Length)
            {
                // The owner is read through its slot, so replacing that slot's object changes the
                // apparent owner without going through the setter.
                return this.contestants[this.ownerIndex];
            }

            return null;
        }

        set
        {
            // Stores the first slot that holds the value, which for an alliance is its first
            // member in slot order; a value found in no slot is treated like null.
            if (value != null)
            {
                for (int i = 0; i < this.contestants.Length; i++)
                {
                    ConstellationOwnershipContestant contestant = this.contestants[i];
                    if (contestant == value)
                    {
                        this.ownerIndex = i;
                        if (this.OnOwnerChanged != null)
                        {
                            this.OnOwnerChanged();
                        }

                        return;
                    }
                }
            }

            // OnOwnerChanged fires on every assignment, including clearing and re-assigning the
            // same owner.
            this.ownerIndex = -1;
            if (this.OnOwnerChanged != null)
            {
                this.OnOwnerChanged();
            }
        }
    }

    #endregion

    #region Methods

    public void Load(IConstellationOwnershipStatusClient client)
    {
        this.client = client;
        // Only the first Load resolves the constellation and subscribes, so repeated loads add no
        // second handler; the stored GUID must match a constellation in the galaxy.
        if (this.weakConstellation == null)
        {
            Galaxy galaxy = this.client.Galaxy;
            Constellation mockConstellation = null;
            for (int i = 0; i < galaxy.Constellations.Length; i++)
            {
                if (galaxy.Constellations[i].GUID == this.constellationGuid)
                {
                    mockConstellation = galaxy.Constellations[i];
                    this.weakConstellation = mockConstellation;
                    break;
                }
            }

            mockConstellation.Exploration.OnStateChanged += new EventHandler<EntityExplorationStateChangedEventArgs>(this.Constellation_OnExplorationChanged);
        }
    }

    public void Dispose()
    {
        // Listeners are told before any state is torn down.
        if (this.OnDisposed != null)
        {
            this.OnDisposed();
        }

        this.client = null;
        Constellation mockConstellation = (this.weakConstellation != null) ? this.weakConstellation.Target : null;
        if (mockConstellation != null && mockConstellation.Exploration != null)
        {
            mockConstellation.Exploration.OnStateChanged -= new EventHandler<EntityExplorationStateChangedEventArgs>(this.Constellation_OnExplorationChanged);
        }

        this.weakConstellation = null;
        // Clears ownership without removing descriptors, and raises OnOwnerChanged once more.
        this.CurrentOwner = null;
        Array.Clear(this.contestants, 0, this.contestants.Length);
        this.contestants = null;
    }

    public bool IsOwnedBy(Empire empire)
    {
        // True only for a single-empire owner; a member of an owning alliance gets false here,
        // unlike HasOwnershipBenefits and the interface IsOwnedBy.
        ConstellationOwnershipEmpireContestant empireContestant = this.CurrentOwner as ConstellationOwnershipEmpireContestant;
        if (empireContestant != null)
        {
            return empireContestant.EmpireIndex == empire.Index;
        }

        return false;
    }

    public bool IsOwnedBy(Alliance alliance)
    {
        ConstellationOwnershipAllianceContestant allianceContestant = this.CurrentOwner as ConstellationOwnershipAllianceContestant;
        if (allianceContestant != null)
        {
            return allianceContestant.AllianceGUID == alliance.GUID;
        }

        return false;
    }

    public bool HasOwnershipBenefits(Empire empire)
    {
        if (this.CurrentOwner != null)
        {
            return this.CurrentOwner.IsPartOfContestant(empire.Index);
        }

        return false;
    }

    public void BuildContestants()
    {
        // Bonuses come off the old owner's colonies before the slots that identify it are wiped.
        this.CancelCurrentOwnership();
        Array.Clear(this.contestants, 0, this.contestants.Length);

        IAllianceRepositoryService alos = this.client.AllianceRepository;
        if (alos != null)
        {
            foreach (Alliance alliance in alos)
            {
                this.FindAllianceContestant(alliance, true);
            }
        }

        // Slots not claimed by an alliance get a fresh single-empire contestant.
        for (int i = 0; i < this.contestants.Length; i++)
        {
            if (this.contestants[i] == null)
            {
                MajorEmpire empire = this.client.Game.Empires[i] as MajorEmpire;
                this.contestants[i] = new ConstellationOwnershipEmpireContestant(empire);
            }
        }
    }

    /// <summary>
    /// Recounts colonies, then settles the owner. The holder loses when another contestant has
    /// strictly more colonies or when it falls below MinimalColoniesCount without holding every key system. A new owner needs the
    /// unique top count and must reach MinimalColoniesCount or hold every key system.
    /// </summary>
    public void Update()
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepository = this.client.ColonizedStarSystemRepository;
        Game game = this.client.Game;

        // The return value is the number of key star systems; with none, nothing is decided and
        // the published counts keep their previous values.
        int ownershipThreshold = this.UpdateOwnershipContestantsCount(colonizedStarSystemRepository);
        if (ownershipThreshold > 0)
        {
            ConstellationOwnershipContestant mock = this.CurrentOwner;
            ConstellationOwnershipContestant expression;
            bool colorStatus;
            this.FindBestCandidate(out expression, out colorStatus);
            if (expression != null)
            {
                // With an existing owner, only empires newly covered by the leader are notified.
                // Example: owner alliance [1, 2] and leader [2, 3] notify only empire 3.
                int[] indicesDest = (mock == null) ? expression.GetContestantIndices() : this.GetNextContestantIndicesNotInPreviousContestant(mock, expression);

                if (mock != null)
                {
                    // The holder is dropped if outscored, or if it is both below
                    // MinimalColoniesCount and short of some key system; a tie leaves it in place.
                    // Example: with 2 key systems and minimum 3, a holder of both is kept.
                    if (mock.ColoniesCountAccumulator < expression.ColoniesCountAccumulator || (mock.ColoniesCountAccumulator < this.client.MinimalColoniesCount && mock.ColoniesCountAccumulator < ownershipThreshold))
                    {
                        this.CancelCurrentOwnership();
                        this.NotifyEvent(mock.GetContestantIndices(), true, false);
                    }
                }

                // A tie for the top count blocks any transfer, and a leader that already owns is
                // not re-applied.
                if (!colorStatus && mock != expression)
                {
                    // Example: 5 key systems, minimum 3, a leader with 3 against a runner-up with
                    // 1 takes ownership; with only 2 key systems, holding both is enough.
                    bool fullOwnership = expression.ColoniesCountAccumulator == ownershipThreshold;
                    bool minimalCondition = expression.ColoniesCountAccumulator >= this.client.MinimalColoniesCount;
                    if (minimalCondition || fullOwnership)
                    {
                        this.ApplyCurrentOwnership(expression, colonizedStarSystemRepository);
                        this.NotifyEvent(indicesDest, false, false);
                    }
                }
            }

            // Counts are published only after the decision, which reads the accumulators; a shared
            // alliance object validates once per slot, and its dirty flag makes the repeats cheap.
            Array.ForEach<ConstellationOwnershipContestant>(this.contestants, c => c.ValidateAcc());
        }
    }

    public void CancelCurrentOwnership(bool silent = false)
    {
        if (this.CurrentOwner != null)
        {
            IColonizedStarSystemRepositoryService colonizedStarSystemRepository = this.client.ColonizedStarSystemRepository;
            Constellation constellation = this.Constellation;
            // Bonus descriptors come off only the owner's colonies on the key systems.
            foreach (StarSystemNode node in constellation.StarSystemNodesToColonizeForConstellationOwnership)
            {
                ColonizedStarSystem ccp = null;
                if (colonizedStarSystemRepository.TryGetColony(node.NodePosition, out ccp) && this.CurrentOwner.BelongsToContestant(ccp))
                {
                    for (int i = 0; i < this.ColonyBonusSimulationDescriptors.Length; i++)
                    {
                        ccp.RemoveDescriptor(this.ColonyBonusSimulationDescriptors[i]);
                    }
                }
            }
        }

        this.CurrentOwner = null;
    }

    public void NotifyColonyUpdate(ColonizedStarSystem colony, System.ComponentModel.CollectionChangeAction action)
    {
        // Only adjusts descriptors for a colony in this constellation that belongs to the current
        // owner; it does not recount or change ownership, and actions other than Add and Remove
        // are ignored.
        bool isConstellation = colony != null && colony.Node.Constellation == this.Constellation;
        bool isOwner = isConstellation && this.CurrentOwner != null && this.CurrentOwner.BelongsToContestant(colony);
        if (isConstellation && isOwner)
        {
            if (action == System.ComponentModel.CollectionChangeAction.Add)
            {
                for (int i = 0; i < this.ColonyBonusSimulationDescriptors.Length; i++)
                {
                    colony.AddDescriptor(this.ColonyBonusSimulationDescriptors[i], false);
                }
            }
            else if (action == System.ComponentModel.CollectionChangeAction.Remove)
            {
                for (int i = 0; i < this.ColonyBonusSimulationDescriptors.Length; i++)
                {
                    colony.RemoveDescriptor(this.ColonyBonusSimulationDescriptors[i]);
                }
            }
        }
    }
    #endregion

    #region IConstellationOwnershipStatus Members

    bool IConstellationOwnershipStatus.HasOwner()
    {
        return this.CurrentOwner != null;
    }

    bool IConstellationOwnershipStatus.IsOwnedBy(Empire empire)
    {
        if (this.CurrentOwner != null)
        {
            return this.CurrentOwner.IsPartOfContestant(empire.Index);
        }

        return false;
    }

    Empire IConstellationOwnershipStatus.GetMostExpandedEmpire()
    {
        if (this.CurrentOwner != null)
        {
            int empireIndex = this.CurrentOwner.FindMostExpandedEmpire();
            // For an alliance this is the member cached at the last validation; -1 or an index
            // outside the major empires yields null.
            if (0 <= empireIndex && empireIndex < this.client.Game.MajorEmpiresCount)
            {
                return this.client.Game.Empires[this.CurrentOwner.FindMostExpandedEmpire()];
            }
        }

        return null;
    }

    int IConstellationOwnershipStatus.GetColoniesCount(Empire empire)
    {
        // For an alliance member this is the whole alliance's validated count, since all members
        // share one contestant.
        return this.contestants[empire.Index].ColoniesCount;
    }

    int IConstellationOwnershipStatus.GetOwnershipThreshold()
    {
        if (this.CurrentOwner != null)
        {
            // Colonies needed to outscore the owner. Example: an owner with 3 gives 4; with no
            // owner, 2 key systems and minimum 3 give 2.
            return this.CurrentOwner.ColoniesCount + 1;
        }
         
        return Mathf.Min(this.Constellation.StarSystemNodesToColonizeForConstellationOwnershipCount, this.client.MinimalColoniesCount);
    }

    string IConstellationOwnershipStatus.GetLocalizedOwner(out Color color)
    {
        // Alliance owners report white; empire owners report their GUI color.
        color = Color.white;
        return (this.CurrentOwner != null) ? this.CurrentOwner.GetLocalizedName(out color, client) : null;
    }

    public List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> GetEffectsDescription()
    {
        List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> lalaland = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
        // Parses the bonus descriptors as they apply to colonized star systems, then clears On on
        // every description before returning the list.
        simulationEffectParser.ParseSimulationDescriptors(this.ColonyBonusSimulationDescriptors, ref lalaland, "ClassColonizedStarSystem");
        for (int i = 0; i < lalaland.Count; i++)
        {
            lalaland[i].On = null;
        }

        return lalaland;
    }
    #endregion
    /// <summary>
    /// When integration is true, the alliance contestant is refreshed or created and mapped onto
    /// its members' slots. If that alliance already owns, the bonus is re-applied so that colonies
    /// of new members get descriptors, and counts are refreshed without an ownership vote or
    /// notifications.
    /// </summary>
    public void NotifyAllianceUpdate(Alliance alliance, MajorEmpire empire, bool integration)
    {
        if (integration)
        {
            ConstellationOwnershipAllianceContestant allianceContestant = this.FindAllianceContestant(alliance, true);
            ConstellationOwnershipAllianceContestant currentOwner = this.CurrentOwner as ConstellationOwnershipAllianceContestant;
            if (currentOwner != null && currentOwner.AllianceGUID == alliance.GUID)
            {
                // Cancel then re-apply strips and restores descriptors under the refreshed
                // membership; OnOwnerChanged still fires for each step.
                this.CancelCurrentOwnership(true);
                this.ApplyCurrentOwnership(allianceContestant, this.client.ColonizedStarSystemRepository, true);
                this.UpdateOwnershipContestantsCount(this.client.ColonizedStarSystemRepository);
                Array.ForEach<ConstellationOwnershipContestant>(this.contestants, c => c.ValidateAcc());
            }
            else
            {
                this.Update();
            }
        }
        else
        {
            // Otherwise the existing alliance contestant is refreshed but never created; with a
            // single member left, the alliance loses any ownership it held and each member gets
            // its own contestant.
            this.FindAllianceContestant(alliance, false);
            if (alliance.EmpireCount == 1)
            {
                ConstellationOwnershipAllianceContestant currentOwner = this.CurrentOwner as ConstellationOwnershipAllianceContestant;
                if (currentOwner != null)
                {
                    if (currentOwner.AllianceGUID == alliance.GUID)
                    {
                        this.CancelCurrentOwnership(true);
                    }
                }

                foreach (AllianceEmpire ae in alliance)
                {
                    this.FindEmpireContestant((MajorEmpire)ae.Empire, true);
                }
            }

            // The given empire's slot may still hold the alliance object; this gives it its own
            // contestant before the recount.
            this.FindEmpireContestant(empire, true);
            this.Update();
        }
    }

    private ConstellationOwnershipEmpireContestant FindEmpireContestant(MajorEmpire empire, bool forceCreate)
    {
        ConstellationOwnershipEmpireContestant empireContestant = null;
        for (int i = 0; i < this.contestants.Length; i++)
        {
            ConstellationOwnershipEmpireContestant contestant = this.contestants[i] as ConstellationOwnershipEmpireContestant;
            if (contestant != null && contestant.EmpireIndex == empire.Index)
            {
                empireContestant = contestant;
                break;
            }
        }

        if (forceCreate && empireContestant == null)
        {
            empireContestant = new ConstellationOwnershipEmpireContestant(empire);
            // The new contestant overwrites whatever the slot held, such as an alliance object.
            this.contestants[empire.Index] = empireContestant;
        }

        return empireContestant;
    }

    private ConstellationOwnershipAllianceContestant FindAllianceContestant(Alliance alliance, bool forceCreate)
    {
        ConstellationOwnershipAllianceContestant allianceContestant = null;
        for (int i = 0; i < this.contestants.Length; i++)
        {
            ConstellationOwnershipAllianceContestant contestant = this.contestants[i] as ConstellationOwnershipAllianceContestant;
            if (contestant != null && contestant.AllianceGUID == alliance.GUID)
            {
                allianceContestant = contestant;
                break;
            }
        }

        // An existing contestant always has its member list refreshed, which also resets its
        // per-member counts.
        if (allianceContestant == null)
        {
            if (forceCreate)
            {
                allianceContestant = new ConstellationOwnershipAllianceContestant(alliance);
            }
        }
        else
        {
            allianceContestant.UpdateAlliance(alliance);
        }

        // Only current members' slots are written; slots of former members keep the old object
        // until the caller replaces them.
        if (allianceContestant != null)
        {
            int[] indices = allianceContestant.GetContestantIndices();
            for (int j = 0; j < indices.Length; j++)
            {
                this.contestants[indices[j]] = allianceContestant;
            }
        }

        return allianceContestant;
    }

    private void FindBestCandidate(out ConstellationOwnershipContestant bestCandidate, out bool equalityFound)
    {
        bestCandidate = null;
        equalityFound = false;
        for (int i = 0; i < this.contestants.Length; i++)
        {
            ConstellationOwnershipContestant contestant = this.contestants[i];
            // Ties count only between distinct objects, so an alliance spread over several slots
            // never ties with itself, and a later strictly higher count clears the flag. Example:
            // alliance 2, empire 1, same alliance 2 gives no tie; two separate empires at 2 do.
            if (bestCandidate == null || contestant.ColoniesCountAccumulator > bestCandidate.ColoniesCountAccumulator)
            {
                bestCandidate = this.contestants[i];
                equalityFound = false;
            }
            else if (bestCandidate != contestant && contestant.ColoniesCountAccumulator == bestCandidate.ColoniesCountAccumulator)
            {
                equalityFound = true;
            }
        }
    }

    private void ApplyCurrentOwnership(ConstellationOwnershipContestant contestant, IColonizedStarSystemRepositoryService colonizedStarSystemRepository, bool silent = false)
    {
        // The owner is set first because the loop below calls BelongsToContestant on CurrentOwner.
        this.CurrentOwner = contestant;
        Constellation constellation = this.Constellation;
        foreach (StarSystemNode node in constellation.StarSystemNodesToColonizeForConstellationOwnership)
        {
            ColonizedStarSystem ccp = null;
            if (colonizedStarSystemRepository.TryGetColony(node.NodePosition, out ccp) && this.CurrentOwner.BelongsToContestant(ccp))
            {
                for (int i = 0; i < this.ColonyBonusSimulationDescriptors.Length; i++)
                {
                    ccp.AddDescriptor(this.ColonyBonusSimulationDescriptors[i], false);
                }
            }
        }
    }

    private void NotifyEvent(int[] contestants, bool playerLost, bool hadPreviousContestant)
    {
        // Uses the global event service rather than the client's, and skips indices that have no
        // GUI empire.
        IEventService eventService = Services.GetService<IEventService>();
        Diagnostics.AssertNotNull(eventService);
        for (int i = 0; i < contestants.Length; i++)
        {
            if (Gui.GuiWrapperProviderService.GetGuiEmpire(contestants[i]) != null)
            {
                Empire empire = Gui.GuiWrapperProviderService.GetGuiEmpire(contestants[i]).Empire;
                eventService.Notify(new EventConstellationOwnerChanged(empire, this.Constellation, playerLost, hadPreviousContestant));
            }
        }
    }

    private int[] GetNextContestantIndicesNotInPreviousContestant(ConstellationOwnershipContestant previousContestant, ConstellationOwnershipContestant nextContestant)
    {
        int[] indicesSrc = previousContestant.GetContestantIndices();
        int[] indicesDest = nextContestant.GetContestantIndices();
        // Except also drops duplicate indices from the result.
        return indicesDest.Except(indicesSrc).ToArray<int>();
    }

    private int UpdateOwnershipContestantsCount(IColonizedStarSystemRepositoryService colonizedStarSystemRepository)
    {
        Constellation constellation = this.Constellation;
        int nodeCount = 0;
        // Every accumulator is reset before counting; an alliance object is reset once per slot it
        // occupies, which is harmless since no increments happen in between.
        Array.ForEach<ConstellationOwnershipContestant>(this.contestants, c => c.ResetAcc());
        if (colonizedStarSystemRepository != null)
        {
            foreach (StarSystemNode node in constellation.StarSystemNodesToColonizeForConstellationOwnership)
            {
                // Counts every key node, colonized or not; this total is the threshold Update
                // compares against.
                nodeCount++;
                ColonizedStarSystem colony = null;
                if (colonizedStarSystemRepository.TryGetColony(node.NodePosition, out colony))
                {
                    int colonyEmpireIndex = colony.Empire.Index;
                    if (0 <= colonyEmpireIndex && colonyEmpireIndex < this.contestants.Length)
                    {
                        // The colony's empire index selects both the slot and the detail entry, so
                        // an alliance credits the specific member that holds the colony.
                        this.contestants[colonyEmpireIndex].IncrementAcc(colonyEmpireIndex);
                    }
                }
            }
        }

        return nodeCount;
    }

    private void Constellation_OnExplorationChanged(object sender, EntityExplorationStateChangedEventArgs args)
    {
        // A reveal by any empire triggers a full Update; the event arguments are not checked for
        // which empire.
        if (args.State >= EntityExploration.State.Revealed)
        {
            this.Update();
        }
    }

    private void OnOwnershipChanged()
    {
        if (this.OnOwnerChanged != null)
        {
            this.OnOwnerChanged();
        }
    }
}
