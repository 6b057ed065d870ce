/*
 * Depth-first walk over mapping nodes. Each public Traverse overload resets first and then visits
 * the given nodes, skipping null entries. For each node the walk checks its condition, calls a
 * reflected OnEnter<Type>, visits the children, then calls OnLeave<Type>. Subclasses plug in
 * through Evaluate, Reset, Reflect and the protected Traverse.
 */
using System;
using System.Reflection;

namespace Cyrotor.Unity.View.Mapping.Xml
{
    public abstract class XmlNodeTraversal
    {
        public virtual void Reset()
        {
        }

        public void Traverse(XmlMappingNode node)
        {
            this.Reset();
            if (node == null)
            {
                return;
            }
            this.Traverse(ref node);
        }

        public void Traverse(XmlMappingNode[] nodes)
        {
            this.Reset();
            if (nodes == null)
            {
                return;
            }
            for (int i = 0; i < nodes.Length; i++)
            {
                if (nodes[i] != null)
                {
                    this.Traverse(ref nodes[i]);
                }
            }
        }

        /// <summary>
        /// Default accepts every node. Overrides supply the real condition check.
        /// </summary>
        protected virtual bool Evaluate(XmlMappingNode node)
        {
            return true;
        }

        protected virtual void Reflect(string method, params object[] parameters)
        {
            // Matches the handler name case-insensitively against public and non-public instance
            // methods. A name with several overloads makes GetMethod throw
            // AmbiguousMatchException.
            const BindingFlags flags = BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod;
            this.Reflect(method, flags, parameters);
        }

        protected virtual void Reflect(string method, BindingFlags flags, params object[] parameters)
        {
            MethodInfo info = this.GetType().GetMethod(method, flags);
            // A missing handler is skipped without error, so a node Type needs no matching method.
            if (info != null)
            {
                try
                {
                    // Invoke wraps exceptions thrown by the handler in TargetInvocationException,
                    // and the catch rethrows that as is.
                    info.Invoke(this, parameters);
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Does not check node for null; both public overloads filter nulls before calling in.
        /// </summary>
        protected virtual void Traverse(ref XmlMappingNode node)
        {
            // 1) if condition is not true, we stop there.
            if (!string.IsNullOrEmpty(node.Condition))
            {
                if (this.Evaluate(node) == false)
                {
                    return;
                }
            }

            // 2) Invoke the "OnEnter" event if there is actually a "type" for this mapping node
            if (!string.IsNullOrEmpty(node.Type))
            {
                this.Reflect("OnEnter" + node.Type, node);
            }

            // 3) Traverse the child nodes if they exist, if any.
            if (node.Nodes != null)
            {
                foreach (var child in node.Nodes)
                {
                    // A foreach variable cannot be passed by ref, so the child is copied to a
                    // local. A replacement assigned by an override is therefore not written back
                    // into the array.
                    XmlMappingNode xmlMappingNode = child;
                    if (xmlMappingNode != null)
                    {
                        this.Traverse(ref xmlMappingNode);
                    }
                }
            }

            if (!string.IsNullOrEmpty(node.Type))
            {
                this.Reflect("OnLeave" + node.Type, node);
            }
        }
    }
}
