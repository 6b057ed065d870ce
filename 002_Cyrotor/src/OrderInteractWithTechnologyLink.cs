/*
 * Asks to interact with a named technology link on behalf of an empire. The name is the only
 * payload and travels as a string after the base order data.
 */
#region Using Directives

using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderInteractWithTechnologyLink : Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"DepartmentOfScience/OrderInteractWithTechnologyLink";

    #endregion

    #region Constructors and Destructors

    public OrderInteractWithTechnologyLink(int empireIndex, Cyrotor.StaticString interactiveTechnologyLinkName) : base(empireIndex)
    {
        this.InteractiveTechnologyLinkName = interactiveTechnologyLinkName;
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public Cyrotor.StaticString InteractiveTechnologyLinkName { get; private set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Unpack reads this field back with ReadString, so whatever is written here must be in
    /// BinaryReader's string format.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.InteractiveTechnologyLinkName);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.InteractiveTechnologyLinkName = reader.ReadString();
    }

    /// <summary>
    /// Appends the link name to the base description, e.g. the base text followed by ",
    /// InteractiveTechnologyLinkName: X".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}, InteractiveTechnologyLinkName: {1}", base.ToString(), InteractiveTechnologyLinkName);
    }

    #endregion
}
