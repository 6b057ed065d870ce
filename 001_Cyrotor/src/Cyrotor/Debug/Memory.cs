/*
 * Tracks objects through weak references grouped in a stack of samples, so anything still alive at
 * Dump time can be logged as not collected. references[0] is a base sample that EndSample never
 * pops. index points at the newest sample, which Register appends to; BeginSample pushes a sample
 * and EndSample pops one. Every method except the Index getter carries
 * [Conditional("UNITY_EDITOR_NOT")], so calls to them are compiled out unless that symbol is
 * defined where they are called, and the state then stays as the static constructor left it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Cyrotor.Debug
{
    /// <summary>
    /// Helper class for memory leaks detection.
    /// </summary>
    /// <remarks>
    /// Heap snaphosts are used.
    /// </remarks>
    public static class Memory
    {
        static Memory()
        {
            // Starts with one base sample at index 0; Reset rebuilds this same state.
            references = new List<List<WeakReference>>();
            index = references.Count;
            references.Add(new List<WeakReference>());
        }

        public static int Index
        {
            get { return Memory.index; }
        }

        /// <summary>
        /// Begin a new sample.
        /// </summary>
        [Conditional("UNITY_EDITOR_NOT")]
        public static void BeginSample()
        {
            references.Add(new List<WeakReference>());
            index = references.Count - 1;
        }

        /// <summary>
        /// Dump all references in the given sample, or in all references if no sample provided
        /// </summary>
        [Conditional("UNITY_EDITOR_NOT")]
        public static void Dump(int sample = -1)
        {
            // A sample of -1 dumps every sample; any other value dumps only that one, and a value
            // out of range prints nothing.
            for (int i = 0; i < references.Count; ++i)
            {
                if (sample == -1 || sample == i)
                {
                    Diagnostics.Log("========== Memory dump ({0}) ========================================", i);
                    List<WeakReference> sampleReferences = references[i];
                    // Pruning here removes collected references permanently, not just from the
                    // output.
                    sampleReferences.RemoveAll(match => { return !match.IsAlive; });
                    for (int r = 0; r < sampleReferences.Count; ++r)
                    {
                        object target = sampleReferences[r].Target;
                        // Target can still be null if the object was collected after the IsAlive
                        // check.
                        if (target != null)
                        {
                            Type type = target.GetType();
                            string message = string.Format("Instance of type {0} has not been collected.", type);
                            // Looks for a public or non-public instance member called Name, of any
                            // kind; only the first match is read, and only if it is a property or
                            // a field.
                            var nameMember = type.GetMember("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            if (nameMember.Length > 0)
                            {
                                string name = string.Empty;
                                if(nameMember[0] is PropertyInfo)
                                {
                                    var pInfo = nameMember[0] as PropertyInfo;
                                    // Convert.ToString turns a null value into an empty string,
                                    // which the check below leaves out of the message.
                                    name = Convert.ToString(pInfo.GetValue(target, null));
                                } 
                                if (nameMember[0] is FieldInfo)
                                {
                                    var fInfo = nameMember[0] as FieldInfo;
                                    name = Convert.ToString(fInfo.GetValue(target));
                                } 
                                if (!string.IsNullOrEmpty(name))
                                {
                                    message = string.Format("{0}.. with Name = '{1}'.", message, name);
                                }
                            }
                            message = string.Format("{0}.. toString = '{1}'.", message, sampleReferences[r].Target.ToString());
                            Diagnostics.Log(message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// End the current sample.
        /// </summary>
        [Conditional("UNITY_EDITOR_NOT")]
        public static void EndSample()
        {
            // Prevent deconstruction of base reference list
            if(references.Count > 1)
            {
                // Popping also discards this sample's references, so they can no longer be dumped.
                references.RemoveAt(references.Count - 1);
                index = references.Count - 1;
            }
        }

        /// <summary>
        /// Register a new object in the heap
        /// </summary>
        [Conditional("UNITY_EDITOR_NOT")]
        public static void Register(object target)
        {
            references[index].Add(new WeakReference(target));
        }

        [Conditional("UNITY_EDITOR_NOT")]
        public static void Reset()
        {
            references = new List<List<WeakReference>>();
            index = references.Count;
            references.Add(new List<WeakReference>());
        }

        /// <summary>
        /// Remove an object from the heap.
        /// </summary>
        [Conditional("UNITY_EDITOR_NOT")]
        public static void Unregister(object target)
        {
            // Searches from the newest sample down and removes only the first live match, so an
            // object registered twice needs two calls.
            for (int r = references.Count - 1; r >= 0; --r)
            {
                var refs = references[r];
                // This local index hides the static field, which Unregister leaves unchanged.
                int index = refs.FindIndex(match => { return match.IsAlive && object.ReferenceEquals(match.Target, target); });
                if (index >= 0)
                {
                    refs.RemoveAt(index);
                    return;
                }
            }
        }

        private static List<List<WeakReference>> references;
        private static int index;
        private static Predicate<WeakReference> wi;
    }
}
