/*
 * Maps game object types to synchronization contracts and gives each new contract a sequential id.
 * Contracts are kept both by type and in a list under one lock, and a contract is added only after
 * its Initialize succeeds, so the counter value given to a new contract equals its position in the
 * list. Lookups work by type or by id, and registration from a message first resolves the game
 * object from its URI segments. Initialize must run before registering from a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.AI.Common.IO.Contract;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.AI.Common.IO.Sync;
using Flags = Cyrotor.Diagnostics.Flags;

public class AISyncContractController
{
    #region Fields

    /// <summary>
    /// Incremented only after a contract is stored, so a failed registration does not use up a
    /// number.
    /// </summary>
    private int nextContractId;

    private Cyrotor.WeakReference<IUriService> uriService;

    private Dictionary<Type, SyncContract> contractByType = new Dictionary<Type, SyncContract>();

    private List<SyncContract> contracts = new List<SyncContract>();

    #endregion

    #region Methodes

    public void Initialize()
    {
        this.uriService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IUriService>();
    }

    public void Release()
    {
        this.uriService = null;
    }

    public bool TryGetContract(Type objectType, out int contractId, out SyncContract contract)
    {
        contractId = -1;
        contract = null;

        // The id lookup below takes the same lock, which keeps the dictionary and the list
        // consistent with each other.
        lock (this.contractByType)
        {
            if (this.contractByType.TryGetValue(objectType, out contract))
            {
                contractId = contract.GameplayContractId;
            }
        }

        // Success is judged by a non-negative id, not by the dictionary hit alone.
        return contractId >= 0;
    }

    public bool TryGetContract(int contractId, out SyncContract contract)
    {
        contract = null;

        lock (this.contractByType)
        {
            // Out-of-range ids, including the -1 returned by a failed registration, give false.
            if (contractId < 0 || contractId >= this.contracts.Count)
            {
                return false;
            }

            contract = this.contracts[contractId];
        }

        return contract != null;
    }

    public int GetOrRegisterContract(SyncContractMessage message)
    {
        Type objectType;
        try
        {
            // Only the first object the URI service returns for the segments decides the type; if
            // none is found, -1 is returned and the contract is ignored.
            object uriObject = this.uriService.Target.GetObjects(message.Segments).FirstOrDefault();
            if (uriObject == null)
            {
                Cyrotor.Diagnostics.Log(Flags.AI, "Can't found any object for uri '{0}'.", message.Uri);
                return -1; // Ignore this synchronized contract.
            }
            objectType = uriObject.GetType();
        }
        catch (Exception ex)
        {
            Cyrotor.Diagnostics.LogException(Flags.AI, ex);
            Cyrotor.Diagnostics.LogError(Flags.AI, "Failed to retrieve any object for uri '{0}'.", message.Uri);
            return -1;
        }

        return this.GetOrRegisterContract(objectType, message.ContractSpecifications, message.AIType);
    }

    public int GetOrRegisterContract(Type objectType, GameEventSyncContractMessage message)
    {
        return this.GetOrRegisterContract(objectType, message.ContractSpecifications, message.AIType);
    }

    private int GetOrRegisterContract(Type objectType, List<SnapshotSpecification> specifications, Type aiType)
    {
        SyncContract contract;

        lock (this.contractByType)
        {
            // An existing contract for the type is reused, and the new specifications are ignored.
            if (this.contractByType.TryGetValue(objectType, out contract))
            {
                return contract.GameplayContractId;
            }

            contract = new SyncContract(this.nextContractId);
            try
            {
                Cyrotor.Diagnostics.Log(Flags.AI, "Game object '{0}' map to AI snapshot '{1}'", objectType.Name, aiType.Name);
                contract.Initialize(objectType, specifications, aiType);
                this.contracts.Add(contract);
                this.contractByType.Add(objectType, contract);
            }
            catch (Exception ex)
            {
                // On failure the contract is neither stored nor counted, and -1 is returned.
                Cyrotor.Diagnostics.LogException(Flags.AI, ex);
                return -1;
            }

            ++this.nextContractId;
        }

        return contract.GameplayContractId;
    }

    #endregion
}
