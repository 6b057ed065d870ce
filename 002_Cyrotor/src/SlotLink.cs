/*
 * Groups the slots named by one slot link definition and applies that definition's effects to a
 * list of modules. ShipDesignLayout.BuildLinks fills the slot positions by name after
 * construction, so an entry can stay null. The effects are tried in order, and the first one that
 * reports it applied ends the pass.
 */
using System;
using System.Collections.Generic;

public class SlotLink : IDisposable
{
    #region Constructors and Finalizers

    public SlotLink(SlotLinkDefinition definition)
    {
        if (definition == null)
        {
            throw new ArgumentNullException("definition");
        }

        this.Definition = definition;
        // Sized to the identification data, with every entry null until
        // ShipDesignLayout.BuildLinks fills it.
        this.Slots = new Slot[this.Definition.SlotsIdentificationData.Length];
    }

    #endregion

    #region Public Properties

    public SlotLinkDefinition Definition { get; private set; }

    public Slot[] Slots { get; private set; }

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
    /// Returns after the first effect whose ApplyLinkEffect reports true, so later effects are not
    /// tried.
    /// </summary>
    public void CheckAndApplyLinkEffects(List<Module> modules)
    {
        if (this.Definition.Effects == null)
        {
            return;
        }

        for (int effectIndex = 0; effectIndex < this.Definition.Effects.Length; effectIndex++)
        {
            if (this.Definition.Effects[effectIndex].ApplyLinkEffect(modules) == true)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Compares by reference against each position in the array.
    /// </summary>
    public bool HasSlot(Slot slot)
    {
        for (int index = 0; index < this.Slots.Length; index++)
        {
            if (this.Slots[index] == slot)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Yields lazily every other slot in the link, including positions left null.
    /// </summary>
    public IEnumerable<Slot> GetNeighbours(Slot slot)
    {
        int index = 0;
        while (index < this.Slots.Length)
        {
            if (this.Slots[index] != slot)
            {
                yield return this.Slots[index];
            }
            index++;
        }
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Clears each slot entry before dropping the array and the definition.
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
                    for (int slotIndex = 0; slotIndex < this.Slots.Length; slotIndex++)
                    {
                        this.Slots[slotIndex] = null;
                    }

                    this.Slots = null;
                }

                // Set large fields to null.
                this.Definition = null;

                this.disposed = true;
            }
        }
    }

    #endregion

    #endregion
}
