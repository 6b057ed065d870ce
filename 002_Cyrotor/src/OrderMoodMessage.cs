/*
 * Sends a mood message, identified by a string id, from an empire to a target empire. The id and
 * the target index are serialized after the base order data.
 */
#region Using Directives

using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderMoodMessage : Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"DepartmentOfForeignAffairs/OrderMoodMessage";

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Leaves TargetEmpireIndex at 0 and MoodMessageID null. Within this class, only Unpack can set
    /// them afterwards.
    /// </summary>
    public OrderMoodMessage(int empireIndex) : base(empireIndex)
    {
    }

    public OrderMoodMessage(int empireIndex, int targetEmpireIndex, string moodMessageID) : base(empireIndex)
    {
        this.TargetEmpireIndex = targetEmpireIndex;
        this.MoodMessageID = moodMessageID;
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    public int TargetEmpireIndex { get; private set; }

    public string MoodMessageID { get; private set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Writes the 4-byte target index before the id string, which is the order Unpack reads them.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.TargetEmpireIndex);
        writer.Write(this.MoodMessageID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.TargetEmpireIndex = reader.ReadInt32();
        this.MoodMessageID = reader.ReadString();
    }

    /// <summary>
    /// Gives text like "&lt;base&gt;: &lt;id&gt; To Empire#3" for target index 3.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}: {1} To Empire#{2}", base.ToString(), this.MoodMessageID, this.TargetEmpireIndex);
    }

    #endregion
}
