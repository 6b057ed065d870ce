/*
 * Describes a request to cancel a law by GUID, together with four flags about how the cancellation
 * came about and what events it should raise. Pack writes the GUID and then the flags, and Unpack
 * reads them back in exactly that order. A private constructor taking a raw 64-bit id fills the
 * flags with fixed values.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCancelLaw : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderCancelLaw";

	public override StaticString Path
	{
		get
		{ 
            return OrderCancelLaw.AuthenticationPath;
        }
	}
	[Flow(Order.Control.Serialize)]
	public GameEntityGUID LawGUID
	{
		get;
		private set;
	}
    [Flow(Order.Control.Serialize)]
    public bool RaiseGuiEvent
    {
        get;
        private set;
    }
    [Flow(Order.Control.Serialize)]
    public bool RaiseQuestEvent
    {
        get;
        private set;
    }
	[Flow(Order.Control.Serialize)]
	public bool FromUserInteraction
	{
		get;
		private set;
	}
	[Flow(Order.Control.Serialize)]
	public bool CanStopForced
	{
		get;
		private set;
	}
    /// <summary>
    /// The two event flags default to false, so a caller must opt in to GUI or quest events.
    /// </summary>
    public OrderCancelLaw(int empireIndex, GameEntityGUID lawGUID, bool fromUserInteraction, bool canStopForced, bool raiseGuiEvent = false, bool raiseQuestEvent = false) : base(empireIndex)
    {
        this.LawGUID = lawGUID;
        this.FromUserInteraction = fromUserInteraction;
        this.CanStopForced = canStopForced;
        this.RaiseGuiEvent = raiseGuiEvent;
        this.RaiseQuestEvent = raiseQuestEvent;
    }
    /// <summary>
    /// Fixed values: from user interaction true, cannot stop forced, no GUI event, quest event
    /// raised; the ulong id converts implicitly to GameEntityGUID.
    /// </summary>
    private OrderCancelLaw(int empireIndex, ulong lawGuid) : this(empireIndex, lawGuid, true, false, false, true)
    {

    }

    /// <summary>
    /// Flag order on the wire is FromUserInteraction, CanStopForced, RaiseGuiEvent,
    /// RaiseQuestEvent, which differs from the order the properties are declared in; Unpack must
    /// follow the wire order.
    /// </summary>
    public override void Pack(BinaryWriter writer)
	{
        base.Pack(writer);
        writer.Write(this.LawGUID);
        writer.Write(this.FromUserInteraction);
        writer.Write(this.CanStopForced);
        writer.Write(this.RaiseGuiEvent);
        writer.Write(this.RaiseQuestEvent);
    }

    public override void Unpack(BinaryReader reader)
	{
        base.Unpack(reader);
        this.LawGUID = reader.ReadUInt64();
        this.FromUserInteraction = reader.ReadBoolean();
        this.CanStopForced = reader.ReadBoolean();
        this.RaiseGuiEvent = reader.ReadBoolean();
        this.RaiseQuestEvent = reader.ReadBoolean();
    }
}
