/*
 * Holds XML-loaded modifiers for planet stats, each naming a stat with a multiplier, an addend and
 * an optional override string. After deserialization fills StatModifiers, PostDeserialization
 * indexes them by name so GetStatModifierByName can find them; lookups made before that step find
 * nothing.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GuiPlanetStatsModifier : DatatableElement
{
	public class PlanetStatModifier
	{
		private float add;
		/// <summary>
		/// Starts at 1 to match DefaultValue(1f), so an element without a Multiply attribute reads
		/// back as 1.
		/// </summary>
		private float multiply = 1f;

		/// <summary>
		/// Maps the XML Name attribute to and from the StaticString Name, which is itself marked
		/// XmlIgnore.
		/// </summary>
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
		public virtual StaticString Name { get; protected set; }

		[DefaultValue(1f)]
		[XmlAttribute]
		public float Multiply
		{
			get
			{
				return multiply;
			}
			set
			{
				multiply = value;
			}
		}

		[DefaultValue(0f)]
		[XmlAttribute]
		public float Add
		{
			get
			{
				return add;
			}
			set
			{
				add = value;
			}
		}

		[DefaultValue(null)]
		[XmlAttribute]
		public string Override { get; set; }

		public override string ToString()
		{
			return string.Format("{0} - {1}", base.ToString(), Name);
		}
	}

	private Dictionary<StaticString, PlanetStatModifier> statModifiersByName = new Dictionary<StaticString, PlanetStatModifier>();

	[XmlElement(ElementName = "StatModifier", Type = typeof(PlanetStatModifier))]
	public PlanetStatModifier[] StatModifiers { get; set; }

	public override void PostDeserialization()
	{
		base.PostDeserialization();

		if (StatModifiers != null && StatModifiers.Length > 0)
		{
			for (int i = 0; i < StatModifiers.Length; i++)
			{
				// On a duplicate name the first element wins; later ones stay in the array but
				// can't be reached by name.
				if (!statModifiersByName.ContainsKey(StatModifiers[i].Name))
				{
					statModifiersByName.Add(StatModifiers[i].Name, StatModifiers[i]);
				}
			}
		}
	}

	/// <summary>
	/// Returns null for an unknown name without logging anything.
	/// </summary>
	public PlanetStatModifier GetStatModifierByName(StaticString statName)
	{
		PlanetStatModifier value;
		if (statModifiersByName.TryGetValue(statName, out value))
		{
			return value;
		}
		return null;
	}
}
