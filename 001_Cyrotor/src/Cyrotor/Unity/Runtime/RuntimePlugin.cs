/*
 * Abstract base for the plugins listed in a module's XML: subclasses say whether they modify
 * gameplay and may override the empty load and unload hooks.
 */
namespace Cyrotor.Unity.Runtime
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    public abstract class RuntimePlugin
    {
        [DefaultValue(0)]
        [XmlAttribute("Priority")]
        public int Priority { get; set; }

        [XmlIgnore]
        public abstract bool ModifiesGameplay { get; }

        public virtual void LoadPlugin(RuntimeModule runtimeModule)
        {
        }

        public virtual void UnloadPlugin()
        {
        }
    }
}
