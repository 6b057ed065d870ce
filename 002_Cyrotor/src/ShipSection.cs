/*
 * Wraps the simulation object of one ship section and keeps the Module objects built for the slots
 * of that section. The constructor adds the section's descriptors and then creates a module, plus
 * any slave modules, for each of the section's slots that has a module bound in the design's
 * layout. Sections read from serialization keep only a definition index until Load resolves it
 * through the layout's section pattern, loads each module and drops modules that fail.
 * ResetSection brings the module list back in line with the slot bindings after the layout
 * changes, keeping matching modules, removing replaced ones and creating missing ones.
 */
using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ShipSection : SimulationObjectWrapper
{
    #region Constructors and Finalizers

    public ShipSection(ShipDesign shipDesign, SectionDefinition definition)
        : base(definition.Name)
    {
        #region Preconditions

        if (definition == null)
        {
            throw new ArgumentNullException("definition");
        }

        #endregion

        // Definition is set first because BuildSimulationObject and BuildModules both read it, and
        // Modules must exist before BuildModules clears and fills it.
        this.Definition = definition;
        this.BuildSimulationObject();
        this.Modules = new List<Module>();
        this.BuildModules(shipDesign);
    }

    /// <summary>
    /// Leaves Definition and Modules null and the definition index at -1 until serialization fills
    /// them.
    /// </summary>
    protected ShipSection()
    { }

    #endregion

    #region Public Functions

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // When writing, the index is taken once from the live definition; when reading, the value
        // from the file replaces it so Load can resolve the definition.
        if (this.serializeDefinitionIndex == -1 && this.Definition != null)
        {
            this.serializeDefinitionIndex = this.Definition.Index;
        }
        this.serializeDefinitionIndex = serializer.SerializeAttribute("SectionDefinitionIndex", this.serializeDefinitionIndex);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Modules = serializer.SerializeElement("Modules", this.Modules, "Module");

        // Attach children when loading is done - we rely on this.Modules being valid.
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            for (var i = 0; i < this.Modules.Count; i++)
            {
                this.AddChild(this.Modules[i]);
            }
        }
    }
    
    #endregion

    #region Public Properties

    public SectionDefinition Definition { get; private set; }

    public List<Module> Modules { get; private set; }

    #endregion

    #region Public Functions

    /// <summary>
    /// Resolves the definition from the stored index when needed and throws if it is still missing.
    /// Each module is then loaded against this section and the layout, and any module that reports
    /// it was not properly loaded is disposed and removed. A final Refresh recomputes the section's
    /// values.
    /// </summary>
    public void Load(ShipDesignLayout shipDesignLayout)
    {
        if (this.Definition == null && this.serializeDefinitionIndex >= 0)
        {
            this.Definition = shipDesignLayout.Definition.SectionPattern.GetSectionByIndex(this.serializeDefinitionIndex);
        }
        if (this.Definition == null)
        {
            throw new Diagnostics.Exception("Definition must be valid.");
        }

        var moduleIndex = 0;

        while (moduleIndex < this.Modules.Count)
        {
            var module = this.Modules[moduleIndex];
            module.Load(this, shipDesignLayout);

            if (module.HasBeenProperlyLoaded == false)
            {
                module.Dispose();
                this.Modules.RemoveAt(moduleIndex);
                // The decrement cancels the increment below, so the module that shifted into this
                // position is checked next.
                moduleIndex--;
            }
            else
            {
            }

            moduleIndex++;
        }

        this.Refresh(true);
    }

    /// <summary>
    /// Skips slaves and returns the first master-level module whose Slot is this exact instance, or
    /// null.
    /// </summary>
    public Module GetMainModuleBySlot(Slot slot)
    {
        for (var index = 0; index < this.Modules.Count; index++)
        {
            if (this.Modules[index].IsSlave)
            {
                continue;
            }

            if (this.Modules[index].Slot == slot)
            {
                return this.Modules[index];
            }
        }

        return null;
    }

    /// <summary>
    /// Yields lazily every module on the slot, masters and slaves alike, in list order.
    /// </summary>
    public IEnumerable<Module> GetModulesBySlot(Slot slot)
    {
        int moduleIndex = 0;
        while (moduleIndex < this.Modules.Count)
        {
            if (this.Modules[moduleIndex].Slot == slot)
            {
                yield return this.Modules[moduleIndex];
            }
            moduleIndex++;
        }
    }

    /// <summary>
    /// Unlike GetMainModuleBySlot, slave modules are not skipped here.
    /// </summary>
    public Module GetFirstModuleBySlot(Slot slot)
    {
        for (var index = 0; index < this.Modules.Count; index++)
        {
            if (this.Modules[index].Slot == slot)
            {
                return this.Modules[index];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first module whose Index equals masterIndex, unless that module is the one
    /// passed in, and otherwise falls back to the main module on the same slot. For example, with
    /// masterIndex 5 and a module whose own Index is 5, the self-match is skipped and the slot's
    /// main module is returned.
    /// </summary>
    public Module GetMasterForModule(Module module, int masterIndex)
    {
        if (this.Modules == null)
        {
            return null;
        }

        for (var i = 0; i < this.Modules.Count; i++)
        {
            var potentialMaster = this.Modules[i];
            if (potentialMaster == null)
            {
                continue;
            }

            // Check potential master's index.
            if (potentialMaster.Index == masterIndex)
            {
                if (potentialMaster.Index != module.Index)
                {
                    return potentialMaster;
                }
            }
        }

        return this.GetMainModuleBySlot(module.Slot);
    }

    /// <summary>
    /// Returns the first non-null module with the given Index, or null when there is none or the
    /// list is null.
    /// </summary>
    public Module GetModuleFromIndex(int index)
    {
        if (this.Modules == null)
        {
            return null;
        }

        for (var i = 0; i < this.Modules.Count; i++)
        {
            var module = this.Modules[i];
            if (module == null)
            {
                continue;
            }

            if (module.Index == index)
            {
                return this.Modules[i];
            }
        }

        return null;
    }

    public void ResetHealth(float healthRatio)
    {
        // The ratio is clamped to 0 through 1 and scales the maximum health. For example, 0.25
        // with a maximum of 400 sets health to 100, and 1.5 clamps to 1 and sets full health.
        healthRatio = Mathf.Clamp01(healthRatio);
        this.SetPropertyBaseValue(SimulationProperties.ShipSection.Health, healthRatio * this.GetPropertyValue(SimulationProperties.ShipSection.MaximumHealth));
    }

    public void ResetShield()
    {
        this.SetPropertyBaseValue(SimulationProperties.ShipSection.Shield, this.GetPropertyValue(SimulationProperties.ShipSection.MaximumShield));
    }

    /// <summary>
    /// The section's own health and shield are reset and refreshed before the modules reset theirs,
    /// and the section is refreshed again afterwards to pick up the module changes.
    /// </summary>
    public void ResetSealedProperties()
    {
        this.ResetHealth(1f);
        this.ResetShield();
        this.Refresh(true);

        for (var i = 0; i < this.Modules.Count; i++)
        {
            this.Modules[i].ResetSealedProperties();
        }
        this.Refresh(true);
    }

    /// <summary>
    /// For each slot of this section found in the layout, modules are matched by slot Index rather
    /// than by instance, so modules still pointing at an older Slot object get rebound to the
    /// current one. The first module whose definition equals the slot's becomes the master. Later
    /// modules are rebound only if their Master is that module. A non-matching module met before a
    /// master is found is removed.
    /// </summary>
    public void ResetSection(ShipDesign shipDesign)
    {
        if (this.Definition.Slots == null)
        {
            return;
        }

        for (var slotDefinitionIndex = 0; slotDefinitionIndex < this.Definition.Slots.Length; slotDefinitionIndex++)
        {
            var slot = shipDesign.Layout.GetSlotByName(this.Definition.Name, this.Definition.Slots[slotDefinitionIndex].Name);
            if (slot == null)
            {
                continue;
            }

            // Get the module definition
            var masterModule = default(Module);
            for (var moduleIndex = 0; moduleIndex < this.Modules.Count; moduleIndex++)
            {
                var module = this.Modules[moduleIndex];
                if (slot.Index != module.Slot.Index)
                {
                    continue;
                }

                // We found a module on the slot.
                if (masterModule != null)
                {
                    if (module.Master == masterModule)
                    {
                        module.Slot = slot;
                    }
                }
                else if (slot.ModuleDefinition == module.Definition)
                {
                    // We use the same module on the slot, so rebind it on the section.
                    module.Slot = slot;
                    masterModule = module;
                }
                else
                {
                    // We have a different module on the slot, so remove it.
                    this.Modules.RemoveAt(moduleIndex);
                    this.RemoveChild(module);
                    module.Dispose();
                    moduleIndex--;
                }
            }

            // Create a new module if the one of the slot was no included in list.
            if (masterModule == null && slot.ModuleDefinition != null)
            {
                this.CreateAndRegisterModule(slot.ModuleDefinition, slot);
            }
        }
    }
    #endregion

    #region IDisposable

    /// <summary>
    /// The base object is disposed first, then each module is disposed and the list is cleared. A
    /// second call returns at once.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        base.Dispose(disposing);

        if (disposing)
        {
            // Free managed objects.
            this.Definition = null;
            if (this.Modules != null)
            {
                for (int moduleIndex = 0; moduleIndex < this.Modules.Count; moduleIndex++)
                {
                    this.Modules[moduleIndex].Dispose();
                }

                this.Modules.Clear();
            }

            this.disposed = true;
        }
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Layers descriptors in three steps: the generic section class, whose absence is logged as an
    /// error; then an optional descriptor named after the section, skipped silently when absent;
    /// and then every descriptor the definition supplies. A Refresh then applies them.
    /// </summary>
    private void BuildSimulationObject()
    {
        var simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        var simulationDescriptor = default(SimulationDescriptor);

        if (simulationDescriptorDatabase.TryGetValue(sectionGenericSimulationClass, out simulationDescriptor))
        {
            this.SimulationObject.AddDescriptor(simulationDescriptor);
        }
        else
        {
            Diagnostics.LogError(Diagnostics.Flags.Simulation, "The descriptor '{0}' cannot be found in the database", sectionGenericSimulationClass);
        }

        if (simulationDescriptorDatabase.TryGetValue(this.Definition.Name, out simulationDescriptor))
        {
            this.SimulationObject.AddDescriptor(simulationDescriptor);
        }
        foreach (var descriptor in this.Definition.GetDescriptors())
        {
            this.SimulationObject.AddDescriptor(descriptor);
        }

        this.Refresh(true);
    }

    /// <summary>
    /// Slots missing from the layout or with no bound module produce no module.
    /// </summary>
    private void BuildModules(ShipDesign shipDesign)
    {
        this.Modules.Clear();

        if (this.Definition.Slots == null)
        {
            return;
        }

        for (int slotDefinitionIndex = 0; slotDefinitionIndex < this.Definition.Slots.Length; slotDefinitionIndex++)
        {
            var slot = shipDesign.Layout.GetSlotByName(this.Definition.Name, this.Definition.Slots[slotDefinitionIndex].Name);
            if (slot == null)
            {
                continue;
            }

            if (slot.ModuleDefinition == null)
            {
                continue;
            }

            this.CreateAndRegisterModule(slot.ModuleDefinition, slot);
        }
    }

    /// <summary>
    /// The slot's module modifiers are applied before the sealed properties are reset, so the reset
    /// runs with those modifiers already in place.
    /// </summary>
    private Module BuildModule(ModuleDefinition moduleDefinition, int moduleIndex, Slot slot)
    {
        // Create module
        var module = new Module(moduleDefinition, moduleIndex, slot);

        // Add modifiers.
        slot.Definition.ApplyModuleModifiers(module.PrerequisiteContext, module);

        // Reset properties to their base values.
        module.ResetSealedProperties();

        return module;
    }

    /// <summary>
    /// Returns the highest module Index plus one, or 1 for an empty list. Gaps are not reused:
    /// indices 1, 2 and 5 give 6.
    /// </summary>
    private int GetNextModuleIndex()
    {
        var index = 0;

        for (var moduleIndex = 0; moduleIndex < this.Modules.Count; moduleIndex++)
        {
            if (this.Modules[moduleIndex].Index > index)
            {
                index = this.Modules[moduleIndex].Index;
            }
        }

        return index + 1;
    }

    /// <summary>
    /// The master is built and registered before its slaves, each taking the next index. For
    /// example, in an empty section a master with two slaves gets index 1 and the slaves get 2 and
    /// 3.
    /// </summary>
    private void CreateAndRegisterModule(ModuleDefinition moduleDefinition, Slot slot)
    {
        // Create the module.
        var module = this.BuildModule(slot.ModuleDefinition, this.GetNextModuleIndex(), slot);
        this.Modules.Add(module);
        this.AddChild(module);

        // Create slave modules if needed.
        if (slot.ModuleDefinition.SlaveModuleDefinitions != null)
        {
            var moduleDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
            SimulationDescriptor masterDescriptor;
            // A missing tag descriptor is only logged, and the slaves are still created without
            // the tag.
            if (!moduleDatabase.TryGetValue(Module.SlaveModuleDescriptorName, out masterDescriptor))
            {
                Data.LogWarning("The descriptor {0} used to tag modules as slaves cannot be found in the database.", Module.SlaveModuleDescriptorName);
            }

            // Create slave modules.
            for (var i = 0; i < slot.ModuleDefinition.SlaveModuleDefinitions.Length; i++)
            {
                var slaveModuleDefinition = slot.ModuleDefinition.SlaveModuleDefinitions[i].ModuleDefinition;
                if (slaveModuleDefinition == null)
                {
                    continue;
                }

                var slaveModule = this.BuildModule(slaveModuleDefinition, this.GetNextModuleIndex(), slot);
                this.Modules.Add(slaveModule);
                this.AddChild(slaveModule);
                slaveModule.Master = module;
                
                // Mark slave module with master type descriptor.
                if (masterDescriptor != null)
                {
                    slaveModule.AddDescriptor(masterDescriptor, false);
                }
            }
        }
    }
    
    #endregion

    #region Fields

    /// <summary>
    /// Name of the generic descriptor that BuildSimulationObject adds to every section.
    /// </summary>
    private static StaticString sectionGenericSimulationClass = "ClassSection";

    /// <summary>
    /// A value of -1 means no index was captured or read, and in that case Load cannot resolve a
    /// definition from it.
    /// </summary>
    private int serializeDefinitionIndex = -1;

    #endregion
}
