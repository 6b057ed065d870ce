/*
 * Holds a faction trait's four name lists as StaticString arrays, which XML serialization ignores,
 * and exposes each through a string-array twin that the XmlSerializer writes and reads under its
 * own element name. Setting a twin converts the strings into StaticStrings, reading it converts
 * them back, and null passes through unchanged both ways.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// A faction trait that gives the faction's populations their aspirations and descriptors: one
/// set for its major population, another for the populations it holds that are not its own.
/// </summary>
public class FactionPopulationTrait : FactionTrait
{
	public FactionPopulationTrait() : base()
	{
	}

	[XmlIgnore]
	public StaticString[] MajorPopulationAspirations { get; private set; }

	[XmlIgnore]
	public StaticString[] NonMajorPopulationsAspirations { get; private set; }

	[XmlIgnore]
	public StaticString[] MajorPopulationDescriptors { get; private set; }

	[XmlIgnore]
	public StaticString[] NonMajorPopulationDescriptors { get; private set; }

	/// <summary>
	/// Each XML element with this name becomes one array entry, and the whole array arrives through
	/// this setter.
	/// </summary>
	[XmlElement("MajorPopulationAspiration")]
	public string[] XmlSerializableMajorPopulationAspirations
	{
		get { return FactionPopulationTrait.ToStrings(this.MajorPopulationAspirations); }
		set { this.MajorPopulationAspirations = FactionPopulationTrait.ToStaticStrings(value); }
	}

	[XmlElement("NonMajorPopulationAspiration")]
	public string[] XmlSerializableNonMajorPopulationsAspirations
	{
		get { return FactionPopulationTrait.ToStrings(this.NonMajorPopulationsAspirations); }
		set { this.NonMajorPopulationsAspirations = FactionPopulationTrait.ToStaticStrings(value); }
	}

	[XmlElement("MajorPopulationDescriptor")]
	public string[] XmlSerializableMajorPopulationDescriptors
	{
		get { return FactionPopulationTrait.ToStrings(this.MajorPopulationDescriptors); }
		set { this.MajorPopulationDescriptors = FactionPopulationTrait.ToStaticStrings(value); }
	}

	[XmlElement("NonMajorPopulationDescriptor")]
	public string[] XmlSerializableNonMajorPopulationDescriptors
	{
		get { return FactionPopulationTrait.ToStrings(this.NonMajorPopulationDescriptors); }
		set { this.NonMajorPopulationDescriptors = FactionPopulationTrait.ToStaticStrings(value); }
	}

	private static StaticString[] ToStaticStrings(string[] names)
	{
		// A null array stays null rather than becoming empty, and each name goes through
		// StaticString's explicit conversion.
		return (names == null) ? null : Array.ConvertAll(names, name => (StaticString)name);
	}

	private static string[] ToStrings(StaticString[] names)
	{
		// Array.ConvertAll builds a new array on every read, so editing the returned array leaves
		// the trait unchanged.
		return (names == null) ? null : Array.ConvertAll(names, name => (string)name);
	}
}
