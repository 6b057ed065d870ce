/*
 * Holds three boolean match options and a list of flag names, all stored as XML attributes.
 * XmlSerializer sees the flag list only as one joined string, through XmlSerializableFlags, and
 * the list is rebuilt from that string on load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;

public class EntityActionCancelFlag
{
	public EntityActionCancelFlag()
	{
	}

	[XmlAttribute("SameContext")]
	public bool SameContext { get; set; }

	/// <summary>
	/// The XML attribute is named SameInitiator, not after the property.
	/// </summary>
	[XmlAttribute("SameInitiator")]
	public bool SameEntity { get; set; }

	/// <summary>
	/// Because of DefaultValue(false), XmlSerializer leaves this attribute out when the value is
	/// false.
	/// </summary>
	[DefaultValue(false)]
	[XmlAttribute("SameNodeAndOnAllEmpires")]
	public bool SameNodeOnAllEmpires { get; set; }

	[XmlIgnore()]
	public List<StaticString> Flags { get; private set; }

	[XmlAttribute("Flags")]
	public string XmlSerializableFlags
	{
		get
		{
			if (this.Flags == null || this.Flags.Count == 0)
			{
				return string.Empty;
			}
			if (this.Flags.Count == 1)
			{
				return this.Flags[0];
			}
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < this.Flags.Count; i++)
			{
				stringBuilder.Append(this.Flags[i]);
				if (i < this.Flags.Count - 1)
				{
					stringBuilder.Append(Cyrotor.String.Separators[0]);
				}
			}
			return stringBuilder.ToString();
		}
		set
		{
			string[] flagNames = string.IsNullOrEmpty(value) ? new string[0] : value.Split(Cyrotor.String.Separators);
			this.Flags = new List<StaticString>();
			for (int i = 0; i < flagNames.Length; i++)
			{
				this.Flags.Add(flagNames[i]);
			}
		}
	}

	public override string ToString()
	{
		string text = string.Empty;
		if (this.Flags != null)
		{
			for (int i = 0; i < this.Flags.Count; i++)
			{
				text = text + this.Flags[i] + " ";
			}
		}
		return text;
	}
}
