using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// A slot of a hull section, read from the section's Slot element: the modules it takes (its
/// restricted categories and prerequisites), the default module bound to it, what it adds to the
/// cost of its module and the descriptors it gives it, how the editor shows it, the slots that
/// follow its edits, and the lines of sight along which a weapon on it fires.
/// </summary>
public class SlotDefinition : IPrerequisiteProvider, ICostProvider
{
	private SimulationDescriptor[] descriptors;

	public SlotDefinition()
	{
		this.ModuleCostMultiplier = 1;
		this.EffectMultiplier = 1f;
		this.LinesOfSight = new List<SlotDefinition.LineOfSight>();
	}

	/// <summary>
	/// The slot's position in its section, set when the section is read.
	/// </summary>
	[XmlIgnore]
	public int Index { get; private set; }

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get { return this.Name; }
		set { this.Name = value; }
	}

	[XmlAttribute("DefaultModule")]
	public string DefaultModuleName { get; set; }

	[XmlAttribute("UISlotName")]
	public string UISlotName { get; set; }

	[XmlAttribute("IsHidden")]
	public bool IsHidden { get; set; }

	[XmlAttribute("IsLargeSlot")]
	public bool IsLargeSlot { get; set; }

	[XmlAttribute("ShowPositionMarker")]
	public bool ShowPositionMarker { get; set; }

	/// <summary>
	/// In degrees, as the editor tilts the marker.
	/// </summary>
	[XmlAttribute("PositionMarkerAngle")]
	public float PositionMarkerAngle { get; set; }

	/// <summary>
	/// How many times the costs of the module bound to the slot count, times the hull's own.
	/// </summary>
	[DefaultValue(1)]
	[XmlAttribute("ModuleCostMultiplier")]
	public int ModuleCostMultiplier { get; set; }

	/// <summary>
	/// Multiplies the effects of the module bound to the slot, as the editor shows them.
	/// </summary>
	[DefaultValue(1f)]
	[XmlAttribute("EffectMultiplier")]
	public float EffectMultiplier { get; set; }

	/// <summary>
	/// The costs the slot adds to the design when a module is bound to it.
	/// </summary>
	[XmlIgnore]
	public ICost[] Costs { get; set; }

	[XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
	public object[] XmlSerializableCostElements { get { return this.Costs; } set { this.Costs = value?.Cast<ICost>().ToArray(); } }

	/// <summary>
	/// A slot's costs are paid with its module: it keeps no stock, and no reduction or buyout
	/// modifier of its own applies to them.
	/// </summary>
	[XmlIgnore]
	public IStock[] CurrentStocks
	{
		get { return null; }
	}

	[XmlIgnore]
	public CostReduction[] CostReductions
	{
		get { return null; }
	}

	[XmlIgnore]
	public float BuyoutCostModifier
	{
		get { return 0f; }
	}

	/// <summary>
	/// Only modules of these categories go in the slot; any module when there are none.
	/// </summary>
	[XmlElement("RestrictedModuleCategory")]
	public ModuleCategory[] RestrictedModuleCategories { get; set; }

	[XmlElement("VisualSlotName")]
	public string[] VisualSlotNames { get; set; }

	/// <summary>
	/// The slots that take the same module when this one is edited.
	/// </summary>
	[XmlElement("SlotEditingListener")]
	public SlotIdentificationData[] SlotEditingListeners { get; set; }

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; set; }

	[XmlIgnore]
	public Prerequisite[] Prerequisites
	{
		get { return this.XmlSerializablePrerequisites; }
	}

	/// <summary>
	/// The descriptors that the slot gives the module bound to it.
	/// </summary>
	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	/// <summary>
	/// Empty on a slot that holds no weapon.
	/// </summary>
	[XmlIgnore]
	public List<SlotDefinition.LineOfSight> LinesOfSight { get; protected set; }

	public virtual void PostDeserialization(int index)
	{
		this.Index = index;
	}

	/// <summary>
	/// True when the module's category is one the slot takes and the slot's prerequisites hold in
	/// the design's context.
	/// </summary>
	public virtual bool CanModuleBeBound(ModuleDefinition moduleDefinition, PrerequisiteContext context)
	{
		if (moduleDefinition == null)
		{
			return false;
		}
		if (this.RestrictedModuleCategories != null && this.RestrictedModuleCategories.Length > 0 && System.Array.IndexOf(this.RestrictedModuleCategories, moduleDefinition.Category) < 0)
		{
			return false;
		}
		return context == null || Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(context, this);
	}

	/// <summary>
	/// The module bound to the slot when a layout is built; null when the slot names none or the
	/// database lacks it.
	/// </summary>
	public ModuleDefinition GetDefaultModuleDefinition()
	{
		if (string.IsNullOrEmpty(this.DefaultModuleName))
		{
			return null;
		}
		ModuleDefinition moduleDefinition;
		IDatabase<ModuleDefinition> database = Databases.GetDatabase<ModuleDefinition>(false);
		if (database == null || !database.TryGetValue(this.DefaultModuleName, out moduleDefinition))
		{
			return null;
		}
		return moduleDefinition;
	}

	/// <summary>
	/// Gives a module built on the slot the slot's descriptors, where the slot's prerequisites hold
	/// in the module's context.
	/// </summary>
	public void ApplyModuleModifiers(PrerequisiteContext context, Module module)
	{
		SimulationDescriptor[] slotDescriptors = this.Descriptors;
		if (slotDescriptors == null || slotDescriptors.Length == 0)
		{
			return;
		}
		if (context != null && !Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(context, this))
		{
			return;
		}
		for (int i = 0; i < slotDescriptors.Length; i++)
		{
			module.AddDescriptor(slotDescriptors[i], true);
		}
		module.Refresh(true);
	}

	public SlotDefinition.LineOfSight GetLineOfSightFromIndex(int index)
	{
		if (index < 0 || index >= this.LinesOfSight.Count)
		{
			return null;
		}
		return this.LinesOfSight[index];
	}

	/// <summary>
	/// The line of sight, turned by the module's rotation, that is the closest to the target
	/// direction among those whose cone holds it; -1 when none does.
	/// </summary>
	public int GetAppropriateLineOfSightIndex(Quaternion rotation, Vector3 targetDirection)
	{
		return this.GetAppropriateLineOfSightIndex(rotation, targetDirection, float.NaN);
	}

	/// <summary>
	/// As above, with one cone (the cosine of its half angle) for every line of sight.
	/// </summary>
	public int GetAppropriateLineOfSightIndex(Quaternion rotation, Vector3 targetDirection, float cosHalfAngle)
	{
		Vector3 target = targetDirection.normalized;
		int result = -1;
		float bestDot = float.MinValue;
		for (int i = 0; i < this.LinesOfSight.Count; i++)
		{
			Vector3 direction = (rotation * this.LinesOfSight[i].Direction).normalized;
			float dot = Vector3.Dot(direction, target);
			float threshold = float.IsNaN(cosHalfAngle) ? this.LinesOfSight[i].CosHalfAngle : cosHalfAngle;
			if (dot >= threshold && dot > bestDot)
			{
				bestDot = dot;
				result = i;
			}
		}
		return result;
	}

	/// <summary>
	/// Flags of the slot's prerequisites.
	/// </summary>
	public static class Tags
	{
		/// <summary>
		/// A slot whose prerequisites with this flag fail is not shown in the design panel.
		/// </summary>
		public static readonly StaticString Discard = "Discard";
	}

	/// <summary>
	/// A direction a weapon fires along, as a yaw from the ship's forward axis, with the half angle
	/// of its cone (both in degrees) and the turrets that show it.
	/// </summary>
	public class LineOfSight
	{
		public LineOfSight()
		{
			this.HalfAngle = 180f;
		}

		[XmlAttribute("Angle")]
		public float Angle { get; set; }

		[DefaultValue(180f)]
		[XmlAttribute("HalfAngle")]
		public float HalfAngle { get; set; }

		[XmlElement("VisualSlotName")]
		public string[] VisualSlotNames { get; set; }

		[XmlIgnore]
		public Vector3 Direction
		{
			get { return Quaternion.Euler(0f, this.Angle, 0f) * Vector3.forward; }
		}

		[XmlIgnore]
		public float CosHalfAngle
		{
			get { return Mathf.Cos(this.HalfAngle * Mathf.Deg2Rad); }
		}
	}

	/// <summary>
	/// Names a slot of the layout by its section and its own name.
	/// </summary>
	public class SlotIdentificationData
	{
		[XmlAttribute("SectionName")]
		public string SectionName { get; set; }

		[XmlAttribute("SlotName")]
		public string SlotName { get; set; }

		/// <summary>
		/// The section's index in the layout's pattern, set when the layout is read.
		/// </summary>
		[XmlIgnore]
		public int SectionIndex { get; set; }
	}
}
