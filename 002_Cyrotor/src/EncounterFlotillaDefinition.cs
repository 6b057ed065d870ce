/*
 * Describes one flotilla option read from XML: which ship sizes and ship prerequisites it accepts,
 * its command point bounds, its descriptors, its formation and its play-status modifiers.
 * Properties marked for XML carry the serialized form as plain strings or references. The
 * XmlIgnore properties expose the same data as StaticString values, either converted on each
 * access or built once and cached. Callers test the flotilla against a PrerequisiteContext with
 * IsFlotillaValid, filter candidate ships with IsShipValid, and resolve the formation and
 * descriptors through the shared reference helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class EncounterFlotillaDefinition : IPrerequisiteProvider, IDescriptorEffectProvider
{
	private static Cyrotor.StaticString shipSizeDescriptorType = new Cyrotor.StaticString("ShipSize");

	private static Cyrotor.StaticString descriptorsApplicationClass = new Cyrotor.StaticString("ClassFlotilla");

	private SimulationDescriptor[] descriptors;

	private List<Cyrotor.StaticString> forbiddenShipSizes;

	/// <summary>
	/// XmlSerializer never applies DefaultValue attributes when reading; it only leaves out
	/// matching values when writing. These assignments must therefore stay equal to the attribute
	/// defaults, or an omitted attribute would reload with a different value.
	/// </summary>
	public EncounterFlotillaDefinition()
	{
		this.OptimalRangeName = null;
		this.CommandPointsMin = 0;
		this.CommandPointsMax = -1;
		this.OrderOfAppearance = 0;
	}

	public Cyrotor.StaticString DefaultClass
	{
		get
		{
			return EncounterFlotillaDefinition.descriptorsApplicationClass;
		}
	}

	[XmlIgnore]
	public Cyrotor.StaticString Name { get; private set; }

	/// <summary>
	/// Serialized twin of Name. Each get and set converts between string and StaticString, so the
	/// XML carries plain text while the code compares StaticStrings.
	/// </summary>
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

	[XmlIgnore]
	public Cyrotor.StaticString OptimalRangeName { get; private set; }

	[XmlAttribute("OptimalRangeName")]
	[DefaultValue(null)]
	public string XmlSerializableOptimalRangeName
	{
		get
		{
			return this.OptimalRangeName;
		}
		set
		{
			this.OptimalRangeName = value;
		}
	}

	[XmlAttribute("CommandPointMin")]
	[DefaultValue(0)]
	public int CommandPointsMin { get; set; }

	[XmlAttribute("CommandPointMax")]
	[DefaultValue(-1)]
	public int CommandPointsMax { get; set; }

	[DefaultValue(0)]
	[XmlAttribute("OrderOfAppearance")]
	public int OrderOfAppearance { get; set; }

	[DefaultValue(0)]
	[XmlAttribute("UICommandPointsMinForUnlock")]
	public int UICommandPointsMinForUnlock { get; set; }

	[DefaultValue(0)]
	[XmlAttribute("UIShipsMinForUnlock")]
	public int UIShipsMinForUnlock { get; set; }

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "ShipInterpreterPrerequisite")]
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "ShipPathPrerequisite")]
	public Prerequisite[] ShipPrerequisites { get; set; }

	/// <summary>
	/// Built from XmlSerializableForbiddenShipSizes on the first read that finds that array set,
	/// then cached. It stays null when no ForbiddenShipSize element was given, and later changes to
	/// the array are not picked up.
	/// </summary>
	[XmlIgnore]
	public List<Cyrotor.StaticString> ForbiddenShipSizes
	{
		get
		{
			if (this.forbiddenShipSizes == null && this.XmlSerializableForbiddenShipSizes != null)
			{
				this.forbiddenShipSizes = new List<Cyrotor.StaticString>(this.XmlSerializableForbiddenShipSizes.Length);
				for (int i = 0; i < this.XmlSerializableForbiddenShipSizes.Length; i++)
				{
					this.forbiddenShipSizes.Add(new Cyrotor.StaticString(this.XmlSerializableForbiddenShipSizes[i]));
				}
			}
			return this.forbiddenShipSizes;
		}
	}

	[XmlElement("ForbiddenShipSize")]
	public string[] XmlSerializableForbiddenShipSizes { get; set; }

	/// <summary>
	/// Resolves the XML references through the shared helper, which receives the descriptors field
	/// by ref and uses it as its cache.
	/// </summary>
	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlElement(Type = typeof(EncounterPlayStatusModifierDefinition), ElementName = "PlayStatusModifier")]
	public EncounterPlayStatusModifierDefinition[] PlayStatusModifiers { get; set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "FormationReference")]
	public XmlNamedReference FormationReference { get; set; }

	/// <summary>
	/// Reads the Descriptors property on every step, so each yielded element goes through the same
	/// cached resolution.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
        int index = 0;
        while (index < this.Descriptors.Length)
        {
            yield return this.Descriptors[index];
            index++;
		}
	}

	/// <summary>
	/// A null context fails outright, and with no Prerequisites the flotilla is valid.
	/// Prerequisites are checked in order. The first failure is recorded in failureInfos and ends
	/// the check, so at most one entry is added per call.
	/// </summary>
	public bool IsFlotillaValid(PrerequisiteContext prerequisiteContext, List<FailureInfo> failureInfos = null)
	{
		if (prerequisiteContext == null)
		{
			return false;
		}
		if (this.Prerequisites != null)
		{
			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				Prerequisite prerequisite = this.Prerequisites[i];
				if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(prerequisiteContext, prerequisite))
				{
					FailureInfo.Add(prerequisite, failureInfos);
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Applies two filters in order: the ship's ShipSize descriptor name against the forbidden
	/// list, then every ship prerequisite against the ship's own context. A ship with no ShipSize
	/// descriptor passes the first filter. Unlike IsFlotillaValid, no failure is reported.
	/// </summary>
	public bool IsShipValid(Ship ship)
	{
		if (this.ForbiddenShipSizes != null)
		{
			Cyrotor.StaticString descriptorNameFromType = ship.GetDescriptorNameFromType(EncounterFlotillaDefinition.shipSizeDescriptorType);
			if (descriptorNameFromType != null && this.ForbiddenShipSizes.Contains(descriptorNameFromType))
			{
				return false;
			}
		}
		if (this.ShipPrerequisites != null)
		{
			for (int i = 0; i < this.ShipPrerequisites.Length; i++)
			{
				if (!this.ShipPrerequisites[i].Check(ship.PrerequisiteContext))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Returns null when no FormationReference is set, or when the reference helper leaves result
	/// null.
	/// </summary>
	public EncounterFormationDefinition GetFormationDefinition()
	{
		if (this.FormationReference != null)
		{
			EncounterFormationDefinition result = null;
			XmlNamedReference.GetInstanceFromXmlReference<EncounterFormationDefinition>(this.FormationReference, ref result);
			return result;
		}
		return null;
	}

	/// <summary>
	/// A modifier is yielded only when its StatusTags contain every bit in statusTags. For tags
	/// A|B, a request for A matches but a request for A|C does not, and an empty request matches
	/// every modifier.
	/// </summary>
	public IEnumerable<EncounterPlayStatusModifierDefinition> GetModifiersByStatus(EncounterPlayStatusTags statusTags)
	{
        if (this.PlayStatusModifiers != null)
        {
            int i = 0;
            while (i < this.PlayStatusModifiers.Length)
            {
                if ((this.PlayStatusModifiers[i].StatusTags & statusTags) == statusTags)
                {
                    yield return this.PlayStatusModifiers[i];
                }
                i++;
            }
        }
	}
}
