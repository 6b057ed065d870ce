/*
 * Applies a senate election result for one empire. The order adds nothing to the stream beyond the
 * base data and the ElectionResult's own packed form.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderApplySenateElectionResult : Order
{
    
    public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderApplySenateElectionResult";

    
    public override StaticString Path { get { return AuthenticationPath; } }

    [Flow(Control.Local)]
    public ElectionResult ElectionResult { get; private set; }

    public OrderApplySenateElectionResult(int empireIndex, ElectionResult electionResult)
        : base(empireIndex)
    {
        this.ElectionResult = electionResult;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        this.ElectionResult.Pack(writer);
    }

    /// <summary>
    /// A new ElectionResult is always created before unpacking, and it replaces any previous one.
    /// </summary>
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.ElectionResult = new ElectionResult();
        this.ElectionResult.Unpack(reader);
    }
}
