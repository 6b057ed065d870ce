/*
 * Encounter cursor that hit-tests only EncounterCursor's layer and enables TraverseAll.
 */
using UnityEngine;

public class ScanEncounterCursor : EncounterCursor
{
	public ScanEncounterCursor()
	{
		base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(EncounterCursor.LayerName);
		TraverseAll = true;
	}
}
