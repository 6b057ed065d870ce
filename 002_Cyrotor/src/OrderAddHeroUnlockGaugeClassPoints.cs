/*
 * Carries an amount of points for a named resource on behalf of one empire. It is serialized as
 * the base order data, then the resource name, then a single-precision value.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;
public class OrderAddHeroUnlockGaugeClassPoints : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderAddClassGaugePoints";

    [Flow(Control.Local)]
    public float Points { get; set; }

    [Flow(Control.Local)]
    public StaticString ResourceName { get; private set; }

    
    public override StaticString Path { get { return AuthenticationPath; } }

    public OrderAddHeroUnlockGaugeClassPoints(int empireIndex, StaticString resourceName, float points)
        : base(empireIndex)
    {
        this.ResourceName = resourceName;
        this.Points = points;
    }

    /// <summary>
    /// Unpack reads the name and then the float in this same order, so Pack and Unpack must always
    /// change together.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.ResourceName);
        writer.Write(this.Points);
    }

     public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.ResourceName = reader.ReadString();
        this.Points = reader.ReadSingle();
    }

}
