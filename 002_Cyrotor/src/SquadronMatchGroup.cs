/*
 * Keeps the contenders of one side of a squadron match, keyed by encounter entity GUID, together
 * with the group's role and its leader. SquadronMatch registers contenders here, changes their
 * status by list index, and removes them by status or all at once. Each removal raises
 * ContenderLeft and adds an unregister report instruction. The group also listens to every
 * contender's StatusChanged, so a contender whose entity stops being Alive becomes Escaping.
 * GetSpeed, GetPosition and GetHealth summarize the group as its slowest speed, mean position and
 * total health.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class SquadronMatchGroup : IDisposable
{
    //
    // Enums
    //

    public enum GroupRole
    {
        Attacker,
        Defender,
        Duelist
    }


    public enum ContenderStatus
    {
        Undefined,
        Registered,
        Active,
        TryingToEscape,
        Escaping
    }

    //
    // Structures
    //

    public struct ContenderSetup
    {
        public ISquadronMatchContender Contender;
        public SquadronMatchGroup.GroupRole Role;

        public ContenderSetup(ISquadronMatchContender contender, SquadronMatchGroup.GroupRole role)
        {
            this.Contender = contender;
            this.Role = role;
        }
    }


    /// <summary>
    /// Held by value in the list, so a status change replaces the whole element.
    /// </summary>
    public struct MatchContender
    {
        public ISquadronMatchContender Contender;
        public SquadronMatchGroup.ContenderStatus Status;

        /// <summary>
        /// New contenders start as Registered, which keeps them out of solving phases until their
        /// status is set to Active.
        /// </summary>
        public MatchContender(ISquadronMatchContender contender) :
        this(contender, SquadronMatchGroup.ContenderStatus.Registered)
        {
        }

        public MatchContender(ISquadronMatchContender contender, SquadronMatchGroup.ContenderStatus status)
        {
            this.Contender = contender;
            this.Status = status;
        }

        public bool CanTakePartInMatchSolvingPhase
        {
            get
            {
                // Registered and Escaping contenders sit out phases. TryingToEscape ones still
                // count for CanPerformPhaseSolving and can be chosen as targets.
                return this.Status == SquadronMatchGroup.ContenderStatus.Active || this.Status == SquadronMatchGroup.ContenderStatus.TryingToEscape;
            }
        }

    }

    //
    // Fields
    //

    private bool disposed;

    private List<MatchContender> involvedContenders = new List<MatchContender>();

    //
    // Events
    //

    public event EventHandler<SquadronMatchContenderLeftEventArgs> ContenderLeft;

    //
    // Properties
    //

    public bool CanAttack
    {
        get
        {
            // Attackers and duelists attack; only Defender groups are skipped by
            // ComputeSolvingPhase.
            return this.Role != SquadronMatchGroup.GroupRole.Defender;
        }
    }


    public bool CanDodge
    {
        get
        {
            return true;
        }
    }


    public GameEntityGUID GroupEncounterGUID { get; private set; }


    public SquadronMatchGroup.GroupRole Role { get; private set; }


    public ISquadronMatchContender Leader { get; private set; }


    /// <summary>
    /// An empty group makes the whole match invalid.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return this.involvedContenders.Count > 0;
        }
    }


    /// <summary>
    /// The live list is returned, so callers index into it and change it directly.
    /// </summary>
    public List<SquadronMatchGroup.MatchContender> InvolvedContenders
    {
        get
        {
            return this.involvedContenders;
        }
    }

    //
    // Constructor
    //

    public SquadronMatchGroup(GameEntityGUID groupEncounterGUID, SquadronMatchGroup.GroupRole role)
    {
        this.GroupEncounterGUID = groupEncounterGUID;
        this.Role = role;
    }

    //
    // Methods
    //

    public float GetSpeed()
    {
        // The group moves at its slowest member: speeds 3 and 5 give 3, and an empty group gives
        // 0.
        int involvedContendersCount = this.involvedContenders.Count;
        if (involvedContendersCount > 0)
        {
            float groupSpeed = float.MaxValue;
            for (int i = 0; i < involvedContendersCount; i++)
            {
                float ssp = this.involvedContenders[i].Contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Speed);
                if (ssp < groupSpeed)
                {
                    groupSpeed = ssp;
                }
            }
            return groupSpeed;
        }
        return 0f;
    }


    public Vector3 GetPosition()
    {
        Vector3 position = Vector3.zero;
        int involvedContenderCount = this.involvedContenders.Count;

        if (involvedContenderCount > 0)
        {
            for (int contenderIndex = 0; contenderIndex < involvedContenderCount; contenderIndex++)
            {
                position += this.involvedContenders[contenderIndex].Contender.Position;
            }
            // Mean of contender positions: three contenders at x = 0, 3 and 6 give x = 3. An empty
            // group stays at zero.
            position /= involvedContenderCount;
        }
        return position;
    }


    public float GetHealth()
    {
        // Sum of contender health, which is 0 for an empty group.
        float health = 0f;
        int contenderCount = this.involvedContenders.Count;

        for (int contenderIndex = 0; contenderIndex < contenderCount; contenderIndex++)
        {
            health += this.involvedContenders[contenderIndex].Contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Health);
        }

        return health;
    }


    public void Dispose()
    {
        this.Dispose(true);
    }


    public void RegisterContender(ISquadronMatchContender contender)
    {
        if (contender == null)
        {
            return;
        }
        // Membership is by EncounterEntityGUID, so registering the same entity twice adds it once
        // and subscribes once.
        if (!this.ContainsContender(contender))
        {
            this.involvedContenders.Add(new SquadronMatchGroup.MatchContender(contender));
            contender.StatusChanged += this.Contender_StatusChanged;
            if (this.Leader == null)
            {
                // The first contender registered becomes leader, and no later one replaces it
                // while it stays.
                this.Leader = contender;
            }
        }
    }
    public void UnregisterContender(ISquadronMatchContender contender, SquadronMatch match, IEncounterReportInstructionsContainer instructionsContainer)
    {
        if (contender == null)
        {
            return;
        }
        // Only a contender that was actually removed is unsubscribed, announced and reported; an
        // unknown one is ignored.
        if (this.RemoveContender(contender))
        {
            contender.StatusChanged -= this.Contender_StatusChanged;
            this.OnContenderLeft(contender);

            // ContenderLeft is raised before the leader is cleared. The leader is not reassigned,
            // so Leader stays null until another contender is registered.
            if (this.Leader == contender)
            {
                this.Leader = null;
            }

            instructionsContainer.AddInstruction(new EncounterReportInstruction_UnregisterSquadronMatchContender(instructionsContainer.LastInstructionStartTime, match.MatchGUID, contender));
        }
    }


    public void SetContenderStatus(int contenderIndex, SquadronMatchGroup.ContenderStatus newStatus)
    {
        if (contenderIndex >= 0 && contenderIndex < this.involvedContenders.Count)
        {
            // The list indexer returns a copy of the struct, so the element is overwritten with a
            // new MatchContender. Out-of-range indexes, including -1, are ignored.
            if (this.involvedContenders[contenderIndex].Status != newStatus)
            {
                this.involvedContenders[contenderIndex] = new SquadronMatchGroup.MatchContender(this.involvedContenders[contenderIndex].Contender, newStatus);
            }
        }
    }


    public bool ContainsContender(ISquadronMatchContender contender)
    {
        return this.GetContenderIndex(contender) >= 0;
    }


    public bool RemoveContender(ISquadronMatchContender contender)
    {
        int contenderIndex = this.GetContenderIndex(contender);
        if (contenderIndex >= 0)
        {
            this.involvedContenders.RemoveAt(contenderIndex);
            return true;
        }
        return false;
    }


    public void UnregisterContendersByStatus(SquadronMatchGroup.ContenderStatus contenderStatus, SquadronMatch match, IEncounterReportInstructionsContainer instructionsContainer)
    {
        // Walking backwards keeps the remaining indexes valid as matching entries are removed.
        for (int contenderIndex = this.involvedContenders.Count - 1; contenderIndex >= 0; contenderIndex--)
        {
            if (this.involvedContenders[contenderIndex].Status == contenderStatus)
            {
                ISquadronMatchContender contender = this.involvedContenders[contenderIndex].Contender;
                this.UnregisterContender(contender, match, instructionsContainer);
            }
        }
    }


    public void UnregisterAllContenders(SquadronMatch match, IEncounterReportInstructionsContainer instructionsContainer)
    {
        // Each contender raises ContenderLeft and gets an unregister report instruction, in
        // reverse registration order.
        for (int contenderIndex = this.involvedContenders.Count - 1; contenderIndex >= 0; contenderIndex--)
        {
            ISquadronMatchContender contender = this.involvedContenders[contenderIndex].Contender;
            this.UnregisterContender(contender, match, instructionsContainer);
        }
        this.involvedContenders.Clear();
        this.Leader = null;
    }


    public int GetContenderIndex(ISquadronMatchContender contender)
    {
        for (int involvedIndex = 0; involvedIndex < this.involvedContenders.Count; involvedIndex++)
        {
            // Contenders match by EncounterEntityGUID, not by reference, and -1 means not found.
            if (this.involvedContenders[involvedIndex].Contender.EncounterEntityGUID == contender.EncounterEntityGUID)
            {
                return involvedIndex;
            }

        }
        return -1;
    }

    //
    // Private methods
    //

    private void OnContenderLeft(ISquadronMatchContender contender)
    {
        if (ContenderLeft != null)
        {
            // The group's role travels with the contender, so listeners know which side lost it.
            ContenderLeft(this, new SquadronMatchContenderLeftEventArgs(contender, Role));
        }
    }


    private void Contender_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
    {
        // Any entity status other than Alive marks the contender Escaping. An entity not in this
        // group gives index -1 and is ignored.
        if (args.NewStatus != EncounterEntityStatus.Alive)
        {
            int contenderIndex = this.GetContenderIndex(args.Entity as ISquadronMatchContender);
            this.SetContenderStatus(contenderIndex, ContenderStatus.Escaping);
        }
    }


    /// <summary>
    /// Disposal only detaches the StatusChanged handlers and empties the list. Unlike
    /// UnregisterAllContenders, it raises no ContenderLeft and adds no report instructions.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            for (int c = this.involvedContenders.Count - 1; c >= 0; c--)
            {
                this.involvedContenders[c].Contender.StatusChanged -= this.Contender_StatusChanged;
            }
            this.involvedContenders.Clear();
            this.Leader = null;
            this.disposed = true;
        }
    }
}
