/*
 * Walks a tree of XML mapping nodes for one simulation object, checking each node's condition in
 * an interpreter context and handing typed nodes either to a registered add-in or to reflected
 * OnEnter/OnLeave methods. Add-ins get the current game object by reference, so they can create or
 * replace it as the walk goes down the tree. The children of a typed node are visited only while a
 * game object exists, or when the node is a fallback. Fallback nodes are skipped when a game
 * object was supplied, unless the caller asks to always go through them.
 */
using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.View.Mapping
{
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Unity.View.Mapping.Xml;
    using Cyrotor.Unity.View.Mapping.Xml.Advanced;

    public class SimulationObjectTraversal : XmlNodeTraversal, ISimulationObjectTraversal
    {
        /// <summary>
        /// Keyed by node Type. A type with no entry here is dispatched by reflection to
        /// OnEnter&lt;Type&gt;/OnLeave&lt;Type&gt; instead.
        /// </summary>
        private Dictionary<string, AddIn> addins = new Dictionary<string, AddIn>();

        private object gameObject;

        /// <summary>
        /// Only meaningful during a Traverse(nodes, ...) call, which sets it and clears it again on
        /// both of its exits.
        /// </summary>
        private bool alwaysGoTroughFallback = false;

        private InterpreterContext context;

        public SimulationObjectTraversal()
        {
            this.addins.Add("GameObject", new AddIns.GameObjectAddIn());
            this.addins.Add("Transform", new AddIns.GameObjectTransformAddIn());
            this.addins.Add("Variation", new AddIns.VariationAddIn());
        }

        public SimulationObject SimulationObject { get; set; }

        public InterpreterContext InterpreterContext
        {
            get { return this.context; }
        }

        public object GameObject
        {
            get { return this.gameObject; }
        }

        /// <summary>
        /// Builds a fresh context and registers SimulationObject under "Object", so
        /// SimulationObject must be assigned before this runs. The base Traverse overloads call
        /// this reset.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.gameObject = null;
            this.context = new InterpreterContext();
            this.context.Register("Object", this.SimulationObject);
        }

        /// <summary>
        /// A null context keeps the context left by the previous reset. Unlike the parameterless
        /// overload, nothing is registered here.
        /// </summary>
        public void Reset(InterpreterContext context, object gameObject = null)
        {
            base.Reset();
            this.gameObject = gameObject;
            if (context != null)
            {
                this.context = context;
            }
        }

        public void Traverse(XmlMappingNode[] nodes, InterpreterContext context, object gameObject = null, bool alwaysGoTroughFallback = false)
        {
            this.Reset(context, gameObject);
            this.alwaysGoTroughFallback = alwaysGoTroughFallback;
            if (nodes == null)
            {
                this.alwaysGoTroughFallback = false;
                return;
            }
            for (int i = 0; i < nodes.Length; i++)
            {
                if (nodes[i] != null)
                {
                    this.Traverse(ref nodes[i]);
                }
            }
            this.alwaysGoTroughFallback = false;
        }

        protected override bool Evaluate(XmlMappingNode node)
        {
            return node.CheckCondition(this.context);
        }

        protected override void Traverse(ref XmlMappingNode node)
        {
            // The array overload filters out nulls, but child arrays are walked without filtering,
            // so a null child element ends up here and throws.
            if (node == null)
            {
                throw new ArgumentNullException();
            }

            // Example: Traverse with a non-null gameObject and the flag false skips a Fallback
            // node together with its whole subtree.
            if (node is XmlFallbackNode && this.gameObject != null && this.alwaysGoTroughFallback == false)
            {
                return;
            }

            // A node with no Condition text always passes. Otherwise CheckCondition decides.
            if (string.IsNullOrEmpty(node.Condition) || this.Evaluate(node))
            {
                if (!string.IsNullOrEmpty(node.Type))
                {
                    AddIn addin;
                    // TryGetValue leaves addin null when the type is not registered, which selects
                    // the reflection path below.
                    this.addins.TryGetValue(node.Type, out addin);
                    if (addin != null)
                    {
                        addin.OnEnter(node, ref this.gameObject, this);
                    }
                    else
                    {
                        this.Reflect("OnEnter" + node.Type, node);
                    }

                    // Prunes the subtree when the enter step left no game object. Fallback nodes
                    // still descend, so their children can supply one.
                    if (this.gameObject != null || node is XmlFallbackNode)
                    {
                        if (node.Nodes != null)
                        {
                            for (int i = 0; i < node.Nodes.Length; i++)
                            {
                                this.Traverse(ref node.Nodes[i]);
                            }
                        }
                    }

                    // The leave step runs whether or not the children were visited, so every enter
                    // call is paired with a leave call.
                    if (addin != null)
                    {
                        addin.OnLeave(node, ref this.gameObject, this);
                    }
                    else
                    {
                        this.Reflect("OnLeave" + node.Type, node);
                    }
                }
                else if (node.Nodes != null)
                {
                    // Untyped nodes are only grouping: their children are walked whatever the game
                    // object state.
                    for (int i = 0; i < node.Nodes.Length; i++)
                    {
                        this.Traverse(ref node.Nodes[i]);
                    }
                }
            }
        }


        /// <summary>
        /// Both hooks are no-ops by default. Through the ref parameter a hook can set the game
        /// object that later siblings and children see.
        /// </summary>
        public abstract class AddIn
        {
            protected AddIn()
            {
            }

            public virtual void OnEnter(XmlMappingNode node, ref object gameObject, ISimulationObjectTraversal traversal)
            {
            }

            public virtual void OnLeave(XmlMappingNode node, ref object gameObject, ISimulationObjectTraversal traversal)
            {
            }
        }
    }
}
