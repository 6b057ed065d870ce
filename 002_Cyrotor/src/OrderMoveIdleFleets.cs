/*
 * An empire-scoped order with no payload of its own. It keeps the base Pack and Unpack, and its
 * text is just the base description.
 */
#region Using Directives

using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderMoveIdleFleets : Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"DepartmentOfTransportation/OrderMoveIdleFleets";

    #endregion

    #region Constructors and Destructors

    public OrderMoveIdleFleets(int empireIndex) : base(empireIndex)
    {
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    #endregion

    #region Public Methods and Operators

    public override string ToString()
    {
        return string.Format("{0}", base.ToString());
    }

    #endregion
}
