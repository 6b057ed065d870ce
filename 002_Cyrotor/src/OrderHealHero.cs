/*
 * Asks an empire to heal one hero, with a force flag and a cost that are both carried through Pack
 * and Unpack after the base order data.
 */
#region Using Directives

using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderHealHero : Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"DepartmentOfEducation/OrderHealHero";

    #endregion

    #region Constructors and Destructors

    public OrderHealHero(int empireIndex, GameEntityGUID heroGUID, bool force = false) : base(empireIndex)
    {
        this.HeroGUID = heroGUID;
        this.Force = force;
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public GameEntityGUID HeroGUID { get; set; }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public bool Force { get; set; }

    /// <summary>
    /// Not set by the constructor, so it stays 0 until assigned. It is still packed, so a value
    /// assigned before packing survives the round trip.
    /// </summary>
    [Order.Flow(Order.Control.RepeatAllowed | Order.Control.Return)]
    public float Cost { get; set; }

    #endregion

    #region Public Methods and Operators

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.HeroGUID);
        writer.Write(this.Force);
        writer.Write(this.Cost);
    }

    /// <summary>
    /// Reads the hero GUID as 8 bytes, the flag as 1 byte and the cost as a 4-byte float, in the
    /// same order Pack writes them.
    /// </summary>
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.HeroGUID = reader.ReadUInt64();
        this.Force = reader.ReadBoolean();
        this.Cost = reader.ReadSingle();
    }

    #endregion
}
