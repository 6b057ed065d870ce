/*
 * A Variation mapping node whose Values and Weights attributes are split on String.Separators into
 * parallel arrays, with Weight holding the sum of all weights. The two arrays are parsed
 * independently and their lengths are not compared.
 */
using System;
using System.Xml.Serialization;

namespace Cyrotor.Unity.View.Mapping.Xml.Advanced
{
    [XmlRoot(ElementName = "Variation")]
    [XmlType(TypeName = "Variation")]
    public class XmlVariationNode : XmlMappingNode
    {
        private string xmlSerializableValues;

        private string xmlSerializableWeights;

        public XmlVariationNode()
        {
            this.Type = "Variation";
            this.Weight = 0;
            this.Weights = new int[0];
            // Values stays null until the Values attribute is set. An empty attribute gives an
            // empty array instead.
            this.Values = null;
        }

        [XmlIgnore]
        public string[] Values { get; private set; }

        [XmlIgnore]
        public int[] Weights { get; private set; }

        /// <summary>
        /// Total of Weights. It is reset and recomputed each time the Weights attribute is
        /// assigned.
        /// </summary>
        [XmlIgnore]
        public int Weight { get; private set; }

        [XmlAttribute(AttributeName = "Values")]
        public string XmlSerializableValues
        {
            get { return this.xmlSerializableValues; }

            set
            {
                this.xmlSerializableValues = value;
                if (!string.IsNullOrEmpty(this.xmlSerializableValues))
                {
                    this.Values = this.xmlSerializableValues.Split(String.Separators);
                }
                else
                {
                    this.Values = new string[0];
                }
            }
        }

        [XmlAttribute(AttributeName = "Weights")]
        public string XmlSerializableWeights
        {
            get { return this.xmlSerializableWeights; }

            set
            {
                this.xmlSerializableWeights = value;
                if (!string.IsNullOrEmpty(this.xmlSerializableWeights))
                {
                    // Example: tokens "2", "3", "x" give Weights {2, 3, 0} and Weight 5, because a
                    // token that fails to parse counts as 0.
                    string[] tokens = this.xmlSerializableWeights.Split(String.Separators);
                    this.Weight = 0;
                    this.Weights = new int[tokens.Length];
                    for (int i = 0; i < tokens.Length; i++)
                    {
                        int weight = 0;
                        int.TryParse(tokens[i], out weight);
                        this.Weight += weight;
                        this.Weights[i] = weight;
                    }
                }
                else
                {
                    this.Weight = 0;
                    this.Weights = new int[0];
                }
            }
        }
    }
}
