/*
 * Requests the Seduce senator interaction against one senator on the DepartmentOfDomesticAffairs
 * path. Unlike the assassination and coup orders, it carries no rebellion star systems. Its
 * payload after the base data is only the target's eight-byte GUID, which Pack writes and Unpack
 * reads back.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class OrderExecuteSenatorInteraction_Seduce : Order
{
    public static StaticString AuthenticationPath = new StaticString("DepartmentOfDomesticAffairs/OrderExecuteSenatorInteraction_Seduce");

    public static StaticString SenatorInteractionName = new StaticString("SenatorInteractionSeduce");

    public OrderExecuteSenatorInteraction_Seduce(int empireIndex, GameEntityGUID targetedSenator)
        : base(empireIndex)
    {
        this.TargetedSenator = targetedSenator;
    }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Order.Control.Server)]
    public GameEntityGUID TargetedSenator { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)this.TargetedSenator);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.TargetedSenator = (GameEntityGUID)reader.ReadUInt64();
    }
}
