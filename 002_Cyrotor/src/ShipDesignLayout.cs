/*
 * Holds the slots of one ship design layout and the links between them, all derived from a
 * ShipDesignLayoutDefinition. The full constructor builds slots from the definition's section
 * pattern, wires each slot's editing listeners, binds default modules, then builds links by
 * looking slots up by section and slot name. Slots restored by SerializeElements or Unpack carry
 * only stored indices, so Load must then run to resolve their definitions against the pattern,
 * drop slots that cannot be resolved and rebuild the links. Pack and Unpack share one binary
 * format: an Int32 slot count followed by each slot's own packed data.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Cyrotor;
using Cyrotor.Serialization;

public class ShipDesignLayout : ISerializable, IDisposable
{
    #region Constructors and Finalizers

    /// <summary>
    /// Leaves Definition, Slots and Links null. Slots must be filled by SerializeElements or Unpack
    /// before Load is called, because Load reads Slots.Count.
    /// </summary>
    public ShipDesignLayout()
    { }

    public ShipDesignLayout(ShipDesignLayoutDefinition definition, bool mustFillDefaultModule = true)
    {
        if (definition == null)
        {
            throw new ArgumentNullException("definition");
        }

        // Set before BuildSlots, which is the only reader of this flag when deciding whether to
        // bind each slot's default module.
        this.fillDefaultModule = mustFillDefaultModule;

        this.Definition = definition;

        // Slots are built first because BuildLinks finds its slots by name with GetSlotByName over
        // this list.
        this.BuildSlots();
        this.BuildLinks();
    }

    #endregion

    #region Public Functions

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    { }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // On read the slots come back with only their stored definition indices, so Load has to
        // follow before the slots or links are usable.
        this.Slots = serializer.SerializeElement<Slot>("Slots", this.Slots, "Slot");
    }

    #endregion

    #region Public Properties

    public ShipDesignLayoutDefinition Definition { get; private set; }

    /// <summary>
    /// Gets the slots list of the layout.
    /// </summary>
    public List<Slot> Slots { get; private set; }

    /// <summary>
    /// Gets the slot links of the layout.
    /// </summary>
    public SlotLink[] Links { get; private set; }

    #endregion

    #region IDisposable

    #region Fields and Properties

    private bool disposed = false;

    #endregion

    #region Public Functions

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Builds a fresh layout from the same definition, with its default modules bound, and then
    /// copies each slot's module across, matching slots by section name and slot name. A slot with
    /// no match in the new layout is skipped. Each copy uses silentSlot false, so the new slot's
    /// editing listeners receive the same module.
    /// </summary>
    public ShipDesignLayout Duplicate()
    {
        var newLayout = new ShipDesignLayout(this.Definition);
        // The new slots already have definitions, so Load leaves them unchanged and rebuilds the
        // links.
        newLayout.Load(this.Definition);
        for (int slotIndex = 0; slotIndex < this.Slots.Count; slotIndex++)
        {
            var newSlot = newLayout.GetSlotByName(this.Slots[slotIndex].SectionDefinition.Name, this.Slots[slotIndex].Definition.Name);

            if (newSlot == null)
            {
                continue;
            }

            newSlot.BindModule(this.Slots[slotIndex].ModuleDefinition, false, true);
        }

        return newLayout;
    }

    /// <summary>
    /// Resolves every slot against the given definition's section pattern, removes and disposes any
    /// slot that cannot be resolved, and then rebuilds the links. An invalid or missing section
    /// pattern throws before any slot is touched.
    /// </summary>
    public void Load(ShipDesignLayoutDefinition definition) 
    {
        #region Preconditions
        Game.AssertNotNull(definition);
        #endregion

        this.Definition = definition;
        if (this.Definition.SectionPattern == null || !this.Definition.SectionPattern.IsPatternValid())
        {
            throw new Diagnostics.Exception("The section pattern for the layout is not valid");
        }

        if (this.Slots.Count > 0)
        {
            for (int slotIndex = 0; slotIndex < this.Slots.Count; slotIndex++)
            {
                var slot = this.Slots[slotIndex];
                slot.Load(this.Definition.SectionPattern);
                if (!slot.HasBeenProperlyLoaded)
                {
                    slot.Dispose();
                    // The index is stepped back after removal so the slot that shifted into this
                    // position is not skipped. With slots A, B, C, D and B failing, the index goes
                    // back to 0 and then forward to 1, which now holds C.
                    this.Slots.RemoveAt(slotIndex);
                    slotIndex--;
                }
            }
        }

        // Rebuilt after pruning, so a link whose slot was removed gets null in that position.
        this.BuildLinks();
    }

    /// <summary>
    /// Yields lazily, in link order, every link whose slot array contains this exact slot instance.
    /// </summary>
    public IEnumerable<SlotLink> GetLinksFromSlot(Slot slot)
    {
        int linkIndex = 0;
        while (linkIndex < this.Links.Length)
        {
            if (this.Links[linkIndex].HasSlot(slot))
            {
                yield return this.Links[linkIndex];
            }
            linkIndex++;
        }
    }

    /// <summary>
    /// Linear search that returns the first slot matching both names, or null when none matches.
    /// </summary>
    public Slot GetSlotByName(StaticString sectionName, StaticString slotName)
    {
        for (int slotIndex = 0; slotIndex < this.Slots.Count; slotIndex++)
        {
            if (this.Slots[slotIndex].SectionDefinition.Name == sectionName && this.Slots[slotIndex].Definition.Name == slotName)
            {
                return this.Slots[slotIndex];
            }
        }

        return null;
    }
    
    /// <summary>
    /// Rebinds every slot to the module that the ship design definition reports for its section and
    /// slot. A null definition leaves the layout unchanged; a null slot list is rebuilt from the
    /// layout definition first, with a warning. silentSlot is false, so editing listeners follow,
    /// and silentModule is true, so ModuleBound is not raised.
    /// </summary>
    public void OverrideSlotsBindingsFromShipDesignDefinition(ShipDesignDefinition shipDesignDefinition)
    {
        if (shipDesignDefinition == null)
        {
            return;
        }

        var slotsListIsNotInitialized = this.Slots == null;
        if (slotsListIsNotInitialized)
        {
            Game.LogWarning("Trying to override slots bindings without initializing the slots list.");

            this.BuildSlots();
        }

        for (var slotIndex = 0; slotIndex < this.Slots.Count; slotIndex++)
        {
            this.Slots[slotIndex].BindModule(shipDesignDefinition.GetSlotBindedModuleDefinition(this.Slots[slotIndex].SectionDefinition, this.Slots[slotIndex].Definition), false, true);
        }

    }

    /// <summary>
    /// A null slot list is written as a count of 0, so Unpack reads it back as an empty list.
    /// </summary>
    public void Pack(BinaryWriter writer)
    {
        if (this.Slots == null)
        {
            writer.Write(0);
        }
        else
        {
            writer.Write(this.Slots.Count);
            for (var slotIndex = 0; slotIndex < this.Slots.Count; slotIndex++)
            {
                this.Slots[slotIndex].Pack(writer);
            }
        }
    }

    /// <summary>
    /// Reads the count written by Pack and then that many slots. An existing list is cleared
    /// without disposing its slots. The new slots hold only stored indices and a module looked up
    /// by name until Load resolves them.
    /// </summary>
    public void Unpack(BinaryReader reader)
    {
        var slotCount = reader.ReadInt32();

        if (this.Slots == null)
        {
            this.Slots = new List<Slot>(slotCount);
        }
        else
        {
            this.Slots.Clear();
        }

        for (var slotIndex = 0; slotIndex < slotCount; slotIndex++)
        {
            var slot = new Slot();
            slot.Unpack(reader);
            this.Slots.Add(slot);
        }
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Creates one slot per slot definition, numbering indices consecutively across sections in the
    /// order GetSections returns them. For example, a section with 2 slot definitions followed by
    /// one with 3 gives indices 0 and 1, then 2, 3 and 4. Sections with no slot array add nothing.
    /// </summary>
    private void BuildSlots()
    {
        if (this.Definition.SectionPattern == null || this.Definition.SectionPattern.IsPatternValid() == false)
        {
            throw new Diagnostics.Exception("The section pattern for the layout is not valid");
        }

        this.Slots = new List<Slot>();

        var slotIndex = 0;
        foreach (var sectionDefinition in this.Definition.SectionPattern.GetSections())
        {
            if (sectionDefinition.Slots == null)
            {
                continue;
            }

            for (int slotDefinitionIndex = 0; slotDefinitionIndex < sectionDefinition.Slots.Length; slotDefinitionIndex++)
            {
                var slot = new Slot(slotIndex, sectionDefinition.Slots[slotDefinitionIndex], sectionDefinition);
                this.Slots.Add(slot);
                slotIndex++;
            }
        }

        // This is a second pass because a listener may name a slot in a later section, so every
        // slot must already exist before any listener lookup.
        slotIndex = 0;
        for (; slotIndex < this.Slots.Count; slotIndex++)
        {
            if (this.Slots[slotIndex].Definition.SlotEditingListeners != null)
            {
                this.Slots[slotIndex].EditingListeners = new Slot[this.Slots[slotIndex].Definition.SlotEditingListeners.Length];
                for (int editingListenerIndex = 0; editingListenerIndex < this.Slots[slotIndex].Definition.SlotEditingListeners.Length; editingListenerIndex++)
                {
                    var slot = this.GetSlotByName(this.Slots[slotIndex].Definition.SlotEditingListeners[editingListenerIndex].SectionName, this.Slots[slotIndex].Definition.SlotEditingListeners[editingListenerIndex].SlotName);

                    if (slot == null)
                    {
                        // A listener that cannot be found is logged, and its array entry is left
                        // null.
                        Data.LogError("The slot {0}.{1} cannot be found in a layout with '{2}' role", this.Slots[slotIndex].Definition.SlotEditingListeners[editingListenerIndex].SectionName, this.Slots[slotIndex].Definition.SlotEditingListeners[editingListenerIndex].SlotName, this.Definition.ShipRoleReference);
                    }

                    this.Slots[slotIndex].EditingListeners[editingListenerIndex] = slot;
                }
            }

            // Bind the default module.
            var moduleDefinition = this.Slots[slotIndex].Definition.GetDefaultModuleDefinition();
            // Listeners are already assigned for this slot, and silentSlot is false, so the
            // default module is also bound to those listener slots.
            if (moduleDefinition != null && this.fillDefaultModule)
            {
                this.Slots[slotIndex].BindModule(moduleDefinition, false, true);
            }
        }
    }

    /// <summary>
    /// Creates one SlotLink per link definition and fills each position with the slot found by
    /// name, which is null when no slot matches. When the definition has no links, Links keeps its
    /// current value.
    /// </summary>
    private void BuildLinks()
    {
        if (this.Definition.Links == null)
        {
            return;
        }

        this.Links = new SlotLink[this.Definition.Links.Length];
        for (int linkIndex = 0; linkIndex < this.Definition.Links.Length; linkIndex++)
        {
            var linkDefinition = this.Definition.Links[linkIndex];
            this.Links[linkIndex] = new SlotLink(linkDefinition);
            for (int slotIndex = 0; slotIndex < linkDefinition.SlotsIdentificationData.Length; slotIndex++)
            {
                var slot = this.GetSlotByName(linkDefinition.SlotsIdentificationData[slotIndex].SectionName, linkDefinition.SlotsIdentificationData[slotIndex].SlotName);
                this.Links[linkIndex].Slots[slotIndex] = slot;
            }
        }
    }

    /// <summary>
    /// Disposes every non-null slot and link, then clears the slot list and nulls the links and the
    /// definition. The disposed flag is only set on the disposing path, so a call with false can be
    /// followed by a full disposal later.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                // Free managed objects.
                if (this.Slots != null)
                {
                    for (var slotIndex = 0; slotIndex < this.Slots.Count; slotIndex++)
                    {
                        if (this.Slots[slotIndex] != null)
                        {
                            this.Slots[slotIndex].Dispose();
                        }
                    }

                    this.Slots.Clear();
                }

                if (this.Links != null)
                {
                    for (var linkIndex = 0; linkIndex < this.Links.Length; linkIndex++)
                    {
                        if (this.Links[linkIndex] != null)
                        {
                            this.Links[linkIndex].Dispose();
                            this.Links[linkIndex] = null;
                        }
                    }

                    this.Links = null;
                }

                // Set large fields to null.
                this.Definition = null;

                this.disposed = true;
            }
        }
    }
        /// <summary>
        /// Defaults to true, so a layout created with the parameterless constructor would bind
        /// defaults if BuildSlots ever ran for it.
        /// </summary>
        private bool fillDefaultModule = true;
    #endregion
    #endregion
}
