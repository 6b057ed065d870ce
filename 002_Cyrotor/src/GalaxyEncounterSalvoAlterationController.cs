/*
 * Keeps a growable pool of per-salvo records in a GPU read-write buffer and changes them over time
 * through alteration objects. GetSalvoId maps an entity GUID to a slot taken from a free list
 * threaded through allocationIndexes, and CreateSalvo writes default values into it. AddAlteration
 * applies an alteration at once for the time already elapsed. PreEvolve then advances every
 * still-useful alteration on each call, uploads the buffer if anything changed, and only
 * afterwards returns slots queued by RemoveSalvo to the free list.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Simulation.Advanced;

using UnityEngine;

public class GalaxyEncounterSalvoAlterationController :
	HxFxSystemComponent,
	IGalaxyEncounterSalvoAlterationService,
	IService
{
	public static readonly string SalvoDataMaterialParameterName = "_SalvoData";
	private static int salvoDataMaterialParameterNameId = -1;

	private static readonly int CodeNoMoreSpace        = -1;
	private static readonly int CodeAllocatedNotCreated = -2;
	private static readonly int CodeCreated            = -3;
	private static readonly int CodeDestroyed          = -4;

	/// <summary>
	/// For a free slot, holds the index of the next free slot, with CodeNoMoreSpace ending the
	/// chain; for a used slot, holds one of the negative state codes.
	/// </summary>
	private int[]                                        allocationIndexes;
	private HxFxRWBuffer<GalaxyEncounterSalvoGPUData>    salvoDataCB;

	private GalaxyEncounterSalvoGPUData[] salvoData;
	private int                           firstFreeIndex = CodeNoMoreSpace;
	private int                           maxIndex       = -1;
	/// <summary>
	/// Size passed to the next InitContent call and doubled after each one, so Load builds 256
	/// slots and the first growth builds 512.
	/// </summary>
	private int                           nextAllocationIndexSize = 256;
	/// <summary>
	/// Alterations still expecting future events; PreEvolve refills the double buffer with the
	/// survivors and swaps the two lists, so no new list is allocated.
	/// </summary>
	private List<GalaxyEncounterSalvoAlteration> usefullAlteration = new List<GalaxyEncounterSalvoAlteration>();
	private List<GalaxyEncounterSalvoAlteration> usefullAlterationDblBuffer = new List<GalaxyEncounterSalvoAlteration>();

	private List<int>               indexToFree  = new List<int>();
	private Dictionary<GameEntityGUID, int> guidToId = new Dictionary<GameEntityGUID, int>();
	private Dictionary<int, GameEntityGUID> idToGuid = new Dictionary<int, GameEntityGUID>();
	
	private bool dirty = true;
	private double previousTime;
	private int statisticsSalvoAddedCount;
	private int statisticsSalvoDestroyedCount;
	private int statisticsSalvoAlterationAddedCount;

	private HxFxSystemAbstractTimeParameter hxFxSystemTimeParameter;

	/// <summary>
	/// Returns the existing slot for a known GUID. Otherwise it pops the free-list head, growing
	/// the pool first when the list is empty, and marks the slot allocated but not created.
	/// </summary>
	public int GetSalvoId(GameEntityGUID salvoGuid)
	{
		int result = CodeNoMoreSpace;
		if (guidToId.TryGetValue(salvoGuid, out result))
		{
			return result;
		}

		if (firstFreeIndex < 0)
		{
			InitContent(nextAllocationIndexSize);
			nextAllocationIndexSize *= 2;
		}

		result        = firstFreeIndex;
		firstFreeIndex= allocationIndexes[result];
		allocationIndexes[result] = CodeAllocatedNotCreated;
		if (result > maxIndex)
		{
			maxIndex = result;
		}

		statisticsSalvoAddedCount ++;

		guidToId.Add(salvoGuid, result);
		idToGuid.Add(result, salvoGuid);
		return result;
	}

	/// <summary>
	/// Calling this for an already known GUID also resets its record to defaults, because
	/// GetSalvoId returns the existing slot.
	/// </summary>
	public int CreateSalvo(GameEntityGUID salvoGuid)
	{
		int salvoId = GetSalvoId(salvoGuid);
		
		// Default values
		GalaxyEncounterSalvoGPUData salvoGpuData = salvoData[salvoId];
		salvoGpuData.HealthProportion = 1.0f;
		salvoGpuData.BeenAttacked	  = 0;
		salvoGpuData.FlakFxIndex	  = 0;
		salvoData[salvoId] = salvoGpuData;

		allocationIndexes[salvoId] = CodeCreated;

		dirty = true;
		
		return salvoId;
	}


	override public void Load(IHxFxSystem hxFxSystemManager)
	{
		base.Load(hxFxSystemManager);

		salvoDataMaterialParameterNameId = Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.GetStringId(SalvoDataMaterialParameterName);

		InitContent(nextAllocationIndexSize);
		nextAllocationIndexSize *= 2;

		hxFxSystemTimeParameter = hxFxSystemManager.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();
		previousTime = hxFxSystemTimeParameter.CurrentTime;

		Cyrotor.Unity.Framework.Services.AddService<IGalaxyEncounterSalvoAlterationService>(this);
	}
	
	override public void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
	{
		base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);
		
		double currentTime = hxFxSystemTimeParameter.CurrentTime;
		
		// Traverse alterations list
		usefullAlterationDblBuffer.Clear();

		for (int i=0 ; i < usefullAlteration.Count ; i ++)
		{
			GalaxyEncounterSalvoAlteration alteration = usefullAlteration[i];
			int salvoId = alteration.SalvoId;
			
			GalaxyEncounterSalvoGPUData salvoGpuData = salvoData[salvoId];
			bool hasChangedSomething = false;
			bool isStillUsefull = false;
			
			alteration.Apply(previousTime, currentTime, ref salvoGpuData, ref hasChangedSomething, ref isStillUsefull);
			
			if (hasChangedSomething)
			{
				// Write new value
				salvoData[salvoId] = salvoGpuData;
				
				dirty = true;
			}
			if (isStillUsefull)
			{
				usefullAlterationDblBuffer.Add(alteration);
			}
			else
			{
				// Do not call Apply() again for this alteration
				alteration.Usefull = false;
			}
		}
		
		// Swap buffer
		List<GalaxyEncounterSalvoAlteration> filledBuffer = usefullAlterationDblBuffer;
		usefullAlterationDblBuffer = usefullAlteration;
		usefullAlteration = filledBuffer;
		
		// Update buffer
		if (dirty)
		{
			salvoDataCB.Apply();
			dirty = false;
		}
		
		
		// Save time
		previousTime = currentTime;
		
		// Free new unused salvo id
		int count = indexToFree.Count;
		// Freeing runs after the upload, so the defaults FreeSalvoId writes into salvoData reach
		// the GPU only on a later upload triggered by dirty.
		for (int i=0 ; i<count ; i++)
		{
			FreeSalvoId(indexToFree[i]);
		}
		indexToFree.Clear();
	}

	override public void AddEvolveParameters(IHxFxSystem hxFxSystemManager, Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart evolverPart)
	{
		if (salvoDataCB != null)
		{
			evolverPart.SetFrontBuffer(salvoDataMaterialParameterNameId, SalvoDataMaterialParameterName, salvoDataCB, Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.SetUniformOptions.ReadOnly);
		}
	}

	override public void Unload()
	{
		Cyrotor.Unity.Framework.Services.RemoveService<IGalaxyEncounterSalvoAlterationService>();

		Clear();
		FreeContent();

		base.Unload();
	}

	public void AddAlteration(GalaxyEncounterSalvoAlteration alteration)
	{
		// Rejects ids never handed out, judged against the highest slot index allocated so far.
		if (alteration.SalvoId == -1 || alteration.SalvoId > maxIndex)
		{
			// Invalid alteration
			return;
		}
		
		GalaxyEncounterSalvoGPUData salvoGpuData = salvoData[alteration.SalvoId];
		bool hasChangedSomething = false;
		bool isStillUsefull = false;
		
		// Applying from time 0 to previousTime catches up on events that already passed. Example:
		// an attack from 5 to 10 added at previousTime 8 fires its start event now and stays
		// useful, so the next PreEvolve from 8 to 12 fires its end event.
		alteration.Apply(0.0, previousTime, ref salvoGpuData, ref hasChangedSomething, ref isStillUsefull);
		
		if (hasChangedSomething)
		{
			// Write new value
			salvoData[alteration.SalvoId] = salvoGpuData;
			
			dirty = true;
		}

		if (isStillUsefull)
		{
			alteration.Usefull = true;
			usefullAlteration.Add(alteration);
		}
		
		statisticsSalvoAlterationAddedCount++;
	}

	public void RemoveSalvo(int salvoId)
	{
		int count = usefullAlteration.Count;
		for (int i=0 ; i < count ; i ++)
		{
			if (usefullAlteration[i].SalvoId == salvoId)
			{
				GalaxyEncounterSalvoGPUData salvoGpuData = salvoData[salvoId];
				bool hasChangedSomething = false;
				bool isStillUsefull = false;

				// Applying up to time 1000000.0 makes a pending end event fire, such as undoing a
				// BeenAttacked increment, before the alteration is dropped.
				usefullAlteration[i].Apply(previousTime, 1000000.0, ref salvoGpuData, ref hasChangedSomething, ref isStillUsefull);

				if (hasChangedSomething)
				{
					// Write new value
					salvoData[salvoId] = salvoGpuData;
					
					dirty = true;
				}

				// Remove alteration
				if (usefullAlteration.Count - 1 != i)
				{
					usefullAlteration[i] = usefullAlteration[usefullAlteration.Count -1];
				}
				usefullAlteration.RemoveAt(usefullAlteration.Count -1);
				
				// traverse again
				i--;
				// The last alteration was moved into slot i, so stepping i and count back
				// re-checks that moved entry.
				count--;
			}
		}
				
		GameEntityGUID salvoGuid;
		bool isRemoved = idToGuid.TryGetValue(salvoId, out salvoGuid);
		guidToId.Remove(salvoGuid);
		idToGuid.Remove(salvoId);

		// Do not immediately free the CB allocation : one technique may not have applied delayed alteration
		allocationIndexes[salvoId] = CodeDestroyed;
		indexToFree.Add(salvoId);
		
		statisticsSalvoDestroyedCount ++;
	}
	
	/// <summary>
	/// Rebuilds the free chain 0, 1, … with the last slot holding CodeNoMoreSpace, and resets every
	/// record and counter. It reads allocationIndexes, so Unload calls it before FreeContent.
	/// </summary>
	public void Clear()
	{
		usefullAlteration.Clear();
		usefullAlterationDblBuffer.Clear();
		indexToFree.Clear();

		// Restore defaults values
		for (int i=0 ; i<allocationIndexes.Length ; i ++)
		{
			allocationIndexes[i] = (i+1);
			salvoData        [i] = GalaxyEncounterSalvoGPUData.DefaultValue();
		}
		guidToId.Clear();
		idToGuid.Clear();

		allocationIndexes[allocationIndexes.Length -1] = CodeNoMoreSpace;
		firstFreeIndex  = 0;
		statisticsSalvoDestroyedCount = 0;
		statisticsSalvoAddedCount     = 0;
		statisticsSalvoAlterationAddedCount = 0;
	}

	
	protected override void OnDestroy()
	{
		FreeContent();

		base.OnDestroy();
	}

	/// <summary>
	/// Pushes the slot onto the head of the free list and resets its record; negative indexes are
	/// ignored.
	/// </summary>
	private void FreeSalvoId(int index)
	{
		if (index < 0)
		{
			return;
		}

		allocationIndexes[index]	 = firstFreeIndex;
		firstFreeIndex				 = index;
		salvoData        [index]	 = GalaxyEncounterSalvoGPUData.DefaultValue();
	}

	/// <summary>
	/// The buffer is checked for null, so a second call from OnDestroy after Unload only resets the
	/// fields.
	/// </summary>
	private void FreeContent()
	{
        if (salvoDataCB != null)
        {
            salvoDataCB.Release();
            salvoDataCB = null;
        }

        salvoData = null;
		allocationIndexes = null;

		firstFreeIndex = CodeNoMoreSpace;
	}

	/// <summary>
	/// Builds a larger buffer, copies the old slots and appends the new ones to the free list. An
	/// old free-list tail holding CodeNoMoreSpace is linked to the first new slot. Example, growing
	/// from 256 to 512 with no free slot left: slots 256 to 510 point to their successor, 511 holds
	/// CodeNoMoreSpace, and the head becomes 256.
	/// </summary>
	private void InitContent(int size)
	{
		HxFxRWBuffer<GalaxyEncounterSalvoGPUData> gpuData = new HxFxRWBuffer<GalaxyEncounterSalvoGPUData>(SalvoDataMaterialParameterName, size, GalaxyEncounterSalvoGPUData.DefaultValue(), HxFxRwBufferOption.HXFX_RW_BUFFER_OPTION_WRITE_FREQUENTLY);
		gpuData.Create();

		int[]                              newAllocationIndexes = new int[size];
		GalaxyEncounterSalvoGPUData[]      newSalvoData            = gpuData.WriteContent;

		int i = 0;
		if (allocationIndexes != null && allocationIndexes.Length > 0)
		{
			int previousSize = allocationIndexes.Length;
			i = previousSize;
			for (int j=0 ; j < previousSize ; j ++)
			{
				newAllocationIndexes[j]	= allocationIndexes[j];
				newSalvoData[j]         = salvoData       [j];

				if (newAllocationIndexes[j] == CodeNoMoreSpace)
				{
					newAllocationIndexes[j] = i;
					newSalvoData        [j] = GalaxyEncounterSalvoGPUData.DefaultValue();
				}
			}
		}
		for (int k = i; k<newAllocationIndexes.Length ; k ++)
		{
			newAllocationIndexes[k] = (k+1);
			newSalvoData			[k] = GalaxyEncounterSalvoGPUData.DefaultValue();
		}

		newAllocationIndexes[newAllocationIndexes.Length -1] = CodeNoMoreSpace;

		gpuData.Apply();
        if (salvoDataCB != null)
        {
            salvoDataCB.Release();
            salvoDataCB = null;
        }

		salvoDataCB       = gpuData;
		salvoData           = gpuData.WriteContent;
		allocationIndexes = newAllocationIndexes;

		// On the very first call i is 0, so the head becomes 1 and slot 0 is not handed out until
		// Clear resets the head to 0.
		if (firstFreeIndex == CodeNoMoreSpace)
		{
			firstFreeIndex = (i > 0) ? i : 1;
		}
	}
}
