/*
 * Describes a runtime module that XmlSerializer reads from and writes to XML: title, authors,
 * thumbnails, tags and a typed list of plugins. The module name is held as a StaticString but
 * serialized through a plain string attribute. PostDeserialization is an overridable hook, and
 * ModifiesGameplay sums up the plugins.
 */
namespace Cyrotor.Unity.Runtime
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Localization;
    using Cyrotor.Unity.Runtime.Plugins;

    using AIPlugin = Cyrotor.Unity.Runtime.Plugins.AIPlugin;
    using UnityEngine;

    public class RuntimeModule : IDatatableElement
    {
        private Tags tags;

        public RuntimeModule()
        {
            // Set here so that a new module matches the DefaultValue below; XmlSerializer leaves
            // out the Version attribute whenever it equals "1.0".
            this.Version = "1.0";
        }

        [XmlElement]
        public string Title { get; set; }

        [XmlElement]
        public string Description { get; set; }

        /// <summary>
        /// XmlElement on an array writes each author as its own repeated Author element, with no
        /// wrapper element around them.
        /// </summary>
        [XmlElement("Author")]
        public string[] Authors { get; set; }

        [XmlIgnore]
        public string DirectoryName { get; set; }

        [XmlElement]
        public string Homepage { get; set; }

        [XmlIgnore]
        public StaticString Name { get; protected set; }

        [XmlElement]
        public string PreviewImageFile { get; set; }

        [XmlElement]
        public string ReleaseNotes { get; set; }

        [XmlIgnore]
        public DirectoryInfo ResourcesFolder { get; set; }

        [XmlElement]
        public Tags Tags
        {
            // Created on first read, so callers never see a null Tags, even when the XML had no
            // Tags element.
            get { return this.tags ?? (this.tags = new Tags()); }
            set { this.tags = value; }
        }

        [XmlElement(ElementName = "Thumbnail", Type = typeof(string))]
        public string[] Thumbnails { get; set; }

        /// <summary>
        /// The plugins sit inside a Plugins wrapper element, and each item's element name picks
        /// which plugin subclass is created when the XML is read.
        /// </summary>
        [XmlArray("Plugins")]
        [XmlArrayItem(ElementName = "AIPlugin", Type = typeof(AIPlugin))]
        [XmlArrayItem(ElementName = "DatabasePlugin", Type = typeof(DatabasePlugin))]
        [XmlArrayItem(ElementName = "LocalizationPlugin", Type = typeof(LocalizationPlugin))]
        [XmlArrayItem(ElementName = "RegistryPlugin", Type = typeof(RegistryPlugin))]
        public RuntimePlugin[] Plugins { get; set; }

        [XmlAttribute]
        public RuntimeModuleType Type { get; set; }

        [System.ComponentModel.DefaultValue("1.0")]
        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// Links the StaticString Name to a plain string for XmlSerializer, which writes it as the
        /// Name attribute.
        /// </summary>
        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name.ToString(); }
            set { this.Name = value; }
        }

        public bool ModifiesGameplay
        {
            get
            {
                // A module with no plugins never modifies gameplay; otherwise a single plugin that
                // reports true is enough.
                if (this.Plugins == null)
                {
                    return false;
                }

                for(int i = 0; i < Plugins.Length; i++)
                {
                    var plugin = Plugins[i];
                    if (plugin.ModifiesGameplay)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public virtual void PostDeserialization()
        {
        }
    }
}
