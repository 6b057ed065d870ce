/*
 * Holds XML-loaded base stats for a planet type. Each stat has a name, a Min/Max range, an
 * optional Value string and optional named detail ranges. PostDeserialization indexes Stats by
 * name and keeps the first of any duplicate. GetStatByName reads that index and logs an error with
 * this table's Name when a stat is missing.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GuiPlanetTypeBaseStats : DatatableElement
{
	public class PlanetStat
	{
		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return Name;
			}
			set
			{
				Name = (StaticString)value;
			}
		}

		[XmlIgnore]
		public StaticString Name { get; protected set; }

		[DefaultValue(float.MinValue)]
		[XmlAttribute]
		public float Min { get; set; }

		[DefaultValue(float.MaxValue)]
		[XmlAttribute]
		public float Max { get; set; }

		[DefaultValue(null)]
		[XmlAttribute]
		public string Value { get; set; }

		[XmlElement(ElementName = "StatDetail", Type = typeof(PlanetStatDetail))]
		public PlanetStatDetail[] StatDetails { get; set; }

		public override string ToString()
		{
			return string.Format("{0} - {1}", base.ToString(), Name);
		}
	}

	/// <summary>
	/// A named sub-range of a stat. Its Name stays a plain string and is never indexed.
	/// </summary>
	public class PlanetStatDetail
	{
		[XmlAttribute]
		public string Name { get; set; }

		[DefaultValue(float.MinValue)]
		[XmlAttribute]
		public float Min { get; set; }

		[DefaultValue(float.MaxValue)]
		[XmlAttribute]
		public float Max { get; set; }

		public override string ToString()
		{
			return string.Format("{0} - {1}", base.ToString(), Name);
		}
	}

	private Dictionary<StaticString, PlanetStat> statsByName = new Dictionary<StaticString, PlanetStat>();

	[XmlElement(ElementName = "Stat", Type = typeof(PlanetStat))]
	public PlanetStat[] Stats { get; set; }

	public override void PostDeserialization()
	{
		base.PostDeserialization();

		if (Stats.Length > 0)
		{
			for (int i = 0; i < Stats.Length; i++)
			{
				if (!statsByName.ContainsKey(Stats[i].Name))
				{
					statsByName.Add(Stats[i].Name, Stats[i]);
				}
			}
		}
	}

	/// <summary>
	/// Unlike the modifier table, a miss here is logged before null is returned.
	/// </summary>
	public PlanetStat GetStatByName(StaticString statName)
	{
		PlanetStat value;
		if (statsByName.TryGetValue(statName, out value))
		{
			return value;
		}
		Gui.LogError("Could not find stat named '{0}' in GuiPlanetTypeBaseStats '{1}'", statName, Name);
		return null;
	}
}
