/*
 * Multiplies the local scale of the visited GameObject by the uniform scale of a transform mapping
 * node, and ignores other nodes and any visited item that is not a live GameObject.
 */
using Cyrotor.Unity.View.Mapping.Xml;
using Cyrotor.Unity.View.Mapping.Xml.Advanced;
using UnityEngine;

namespace Cyrotor.Unity.View.Mapping.AddIns
{
    public class GameObjectTransformAddIn : SimulationObjectTraversal.AddIn
    {
        public override void OnEnter(XmlMappingNode node, ref object gameObject, ISimulationObjectTraversal traversal)
        {
            if (gameObject != null)
            {
                GameObject visited = gameObject as GameObject;
                if (visited)
                {
                    // Test whether it's a transform node
                    if (node is XmlGameObjectTransformNode)
                    {
                        // Aliasing
                        XmlGameObjectTransformNode transformNode = node as XmlGameObjectTransformNode;

                        // Scaling compounds with the current value: a scale of (1, 1, 1) with
                        // UniformScale 2 becomes (2, 2, 2).
                        visited.transform.localScale *= transformNode.UniformScale;
                    }
                }
            }
        }
    }
}
