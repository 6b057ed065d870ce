// Stand-in for the AI module's messages (namespace Cyrotor.AI.Common.IO.Messages): what the AI and the game
// send each other, with the data each side fills in.
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.AI.Common.DataStructure;
using Cyrotor.AI.Common.IO.Contract;
using Cyrotor.AI.Common.IO.Sync;

namespace Cyrotor.AI.Common.IO.Messages
{
    /// <summary>
    /// The answer to an order the AI asked for: the game's own order responses (PostOrderResponse,
    /// value for value, which the game casts), then the two the AI link gives itself (Failed when no
    /// order could be made, Executed when it was applied at once).
    /// </summary>
    public enum OrderResponse
    {
        Undefined,
        Processed,
        AuthenticationHasFailed,
        PreprocessHasFailed,
        Blocked,
        Rejected,
        Failed,
        Executed,
    }

    internal static class UriSegments
    {
        public static string[] Split(string uri)
        {
            return (uri ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    /// <summary>
    /// A change of state: from the AI, the state it reached (the game acknowledges it); from the
    /// game, the state it asks the AI to reach.
    /// </summary>
    public class AISignalMessage : Message
    {
        public AIState Signal { get; set; }

        public bool Acknowledge { get; set; }
    }

    /// <summary>
    /// The game tells the AI whether a human plays the empire at EmpireIndex (false hands it to the
    /// AI); the AI marks it done once its execution mode follows.
    /// </summary>
    public class ChangePlayerStateMessage : Message
    {
        public ChangePlayerStateMessage(int empireIndex, bool isHuman)
        {
            this.EmpireIndex = empireIndex;
            this.IsHuman = isHuman;
        }

        public int EmpireIndex { get; private set; }

        public bool IsHuman { get; private set; }
    }

    public class AIPlayerExecutionModeChangeMessage : Message
    {
        public int PlayerEmpireIndex { get; set; }

        public AIPlayerExecutionMode LastExecutionMode { get; set; }

        public AIPlayerExecutionMode NewExecutionMode { get; set; }
    }

    /// <summary>
    /// The game asks a module for the files it saves with the game: FileNames[i] holds Streams[i].
    /// </summary>
    public class SaveContentRequestMessage : Message
    {
        public string[] FileNames { get; set; }

        public MemoryStream[] Streams { get; set; }
    }

    /// <summary>
    /// A module asks for one of its files in the loaded save; the game sets Stream when it is found.
    /// </summary>
    public class LoadContentRequestMessage : Message
    {
        public string FileName { get; set; }

        public string FileNameFallback { get; set; }

        public MemoryStream Stream { get; set; }
    }

    /// <summary>
    /// Something the AI does for the empire at EmpireIndex.
    /// </summary>
    public abstract class ActionMessage : Message
    {
        public int EmpireIndex { get; set; }
    }

    /// <summary>
    /// An action the game carries out as an order; TicketNumber is the order's, Response its answer.
    /// </summary>
    public abstract class BaseOrderMessage : ActionMessage
    {
        public ulong TicketNumber { get; set; }

        public OrderResponse Response { get; set; }

        public override string ToString()
        {
            return string.Format("{0} empire {1} ticket {2} {3}", base.ToString(), this.EmpireIndex, this.TicketNumber, this.Response);
        }
    }

    /// <summary>
    /// An order named by its authentication path, made with the constructor that takes Parameters.
    /// </summary>
    public class OrderMessage : BaseOrderMessage
    {
        public string OrderAuthenticationPath { get; set; }

        public object[] Parameters { get; set; }
    }

    /// <summary>
    /// An order whose answer names the game entity it made (AnswerGuid).
    /// </summary>
    public abstract class OrderWithGuidAnswerMessage : BaseOrderMessage
    {
        public ulong AnswerGuid { get; set; }
    }

    public class OrderCreateShipDesignMessage : OrderWithGuidAnswerMessage
    {
        public string ShipHull { get; set; }

        public string ShipRole { get; set; }

        public uint ShipModelID { get; set; }

        public string UserName { get; set; }

        public bool UseDefaultLayout { get; set; }

        /// <summary>
        /// The module for each slot of the layout, by slot index; empty where the slot stays empty.
        /// </summary>
        public string[] ModuleBySlot { get; set; }
    }

    public class OrderSubmitEncounterContenderSetupMessage : BaseOrderMessage
    {
        public ulong EncounterGuid { get; set; }
    }

    public class StartEntityActionMessage : BaseOrderMessage
    {
        public string EntityActionDefinitionName { get; set; }

        public ulong InitiatorGuid { get; set; }

        public object[] Parameters { get; set; }

        public ulong EntityActionGuid { get; set; }
    }

    public class CancelEntityActionMessage : BaseOrderMessage
    {
        public ulong EntityActionGuid { get; set; }

        public ulong InitiatorGuid { get; set; }

        public string EntityActionDefinitionName { get; set; }
    }

    /// <summary>
    /// A change the AI makes to the setup of an encounter it takes part in.
    /// </summary>
    public abstract class EncounterMessage : ActionMessage
    {
        public ulong EncounterGuid { get; set; }
    }

    public class ChangeEncounterPlayMessage : EncounterMessage
    {
        public string PlayDefinitionName { get; set; }

        public bool Retreat { get; set; }
    }

    public class ChangeEncounterGarrisonInvolvedMessage : EncounterMessage
    {
        public int ContenderIndex { get; set; }

        public ulong GarrisonGuid { get; set; }

        public bool IsInvolved { get; set; }
    }

    /// <summary>
    /// The AI opens a negotiation (or a demand) with OtherEmpireIndex; the game answers with the
    /// contract it made and how its creation went (a value of the game's own result type).
    /// </summary>
    public class CreateDiplomaticContractMessage : Message
    {
        public int EmpireIndex { get; set; }

        public int OtherEmpireIndex { get; set; }

        public bool IsDemand { get; set; }

        public uint TicketNumber { get; set; }

        public object CreationResult { get; set; }

        public ulong ContractGuid { get; set; }
    }

    public class ChangeDiplomaticContractTermsCollectionMessage : Message
    {
        public int EmpireWhichProposesIndex { get; set; }

        public ulong ContractGuid { get; set; }

        public TermData[] Terms { get; set; }

        public ulong TicketNumber { get; set; }

        public OrderResponse Response { get; set; }
    }

    /// <summary>
    /// The messages that keep the AI's snapshots of game objects in step, through sync contracts.
    /// </summary>
    public abstract class SyncMessage : Message
    {
    }

    /// <summary>
    /// The AI maps the objects at Uri to its snapshot type AIType; the game answers with the id of
    /// the contract (-1 if none).
    /// </summary>
    public class SyncContractMessage : SyncMessage
    {
        public string Uri { get; set; }

        public string[] Segments
        {
            get { return UriSegments.Split(this.Uri); }
        }

        public Type AIType { get; set; }

        public List<SnapshotSpecification> ContractSpecifications { get; set; }

        public int ContractId { get; set; }
    }

    /// <summary>
    /// The AI maps the game events of type TypeId (a class name) to its snapshot type AIType.
    /// </summary>
    public class GameEventSyncContractMessage : SyncMessage
    {
        public string TypeId { get; set; }

        public Type AIType { get; set; }

        public List<SnapshotSpecification> ContractSpecifications { get; set; }
    }

    /// <summary>
    /// The AI asks the game to copy the object at Uri into its snapshot AIInstance.
    /// </summary>
    public class ExecuteSyncContractMessage : SyncMessage
    {
        public int ContractId { get; set; }

        public string Uri { get; set; }

        public string[] Segments
        {
            get { return UriSegments.Split(this.Uri); }
        }

        public object AIInstance { get; set; }

        public SyncContract.SynchronizationTypeFlag Flag { get; set; }
    }

    /// <summary>
    /// The game forwards a game event: the AI makes a snapshot (AIInstance) of the contract's AI type,
    /// the game fills it.
    /// </summary>
    public class ExecuteEventSyncContractMessage : SyncMessage
    {
        public Type GameplayType { get; private set; }

        public object AIInstance { get; set; }

        public void Init(Type gameplayType)
        {
            this.GameplayType = gameplayType;
            this.AIInstance = null;
        }

        public override void Reset()
        {
            base.Reset();
            this.GameplayType = null;
            this.AIInstance = null;
        }
    }

    /// <summary>
    /// The objects at Uri, as JSON, in ContentStream.
    /// </summary>
    public class RestRequestMessage : GameStateSyncMessage
    {
        public string Uri { get; set; }

        public string[] Segments
        {
            get { return UriSegments.Split(this.Uri); }
        }

        public FreeableTextReader ContentStream { get; set; }
    }

    /// <summary>
    /// The GUID and the type name of each game entity at Uri.
    /// </summary>
    public class SynchronizationTypeByGuidMessage : GameStateSyncMessage
    {
        public string Uri { get; set; }

        public string[] Segments
        {
            get { return UriSegments.Split(this.Uri); }
        }

        public List<ulong> GameEntityGuid { get; set; }

        public List<string> GameEntityType { get; set; }
    }

    /// <summary>
    /// The name and the type name of each datatable element at Uri.
    /// </summary>
    public class SynchronizationDatatableElementsMessage : GameStateSyncMessage
    {
        public string Uri { get; set; }

        public string[] Segments
        {
            get { return UriSegments.Split(this.Uri); }
        }

        public string[] DatatableElementName { get; set; }

        public string[] DatatableElementType { get; set; }
    }

    /// <summary>
    /// The slots and the modules that fit them, for a hull and a role of the empire at EmpireIndex.
    /// </summary>
    public class SynchronizationShipLayoutMessage : GameStateSyncMessage
    {
        public int EmpireIndex { get; set; }

        public string ShipHull { get; set; }

        public string ShipRole { get; set; }

        public ShipLayoutSlotSnapshot[] AvailableSlots { get; set; }

        public ShipLayoutModuleSnapshot[] AvailableModules { get; set; }
    }
}
