using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Extensions;

/// <summary>
/// Key/value store of strings keyed by slash-separated paths. It remembers which entries came from
/// a persistent import or were changed, so only those are exported.
/// </summary>
[XmlRoot("Registry"), XmlType("Registry")]
public class Registry
{
    #region Fields

    private Dictionary<StaticString, Register> registers = new Dictionary<StaticString, Register>();
    /// <summary>
    /// Holds the value a key had before its first SetValue, for RestoreValue. Clear does not empty
    /// it.
    /// </summary>
    private Dictionary<StaticString, Register> backupRegisters = new Dictionary<StaticString, Register>();

    #endregion

    #region Constructor

    public Registry()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Readonly property that tells if the current registry have unresolved modifications since the last import/export.
    /// </summary>
    public bool Modified
    {
        get;
        private set;
    }

    /// <summary>
    /// Set by each file import and read by the recursive node import, so it applies to every
    /// register that import creates or touches.
    /// </summary>
    private bool Persistant { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Clears the registry content.
    /// </summary>
    public void Clear()
    {
        // Backups are kept, so RestoreValue after Clear can bring back a pre-change value.
        this.registers.Clear();
        this.Modified = false;
    }

    /// <summary>
    /// Exports the current registry content to an XML file at the specified path.
    /// </summary>
    /// <param name="path">Valid path to the XML file.</param>
    /// <remarks>Only the serializable (persistant or modified) registers will make it to the XML file.</remarks>
    public void Export(string path)
    {
        try
        {
            XmlDocument document = new XmlDocument();
            XmlDeclaration declarationNode = document.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, string.Empty);
            XmlElement registryNode = document.CreateElement("Registry");

            XmlAttribute xsiAttribute = document.CreateAttribute("xmlns:xsi");
            xsiAttribute.Value = "http://www.w3.org/2001/XMLSchema-instance";

            registryNode.Attributes.Append(xsiAttribute);

            XmlAttribute xsdAttribute = document.CreateAttribute("xmlns:xsd");
            xsdAttribute.Value = "http://www.w3.org/2001/XMLSchema";

            registryNode.Attributes.Append(xsdAttribute);

            try
            {
                document.AppendChild(declarationNode);
                document.AppendChild(registryNode);
                // Each key becomes a nested element path, so the key "Video/Width" is written as
                // /Registry/Video/Width.
                foreach (KeyValuePair<StaticString, Register> pair in this.registers)
                {
                    Register register = pair.Value;
                    if (!register.IsSerializable)
                    {
                        continue;
                    }
                    
                    string nodePath = ("/Registry/" + ((string)pair.Key));
                    XmlNode node = document.CreateNodeFromXPath(nodePath);
                    node.InnerText = register.Value;
                }

                // A path with no directory part makes GetDirectoryName return an empty string; no
                // directory is created for it.
                string directoryName = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                document.Save(path);
                // Modified is reset only once the file has been written.
                this.Modified = false;
            }
            catch
            {
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Find all the registers which value match the specified predicate.
    /// </summary>
    /// <param name="match">A predicate that will test, for each StaticString/String pair, if the value match a custom boolean test.</param>
    /// <returns>Returns an array of <c>string</c> that match the specified predicate.</returns>
    public string[] FindAll(Predicate<KeyValuePair<StaticString, string>> match)
    {
        List<string> strList = new List<string>();
        foreach (KeyValuePair<StaticString, Register> pair in this.registers)
        {
            Register register = pair.Value;
            KeyValuePair<StaticString, string> item = new KeyValuePair<StaticString, string>(pair.Key, register.Value);
            if (match(item))
            {
                strList.Add(item.Value);
            }
        }
        return strList.ToArray();
    }

    /// <summary>
    /// Find all the registers which value match the specified predicate.
    /// </summary>
    /// <param name="match">A predicate that will test, for each StaticString/T pair, if the value match a custom boolean test.</param>
    /// <typeparam name="T">The type of the indexed value.</typeparam>
    /// <returns>Returns an array of <c>T</c> that match the specified predicate.</returns>
    public T[] FindAll<T>(Predicate<KeyValuePair<StaticString, T>> match)
    {
        List<T> matchingValues = new List<T>();
        foreach (KeyValuePair<StaticString, Register> pair in this.registers)
        {
            Register register = pair.Value;
            // Every register is converted to T before the predicate runs, so one value that cannot
            // convert throws and aborts the whole search.
            KeyValuePair<StaticString, T> item = new KeyValuePair<StaticString, T>(pair.Key, (T)Convert.ChangeType(register.Value, typeof(T)));
            if (match(item))
            {
                matchingValues.Add(item.Value);
            }
        }
        return matchingValues.ToArray();
    }

    /// <summary>
    /// Gets the string value of the specified StaticString key.
    /// </summary>
    /// <param name="key">The StaticString key.</param>
    /// <returns>Returns the string value of the specified StaticString key.</returns>
    public string GetValue(StaticString key)
    {
        Register register;
        if (this.registers.TryGetValue(key, out register))
        {
            return register.Value;
        }
        return null;
    }

    /// <summary>
    /// Gets the value of type T specified StaticString key.
    /// </summary>
    /// <typeparam name="T">The type of the indexed value.</typeparam>
    /// <param name="key">The StaticString key.</param>
    /// <returns>Returns the value of type T of the specified StaticString key.</returns>
    public T GetValue<T>(StaticString key)
    {
        Register register;
        if (this.registers.TryGetValue(key, out register))
        {
            // Converts with the current culture, unlike TryGetValue<T>, which uses the invariant
            // culture, so a value such as "1.5" may parse differently between the two.
            return (T)Convert.ChangeType(register.Value, typeof(T));
        }
        return default(T);
    }

    /// <summary>
    /// Gets the value of type T specified StaticString key but with a default value if the specified key is not present in the registry.
    /// </summary>
    /// <typeparam name="T">The type of the indexed value.</typeparam>
    /// <param name="key">The StaticString key.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>Returns the value of type T or the default value.</returns>
    public T GetValue<T>(StaticString key, T defaultValue)
    {
        Register register;
        if (this.registers.TryGetValue(key, out register))
        {
            return (T)Convert.ChangeType(register.Value, typeof(T));
        }
        return defaultValue;
    }

    /// <summary>
    /// Gets the array value of type T of the specified path.
    /// </summary>
    /// <typeparam name="T">The type of the indexed value.</typeparam>
    /// <param name="path">The requested path in the registry.</param>
    /// <param name="defaultValue">The default value in the case the requested path cannot be resolved.</param>
    /// <returns>Returns an array of value T.</returns>
    public T[] GetArrayValue<T>(StaticString path, string defaultValue)
    {
        string valueAsString;
        // The default is used only when the key is absent. A null defaultValue with a missing key
        // throws on Split.
        if (!this.TryGetValue(path, out valueAsString))
        {
            valueAsString = defaultValue;
        }
        // Values are separated by ';', so "1;2;3" gives three elements. An empty piece, as in
        // "1;;3", fails to convert for numeric T.
        string[] pieces = valueAsString.Split(new char[]
		{
			';'
		});
        T[] values = new T[pieces.Length];
        for (int i = 0; i < pieces.Length; i++)
        {
            string value = pieces[i];
            object convertedValue = Convert.ChangeType(value, typeof(T));
            values[i] = (T)convertedValue;
        }
        return values;
    }

    /// <summary>
    /// Imports the registry from the specified path with the option to load a sub-registry from the XPath parameter.
    /// </summary>
    /// <param name="path">The path to the XML file.</param>
    /// <param name="persistant">Tells wheter the following registers are persistant or not.</param>
    /// <param name="xpath">A valid XPath that will be resolved and used as the root of the imported registry.</param>
    public void Import(string path, bool persistant = false, string xpath = null)
    {
        // A missing or empty file is silently ignored and leaves Modified as it was.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        if (!File.Exists(path))
        {
            return;
        }
        try
        {
            XmlDocument document = new XmlDocument();
            // A null resolver stops the document from fetching external DTDs or entities while
            // loading.
            document.XmlResolver = null;
            string xml = File.ReadAllText(path);
            if (!string.IsNullOrEmpty(xml))
            {
                document.LoadXml(xml);
            }
            if (document.DocumentElement != null)
            {
                XmlNode documentElement = document.DocumentElement;
                if (!string.IsNullOrEmpty(xpath))
                {
                    XmlNode selectedNode = documentElement.SelectSingleNode(xpath);
                    // An XPath that matches nothing falls back to the document root rather than
                    // importing nothing.
                    if (selectedNode != null)
                    {
                        documentElement = selectedNode;
                    }
                }
                // Entries merge into the existing registry; matching keys are overwritten, and
                // persistence can only be turned on, never off.
                Persistant = persistant;
                foreach (XmlNode childNode in documentElement.ChildNodes)
                {
                    Import(childNode, string.Empty);
                }
            }
            // Any parse error is swallowed, so a malformed file leaves the registry partly or
            // wholly unchanged.
            Modified = false;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Imports the registry from the specified TextAsset parameter.
    /// </summary>
    /// <param name="textAsset">Must be a valid XML of a registry DOM tree.</param>
    public void Import(TextAsset textAsset)
    {
        if (null == textAsset)
        {
            return;
        }

        try
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(textAsset.text);
            if (document.DocumentElement != null)
            {
                // Unlike the file import, a text asset replaces the whole content, and only after
                // the XML has parsed.
                this.Clear();
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    this.Import(node, string.Empty);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Restores a register's value to the previous one.
    /// </summary>
    /// <param name="key">A StaticString key.</param>
    public void RestoreValue(StaticString key)
    {
        // The current value is dropped even without a backup, so restoring a key that was only
        // added removes it. The backup is consumed and cannot be restored twice.
        if (!string.IsNullOrEmpty((string)key))
        {
            this.registers.Remove(key);
            if (this.backupRegisters.ContainsKey(key))
            {
                this.registers.Add(key, this.backupRegisters[key]);
                this.backupRegisters.Remove(key);
            }
        }
    }

    /// <summary>
    /// Sets the value of type T to the specific StaticString key.
    /// </summary>
    /// <typeparam name="T">The type of the indexed value.</typeparam>
    /// <param name="key">The StaticString key.</param>
    /// <param name="value">The value to set.</param>
    /// <remarks>This register will be serialized to the current XML upon exportation.</remarks>
    public void SetValue<T>(StaticString key, T value)
    {
        // value.ToString() uses the current culture and throws for a null reference.
        this.SetValue(key, value.ToString());
    }

    /// <summary>
    /// Sets the string value to the specific StaticString key.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <remarks>This register will be serialized to the current XML upon exportation.</remarks>
    public void SetValue(StaticString key, string value)
    {
        if (!string.IsNullOrEmpty((string)key))
        {
            if (this.registers.ContainsKey(key))
            {
                // An empty or null value deletes the key instead of storing an empty string, and
                // no backup is taken, so RestoreValue cannot bring it back.
                if (!string.IsNullOrEmpty(value))
                {
                    // Only the first change is backed up, so RestoreValue returns to the value
                    // before any SetValue, not the one before the last.
                    if (!this.backupRegisters.ContainsKey(key))
                    {
                        // The backup is a copy, so changing the register below keeps the old value.
                        backupRegisters.Add(key, new Register(registers[key].Value, registers[key].Persistent) { Modified = registers[key].Modified });
                    }
                    registers[key].Value = value;
                    registers[key].Modified = true;
                    Modified = true;
                }
                else
                {
                    registers.Remove(key);
                    Modified = true;
                }
            }
            else if (!string.IsNullOrEmpty(value))
            {
                // New keys are created as persistent, so they will be exported.
                registers.Add(key, new Register(value, true));
                Modified = true;
            }
        }
    }

    /// <summary>
    /// Tries to get the register with the specified key, will return true if found, false if not in which case "value" will be null.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns>Return true if value found for key, else false</returns>
    public bool TryGetValue(StaticString key, out string value)
    {
        Register register;
        if (registers.TryGetValue(key, out register))
        {
            value = register.Value;
            return true;
        }
        value = null;
        return false;
    }

    /// <summary>
    /// Tries to get the register of type T with the specified key, will return true if found, false if not in which case "value" will be the default value of T.
    /// </summary>
    /// <typeparam name="T">The type of the indexed value.</typeparam>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns>Return true if value found for key, else false</returns>
    public bool TryGetValue<T>(StaticString key, out T value)
    {
        Register register;
        if (registers.TryGetValue(key, out register))
        {
            // Uses the invariant culture so numbers saved with '.' parse the same way on every
            // system locale.
            value = (T)Convert.ChangeType(register.Value, typeof(T), CultureInfo.InvariantCulture);
            return true;
        }
        value = default(T);
        return false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Walks the element tree and stores each text node under the slash-joined names of its
    /// ancestors below the import root. With
    /// &lt;Video&gt;&lt;Width&gt;800&lt;/Width&gt;&lt;/Video&gt;, the key is "Video/Width" and the
    /// value "800".
    /// </summary>
    private void Import(XmlNode node, string path)
    {
        // Only text nodes store values. Empty elements have no children and are dropped; comments
        // and attributes are ignored.
        if (node.NodeType == XmlNodeType.Text)
        {
            if (registers.ContainsKey(path))
            {
                registers[path].Value = node.Value;
                Register register = registers[path];
                // Re-importing can make a register persistent but never removes persistence. Its
                // Modified flag stays unchanged.
                register.Persistent |= Persistant;
            }
            else
            {
                registers.Add(path, new Register(node.Value, Persistant));
            }
        }
        else if (node.HasChildNodes)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // The root's children start with an empty path, so top-level keys have no leading
                // slash.
                path += "/";
            }
            path += node.Name;
            foreach (XmlNode childNode in node.ChildNodes)
            {
                Import(childNode, path);
            }
        }
    }

    #endregion

    #region Nested Types

    private class Register
    {
        #region Fields

        public string Value;
        public bool Persistent;
        public bool Modified;

        #endregion

        #region Constructor

        public Register(string value, bool persistant)
        {
            Value = value;
            Persistent = persistant;
        }

        #endregion

        #region Properties
        /// <summary>
        /// A register is written on export if it came from a persistent import or was changed with
        /// SetValue since it was created.
        /// </summary>
        public bool IsSerializable
        {
            get
            {
                return (Persistent | Modified);
            }
        }

        #endregion
    }

    #endregion
}
