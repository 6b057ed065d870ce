/*
 * Describes a table from XML: a Height attribute and repeated Column elements. Each column gives
 * its name, description, width, prefab, number formatting, resizing, filtering and sorting
 * options.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using UnityEngine;

public class TableGuiElement : GuiElement
{
	[XmlAttribute]
	public int Height { get; set; }

	[XmlElement(ElementName = "Column", Type = typeof(TableGuiElement.ColumnInfo))]
	public TableGuiElement.ColumnInfo[] Columns { get; set; }

	public class ColumnInfo
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Description { get; set; }

		[XmlAttribute]
		public int Width { get; set; }

		[XmlAttribute]
		public string Prefab { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public int DigitsNumber { get; set; }

		[XmlAttribute]
		[DefaultValue(false)]
		public bool Signed { get; set; }

		[XmlAttribute]
		[DefaultValue(false)]
		public bool AutoResizeHeight { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public int FilterMenuWidth { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string FilterPropertyName { get; set; }

		[XmlAttribute]
		[DefaultValue(false)]
		public bool DisableSorting { get; set; }

		/// <summary>
		/// Each Filter child element adds its text as one string, in file order.
		/// </summary>
		[XmlElement(ElementName = "Filter", Type = typeof(string))]
		public string[] Filters { get; set; }
	}
}
