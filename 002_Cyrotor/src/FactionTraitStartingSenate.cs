/*
 * Builds a faction's starting political setup as an ordered list of commands: set the government,
 * unlock each politics entry, set initial support, create senators, add home-system
 * representatives, then activate forced laws. The government and weights come from XML or the
 * constructor. The government is resolved from its name reference on first use and supplies both
 * the representative count and the cost. GetCommands builds the list once and caches it. Each
 * command's priority is one lower than the one before, starting at Priority, so list order and
 * priority order agree.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Serialization = Cyrotor.Serialization;

public class FactionTraitStartingSenate : FactionTrait, Serialization.ISerializable
{
	public FactionTraitStartingSenate(GovernmentDefinition government, params PoliticsWeight[] weights)
	{
		// Stores the definition directly and as a name reference, so the Government getter finds
		// its cache already filled.
		this.government = government;
		this.XmlSerializableGovernment = new XmlNamedReference(government.Name);
		this.PoliticsWeights = weights;
		this.IsHidden = true;
	}

	public FactionTraitStartingSenate()
	{
	}

	[XmlAttribute("Priority")]
	[DefaultValue(0)]
	public int Priority { get; set; }

	[XmlIgnore]
	public override StaticString Category
	{
		get
		{
			return CategoryStartingSetup;
		}
	}

	[XmlIgnore]
	public GovernmentDefinition Government
	{
		get
		{
			return this.government ?? XmlNamedReference.GetInstanceFromXmlReference<GovernmentDefinition>(this.XmlSerializableGovernment, ref this.government);
		}
	}

	[XmlElement("Government")]
	public XmlNamedReference XmlSerializableGovernment { get; set; }

	[XmlElement("PoliticsWeight")]
	public PoliticsWeight[] PoliticsWeights { get; set; }

	[XmlIgnore]
	public int RepresentativeCount
	{
		get
		{
			return this.Government.InitialRepresentativeCount;
		}
	}

	/// <summary>
	/// Cost always comes from the government's initial cost, or 0 without a government; the setter
	/// discards any value assigned to it.
	/// </summary>
	[XmlAttribute("Cost"), DefaultValue(0)]
	public override int Cost
	{
		get
		{
			return (this.Government != null) ? this.Government.InitialGovernmentCost : 0;
		}

		set
		{
		}
	}

	public override bool IsCustom
	{
		get
		{
			return true;
		}
	}

	public override bool IgnoreForTraitsCount
	{
		get
		{
			return true;
		}
	}

	public override Command[] GetCommands()
	{
		Command[] result;
		if ((result = this.commands) == null)
		{
			result = (this.commands = this.InitializeCommands());
		}
		return result;
	}

	public void SerializeAttributes(Serialization.IAttributesSerializer serializer, Serialization.IVersionProvider versionProvider)
	{
		this.Priority = serializer.SerializeAttribute<int>("Priority", this.Priority);
	}

	/// <summary>
	/// Only the government reference and the weights are saved; the resolved government and the
	/// cached commands are rebuilt from them.
	/// </summary>
	public void SerializeElements(Serialization.IElementsSerializer serializer, Serialization.IVersionProvider versionProvider)
	{
		this.XmlSerializableGovernment = serializer.SerializeElement<XmlNamedReference>("Government", this.XmlSerializableGovernment);
		this.PoliticsWeights = serializer.SerializeElement<PoliticsWeight>("PoliticsWeight", this.PoliticsWeights);
	}

	private Command[] InitializeCommands()
	{
		List<Command> startingCommands = new List<Command>();
		// Counts down with each added command; for example, Priority 10 gives SetGovernment 10 and
		// the first UnlockPolitics 9.
		int priority = this.Priority;
		startingCommands.Add(new Command
		{
			Name = "SetGovernment",
			Arguments = new string[] { this.Government.Name },
			Priority = priority--
		});
		PoliticsDefinition politicsDefinition = null;
		float maxWeight = float.MinValue;
		float totalWeight = 0f;
		// One pass sums every weight and keeps the first entry with the strictly highest weight,
		// whose politics supplies the forced laws at the end. With weights 2, 5, 5, the first 5
		// wins.
		for (int i = 0; i < this.PoliticsWeights.Length; i++)
		{
			PoliticsWeight politicsWeight = this.PoliticsWeights[i];
			totalWeight += politicsWeight.Weight;
			if (maxWeight < politicsWeight.Weight)
			{
				politicsDefinition = politicsWeight.Politics;
				maxWeight = politicsWeight.Weight;
			}
		}
		// Sorts the array in place from highest to lowest weight, which reorders PoliticsWeights
		// itself. The lowest positive weight takes the remainder.
		Array.Sort<PoliticsWeight>(this.PoliticsWeights);
		float assignedSupport = 0f;
		int assignedRepresentatives = 0;
		for (int j = 0; j < this.PoliticsWeights.Length; j++)
		{
			PoliticsWeight currentWeight = this.PoliticsWeights[j];
			string name = currentWeight.Politics.Name;
			// Entries with zero or negative weight still get an UnlockPolitics command with false,
			// but no support, senator or representatives.
			bool isUnlocked = currentWeight.Weight > 0f;
			float support = 0f;
			int representatives = 0;
			// Every unlocked entry except the last unlocked one gets its share rounded to two decimals. The last unlocked one gets
			// whatever is left, so support sums to 1 and representatives sum to
			// RepresentativeCount. With weights 2, 2, 1 and 10 representatives: 0.4/4, 0.4/4, then
			// 0.2/2.
			if (j < this.PoliticsWeights.Length - 1 && this.PoliticsWeights[j + 1].Weight > 0f)
			{
				support = (float)Math.Round((double)(currentWeight.Weight / totalWeight), 2);
				representatives = (this.RepresentativeCount * support).ToInt();
			}
			else if (isUnlocked)
			{
				support = 1f - assignedSupport;
				representatives = this.RepresentativeCount - assignedRepresentatives;
			}
			Game.Assert(0f <= support && support <= 1f);
			Game.Assert(0 <= representatives && representatives <= this.RepresentativeCount);
			// These running totals are what the last unlocked entry's remainder is taken from.
			assignedSupport += support;
			assignedRepresentatives += representatives;
			startingCommands.Add(new Command
			{
				Name = "UnlockPolitics",
				Arguments = new string[] { name, isUnlocked.ToString() },
				Priority = priority--
			});
			if (support > 0f)
			{
				startingCommands.Add(new Command
				{
					Name = "SetInitialPoliticsSupport",
					Arguments = new string[] { name, support.ToString() },
					Priority = priority--
				});
				startingCommands.Add(new Command
				{
					Name = "CreateSenator",
					Arguments = new string[] { name, support.ToString(), support.ToString() },
					Priority = priority--
				});
			}
			if (representatives > 0)
			{
				startingCommands.Add(new Command
				{
					Name = "AddHomeSystemRepresentatives",
					Arguments = new string[] { name, representatives.ToString() },
					Priority = priority--
				});
			}
		}
		// Forced laws come from the highest-weighted politics found before the sort, not from the
		// sorted order.
		foreach (LawDefinition lawDefinition in politicsDefinition.FindForcedLaws())
		{
			startingCommands.Add(new Command
			{
				Name = "ActivateLaw",
				Arguments = new string[] { lawDefinition.Name },
				Priority = priority--
			});
		}
		this.commands = startingCommands.ToArray();
		return this.commands;
	}

	/// <summary>
	/// Pairs a politics name with a weight. CompareTo negates the weight comparison so that sorting
	/// puts higher weights first, and comparing with null gives 0.
	/// </summary>
	public class PoliticsWeight : IComparable, Serialization.ISerializable
	{
		public PoliticsWeight(StaticString politics, float weight)
		{
			this.XmlSerializablePolitics = politics;
			this.Weight = weight;
		}

		public PoliticsWeight()
		{
		}

		[XmlIgnore]
		public PoliticsDefinition Politics
		{
			get
			{
				// While unresolved, the name is wrapped in a new reference on each read, and the
				// resolved definition is cached in politics.
				return this.politics ?? XmlNamedReference.GetInstanceFromXmlReference<PoliticsDefinition>(new XmlNamedReference(this.XmlSerializablePolitics), ref this.politics);
			}
		}

		[XmlAttribute("Politics")]
		public string XmlSerializablePolitics { get; set; }

		[XmlAttribute("Weight")]
		public float Weight { get; set; }

		public int CompareTo(object obj)
		{
			PoliticsWeight politicsWeight = obj as PoliticsWeight;
			if (obj != null)
			{
				return -this.Weight.CompareTo(politicsWeight.Weight);
			}
			return 0;
		}

		public void SerializeAttributes(Serialization.IAttributesSerializer serializer, Serialization.IVersionProvider versionProvider)
		{
			this.XmlSerializablePolitics = serializer.SerializeAttribute<string>("Politics", this.XmlSerializablePolitics);
			this.Weight = serializer.SerializeAttribute<float>("Weight", this.Weight);
		}

		public void SerializeElements(Serialization.IElementsSerializer serializer, Serialization.IVersionProvider versionProvider)
		{
		}

		private PoliticsDefinition politics;
	}

	private GovernmentDefinition government;

	private FactionTrait.Command[] commands;
}
