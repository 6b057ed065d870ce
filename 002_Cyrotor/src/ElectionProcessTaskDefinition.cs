/*
 * XML-loaded description of one election task. Its Type attribute names the task class, and its
 * path and interpreter prerequisites gate execution. BuildElectionProcessTask turns the definition
 * into a task instance by reflection.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

public class ElectionProcessTaskDefinition : DatatableElement, IPrerequisiteProvider
{
    [XmlIgnore]
    public virtual StaticString Type { get; protected set; }

    /// <summary>
    /// String bridge that lets XmlSerializer read and write the StaticString Type as an attribute.
    /// </summary>
    [XmlAttribute("Type")]
    public string XmlSerializableType
    {
        get
        {
            return this.Type;
        }
        set
        {
            this.Type = value;
        }
    }

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    public ElectionProcessTask BuildElectionProcessTask()
    {
        Type type = null;
        Assembly executingAssembly = Assembly.GetExecutingAssembly();
        try
        {
            // The name is looked up in the executing assembly, so Type must be the class's full
            // name there, for example ElectionProcessTask_ApplyExperienceGain for a class with no
            // namespace.
            type = executingAssembly.GetType(this.Type);
        }
        catch (Exception ex)
        {
            Game.LogException(ex);
        }
        // An unknown or malformed name is logged and yields null, which leaves a null slot in the
        // caller's task array.
        if (type == null)
        {
            Game.LogError("The type {0} cannot be found. the task cannot be built", new object[]
            {
                this.Name
            });
            return null;
        }
        // The definition itself is the constructor argument, so the class needs a public
        // constructor that accepts this definition's runtime type; meta tasks need an
        // ElectionProcessMetaTaskDefinition.
        return (ElectionProcessTask)Activator.CreateInstance(type, new object[]
        {
            this
        });
    }
}
