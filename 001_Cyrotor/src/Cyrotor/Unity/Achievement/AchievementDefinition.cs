/*
 * Datatable element for an achievement whose name is read from the XML Name attribute through a
 * string property that assigns to and from the StaticString Name. PostDeserialization does nothing
 * here but can be overridden.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.Achievement
{
    public class AchievementDefinition : IDatatableElement
    {
        public AchievementDefinition()
        {
        }

        [XmlIgnore]
        public StaticString Name { get; private set; }
        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }


        public virtual void PostDeserialization()
        {
        }
    }
}
