/*
 * Evaluates a prerequisite written as an interpreter expression. Setting PrerequisiteContent
 * stores the source text and tokenizes it to reverse Polish notation once, so each Check only
 * executes the cached tokens against the interpreter context carried by the PrerequisiteContext
 * and then applies the Inverted flag to the boolean outcome.
 */
#region Using Directives

using System;
using System.Xml.Serialization;

using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;

using UnityEngine;

#endregion

namespace Cyrotor.Unity.Framework
{
    public class InterpreterPrerequisite : Prerequisite
    {
        #region Fields

        /// <summary>
        /// Step 1 value.
        /// </summary>
        private string initialValue = string.Empty;

        /// <summary>
        /// Step 3 value.
        /// </summary>
        private object[] interpreterTokens;

        #endregion
        
        #region ctor

        public InterpreterPrerequisite()
            : base()
        {
        }

        #endregion

        #region Update methods

        [XmlText]
        public override string PrerequisiteContent
        {
            get { return this.initialValue; }
            set
            {
                // The raw text is kept so that ToString and the error logs can show the expression
                // that produced the tokens.
                this.initialValue = value;

                // Step 2, build the token description of the dynamic prerequisite.
                this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
            }
        }

        public override bool Check(PrerequisiteContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (context.InterpreterContext == null)
            {
                throw new ArgumentException("The prerequisite context must contains a valid interpreter context.", "context");
            }

            // Tokens stay null until content has been set; this branch logs and reports the
            // prerequisite as met, without applying Inverted.
            if (this.interpreterTokens == null)
            {
                Diagnostics.LogError("The interpreter prerequisite has no token. InitialValue='{0}'.", this.initialValue);
                return true;
            }

            object result = Interpreter.Execute(this.interpreterTokens, context.InterpreterContext);
            
            // A null or non-boolean result is logged and yields false, whatever Inverted says.
            if (result == null || result is bool == false)
            {
                Diagnostics.LogError("The interpreter prerequisite msut return a boolean value. InitialValue='{0}'.", this.initialValue);
                return false;
            }

            bool booleanResult = (bool)result;
            if (this.Inverted)
            {
                return (booleanResult) == false;
            }
            
            return booleanResult;
        }
        #endregion

        #region FalsePrerequisite stuff

        public override string ToString()
        {
            return this.initialValue;
        }
        #endregion
    }
}
