/*
 * Datatable element naming an achievement statistic and its int-or-float type, both read from XML
 * attributes; an AchievementStatistic copies both values when it is constructed.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.Achievement
{
    public class AchievementStatisticDefinition : IDatatableElement
    {
        public AchievementStatisticDefinition()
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

        /// <summary>
        /// If the attribute is absent, the property keeps the enum default, Int, its first member.
        /// </summary>
        [XmlAttribute("StatisticType")]
        public AchievementStatistic.StatisticType StatisticType { get; set; }

        public virtual void PostDeserialization()
        {
        }
    }
}
