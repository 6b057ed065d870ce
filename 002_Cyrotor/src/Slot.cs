/*
 * Represents one place on a ship section that can hold a module. It links a slot definition, its
 * section definition and the module definition currently bound. Binding or unbinding a module can
 * pass the change on to the editing listener slots and raise ModuleBound. Serialized and packed
 * forms keep only the definition indices and the module reference, and Load rebuilds the
 * definitions from a section pattern.
 */
using System;
using System.IO;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// This class is a slot, which is a placeholder on the section for a module.
/// </summary>
public class Slot : ISerializable, IDisposable
{
    #region Constructors and Finalizers

    public Slot()
    { }

    /// <summary>
    /// Only the slot definition is checked for null; the section definition is stored as given.
    /// </summary>
    public Slot(int slotIndex, SlotDefinition definition, SectionDefinition sectionDefinition)
    {
        #region Preconditions

        if (definition == null)
        {
            throw new ArgumentNullException("definition");
        }

        #endregion

        this.Index = slotIndex;
        this.Definition = definition;
        this.SectionDefinition = sectionDefinition;
    }

    #endregion

    #region ISerializable

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Writes the definition indices, or -1 when a definition is absent. On read, the values
        // from the file land in the stored-index fields for Load to use.
        this.Index = serializer.SerializeAttribute("Index", this.Index);
        this.serializeSlotDefinitionIndex = serializer.SerializeAttribute("SlotDefinitionIndex", this.Definition != null ? this.Definition.Index : -1);
        this.serializeSectionDefinitionIndex = serializer.SerializeAttribute("SectionDefinitionIndex", this.SectionDefinition != null ? this.SectionDefinition.Index : -1);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The module is stored as a reference into the ModuleDefinition database and resolved from
        // it on read.
        this.ModuleDefinition = (ModuleDefinition)serializer.SerializeElement(
                                                "ModuleReference",
                                                new DatabaseElementSerializer<ModuleDefinition>(
                                                    this.ModuleDefinition,
                                                    Databases.GetDatabase<ModuleDefinition>(false)));
    }

    #endregion

    #region Public Delegates and Events

    /// <summary>
    /// Raised only by BindModule, and only when silentModule is false.
    /// </summary>
    public event EventHandler ModuleBound;

    #endregion    

    #region Public Properties

    // The index from this slot in our section pattern.
    public int Index { get; private set; }

    public SectionDefinition SectionDefinition { get; private set; }

    public SlotDefinition Definition { get; private set; }

    public ModuleDefinition ModuleDefinition { get; private set; }

    /// <summary>
    /// False until Load has resolved both definitions, and ShipDesignLayout.Load drops slots for
    /// which it stays false.
    /// </summary>
    public bool HasBeenProperlyLoaded
    {
        get
        {
            return this.SectionDefinition != null && this.Definition != null;
        }
    }

    #endregion

    #region Fields and Properties

    private bool disposed = false;

    ///This is an additional field, this will let us define our definition Index
    ///value so we can restore it from the serialized file.
    private int serializeSlotDefinitionIndex = -1;
    ///This is an additional field, this will let us define our definition SectionDefinition
    ///value so we can restore it from the serialized file.
    private int serializeSectionDefinitionIndex = -1;

    /// <summary>
    /// Filled by ShipDesignLayout.BuildSlots, where an entry is null if the named listener slot
    /// could not be found.
    /// </summary>
    public Slot[] EditingListeners { get; set; }

    #endregion

    #region Public Functions
    /// <summary>
    /// This method set an array of Slot.
    /// These slots are slots that should be updated if the current slot is updated.
    /// </summary>
    /// <param name="listeners">Slots that should be updated as well.</param>
    public void SetEditingListeners(Slot[] listeners) 
    { 
        this.EditingListeners = listeners;
    }

    /// <summary>
    /// The section is resolved before the slot definition, because the slot is picked from that
    /// section's slot array. An out-of-range index leaves Definition null. For example, index 3 in
    /// a section with 3 slots leaves it null, and the layout then drops the slot.
    /// </summary>
    public void Load(SectionPatternDefinition sectionPattern)
    {
        if (SectionDefinition == null && serializeSectionDefinitionIndex >= 0) 
        {
            SectionDefinition = sectionPattern.GetSectionByIndex(serializeSectionDefinitionIndex);
        }
        if (SectionDefinition == null) {
            return;
        }
        if (Definition == null && serializeSlotDefinitionIndex >= 0 && SectionDefinition.Slots != null && SectionDefinition.Slots.Length > serializeSlotDefinitionIndex)
        {
            Definition = SectionDefinition.Slots[serializeSlotDefinitionIndex];
        }
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Binding the module already bound returns early, with no propagation and no event. Otherwise
    /// any old module is unbound first, which also clears the listener slots, and the new module is
    /// then passed to each listener with silentSlot true, so the change goes no further than one
    /// step.
    /// </summary>
    public void BindModule(ModuleDefinition moduleDefinition, bool silentSlot = false, bool silentModule = true)
    {
        if (this.ModuleDefinition == moduleDefinition)
        {
            return;
        }

        if (this.ModuleDefinition != null)
        {
            UnbindModule(false);
        }

        this.ModuleDefinition = moduleDefinition;

        if (!silentSlot && this.EditingListeners != null)
        {
            for (var slotIndex = 0; slotIndex < this.EditingListeners.Length; slotIndex++)
            {
                this.EditingListeners[slotIndex].BindModule(moduleDefinition, true, true);
            }
        }

        if (!silentModule && this.ModuleBound != null)
        {
            this.ModuleBound(this, new EventArgs());
        }
    }

    /// <summary>
    /// Listener slots are cleared silently, so they do not pass the change on, and ModuleBound is
    /// not raised.
    /// </summary>
    public void UnbindModule(bool silent = false)
    {
        this.ModuleDefinition = null;
        
        if (!silent && this.EditingListeners != null)
        {
            for (var slotIndex = 0; slotIndex < this.EditingListeners.Length; slotIndex++)
            {
                this.EditingListeners[slotIndex].UnbindModule(true);
            }
        }
    }

    /// <summary>
    /// Falls back to the stored indices when a definition has not been resolved, so a slot that was
    /// unpacked but never loaded packs the same values again. An empty string stands for no module.
    /// </summary>
    public void Pack(BinaryWriter writer)
    {
        writer.Write(this.Index);
        if (this.Definition != null)
        {
            writer.Write(this.Definition.Index);
        }
        else
        {
            writer.Write(this.serializeSlotDefinitionIndex);
        }
        if (this.SectionDefinition != null)
        {
            writer.Write(this.SectionDefinition.Index);
        }
        else
        {
            writer.Write(this.serializeSectionDefinitionIndex);
        }

        if (this.ModuleDefinition != null)
        {
            writer.Write(this.ModuleDefinition.Name.ToString());
        }
        else
        {
            writer.Write(string.Empty);
        }
    }

    /// <summary>
    /// Fields are read in the same order Pack wrote them. A module name that is not found in the
    /// database leaves ModuleDefinition null, and both definitions stay null until Load.
    /// </summary>
    public void Unpack(BinaryReader reader)
    {
        this.Index = reader.ReadInt32();
        this.serializeSlotDefinitionIndex = reader.ReadInt32();
        this.serializeSectionDefinitionIndex = reader.ReadInt32();
        var moduleDefinitionName = reader.ReadString();

        this.ModuleDefinition = null;
        if (!string.IsNullOrEmpty(moduleDefinitionName))
        {
            var moduleDatabase = Databases.GetDatabase<ModuleDefinition>(false);
            var moduleDefinition = default(ModuleDefinition);
            if (moduleDatabase != null && moduleDatabase.TryGetValue(moduleDefinitionName, out moduleDefinition))
            {
                this.ModuleDefinition = moduleDefinition;
            }
        }
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Drops the references to the module and both definitions; the disposed flag is set only on
    /// the disposing path.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                // Free managed objects.
                this.ModuleDefinition = null;
                this.Definition = null;
                this.SectionDefinition = null;

                this.disposed = true;
            }
        }
    }

    #endregion
}
