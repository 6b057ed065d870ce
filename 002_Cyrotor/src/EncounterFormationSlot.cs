/*
 * Represents one placed slot of a formation, which either holds a ship itself or is split into a
 * tree of substitution slots laid out around its own position. A slot stays a leaf until a ship
 * size it cannot take is requested. Then GetSlotInHierarchyForShipSize asks the formation's
 * definition for a substitution pattern, builds children from it and searches them depth first.
 * IsUsed has a public setter and makes every search skip the slot.
 */
using System;
using UnityEngine;

public class EncounterFormationSlot : IDisposable
{
	private bool disposed;

	public EncounterFormationSlot(EncounterFormationSlotDefinition definition) : this(definition, Vector3.zero, 0, 0)
	{
	}

	public EncounterFormationSlot(EncounterFormationSlotDefinition definition, Vector3 offset, int orderOfAppearance, int moduleOrderOfAppearanceOffset)
	{
		if (definition == null)
		{
			throw new ArgumentNullException("definition");
		}
		this.Definition = definition;
		this.IsUsed = false;
		this.SubstitutionSlots = null;
		this.Offset = offset;
		this.OrderOfAppearance = orderOfAppearance;
		this.ModuleOrderOfAppearanceOffset = moduleOrderOfAppearanceOffset;
	}

	public bool IsUsed { get; set; }

	/// <summary>
	/// Offset comes from the spawning pattern or, for substitution children, from the parent's full
	/// Position, so nested offsets add up. A parent at (5,0,0) with a child definition at (1,0,0)
	/// gives the child (6,0,0).
	/// </summary>
	public Vector3 Position
	{
		get
		{
			return this.Offset + this.Definition.Position;
		}
	}

	public Vector3 Offset { get; private set; }

	public int OrderOfAppearance { get; private set; }

	public int ModuleOrderOfAppearanceOffset { get; private set; }

	public EncounterFormationSlotDefinition Definition { get; private set; }

	public EncounterFormationSlot[] SubstitutionSlots { get; private set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// A free leaf can take a ship. A split slot can do so only through a child that can, checked
	/// recursively.
	/// </summary>
	public bool CanWelcomeShipInHierarchy()
	{
		if (this.IsUsed)
		{
			return false;
		}
		if (this.SubstitutionSlots == null)
		{
			return true;
		}
		for (int i = 0; i < this.SubstitutionSlots.Length; i++)
		{
			if (this.SubstitutionSlots[i].CanWelcomeShipInHierarchy())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Tests only this slot's own size and use, not its children.
	/// </summary>
	public bool CanWelcomeShipSize(Cyrotor.StaticString shipSize)
	{
		if (this.IsUsed)
		{
			return false;
		}
		if (this.Definition.ShipSize == shipSize)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The order of checks matters. A free leaf of the right size returns itself. A free leaf of
	/// another size is split once using the definition's substitution pattern for that size, and
	/// returns null if no such pattern exists. Once split, the slot never matches directly again;
	/// it only forwards to its children and returns the first child hit.
	/// </summary>
	public EncounterFormationSlot GetSlotInHierarchyForShipSize(Cyrotor.StaticString shipSize, EncounterFormation formation)
	{
		if (!this.CanWelcomeShipInHierarchy())
		{
			return null;
		}
		if (this.SubstitutionSlots == null && this.CanWelcomeShipSize(shipSize))
		{
			return this;
		}
		if (this.SubstitutionSlots == null)
		{
			EncounterFormationPatternDefinition substitutionPatternForSlotDefinition = formation.Definition.GetSubstitutionPatternForSlotDefinition(this.Definition, shipSize);
			if (substitutionPatternForSlotDefinition == null)
			{
				return null;
			}
			this.BuildSubstitutionSlots(substitutionPatternForSlotDefinition);
		}
		if (this.SubstitutionSlots != null)
		{
			for (int i = 0; i < this.SubstitutionSlots.Length; i++)
			{
				EncounterFormationSlot slotInHierarchyForShipSize = this.SubstitutionSlots[i].GetSlotInHierarchyForShipSize(shipSize, formation);
				if (slotInHierarchyForShipSize != null)
				{
					return slotInHierarchyForShipSize;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Children inherit this slot's Position as their offset, along with its order values. A null
	/// pattern or slot list leaves SubstitutionSlots unchanged.
	/// </summary>
	public void BuildSubstitutionSlots(EncounterFormationPatternDefinition patternDefinition)
	{
		if (patternDefinition == null || patternDefinition.Slots == null)
		{
			return;
		}
		this.SubstitutionSlots = new EncounterFormationSlot[patternDefinition.Slots.Length];
		for (int i = 0; i < patternDefinition.Slots.Length; i++)
		{
			this.SubstitutionSlots[i] = new EncounterFormationSlot(patternDefinition.Slots[i], this.Position, this.OrderOfAppearance, this.ModuleOrderOfAppearanceOffset);
		}
	}

	/// <summary>
	/// Disposes the whole substitution tree before marking this slot disposed.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.Definition = null;
			if (this.SubstitutionSlots != null)
			{
				for (int i = 0; i < this.SubstitutionSlots.Length; i++)
				{
					this.SubstitutionSlots[i].Dispose();
					this.SubstitutionSlots[i] = null;
				}
				this.SubstitutionSlots = null;
			}
			this.disposed = true;
		}
	}
}
