/*
 * Base for named datatable elements read from XML: the Name attribute is read and written as a
 * plain string through XmlSerializableName, which converts to and from the StaticString kept in
 * Name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

public abstract class AtlasBuilderDatatableElement : IDatatableElement
{
    // Methods
    protected AtlasBuilderDatatableElement()
    {
    }

    public virtual void PostDeserialization()
    {
    }

    // Properties
    [XmlIgnore]
    public virtual StaticString Name { get; protected set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
        }
    }
}
