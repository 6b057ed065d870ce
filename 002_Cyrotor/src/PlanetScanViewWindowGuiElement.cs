/*
 * Extends the scan view window with planet statistics read from XML as Category elements. Each
 * category holds named Entry elements with an optional unit. After deserialization the categories
 * are split by their Side attribute into two public lists, one for the left column and one for the
 * right, while the raw array stays in Categories.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PlanetScanViewWindowGuiElement : ScanViewWindowGuiElement
{
	public List<PlanetScanViewWindowGuiElement.PlanetStatsCategory> CategoriesOnTheLeft = new List<PlanetScanViewWindowGuiElement.PlanetStatsCategory>();

	public List<PlanetScanViewWindowGuiElement.PlanetStatsCategory> CategoriesOnTheRight = new List<PlanetScanViewWindowGuiElement.PlanetStatsCategory>();

	public PlanetScanViewWindowGuiElement() : base()
	{
	}

	[XmlElement(ElementName = "Category", Type = typeof(PlanetScanViewWindowGuiElement.PlanetStatsCategory))]
	public PlanetScanViewWindowGuiElement.PlanetStatsCategory[] Categories
	{
		get;
		set;
	}

	/// <summary>
	/// Runs the base step first, then walks Categories in file order. Left goes to the left list
	/// and any other side value goes to the right. Categories A(Left), B(Right), C(Left) give left
	/// [A, C] and right [B]. A null array leaves both lists empty.
	/// </summary>
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.Categories != null)
		{
			for (int i = 0; i < this.Categories.Length; i++)
			{
				PlanetScanViewWindowGuiElement.CategorySide side = this.Categories[i].Side;
				if (side == PlanetScanViewWindowGuiElement.CategorySide.Left)
				{
					this.CategoriesOnTheLeft.Add(this.Categories[i]);
				}
				else
				{
					this.CategoriesOnTheRight.Add(this.Categories[i]);
				}
			}
		}
	}

	public class PlanetStatsCategory
	{
		[XmlIgnore]
		public StaticString Name
		{
			get;
			protected set;
		}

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

		[XmlAttribute]
		public PlanetScanViewWindowGuiElement.CategorySide Side
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Entry", Type = typeof(PlanetScanViewWindowGuiElement.PlanetStatsEntry))]
		public PlanetScanViewWindowGuiElement.PlanetStatsEntry[] Entries
		{
			get;
			set;
		}
	}

	public class PlanetStatsEntry
	{
		[XmlIgnore]
		public StaticString Name
		{
			get;
			protected set;
		}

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

		[XmlAttribute]
		[System.ComponentModel.DefaultValue("")]
		public string Unit
		{
			get;
			set;
		}
	}

	public enum CategorySide
	{
		Left,
		Right
	}
}
