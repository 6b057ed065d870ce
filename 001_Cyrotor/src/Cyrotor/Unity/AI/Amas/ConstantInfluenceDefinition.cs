/*
 * XML definition of a constant influence. Its constructor sets AssemblyQualifiedName to the full
 * name of ConstantInfluence, and Value holds the influence's value.
 */
namespace Cyrotor.Unity.AI.Amas
{
    using System.Xml.Serialization;

    // A constant influence with no update
    public class ConstantInfluenceDefinition : InfluenceDefinition
    {
        public ConstantInfluenceDefinition()
        {
            this.AssemblyQualifiedName = typeof(ConstantInfluence).FullName;
        }

        [XmlAttribute]
        public float Value { get; set; }
    }
}
