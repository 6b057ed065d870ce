/*
 * XML definition carrying a single float Value attribute for a FunctionInfluence.
 */
namespace Cyrotor.Unity.AI.Amas
{
    using System.Xml.Serialization;

    public class FunctionInfluenceDefinition : InfluenceDefinition
    {
        public FunctionInfluenceDefinition()
        {
        }

        [XmlAttribute]
        public float Value { get; set; }
    }
}
