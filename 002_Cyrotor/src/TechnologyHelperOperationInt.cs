/*
 * A leaf of the helper expression tree; it ignores the context and returns its Value attribute as
 * a float.
 */
#region
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;
#endregion

public class TechnologyHelperOperationInt : TechnologyHelperOperationItem
{
    public TechnologyHelperOperationInt()
    {
    }

    [XmlAttribute]
    public int Value { get; set; }

    public override float GetValue(TechnologyHelperOperationContext context)
    {
        return this.Value;
    }
}
