/*
 * Carries one empire's choice of election action and politics to the order system under its own
 * authentication path, and writes both names after the base order fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Chooses the election action (and optionally the politics it targets) that the next election
/// will use; nothing is paid or applied until then.
/// </summary>
public class OrderChooseNextElectionAction : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderChooseNextElectionAction";

    /// <summary>
    /// The empire index goes to the base order; both names are stored as given.
    /// </summary>
    public OrderChooseNextElectionAction(int empireIndex, StaticString electionActionName, StaticString politicsName)
        : base(empireIndex)
    {
        this.ElectionActionName = electionActionName;
        this.PoliticsName = politicsName;
    }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Control.Local)]
    public StaticString ElectionActionName { get; private set; }

    [Flow(Control.Local)]
    public StaticString PoliticsName { get; private set; }

    /// <summary>
    /// The two names are written after the base fields and read back in the same order; ReadString
    /// results are assigned straight to the StaticString properties.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.ElectionActionName);
        writer.Write(this.PoliticsName);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.ElectionActionName = reader.ReadString();
        this.PoliticsName = reader.ReadString();
    }

    public override string ToString()
    {
        // Starts with the runtime type name instead of base.ToString.
        return string.Format("{0} ElectionActionName: {1}, PoliticsName: {2}", this.GetType().ToString(), this.ElectionActionName, this.PoliticsName);
    }
}
