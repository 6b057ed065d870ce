/*
 * Data-table entry, read from XML, that describes a diplomatic contract template: prerequisites
 * checked against two empires, and numbered options whose terms are named by database key and
 * tagged with the side that provides them.
 */
using Cyrotor;
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ContractStubDefinition : DatatableElement
{
	public static class Names
	{
		public static readonly StaticString Negotiation = "Negotiation";

		public static readonly StaticString AllianceUltimatum = "AllianceUltimatum";

		public static readonly StaticString TeamDeclaration = "TeamDeclaration";
	}

	public class Option
	{
		[XmlAttribute("Index")]
		public int Index { get; set; }

		[XmlElement("Term", typeof(Term))]
		public Term[] Terms { get; set; }
	}

	public class Term
	{
		/// <summary>
		/// With Receiver the initializer swaps the two empires, so the receiving empire is passed
		/// first when the term is generated.
		/// </summary>
		public enum Provider
		{
			Initiator = 0,
			Receiver = 1
		}

		[XmlAttribute("Provider")]
		public Provider ProviderType { get; set; }

		/// <summary>
		/// String bridge for the serializer; the name itself is held as a StaticString and
		/// converted both ways.
		/// </summary>
		[XmlAttribute("Name")]
		public string XmlSerializableTermName
		{
			get
			{
				return TermName;
			}
			set
			{
				TermName = value;
			}
		}

		[XmlIgnore]
		public StaticString TermName { get; private set; }
	}

	[XmlIgnore]
	public IDiplomaticContractStubPrerequisite[] DiplomaticPrerequisites { get; set; }

	/// <summary>
	/// Each element name maps to one prerequisite type; the setter casts every element to the
	/// interface and leaves the array null when none were read.
	/// </summary>
	[XmlElement(ElementName = "DiplomaticRelationStatePrerequisite", Type = typeof(DiplomaticRelationStatePrerequisite))]
	[XmlElement(ElementName = "DiplomaticPressurePrerequisite", Type = typeof(DiplomaticPressurePrerequisite))]
	public object[] XmlSerializableDiplomaticPrerequisiteElements { get { return this.DiplomaticPrerequisites; } set { this.DiplomaticPrerequisites = value?.Cast<IDiplomaticContractStubPrerequisite>().ToArray(); } }

	[XmlElement("Option", typeof(Option))]
	public Option[] Options { get; set; }
}
