/*
 * Orders StaticString values by where their text appears in an XML-defined list of Element
 * entries. PostDeserialization copies each Element's text into SortedElements in order. Compare
 * then ranks values by their index in that list and puts any value not in the list after all
 * listed ones.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Framework;
using Cyrotor;

public class GuiSorter : Cyrotor.Unity.Framework.IDatatableElement, IComparer<StaticString>
{
    [XmlIgnore]
    public StaticString Name { get; set; }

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

    [XmlIgnore]
    public List<StaticString> SortedElements { get; private set; }

    [XmlElement(ElementName = "Element", Type = typeof(Element))]
    public Element[] Elements { get; set; }

    public int Compare(StaticString left, StaticString right)
    {
        if (left == right)
        {
            return 0;
        }

        // For example, with the list [A, B], Compare(B, X) compares index 1 with int.MaxValue, so
        // B sorts first; two unlisted values compare equal.
        int leftIndex = this.SortedElements.IndexOf(left);
        if (leftIndex == -1)
        {
            leftIndex = int.MaxValue;
        }

        int rightIndex = this.SortedElements.IndexOf(right);
        if (rightIndex == -1)
        {
            rightIndex = int.MaxValue;
        }

        return leftIndex.CompareTo(rightIndex);
    }

    public void PostDeserialization()
    {
        this.SortedElements = new List<StaticString>();
        if (this.Elements.Length > 0)
        {
            for (int i = 0; i < this.Elements.Length; i++)
            {
                this.SortedElements.Add(this.Elements[i].Value);
            }
        }
    }

    /// <summary>
    /// Only Value feeds SortedElements; Name is never read by this class.
    /// </summary>
    public class Element
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
