/*
 * Resolves a game-object mapping node into a Unity object during a traversal and hands that object
 * to the node's children as the visited item. OnEnter stores the incoming visited item as root. It
 * lets static PreHook, Hook and PostHook subscribers rewrite the prefab path, supply the object or
 * observe the result. Otherwise it acts on the path according to GlobalPolicy: start an async
 * load, collect the path into a List<string>, or load synchronously and either clone or reuse the
 * prefab. OnLeave restores root, so OnEnter and OnLeave must be paired on the same instance, which
 * holds the state of one visit at a time.
 */
using System.Collections.Generic;
using Cyrotor.Unity.View.Mapping.Xml;
using Cyrotor.Unity.View.Mapping.Xml.Advanced;
using UnityEngine;

namespace Cyrotor.Unity.View.Mapping.AddIns
{
    using Resources = UnityEngine.Resources;
    public class GameObjectAddIn : SimulationObjectTraversal.AddIn
    {
        public delegate bool HookDelegate(string path, ref GameObject gameObject);

        public delegate bool PostHookDelegate(string path, object gameObject, string name, bool instanciated);

        public delegate bool PreHookDelegate(ref string path);

        /// <summary>
        /// Instantiate clones the loaded prefab and parents it under a GameObject visited item.
        /// Prefab hands on the loaded asset itself with no cloning, renaming or parenting.
        /// AsyncLoadNoFallback hands on a ResourceRequest. OnlyGatherPathWithFallback only appends
        /// the path to a List&lt;string&gt; visited item.
        /// </summary>
        public enum Policy { Instantiate, Prefab, AsyncLoadNoFallback, OnlyGatherPathWithFallback }

        public static event HookDelegate Hook = null;

        public static event PostHookDelegate PostHook = null;

        public static event PreHookDelegate PreHook = null;

        /// <summary>
        /// Static, so a single value governs every instance of this add-in.
        /// </summary>
        public static Policy GlobalPolicy = Policy.Instantiate;

        /// <summary>
        /// The visited item as OnEnter received it; OnLeave puts it back so the rest of the
        /// traversal sees the original object again.
        /// </summary>
        private object root;
        private GameObject gameObject;
        /// <summary>
        /// Set only under AsyncLoadNoFallback; both OnEnter and OnLeave prefer it over gameObject
        /// when choosing the item to hand on.
        /// </summary>
        private ResourceRequest resourceRequest;

