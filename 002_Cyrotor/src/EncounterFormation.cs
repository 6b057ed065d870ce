/*
 * Tracks the live slots of a formation built from an EncounterFormationDefinition. The default
 * pattern is laid out at construction. Each pattern may name a follow-up pattern, which is spawned
 * only when GetFreeSlotForShipSize runs out of room, shifted by an accumulated offset. Slot
 * searches are delegated to EncounterFormationSlot, which may split a slot into substitution slots
 * using this same definition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EncounterFormation : IDisposable
{
	/// <summary>
	/// Pending follow-up of the last spawned pattern. Each SpawnPattern call overwrites it, and it
	/// is null when that pattern has none.
	/// </summary>
	private EncounterFormationPatternSpawnDefinition nextPatternToSpawn;

	private bool disposed;

	/// <summary>
	/// Running sum of follow-up offsets. If each follow-up offset is (10,0,0), the second pattern
	/// sits at 10 on x and the third at 20.
	/// </summary>
	private Vector3 nextPatternOffset = Vector3.zero;

	public EncounterFormation(EncounterFormationDefinition definition)
	{
		if (definition == null)
		{
			throw new ArgumentNullException("definition");
		}
		this.Definition = definition;
		this.Slots = new List<EncounterFormationSlot>();
		if (this.Definition.DefaultPatternName != null)
		{
			this.SpawnPattern(this.Definition.GetPatternDefinitionByName(this.Definition.DefaultPatternName), Vector3.zero, 0);
		}
	}

	public EncounterFormationDefinition Definition { get; private set; }

	public List<EncounterFormationSlot> Slots { get; private set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// Appends and never replaces, so slots from earlier patterns keep their index. Each slot's
	/// order of appearance is its definition value plus orderOfAppearanceOffset.
	/// </summary>
	public void SpawnPattern(EncounterFormationPatternDefinition patternDefinition, Vector3 offset, int orderOfAppearanceOffset)
	{
		if (patternDefinition == null)
		{
			return;
		}
		this.nextPatternToSpawn = patternDefinition.NextPattern;
		for (int i = 0; i < patternDefinition.Slots.Length; i++)
		{
			this.Slots.Add(new EncounterFormationSlot(patternDefinition.Slots[i], offset, patternDefinition.Slots[i].OrderOfAppearance + orderOfAppearanceOffset, patternDefinition.Slots[i].ModuleOrderOfAppearanceOffset));
		}
	}

	/// <summary>
	/// Each of at most five rounds scans all slots in list order, lets each slot search its
	/// substitution hierarchy, and returns the first match. When nothing fits, the next chained
	/// pattern is spawned and the scan repeats. Returns null when the chain ends, a pattern name is
	/// unknown or the rounds run out; slots spawned along the way stay in Slots.
	/// </summary>
	public EncounterFormationSlot GetFreeSlotForShipSize(Cyrotor.StaticString shipSize)
	{
	    for (int substitutionDepth = 0; substitutionDepth < 5; substitutionDepth++)
        {
            for (int i = 0; i < Slots.Count; i++)
            {
                var slot = Slots[i];
                EncounterFormationSlot slotInHierarchyForShipSize = slot.GetSlotInHierarchyForShipSize(shipSize, this);
                if (slotInHierarchyForShipSize != null)
                {
                    return slotInHierarchyForShipSize;
                }
            }
            if (this.nextPatternToSpawn == null)
            {
                break;
            }
            EncounterFormationPatternDefinition patternDefinitionByName = this.Definition.GetPatternDefinitionByName(this.nextPatternToSpawn.PatternName);
            if (patternDefinitionByName == null)
            {
                break;
            }
            this.nextPatternOffset += this.nextPatternToSpawn.Offset;
            this.SpawnPattern(patternDefinitionByName, this.nextPatternOffset, this.nextPatternToSpawn.OrderOfAppearanceOffset);
        }
		return null;
	}

	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.Definition = null;
			this.disposed = true;
		}
	}
}
