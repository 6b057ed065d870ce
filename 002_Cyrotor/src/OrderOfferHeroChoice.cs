/*
 * Carries a gauge index and a list of hero definition names for an empire. The constructor starts
 * the list empty, so Pack can always write its length. Pack writes the count-prefixed names before
 * the gauge index, and Unpack reads them in that order.
 */
#region Using Directives

using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderOfferHeroChoice : Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"DepartmentOfEducation/OrderOfferHeroChoice";

    #endregion

    #region Constructors and Destructors

    public OrderOfferHeroChoice(int empireIndex, int gaugeIndex) : base(empireIndex)
    {
        // Starting with an empty array means an order that never had definitions assigned packs as
        // a count of 0.
        this.HeroDefinitions = new Cyrotor.StaticString[0];
        this.GaugeIndex = gaugeIndex;
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public int GaugeIndex { get; set; }

    [Order.Flow(Order.Control.Optional | Order.Control.RepeatAllowed)]
    public Cyrotor.StaticString[] HeroDefinitions { get; set; }

    #endregion

    #region Public Methods and Operators

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.HeroDefinitions.Length);
        for (int i = 0; i < this.HeroDefinitions.Length; i++)
        {
            writer.Write(this.HeroDefinitions[i]);
        }

        writer.Write(this.GaugeIndex);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        // Each name needs at least one byte, the length prefix of an empty string, so one byte per
        // element is the smallest size the check can assume. For example, 5 bytes left allows at
        // most 5 names.
        int count = ReadCount(reader, sizeof(byte));
        this.HeroDefinitions = new Cyrotor.StaticString[count];
        for (int i = 0; i < count; i++)
        {
            this.HeroDefinitions[i] = reader.ReadString();
        }

        this.GaugeIndex = reader.ReadInt32();
    }

    private static int ReadCount(BinaryReader reader, int elementSize)
    {
        int count = reader.ReadInt32();
        Stream stream = reader.BaseStream;
        if (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
        {
            throw new InvalidDataException("Element count exceeds the remaining data.");
        }

        return count;
    }

    #endregion
}
