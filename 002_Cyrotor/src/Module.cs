using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A module of a ship section: the simulation object of the module definition bound to a slot,
/// under its section's. A slave module sits on its master's slot and carries the slave descriptor.
/// Saved with the slot's index, its master's index and its definition's name, which Load resolves.
/// </summary>
public class Module : SimulationObjectWrapper
{
	/// <summary>
	/// Tags a module built as the slave of another.
	/// </summary>
	public static readonly StaticString SlaveModuleDescriptorName = "ModuleSlave";

	private int serializeSlotIndex = -1;

	private int serializeMasterIndex = -1;

	/// <summary>
	/// Used when reading a save.
	/// </summary>
	public Module()
	{
	}

	public Module(ModuleDefinition definition, int index, Slot slot)
		: base("Module#" + index + "_" + definition.Name)
	{
		this.Definition = definition;
		this.Index = index;
		this.Slot = slot;
		this.PrerequisiteContext = new PrerequisiteContext(this.SimulationObject);
		this.BuildSimulationObject();
	}

	/// <summary>
	/// Unique among the modules of its section.
	/// </summary>
	public int Index { get; private set; }

	public Slot Slot { get; set; }

	public ModuleDefinition Definition { get; private set; }

	public ModuleCategory Category
	{
		get { return this.Definition.Category; }
	}

	public Module Master { get; set; }

	public bool IsSlave
	{
		get { return this.Master != null; }
	}

	public PrerequisiteContext PrerequisiteContext { get; private set; }

	public bool HasBeenProperlyLoaded
	{
		get { return this.Definition != null && this.Slot != null; }
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.Index = serializer.SerializeAttribute("Index", this.Index);
		this.serializeSlotIndex = serializer.SerializeAttribute("SlotIndex", (this.Slot != null) ? this.Slot.Index : this.serializeSlotIndex);
		this.serializeMasterIndex = serializer.SerializeAttribute("MasterIndex", (this.Master != null) ? this.Master.Index : this.serializeMasterIndex);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Definition = (ModuleDefinition)serializer.SerializeElement("ModuleReference", new DatabaseElementSerializer<ModuleDefinition>(this.Definition, Databases.GetDatabase<ModuleDefinition>(false)));
	}

	/// <summary>
	/// After a save is read: finds the slot in the design's layout and the master in the section.
	/// A module whose slot or definition is gone is not properly loaded, and the section drops it.
	/// </summary>
	public void Load(ShipSection section, ShipDesignLayout shipDesignLayout)
	{
		if (this.Slot == null && this.serializeSlotIndex >= 0)
		{
			List<Slot> slots = shipDesignLayout.Slots;
			for (int i = 0; i < slots.Count; i++)
			{
				if (slots[i].Index == this.serializeSlotIndex)
				{
					this.Slot = slots[i];
					break;
				}
			}
		}
		if (this.Master == null && this.serializeMasterIndex >= 0)
		{
			this.Master = section.GetModuleFromIndex(this.serializeMasterIndex);
		}
		if (this.PrerequisiteContext == null)
		{
			this.PrerequisiteContext = new PrerequisiteContext(this.SimulationObject);
		}
	}

	/// <summary>
	/// Brings the module's health back to its maximum.
	/// </summary>
	public void ResetSealedProperties()
	{
		this.Refresh(true);
		this.SetPropertyBaseValue(SimulationProperties.ShipModule.Health, this.GetPropertyValue(SimulationProperties.ShipModule.MaximumHealth));
		this.Refresh(true);
	}

	/// <summary>
	/// Applies each link effect of the module's definition that the linked module matches.
	/// </summary>
	public void CheckAndApplyLinkEffects(Module linkedModule)
	{
		if (this.Definition.LinkEffects == null)
		{
			return;
		}
		List<Module> modules = new List<Module> { this, linkedModule };
		for (int i = 0; i < this.Definition.LinkEffects.Length; i++)
		{
			this.Definition.LinkEffects[i].ApplyLinkEffect(modules);
		}
	}

	/// <summary>
	/// The generic module class, the class its definition asks for, then the definition's own
	/// descriptors.
	/// </summary>
	private void BuildSimulationObject()
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor;
		if (database.TryGetValue(ModuleDefinition.SimulationDefaultClass, out descriptor))
		{
			this.SimulationObject.AddDescriptor(descriptor);
		}
		if (!StaticString.IsNullOrEmpty(this.Definition.RequestedSimulationClass) && database.TryGetValue(this.Definition.RequestedSimulationClass, out descriptor))
		{
			this.SimulationObject.AddDescriptor(descriptor);
		}
		foreach (SimulationDescriptor definitionDescriptor in this.Definition.GetDescriptors())
		{
			this.SimulationObject.AddDescriptor(definitionDescriptor);
		}
		this.Refresh(true);
	}
}
