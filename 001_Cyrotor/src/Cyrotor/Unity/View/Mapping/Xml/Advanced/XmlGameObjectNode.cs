/*
 * A GameObject mapping node whose Prefab attribute is an interpreter expression. The expression is
 * tokenized once when the attribute is set and evaluated per context by ComputePrefabName, which
 * falls back to the raw attribute text whenever evaluation fails or yields no StaticString.
 */
using System;
using System.Xml.Serialization;

namespace Cyrotor.Unity.View.Mapping.Xml.Advanced
{
    using System;
    using System.Xml.Serialization;
    using Cyrotor.Unity.Framework;

    [XmlRoot(ElementName = "GameObject")]
    [XmlType(TypeName = "GameObject")]
    public class XmlGameObjectNode : XmlMappingNode
    {
        private string prefabInterpreterExpression;

        private object[] prefabInterpreterTokens;

        public XmlGameObjectNode()
        {
            this.Type = "GameObject";
        }

        [XmlAttribute(AttributeName = "Prefab")]
        public string Prefab
        {
            get
            {
                return this.prefabInterpreterExpression;
            }

            set
            {
                this.prefabInterpreterExpression = value;
                try
                {
                    this.prefabInterpreterTokens = Interpreter.TokenizeToReversePolishNotation(this.prefabInterpreterExpression);
                }
                catch (Exception e)
                {
                    Diagnostics.LogException(Diagnostics.Flags.Data | Diagnostics.Flags.View, e);
                }
                finally
                {
                    // When tokenizing threw or returned null and nothing was stored before, a
                    // single token holding the raw text is kept, so ComputePrefabName always has a
                    // token array to execute.
                    if (this.prefabInterpreterTokens == null)
                    {
                        this.prefabInterpreterTokens = new object[] { value };
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions are logged, not rethrown, so a failed evaluation still returns a usable name:
        /// the literal Prefab text.
        /// </summary>
        public string ComputePrefabName(InterpreterContext interpreterContext)
        {
            StaticString name = null;
            try
            {
                name = Interpreter.Execute(this.prefabInterpreterTokens, interpreterContext) as StaticString;
            }
            catch (Exception exception)
            {
                Diagnostics.LogError(Diagnostics.Flags.Data | Diagnostics.Flags.View, "An exception was raised when computing an object's prefab name");
                Diagnostics.LogException(Diagnostics.Flags.Data | Diagnostics.Flags.View, exception);
            }

            if (name == null)
            {
                return this.Prefab;
            }

            // The StaticString result is returned through its conversion to string.
            return name;
        }
    }
}
