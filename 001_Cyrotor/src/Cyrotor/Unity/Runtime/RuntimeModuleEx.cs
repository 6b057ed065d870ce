/*
 * Adds a folder name and a published file id to RuntimeModule, neither serialized, makes Name
 * publicly settable, and keeps the XML root element named RuntimeModule.
 */
namespace Cyrotor.Unity.Runtime
{
    using System.Xml.Serialization;

    [Diagnostics.Tag("Runtime")]
    [XmlRoot("RuntimeModule")]
    public class RuntimeModuleEx : RuntimeModule
    {
        [XmlIgnore]
        public string FolderName { get; set; }

        [XmlIgnore]
        public new StaticString Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        [XmlIgnore]
        public ulong PublishedFileId { get; set; }
    }
}
