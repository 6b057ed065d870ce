#region Using Directives

using System;
using System.Collections.Generic;

using Cyrotor.Unity.AI.Decision;

using UnityEngine;

#endregion

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Holds named values for expression evaluation, an execution stack, and reusable parameter
    /// arrays for function calls.
    /// </summary>
    public class InterpreterContext : IInterpreterExecutionData, IDecisionMakerContext
    {
        #region Constants 

        public static readonly StaticString ContextName = "Context";

        #endregion

        #region Fields

        /// <summary>
        /// Strings are stored as StaticString and integer types as float, so the interpreter sees
        /// one numeric type.
        /// </summary>
        private readonly Dictionary<StaticString, object> registry = new Dictionary<StaticString, object>();

        private readonly Stack<object> executionStack = new Stack<object>();

        // Parameter arrays used when executing a function node specified by our client Visitor object.
        private object[][] parametersArrays = new object[3][];

        #endregion

        #region Ctor

        public InterpreterContext()
        {
        }

        #endregion
        
        #region Properties

        Stack<object> IInterpreterExecutionData.ExecutionStack { get { return this.executionStack; } }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Clears the registry.
        /// </summary>
        public void Clear()
        {
            registry.Clear();
        }

        /// <summary>
        /// Clears the registry of a specified element name.
        /// </summary>
        public void Clear(StaticString name)
        {
            this.Unregister(name);
        }

        /// <summary>
        /// A null target gets a fresh context that is not returned to the caller, so the copy is
        /// lost; pass a target to receive the values.
        /// </summary>
        public void CopyContentTo(InterpreterContext target)
        {
            if (target == null)
            {
                target = new InterpreterContext();
            }
            else
            {
                // An existing target is emptied first, so its old entries do not survive the copy.
                target.Clear();
            }

            foreach (KeyValuePair<StaticString, object> pair in this.registry)
            {
                target.Register(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// With a count of 5 and three slots, the array grows to five slots and slot 4 gets a new
        /// object[5], which later calls get back.
        /// </summary>
        object[] IInterpreterExecutionData.GetParametersArray(int parameterCount)
        {
            if (parameterCount <= 0)
                throw new ArgumentOutOfRangeException("parameterCount");

            // Resize the jagged array as necessary...
            if (parametersArrays.Length < parameterCount)
                Array.Resize(ref parametersArrays, parameterCount);

            // Create our jagged array dimensions if necessary...
            if (parametersArrays[parameterCount - 1] == null)
                parametersArrays[parameterCount - 1] = new object[parameterCount];

            // Return the correctly size object array for parameters...
            return parametersArrays[parameterCount - 1];
        }

        /// <summary>
        /// Gets the value of the element associated with the specified element name.
        /// </summary>
        /// <exception cref="ArgumentNullException"/>
        public object GetValue(StaticString name)
        {
            if (!this.registry.ContainsKey(name))
            {
                // A missing name throws rather than returning null, so a null value stays distinct
                // from an absent one.
                throw new Exception(string.Format("The element '{0}' is not registered in the interpreter context.", name));
            }

            return this.registry[name];
        }

        /// <summary>
        /// Gets the value of the element associated with the specified element name.
        /// </summary>
        /// <exception cref="ArgumentNullException"/>
        public object GetValue(StaticString name, StaticString defaultValue)
        {
            // The default comes back unconverted, as a StaticString, even where stored values
            // would be floats.
            if (!this.registry.ContainsKey(name))
            {
                return defaultValue;
            }

            return this.registry[name];
        }

        /// <summary>
        /// Registers a new element.
        /// </summary>
        /// <exception cref="ArgumentNullException"/>
        public void Register(StaticString name, object value)
        {
            if (StaticString.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // Normalising here means an int registered as 3 reads back as 3f, so comparisons
            // against float literals match.
            if (value is string)
            {
                value = new StaticString((string)value);
            }
            else if (value is float)
            {
                // nop
            }
            else if (value is int || value is uint || value is long || value is ulong || value is short || value is ushort || value is byte || value is sbyte)
            {
                value = Convert.ToSingle(value);
            }

            // The indexer assignment below also adds missing keys; registering a name again
            // replaces its value.
            if (!this.registry.ContainsKey(name))
            {
                this.registry.Add(name, value);
            }

            this.registry[name] = value;
        }

        /// <summary>
        /// Unregisters an element
        /// </summary>
        public void Unregister(StaticString name)
        {
            // Null or empty names are ignored here, whereas Register throws on them.
            if (StaticString.IsNullOrEmpty(name))
            {
                return;
            }

            this.registry.Remove(name);
        }
        #endregion
    }
}
