/*
 * Abstract datatable entry for one game statistic. Tags read from the XML "Tags" attribute decide
 * where it applies, and subclasses compute its value from an interpreter context.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;

public abstract class GameStatisticDefinition : DatatableElement
{
    public GameStatisticDefinition()
    {
        Tags = new Tags();
    }

    [XmlIgnore]
    public Tags Tags { get; private set; }

    [XmlAttribute("Tags")]
    public string XmlSerializableTags
    {
        get { return Tags.ToString(); }
        set { Tags.XmlSerializableTags = value; }
    }

    public abstract bool TryGetValue(InterpreterContext context, out float value);
}
