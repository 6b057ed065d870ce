/*
 * Picks one entry of a variation node at random, weighted by its Weights array. It registers the
 * chosen value in the traversal's interpreter context under VariationName, or under "Variation"
 * when that is empty, so that later nodes can read it. An entry with no explicit value gets a
 * letter code made from its index by ToVariation.
 */
using Cyrotor.Unity.View.Mapping.Xml;
using Cyrotor.Unity.View.Mapping.Xml.Advanced;
using System.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Unity.View.Mapping.AddIns
{
    public class VariationAddIn : SimulationObjectTraversal.AddIn
    {
        [XmlAttribute]
        public string VariationName { get; set; }

        /// <summary>
        /// Maps value % 26 to 'A'..'Z' and, for values of 26 or more, prepends the code of value /
        /// 26: 0 gives "A", 25 gives "Z", 26 gives "BA" and 27 gives "BB", so a code of several
        /// letters never starts with 'A'.
        /// </summary>
        public static string ToVariation(int value)
        {
            string result = string.Empty + (char)((value % 26) + 65);

            if (26 <= value)
            {
                result = result.Insert(0, ToVariation(value / 26));
            }

            return result;
        }

        public override void OnEnter(XmlMappingNode node, ref object gameObject, ISimulationObjectTraversal traversal)
        {
            // Test whether it's a variation node
            if (node is XmlVariationNode)
            {
                // Aliasing
                XmlVariationNode variationNode = node as XmlVariationNode;

                if (variationNode.Weights == null)
                {
                    // With no weights array nothing is registered at all, unlike an empty array,
                    // which registers an empty string below.
                    return;
                }
                else if (0 < variationNode.Weights.Length)
                {
                    // Random.Range with int arguments excludes the maximum, so the offset lies in
                    // 0..Weight-1 and each weight claims a slice of that range. With Weights {3,
                    // 1, 6} and offset 5: 5 is not below 3 (offset becomes 2), 2 is not below 1
                    // (offset becomes 1), and 1 is below 6, so index 2 is chosen.
                    int weightOffset = Random.Range(0, variationNode.Weight);
                    // Go through all weights to found which one has been selected
                    for (int i = 0; i < variationNode.Weights.Length; ++i)
                    {
                        // Success
                        if (weightOffset < variationNode.Weights[i])
                        {
                            string variation = null;
                            if (variationNode.Values != null && i < variationNode.Values.Length)
                            {
                                variation = variationNode.Values[i];
                            }

                            // A missing or null value falls back to the index's letter code, so
                            // index 2 registers "C".
                            if (variation == null)
                            {
                                variation = ToVariation(i);
                            }

                            // Register the variation in the context of the visit
                            if (string.IsNullOrEmpty(this.VariationName))
                            {
                                traversal.InterpreterContext.Register((StaticString)"Variation", variation);
                            }
                            else
                            {
                                traversal.InterpreterContext.Register((StaticString)this.VariationName, variation);
                            }
                            
                            return;
                        }
                        else
                        {
                            // Reduce to continue the loop
                            weightOffset -= variationNode.Weights[i];
                        }
                    }
                }

                // Fallback: register an empty string
                // Register the variation in the context of the visit
                if (string.IsNullOrEmpty(this.VariationName))
                {
                    // Reached for an empty weights array, or when the offset outlasts every
                    // weight, which happens if Weight exceeds their sum.
                    traversal.InterpreterContext.Register((StaticString)"Variation", string.Empty);
                }
                else
                {
                    traversal.InterpreterContext.Register((StaticString)this.VariationName, string.Empty);
                }
            }
        }
    }
}
