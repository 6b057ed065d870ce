/*
 * Asks an empire to injure a hero identified by GUID; only the GUID is stored and serialized after
 * the base order data.
 */
#region Using Directives

using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderInjureHero : Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"DepartmentOfEducation/OrderInjureHero";

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Only hero.GUID is read, so hero must be non-null, and the order keeps no reference to the
    /// Hero object itself.
    /// </summary>
    public OrderInjureHero(int empireIndex, Hero hero, bool force = false) : base(empireIndex)
    {
        this.HeroGUID = hero.GUID;
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public GameEntityGUID HeroGUID { get; set; }

    #endregion

    #region Public Methods and Operators

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.HeroGUID);
    }

    /// <summary>
    /// Reads back the single 8-byte GUID that Pack writes.
    /// </summary>
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.HeroGUID = reader.ReadUInt64();
    }

    #endregion
}
