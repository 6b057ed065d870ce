/*
 * The base mapping node. Its Condition and Name attributes are interpreter expressions, tokenized
 * to reverse Polish notation when set so that later evaluations reuse the tokens. Child elements
 * are deserialized into subclasses chosen by element name. CheckCondition and ComputeName evaluate
 * the stored tokens against an InterpreterContext supplied by the traversal. OnPostDeserialize
 * recurses through the tree.
 */
using System;
using System.Xml.Serialization;

namespace Cyrotor.Unity.View.Mapping.Xml
{
    using System;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.View.Mapping.Xml.Advanced;

    [XmlRoot(ElementName = "Node")]
    [XmlType(TypeName = "Node")]
    public class XmlMappingNode
    {
        private string conditionInterpreterExpression;

        /// <summary>
        /// Null means there is no condition to run. Tokenizing failures also leave it null, so
        /// CheckCondition then returns true.
        /// </summary>
        private object[] conditionInterpreterTokens;

        private string nameInterpreterExpression;

        private object[] nameInterpreterTokens;

        public XmlMappingNode()
        {
        }

        /// <summary>
        /// A boolean expression
        /// </summary>
        [XmlAttribute(AttributeName = "Condition")]
        public string Condition
        {
            get
            {
                return this.conditionInterpreterExpression;
            }

            set
            {
                this.conditionInterpreterExpression = value;
                if (string.IsNullOrEmpty(this.conditionInterpreterExpression))
                {
                    this.conditionInterpreterTokens = null;
                    return;
                }
                try
                {
                    this.conditionInterpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
                }
                catch (Exception e)
                {
                    this.conditionInterpreterTokens = null;
                    Diagnostics.LogException(Diagnostics.Flags.Data | Diagnostics.Flags.View, e);
                }
            }
        }

        [XmlAttribute(AttributeName = "Name")]
        public string Name
        {
            get
            {
                return this.nameInterpreterExpression;
            }

            set
            {
                this.nameInterpreterExpression = value;
                try
                {
                    // Same pattern as Condition, except that on failure, with nothing stored
                    // before, the raw text is kept as a single token instead of null.
                    this.nameInterpreterTokens = Interpreter.TokenizeToReversePolishNotation(this.nameInterpreterExpression);
                }
                catch (Exception e)
                {
                    Diagnostics.LogException(Diagnostics.Flags.Data | Diagnostics.Flags.View, e);
                }
                finally
                {
                    if (this.nameInterpreterTokens == null)
                    {
                        this.nameInterpreterTokens = new object[] { value };
                    }
                }
            }
        }

        /// <summary>
        /// Element name selects the subclass. Unlike the root list in XmlMapping, Transform is
        /// accepted here.
        /// </summary>
        [XmlElement(Type = typeof(XmlMappingNode), ElementName = "Node")]
        [XmlElement(Type = typeof(XmlFallbackNode), ElementName = "Fallback")]
        [XmlElement(Type = typeof(XmlGameObjectNode), ElementName = "GameObject")]
        [XmlElement(Type = typeof(XmlGameObjectTransformNode), ElementName = "Transform")]
        [XmlElement(Type = typeof(XmlVariationNode), ElementName = "Variation")]
        public XmlMappingNode[] Nodes { get; set; }

        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }

        /// <summary>
        /// Returns true when there is no condition. A result that is not a bool is logged and
        /// treated as false. Exceptions from Execute are not caught here.
        /// </summary>
        public bool CheckCondition(InterpreterContext interpreterContext)
        {
            if (this.conditionInterpreterTokens == null)
            {
                return true;
            }
            object o = Interpreter.Execute(this.conditionInterpreterTokens, interpreterContext);
            if ((o is bool) == false)
            {
                Diagnostics.LogError("The result of the condition is not a boolean value.");
                return false;
            }
            return (bool)o;
        }

        /// <summary>
        /// Unlike ComputePrefabName, failures propagate: the exception is wrapped with the
        /// element's Name, so message "X" on Name "Foo" becomes "X for element Foo.".
        /// </summary>
        public string ComputeName(InterpreterContext interpreterContext)
        {
            StaticString name = null;
            try
            {
                name = Interpreter.Execute(this.nameInterpreterTokens, interpreterContext) as StaticString;
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0} for element {1}.", exception.Message, this.Name), exception);
            }
            
            if (name == null)
            {
                return this.Name;
            }

            return name;
        }

        /// <summary>
        /// Virtual so subclasses can extend post-deserialization; overrides should call the base to
        /// keep the recursion going. Child elements are not null-checked.
        /// </summary>
        public virtual void OnPostDeserialize()
        {
            if (this.Nodes != null)
            {
                foreach (var child in this.Nodes)
                {
                    child.OnPostDeserialize();
                }
            }
        }
    }
}
