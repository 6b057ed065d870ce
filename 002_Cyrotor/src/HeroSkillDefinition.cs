/*
 * Defines hero skills loaded from XML data: each skill has a list of levels, and each level names
 * the descriptor references for hero, senate, ship and system effects, the encounter plays and the
 * mastery entries. PostDeserialization must run before the level accessors are used. It replaces
 * every missing array with an empty one, so the loops and lookups below can read Length without
 * null checks. Each level resolves its references into descriptor or definition arrays the first
 * time they are read. It then keeps the result in a private field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class HeroSkillDefinition : DatatableElement
{
	
	public HeroSkillDefinition()
	{
	}

	
	/// <summary>
	/// Creates an empty Tags on first read when the XML had none, so callers always get an object
	/// to query or add to.
	/// </summary>
	[XmlElement(Type = typeof(Tags), ElementName = "Tags")]
	[DefaultValue(null)]
	public Tags Tags
	{
		get
		{
			if (this.tags == null)
			{
				this.tags = new Tags();
			}
			return this.tags;
		}
		set
		{
			this.tags = value;
		}
	}

	
	/// <summary>
	/// One entry per level, in XML order; index 0 is the first level and the level argument of the
	/// getters below indexes this array.
	/// </summary>
	[XmlElement(Type = typeof(HeroSkillDefinition.HeroSkillLevelDefinition), ElementName = "SkillLevel")]
	public HeroSkillDefinition.HeroSkillLevelDefinition[] SkillLevels { get; set; }

	
	/// <summary>
	/// True as soon as any level resolves at least one ship descriptor. Reading ShipDescriptors
	/// triggers that level's lazy resolution. It expects SkillLevels to be non-null, which
	/// PostDeserialization guarantees.
	/// </summary>
	public bool IsShipSkill()
	{
		for (int i = 0; i < this.SkillLevels.Length; i++)
		{
			HeroSkillDefinition.HeroSkillLevelDefinition skillLevel = this.SkillLevels[i];
			if (skillLevel.ShipDescriptors != null && skillLevel.ShipDescriptors.Length > 0)
			{
				return true;
			}
		}
		return false;
	}

	
	/// <summary>
	/// The level is a zero-based index into SkillLevels; the assertion only checks the upper bound.
	/// The same pattern is used by the four getters that follow.
	/// </summary>
	public SimulationDescriptor[] GetHeroDescriptors(int level)
	{
		Game.Assert(level < this.SkillLevels.Length);
		return this.SkillLevels[level].HeroDescriptors;
	}

	
	public SimulationDescriptor[] GetSenateDescriptors(int level)
	{
		Game.Assert(level < this.SkillLevels.Length);
		return this.SkillLevels[level].SenateDescriptors;
	}

	
	public SimulationDescriptor[] GetShipDescriptors(int level)
	{
		Game.Assert(level < this.SkillLevels.Length);
		return this.SkillLevels[level].ShipDescriptors;
	}

	
	public SimulationDescriptor[] GetSystemDescriptors(int level)
	{
		Game.Assert(level < this.SkillLevels.Length);
		return this.SkillLevels[level].SystemDescriptors;
	}

	
	public EncounterPlayDefinition[] GetEncounterPlayDefinitions(int level)
	{
		Game.Assert(level < this.SkillLevels.Length);
		return this.SkillLevels[level].EncounterPlayDefinitions;
	}

	
	/// <summary>
	/// Reads only the last skill level, taking it as the fully upgraded state. For example, with
	/// three levels whose last one has a MasteryLevel of class X with Levels 3, asking for X
	/// returns 3 and any other name returns 0. It returns 0 when there are no levels or the last
	/// one has no mastery list.
	/// </summary>
	public int GetMaximumMasteryLevel(StaticString masteryName)
	{
		if (this.SkillLevels == null || this.SkillLevels.Length < 1 || this.SkillLevels[this.SkillLevels.Length - 1].MasteryLevels == null)
		{
			return 0;
		}
		return this.SkillLevels[this.SkillLevels.Length - 1].GetMasteryLevel(masteryName);
	}

	
	public override void PostDeserialization()
	{
		// The base class runs first, then each level is normalised. SkillLevels is replaced first
		// so that the loop never meets a null array.
		base.PostDeserialization();
		if (this.SkillLevels == null)
		{
			this.SkillLevels = new HeroSkillDefinition.HeroSkillLevelDefinition[0];
		}
		for (int i = 0; i < this.SkillLevels.Length; i++)
		{
			this.SkillLevels[i].PostDeserialization();
		}
	}

	
	/// <summary>
	/// Looks up the GUI element registered under this skill's Name and localizes its Title; if no
	/// such element exists it returns an empty string.
	/// </summary>
	private string GetLocalizedName()
	{
		IDatabase<GuiElement> guiElements = Databases.GetDatabase<GuiElement>(false);
		GuiElement guiElement;
		if (guiElements.TryGetValue(this.Name, out guiElement))
		{
			return Gui.Localize(guiElement.Title);
		}
		return string.Empty;
	}

	
	public static readonly StaticString TagColonizedStarSystem = new StaticString("ColonizedStarSystem");

	
	private Tags tags;

	
	/// <summary>
	/// One level of a skill. The public arrays hold raw XML references, and the XmlIgnore
	/// properties turn them into resolved objects on demand.
	/// </summary>
	public class HeroSkillLevelDefinition : IDescriptorEffectProvider
	{
		
		public HeroSkillLevelDefinition()
		{
		}

		
		[XmlIgnore]
		public SimulationDescriptor[] HeroDescriptors
		{
			get
			{
				// While the cache field is null, the references are resolved and the field is
				// passed by ref so the helper can fill it. Once it holds an array, later reads
				// return it directly. The three properties below follow the same pattern.
				return this.heroDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableHeroDescriptorReferences, ref this.heroDescriptors);
			}
		}

		
		[XmlIgnore]
		public SimulationDescriptor[] SenateDescriptors
		{
			get
			{
				return this.senateDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSenateDescriptorReferences, ref this.senateDescriptors);
			}
		}

		
		[XmlIgnore]
		public SimulationDescriptor[] ShipDescriptors
		{
			get
			{
				return this.shipDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableShipDescriptorReferences, ref this.shipDescriptors);
			}
		}

		
		[XmlIgnore]
		public SimulationDescriptor[] SystemDescriptors
		{
			get
			{
				return this.systemDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSystemDescriptorReferences, ref this.systemDescriptors);
			}
		}

		
		[XmlIgnore]
		public EncounterPlayDefinition[] EncounterPlayDefinitions
		{
			get
			{
				return this.encounterPlayDefinitions ?? XmlNamedReference.GetInstancesFromXmlReferences<EncounterPlayDefinition>(this.XmlSerializableEncounterPlayReferences, ref this.encounterPlayDefinitions);
			}
		}

		
		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "HeroSimulationDescriptorReference")]
		public SimulationDescriptorReference[] XmlSerializableHeroDescriptorReferences { get; set; }

		
		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SenateSimulationDescriptorReference")]
		public SimulationDescriptorReference[] XmlSerializableSenateDescriptorReferences { get; set; }

		
		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "ShipSimulationDescriptorReference")]
		public SimulationDescriptorReference[] XmlSerializableShipDescriptorReferences { get; set; }

		
		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SystemSimulationDescriptorReference")]
		public SimulationDescriptorReference[] XmlSerializableSystemDescriptorReferences { get; set; }

		
		[XmlElement(Type = typeof(XmlNamedReference), ElementName = "EncounterPlayReference")]
		public XmlNamedReference[] XmlSerializableEncounterPlayReferences { get; set; }

		
		[XmlAttribute("Name")]
		public string Name { get; set; }

		
		[XmlElement("MasteryLevel")]
		public HeroSkillDefinition.MasteryLevel[] MasteryLevels { get; set; }

		
		[XmlIgnore]
		public StaticString DefaultClass { get; private set; }

		
		/// <summary>
		/// Linear search that returns the Levels of the first entry whose class matches, so a
		/// duplicate class name later in the list is ignored. Returns 0 when there is no match or
		/// no list.
		/// </summary>
		public int GetMasteryLevel(StaticString masteryName)
		{
			if (this.MasteryLevels == null)
			{
				return 0;
			}
			for (int i = 0; i < this.MasteryLevels.Length; i++)
			{
				if (this.MasteryLevels[i].MasteryName == masteryName)
				{
					return this.MasteryLevels[i].Levels;
				}
			}
			return 0;
		}

		
		/// <summary>
		/// Turns every absent XML list into an empty array, so the lazy resolvers and
		/// GetMasteryLevel always receive an array.
		/// </summary>
		public void PostDeserialization()
		{
			if (this.XmlSerializableHeroDescriptorReferences == null)
			{
				this.XmlSerializableHeroDescriptorReferences = new SimulationDescriptorReference[0];
			}
			if (this.XmlSerializableSenateDescriptorReferences == null)
			{
				this.XmlSerializableSenateDescriptorReferences = new SimulationDescriptorReference[0];
			}
			if (this.XmlSerializableShipDescriptorReferences == null)
			{
				this.XmlSerializableShipDescriptorReferences = new SimulationDescriptorReference[0];
			}
			if (this.XmlSerializableSystemDescriptorReferences == null)
			{
				this.XmlSerializableSystemDescriptorReferences = new SimulationDescriptorReference[0];
			}
			if (this.XmlSerializableEncounterPlayReferences == null)
			{
				this.XmlSerializableEncounterPlayReferences = new XmlNamedReference[0];
			}
			if (this.MasteryLevels == null)
			{
				this.MasteryLevels = new HeroSkillDefinition.MasteryLevel[0];
			}
		}

		
		/// <summary>
		/// Yields hero, then senate, then ship, then system descriptors, in that fixed order.
		/// Encounter play definitions are not part of this sequence.
		/// </summary>
		public IEnumerable<SimulationDescriptor> GetDescriptors()
		{
			foreach (SimulationDescriptor descriptor in this.HeroDescriptors)
			{
				yield return descriptor;
			}
			foreach (SimulationDescriptor descriptor in this.SenateDescriptors)
			{
				yield return descriptor;
			}
			foreach (SimulationDescriptor descriptor in this.ShipDescriptors)
			{
				yield return descriptor;
			}
			foreach (SimulationDescriptor descriptor in this.SystemDescriptors)
			{
				yield return descriptor;
			}
			yield break;
		}

		
		private SimulationDescriptor[] heroDescriptors;

		
		private SimulationDescriptor[] senateDescriptors;

		
		private SimulationDescriptor[] shipDescriptors;

		
		private SimulationDescriptor[] systemDescriptors;

		
		private EncounterPlayDefinition[] encounterPlayDefinitions;
	}

	
	public class MasteryLevel
	{
		
		public MasteryLevel()
		{
		}

		
		/// <summary>
		/// Bridges the XML Class attribute, a plain string, to the MasteryName StaticString that
		/// GetMasteryLevel compares against.
		/// </summary>
		[XmlAttribute("Class")]
		public string XmlSerializableMasteryName
		{
			get
			{
				return this.MasteryName;
			}
			set
			{
				this.MasteryName = value;
			}
		}

		
		[XmlIgnore]
		public StaticString MasteryName { get; private set; }

		
		[XmlAttribute("Levels")]
		public int Levels { get; set; }
	}
}
