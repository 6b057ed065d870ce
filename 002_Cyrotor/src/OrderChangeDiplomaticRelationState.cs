/*
 * Describes a request to move the relation between two empires to a named diplomatic relation
 * state, with a flag for whether to notify. The state travels by name: Pack writes the two
 * indices, the name as a plain string and the flag. Unpack reads them back in that order and turns
 * the name into a StaticString again. Both constructors reject a missing state.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderChangeDiplomaticRelationState : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameClient/OrderChangeDiplomaticRelationState";

	[Flow(Order.Control.Execute)]
	public int InitiatorEmpireIndex
	{
		get;
		private set;
	}

	[Flow(Order.Control.Execute)]
	public int TargetEmpireIndex
	{
		get;
		private set;
	}

	[Flow(Order.Control.Execute)]
	public StaticString NewDiplomaticRelationStateName
	{
		get;
		private set;
	}

	[Flow(Order.Control.Serialize)]
	public bool Notify
	{
		get;
		private set;
	}

    public override StaticString Path
    {
        get
        {
            return OrderChangeDiplomaticRelationState.AuthenticationPath;
        }
    }

    /// <summary>
    /// Only the state's Name is kept, so the state object itself is not carried by the order.
    /// </summary>
    public OrderChangeDiplomaticRelationState(int initiatorEmpireIndex, int targetEmpireIndex, DiplomaticRelationState newDiplomaticRelationState, bool notify = false)
	{
		if (newDiplomaticRelationState == null)
		{
			throw new ArgumentNullException("newDiplomaticRelationState");
		}
		this.InitiatorEmpireIndex = initiatorEmpireIndex;
		this.TargetEmpireIndex = targetEmpireIndex;
		this.NewDiplomaticRelationStateName = newDiplomaticRelationState.Name;
		this.Notify = notify;
	}

	/// <summary>
	/// A null or empty name is rejected; Notify defaults to false in both constructors.
	/// </summary>
	public OrderChangeDiplomaticRelationState(int initiatorEmpireIndex, int targetEmpireIndex, StaticString newDiplomaticRelationStateName, bool notify = false)
	{
		if (StaticString.IsNullOrEmpty(newDiplomaticRelationStateName))
		{
			throw new ArgumentNullException("newDiplomaticRelationStateName");
		}
		this.InitiatorEmpireIndex = initiatorEmpireIndex;
		this.TargetEmpireIndex = targetEmpireIndex;
		this.NewDiplomaticRelationStateName = newDiplomaticRelationStateName;
		this.Notify = notify;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.InitiatorEmpireIndex);
		writer.Write(this.TargetEmpireIndex);
		// Converted to string so BinaryWriter writes it length-prefixed, matching ReadString in
		// Unpack.
		writer.Write(this.NewDiplomaticRelationStateName.ToString());
		writer.Write(this.Notify);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", initiator empire index: {0}, target empire index: {1}, new diplomatic relation: {2}", this.InitiatorEmpireIndex, this.TargetEmpireIndex, this.NewDiplomaticRelationStateName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.InitiatorEmpireIndex = reader.ReadInt32();
		this.TargetEmpireIndex = reader.ReadInt32();
		// ReadString returns a string, which converts implicitly to StaticString here.
		this.NewDiplomaticRelationStateName = reader.ReadString();
		this.Notify = reader.ReadBoolean();
	}
}
