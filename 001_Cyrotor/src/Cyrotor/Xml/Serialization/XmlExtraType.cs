using System;
using System.Xml.Serialization;

namespace Cyrotor.Xml.Serialization
{
    /// <summary>
    /// XML description of one extra type. The type named in DataType is resolved into the DataType
    /// property when the XML is read.
    /// </summary>
    public class XmlExtraType
    {
        public XmlExtraType()
        {
        }

        #region Properties
        /// <summary>
        /// Gets or sets the data type.
        /// </summary>
        /// <value>
        /// The data type.
        /// </value>
        [XmlIgnore]
        public Type DataType { get; private set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [XmlAttribute("Name")]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the xml serializable data type.
        /// </summary>
        /// <value>
        /// The xml serializable data type.
        /// </value>
        [XmlAttribute("DataType")]
        public string XmlSerializableDataType
        {
            get
            {
                if (DataType == null)
                {
                    // An unresolved type writes back as an empty string, so the original name is
                    // lost.
                    return string.Empty;
                }
                else
                {
                    // Assembly-qualified name, so reading it back resolves types in any loadable
                    // assembly.
                    return DataType.AssemblyQualifiedName;
                }
            }
            set
            {
                // A null value throws in Type.GetType before the assignment. That exception is
                // swallowed, so DataType keeps its previous value.
                try
                {
                    // Without an assembly-qualified name, only the calling assembly and mscorlib
                    // are searched, and an unknown name returns null.
                    DataType = Type.GetType(value);
                    if (DataType == null)
                    {
                        Diagnostics.LogError("Data type '{0}' could not be resolved.", value);
                        // Only for diagnostics: DataType stays null even when another assembly has
                        // a matching type.
                        foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            Type type = assembly.GetType(value);
                            if (type != null)
                            {
                                Diagnostics.LogError("Data type '{0}' could not be resolved. However a matching data type was found in another assembly, try using the assembly qualified name: {1}.", value, type.AssemblyQualifiedName);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}
