/*
 * Describes a fixed extra resource cost attached to a fleet action, tagged with the location it
 * applies to and with optional flags. It is always instant and never instant-on-completion, and
 * neither value comes from XML. The flags travel through XML as one separator-joined attribute,
 * and Double builds a new cost list from an existing one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class FleetActionExtraCost : IActionExtraCost, ICost
{
	[XmlIgnore]
	public bool Instant
	{
		get
		{
			return true;
		}
	}

	[XmlIgnore]
	public bool InstantOnCompletion
	{
		get
		{
			return false;
		}
	}

	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	[XmlText]
	public float Value { get; set; }

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	[XmlAttribute]
	public ExtraCostLocation Location { get; set; }

	[XmlIgnore]
	public StaticString[] Flags { get; set; }

	[XmlAttribute("Flags")]
	public string XmlSerializableFlags
	{
		get
		{
			// Null or empty flags give an empty attribute, and one flag is returned unchanged.
			// Three flags come out as A, separator, B, separator, C, using the first separator,
			// with no trailing separator.
			if (this.Flags == null || this.Flags.Length == 0)
			{
				return string.Empty;
			}
			if (this.Flags.Length == 1)
			{
				return this.Flags[0];
			}
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < this.Flags.Length; i++)
			{
				stringBuilder.Append((string)this.Flags[i]);
				if (i < this.Flags.Length - 1)
				{
					stringBuilder.Append(Cyrotor.String.Separators[0]);
				}
			}
			return stringBuilder.ToString();
		}
		set
		{
			// Splits on any of the separators, so text written by the getter reads back into the
			// same names; an empty or null attribute gives an empty array rather than null.
			string[] flagNames = (!string.IsNullOrEmpty(value)) ? value.Split(Cyrotor.String.Separators) : new string[0];
			this.Flags = new StaticString[flagNames.Length];
			for (int i = 0; i < flagNames.Length; i++)
			{
				this.Flags[i] = flagNames[i];
			}
		}
	}

	public FleetActionExtraCost()
	{
	}

	public FleetActionExtraCost(StaticString resourceName, float value, ExtraCostLocation location)
	{
		this.ResourceName = resourceName;
		this.Value = value;
		this.Location = location;
	}

	public static FleetActionExtraCost[] Double(FleetActionExtraCost[] baseCosts)
	{
		List<FleetActionExtraCost> doubledCosts = new List<FleetActionExtraCost>();
		if (baseCosts != null)
		{
			for (int i = 0; i < baseCosts.Length; i++)
			{
				FleetActionExtraCost fleetActionExtraCost = baseCosts[i];
				ExtraCostLocation location = fleetActionExtraCost.Location;
				// An AllShips cost becomes one entry with twice the value, so 5 becomes 10. A
				// OneShip cost becomes two separate entries with the original value, and any other
				// location adds nothing. New instances are built each time, so the input array is
				// left unchanged.
				if (location != ExtraCostLocation.AllShips)
				{
					if (location == ExtraCostLocation.OneShip)
					{
						FleetActionExtraCost item = new FleetActionExtraCost(fleetActionExtraCost.ResourceName, fleetActionExtraCost.Value, fleetActionExtraCost.Location);
						doubledCosts.Add(item);
						item = new FleetActionExtraCost(fleetActionExtraCost.ResourceName, fleetActionExtraCost.Value, fleetActionExtraCost.Location);
						doubledCosts.Add(item);
					}
				}
				else
				{
					FleetActionExtraCost item = new FleetActionExtraCost(fleetActionExtraCost.ResourceName, fleetActionExtraCost.Value * 2f, fleetActionExtraCost.Location);
					doubledCosts.Add(item);
				}
			}
		}
		return doubledCosts.ToArray();
	}

	public ICost Clone()
	{
		return new FleetActionExtraCost(this.ResourceName, this.Value, this.Location);
	}

	public float GetValue(InterpreterContext context)
	{
		return this.Value;
	}

	public void Deserialize(BinaryReader reader)
	{
		this.XmlSerializableResourceName = reader.ReadString();
		this.Value = reader.ReadSingle();
	}

	/// <summary>
	/// Writes the resource name, then the value; Deserialize reads them back in the same order.
	/// </summary>
	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.XmlSerializableResourceName);
		writer.Write(this.Value);
	}
}
