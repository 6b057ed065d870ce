/*
 * An XML-deserialized description of one window stack: its name and the list of window prefabs to
 * create, each with OutGame and DebugWindow flags. GuiWindowsStack.InstantiateWindows reads this
 * list.
 */
using System.Xml.Serialization;

namespace Cyrotor.Unity.Gui
{
    public class GuiWindowsStackDefinition : Cyrotor.Unity.Framework.IDatatableElement
    {
        public class Window
        {
            /// <summary>
            /// Resources path passed to Resources.Load when the window is instantiated.
            /// </summary>
            [XmlAttribute("PrefabPath")]
            public string PrefabPath
            {
                get;
                set;
            }

            [XmlAttribute("OutGame")]
            [System.ComponentModel.DefaultValue(false)]
            public bool OutGame
            {
                get;
                set;
            }

            [XmlAttribute("DebugWindow")]
            [System.ComponentModel.DefaultValue(false)]
            public bool DebugWindow
            {
                get;
                set;
            }
        }

        [XmlIgnore]
        public StaticString Name
        {
            get;
            private set;
        }

        /// <summary>
        /// XML carries the name as a plain string attribute; it is stored as the StaticString Name
        /// through the implicit conversions.
        /// </summary>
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

        /// <summary>
        /// One Window element per window; with none present the array can be null, which
        /// InstantiateWindows treats as an empty stack.
        /// </summary>
        [XmlElement("Window")]
        public Window[] Windows
        {
            get;
            set;
        }

        /// <summary>
        /// A no-op hook called after deserialization; derived definitions may override it.
        /// </summary>
        public virtual void PostDeserialization()
        { }
    }
}
