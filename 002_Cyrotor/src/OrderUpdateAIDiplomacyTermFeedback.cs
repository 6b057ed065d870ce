/*
 * Sends AI diplomacy feedback between two empires as four arrays of TermFeedback: terms,
 * resources, star systems and technologies. Pack writes the two empire indices and then each array
 * as a count followed by its elements, delegating each element to TermFeedback.Pack. Unpack reads
 * them back in the same fixed order through UnpackArray. A null array is written as count 0, so it
 * comes back as an empty array.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.AI.Common.DataStructure;

public class OrderUpdateAIDiplomacyTermFeedback : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameClient/OrderUpdateAIDiplomacyTermFeedback");

    /// <summary>
    /// Stores the four arrays by reference. Changing them before Pack changes what gets sent.
    /// </summary>
    private OrderUpdateAIDiplomacyTermFeedback(int myEmpireIndex, 
                                       int otherEmpireIndex, 
                                       TermFeedback[] termFeedbacks,
                                       TermFeedback[] resourceFeedbacks,
                                       TermFeedback[] starSystemFeedbacks,
                                       TermFeedback[] technologyFeedbacks)
	{
        this.MyEmpireIndex = myEmpireIndex;
        this.OtherEmpireIndex = otherEmpireIndex;
        this.TermFeedbacks = termFeedbacks;
        this.ResourceFeedbacks = resourceFeedbacks;
        this.StarSystemFeedbacks = starSystemFeedbacks;
        this.TechnologyFeedbacks = technologyFeedbacks;
	}

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ClientReadOnly)]
    public int MyEmpireIndex { get; set; }

	[Order.Flow(Order.Control.ClientReadOnly)]
    public int OtherEmpireIndex { get; set; }

    [Order.Flow(Order.Control.ClientReadOnly)]
    public TermFeedback[] TermFeedbacks { get; private set; }

    [Order.Flow(Order.Control.ClientReadOnly)]
    public TermFeedback[] ResourceFeedbacks { get; private set; }

    [Order.Flow(Order.Control.ClientReadOnly)]
    public TermFeedback[] StarSystemFeedbacks { get; private set; }

    [Order.Flow(Order.Control.ClientReadOnly)]
    public TermFeedback[] TechnologyFeedbacks { get; private set; }


	/// <summary>
	/// The four arrays are written in a fixed sequence, and Unpack must read them in that same
	/// sequence, because nothing in the stream marks which array is which.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

        writer.Write(this.MyEmpireIndex);

        writer.Write(this.OtherEmpireIndex);

        PackArray(writer, this.TermFeedbacks);

        PackArray(writer, this.ResourceFeedbacks);

        PackArray(writer, this.StarSystemFeedbacks);

        PackArray(writer, this.TechnologyFeedbacks);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

        this.MyEmpireIndex = reader.ReadInt32();

        this.OtherEmpireIndex = reader.ReadInt32();

        this.TermFeedbacks = UnpackArray(reader);

        this.ResourceFeedbacks = UnpackArray(reader);

        this.StarSystemFeedbacks = UnpackArray(reader);

        this.TechnologyFeedbacks = UnpackArray(reader);
	}

    /// <summary>
    /// Sizes the array from the guarded count and fills it by calling TermFeedback.Unpack once per
    /// element. A count of zero yields an empty array, not null.
    /// </summary>
    TermFeedback[] UnpackArray(BinaryReader reader)
    {
        var length = ReadCount(reader);

        var result = new TermFeedback[length];

        for(int i = 0; i < length; i++)
        {
            result[i] = TermFeedback.Unpack(reader);
        }

        return result;
    }

    /// <summary>
    /// On a seekable stream, throws EndOfStreamException when the count exceeds the bytes
    /// remaining. For example, 4 bytes left with a count of 9 throws. A non-seekable stream skips
    /// the check.
    /// </summary>
    private static int ReadCount(BinaryReader reader)
    {
        int count = reader.ReadInt32();
        Stream stream = reader.BaseStream;
        if (stream.CanSeek && count > stream.Length - stream.Position)
        {
            throw new EndOfStreamException();
        }
        return count;
    }

    /// <summary>
    /// A null array is written as count 0 with no elements, which Unpack cannot tell apart from an
    /// empty array.
    /// </summary>
    void PackArray(BinaryWriter writer, TermFeedback[] array)
    {
        if(array != null)
        {
            var count = array.Length;

            writer.Write(count);

            for (int i = 0; i < count; i++)
            {
                TermFeedback.Pack(array[i], writer);
            }
        }
        else
        {
            writer.Write(0);
        }
    }
}
