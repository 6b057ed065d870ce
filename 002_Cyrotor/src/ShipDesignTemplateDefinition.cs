/*
 * Describes a template for filling in ship designs. It applies to one hull name and one ship role
 * name, and for each section slot it lists candidate module families with weights.
 * IsApplicableToShipDesign matches a design against those two names. FindSlotBinding returns the
 * entry for a given section and slot, whose TemplateModules hold the families and their weights.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

public class ShipDesignTemplateDefinition : DatatableElement
{
	#region TemplateSlotBinding Class

	public class TemplateSlotBinding
	{
		[XmlIgnore]
		public virtual StaticString SectionName { get; protected set; }

		[XmlIgnore]
		public virtual StaticString SlotName { get; protected set; }

		[XmlAttribute("SlotName")]
		public string XmlSerializableSlotName
		{
			get
			{
				// Joins the two names back into the form the setter parses; for example, section
				// Front and slot Gun1 give 'Front.Gun1'.
				return string.Format("{0}.{1}", this.SectionName, this.SlotName);
			}
			set
			{
				// Empty parts are dropped, so 'Front..Gun1' still gives Front and Gun1, and tokens
				// after the second, as in 'A.B.C', are not used. With fewer than two tokens the
				// error is logged and both names keep their previous values.
				string[] strTokens = value.Split(StringSeparator, StringSplitOptions.RemoveEmptyEntries);
				if (strTokens.Length < 2)
				{
					Diagnostics.LogError(Diagnostics.Flags.Data, "The slot name format must be 'SectionName.SlotName' ({0})", value);
					return;
				}

				this.SectionName = strTokens[0];
				this.SlotName = strTokens[1];
			} // set
		} // XmlSerializableSlotName

		[XmlElement("TemplateModule", typeof(TemplateModule))]
		public TemplateModule[] TemplateModules { get; set; }

        private static readonly char[] StringSeparator = new char[] { '.' };
    }

	#endregion

    #region TemplateModule Class

	public class TemplateModule
	{
		public TemplateModule()
		{
			// Matches DefaultValue(1f), so a module without a Weight attribute reads as weight 1.
			this.Weight = 1f;
		}

		[XmlIgnore]
		public StaticString Family { get; set; }

		[XmlAttribute("Family")]
		public string XmlSerializableFamily
		{
			get
			{
				return this.Family;
			}
			set
			{
				this.Family = value;
			}
		}

		[XmlAttribute("Weight"), System.ComponentModel.DefaultValue(1f)]
		public float Weight { get; set; }

	}

	#endregion

    #region Constructors

	public ShipDesignTemplateDefinition()
	{
	}

	#endregion

	#region std::Properties

	[XmlIgnore]
	public StaticString HullName { get; set; }

    [XmlAttribute("Hull")]
	public string XmlSerializableHullName
	{
		get
		{
			return this.HullName;
		}
		set
		{
			this.HullName = value;
		}
    } // XmlSerializableHullName

	[XmlIgnore]
	public StaticString ShipRoleName { get; set; }

    [XmlAttribute("ShipRole")]
	public string XmlSerializableShipRoleName
	{
		get
		{
			return this.ShipRoleName;
		}
		set
		{
			this.ShipRoleName = value;
		}
    } // XmlSerializableShipRoleName

	[XmlElement("TemplateSlotBinding", typeof(TemplateSlotBinding))]
	public TemplateSlotBinding[] TemplateSlotBindings { get; set; }

	#endregion

	#region std::Methods

	public bool IsApplicableToShipDesign(ShipDesign shipDesign)
	{
		if (shipDesign == null)
		{
			throw new ArgumentNullException("shipDesign");
		}

		// A design lacking a hull or a role cannot match any template, so this returns false
		// instead of throwing.
		if (shipDesign.Hull == null || shipDesign.Role == null)
		{
			return false;
		}

		// Both names must match; the same hull with another role gives false.
		return shipDesign.Hull.Name == this.HullName && shipDesign.Role.Name == this.ShipRoleName;
	}

	public TemplateSlotBinding FindSlotBinding(StaticString sectionName, StaticString slotName)
	{
		if (StaticString.IsNullOrEmpty(sectionName))
		{
			throw new ArgumentNullException("sectionName");
		}
		if (StaticString.IsNullOrEmpty(slotName))
		{
			throw new ArgumentNullException("slotName");
		}

		// Linear scan that returns the first binding matching both names, or null when none does.
		for (int i = 0; i < this.TemplateSlotBindings.Length; i++)
		{
			TemplateSlotBinding templateSlotBinding = this.TemplateSlotBindings[i];
			if (templateSlotBinding.SectionName == sectionName && templateSlotBinding.SlotName == slotName)
			{
				return templateSlotBinding;
			}
		}

		return null;
	}

    #endregion
}
