/*
 * Describes, for one source resource named by its ResourceName attribute, the target resources it
 * converts into. Each target carries either a fixed modifier value or an interpreter formula. A
 * formula is tokenized once when it is set from XML and evaluated against a context on each
 * GetValue call.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class ResourceConverterDefinition : IDatatableElement
{
    public ResourceConverterDefinition() {}

    [XmlIgnore()]
    public StaticString Name { get; set; }

    [XmlElement(ElementName = "ToConverter", Type = typeof(ResourceConverterDefinition.ToConverter))]
    public ResourceConverterDefinition.ToConverter[] ToConverters { get; set; }

    /// <summary>
    /// Name is only ever set through this attribute, so the resource name doubles as the element's
    /// identity.
    /// </summary>
    [XmlAttribute("ResourceName")]
    public string XmlSerializationResourceName { get { return (string)this.Name; } set { this.Name = (StaticString)value; } }

    public virtual void PostDeserialization() {}

    public class ToConverter
    {
        public ToConverter() {}
        
        [XmlIgnore()]
        public StaticString To { get; set; }

        [XmlAttribute("To")]
        public string XmlSerializationResourceName { get { return (string)this.To; } set { this.To = (StaticString)value; } }

        [XmlElement("Modifier")]
        public ResourceConverterDefinition.ToConverter.ToConverterModifier Modifier { get; set; }
        
        [XmlElement("InterpreterModifier")]
        public ResourceConverterDefinition.ToConverter.ToConverterInterpreterModifier InterpreterModifier { get; set; }

        public class ToConverterModifier
        {
            public ToConverterModifier() {}
            
            [XmlAttribute]
            public float Value { get; set; }
        }

        public class ToConverterInterpreterModifier
        {
            public ToConverterInterpreterModifier() {}

            
            [XmlIgnore()]
            public StaticString InterpreterModifier { get; private set; }

            [XmlAttribute("InterpreterModifier")]
            public string XmlSerializableInterpreterModifier { get { return (string)this.InterpreterModifier; } set { this.InterpreterModifier = (StaticString)value; } }

            /// <summary>
            /// Kept in its original text for warning messages; interpreterTokens holds the parsed
            /// form.
            /// </summary>
            private string initialValue = string.Empty;
            
            [XmlText]
            public string XmlSerializableInterperterValue
            {
                get { return this.initialValue; }
                // Parsing happens once here, at load time, rather than on every evaluation.
                set
                {
                    this.initialValue = value;
                    this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
                }
            }
            
            private object[] interpreterTokens;

            /// <summary>
            /// Only a boxed float is accepted. Null or any other result type logs a warning and
            /// yields 0.
            /// </summary>
            public float GetValue(InterpreterContext interpreterContext)
            {
                object executionResult = Interpreter.Execute(this.interpreterTokens, interpreterContext);
                if (executionResult == null || !(executionResult is float))
                {
                    Diagnostics.LogWarning("The interpreter has return a null value. InitialValue={0}.", this.initialValue);
                    return 0f;
                }
                return (float)executionResult;
            }
        }

    }
}