        public override void OnEnter(XmlMappingNode node, ref object gameObject, ISimulationObjectTraversal traversal)
        {
            this.root = gameObject;

            // Computing the name
            string nodeName = node.ComputeName(traversal.InterpreterContext);

            // Initializing to null
            this.gameObject = null;
            resourceRequest = null;

            List<string> pathReceiver = null;

            // Test whether it's a game object node
            if (node is XmlGameObjectNode)
            {
                // Aliasing
                XmlGameObjectNode gameObjectNode = node as XmlGameObjectNode;

                if (string.IsNullOrEmpty(gameObjectNode.Prefab) == false)
                // There is a prefab
                {
                    // Computing the path of the asset starting from the Resources folder
                    string path = gameObjectNode.ComputePrefabName(traversal.InterpreterContext);

                    // Pre-hook are called
                    if (PreHook != null)
                    {
                        // Each subscriber may rewrite the path by reference, and later ones see
                        // the rewritten value; the first one that returns true stops the rest.
                        foreach (PreHookDelegate hook in PreHook.GetInvocationList())
                        {
                            if (hook(ref path) == true)
                            {
                                break;
                            }
                        }
                    }

                    // Hook are called
                    if (Hook != null)
                    {
                        foreach (HookDelegate hook in Hook.GetInvocationList())
                        {
                            // A subscriber can supply the object itself, and each one sees what
                            // earlier ones left; any non-null result skips loading below, and then
                            // no PostHook runs.
                            if (hook(path, ref this.gameObject) == true)
                            {
                                break;
                            }
                        }
                    }

                    // No result yet, load the asset according to the policy
                    if (this.gameObject == null)
                    {
                        if (GlobalPolicy == Policy.AsyncLoadNoFallback)
                        {
                            resourceRequest = UnityEngine.Resources.LoadAsync(path);
                            
                            // Post-hook are called
                            if (PostHook != null)
                            {
                                foreach (PostHookDelegate hook in PostHook.GetInvocationList())
                                {
                                    // The last argument is always false here because the policy is
                                    // AsyncLoadNoFallback, and the object is null because the load
                                    // has only started; post-hook return values are ignored.
                                    hook(path, null, nodeName, GlobalPolicy == Policy.Instantiate);
                                }
                            }
                        }
                        else if (GlobalPolicy == Policy.OnlyGatherPathWithFallback)
                        {
                            // The path is recorded only when the visited item is a List<string>;
                            // otherwise nothing is recorded and the children are visited with
                            // null.
                            pathReceiver = gameObject as List<string>;
                            if (pathReceiver != null)
                            {
                                pathReceiver.Add(path);
                            }
                        }
                        else
                        {
                            // Both Instantiate and Prefab reach this branch; a missing asset
                            // leaves gameObject null, which skips post-hooks, renaming and
                            // parenting.
                            UnityEngine.Object assetPrefab = UnityEngine.Resources.Load(path);

                            if (assetPrefab != null)
                            {
                                // Does the policy request to instantiate the game object?
                                if (GlobalPolicy == Policy.Instantiate)
                                {
                                    // The as cast yields null when the asset is not a GameObject;
                                    // the post-hooks then still run, but with a null object.
                                    this.gameObject = Object.Instantiate(assetPrefab) as GameObject;
                                }
                                else
                                {
                                    // Copy the reference to the game object so the deeper visit in the mapping can use the prefab.
                                    this.gameObject = assetPrefab as GameObject;
                                }

                                // Post-hook are called
                                if (PostHook != null)
                                {
                                    foreach (PostHookDelegate hook in PostHook.GetInvocationList())
                                    {
                                        hook(path, this.gameObject, nodeName, GlobalPolicy == Policy.Instantiate);
                                    }
                                }
                            }
                        }
                    }

                    // Case we have found and instantiated a game object, renaming to expose the node
                    if (this.gameObject != null && GlobalPolicy == Policy.Instantiate)
                    {
                        // Tests the raw Name but assigns the computed name, so an unnamed node
                        // keeps the name Unity gives the clone.
                        if (string.IsNullOrEmpty(node.Name) == false)
                            this.gameObject.name = nodeName;
                    }
                }
            }

            // Attach the new node
            if (this.gameObject != null && GlobalPolicy == Policy.Instantiate)
            {
                if (root != null)
                {
                    if (root is GameObject)
                    {
                        GameObject parent = root as GameObject;
                        // This comparison uses Unity's null check, so a destroyed parent is
                        // skipped.
                        if (parent != null)
                        {
                            this.gameObject.transform.parent = parent.transform;
                            // Resetting the local transform places the object at the parent's
                            // pivot with unit scale, overriding the values the prefab stored.
                            this.gameObject.transform.localPosition = Vector3.zero;
                            this.gameObject.transform.localRotation = Quaternion.identity;
                            this.gameObject.transform.localScale = Vector3.one;
                        }
                    }
                }
            }

            // Set the visited item, in replacement of the root
            if (pathReceiver != null)
            {
                // Preference order is path list, pending request, then object, which may be null;
                // the path list is the incoming item itself, so children keep adding to the same
                // list.
                gameObject = pathReceiver;
            }
            else if (resourceRequest != null)
            {
                gameObject = resourceRequest;
            }
            else
            {
                gameObject = this.gameObject;
            }
        }

        public override void OnLeave(XmlMappingNode node, ref object gameObject, ISimulationObjectTraversal traversal)
        {
            // Restore the root as the visited item
            gameObject = root;

            // Hack in case a prefab node has been visited
            if (gameObject == null)
            {
                // When the traversal started from a null root, the request or loaded object is
                // handed back in its place, so a caller visiting a lone prefab node gets the
                // result.
                if (resourceRequest != null)
                {
                    gameObject = resourceRequest;
                }
                else
                {
                    gameObject = this.gameObject;
                }
            }

            // Clearing these drops references to the object and request, which leaves the instance
            // ready for its next OnEnter.
            this.gameObject = null;
            this.resourceRequest = null;
        }
    }
}
