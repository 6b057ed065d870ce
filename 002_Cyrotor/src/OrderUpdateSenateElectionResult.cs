/*
 * Sends an empire's senate election result; the result packs and unpacks itself right after the
 * base order data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUpdateSenateElectionResult : Order
{
    public static new StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderUpdateSenateElectionResult";

    public OrderUpdateSenateElectionResult(int empireIndex, ElectionResult electionResult)
        : base(empireIndex)
    {
        this.ElectionResult = electionResult;
    }

    public override StaticString Path
    {
        get { return OrderUpdateSenateElectionResult.AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory)]
    public ElectionResult ElectionResult { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        this.ElectionResult.Pack(writer);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        // A new result is created before unpacking, so Unpack doesn't depend on the constructor,
        // which only the sending side calls.
        this.ElectionResult = new ElectionResult();
        this.ElectionResult.Unpack(reader);
    }
}
