/*
 * Routes disk-rendering requests to one of several DiskRendererManager components on the same
 * object, chosen by a manager index. Load builds an index-to-manager table, and each
 * IDiskRendererService method looks it up, either by the index passed in or by the index stored on
 * a DiskToRender. Unload clears the table, so service calls work only between Load and Unload.
 */
using System;
using System.Collections;
using UnityEngine;


public class DiskRendererManagerDispatcher : GalaxyViewTechniqueAncillary, IDiskRendererService, global::Cyrotor.Unity.Framework.IService
{
	public bool Loaded
	{
		get
		{
			return this.loaded;
		}
	}

	/// <summary>
	/// managerIndex must equal the ManagerIndex of a manager found in Load.
	/// </summary>
	void IDiskRendererService.AddHook(IDiskRenderer hookedObject, int managerIndex)
	{
		this.diskRendererManagers[managerIndex].AddHook(hookedObject);
	}

	void IDiskRendererService.RemoveHook(IDiskRenderer hookedObject, int managerIndex)
	{
		this.diskRendererManagers[managerIndex].RemoveHook(hookedObject);
	}

	DiskToRender IDiskRendererService.CreateDisk(Vector2 position, float radius, float width, Color32 color, int managerIndex)
	{
		DiskToRender result = this.diskRendererManagers[managerIndex].CreateDisk(position, radius, width, color);
		return result;
	}

	/// <summary>
	/// A disk carries its own ManagerIndex, so release, show and hide go back to the manager that
	/// created it.
	/// </summary>
	void IDiskRendererService.ReleaseDisk(DiskToRender disk)
	{
		this.diskRendererManagers[disk.ManagerIndex].ReleaseDisk(disk);
	}

	void IDiskRendererService.ShowDisk(DiskToRender disk)
	{
		this.diskRendererManagers[disk.ManagerIndex].ShowDisk(disk);
	}

	void IDiskRendererService.HideDisk(DiskToRender disk)
	{
		this.diskRendererManagers[disk.ManagerIndex].HideDisk(disk);
	}

	public override IEnumerator BindServices(global::Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IDiskRendererService>(this);
		yield break;
	}

	public override void UnbindServices(global::Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IDiskRendererService>();
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		// The table is sized by the highest ManagerIndex plus one, and each manager fills its own
		// slot. Managers with indices 0 and 2 give a length-3 array with slot 1 left null. If two
		// managers share an index, the later one wins.
		DiskRendererManager[] diskRendererManagerComponents = base.GetComponents<DiskRendererManager>();
		int maxIndex = 0;
		for (int i = 0; i < diskRendererManagerComponents.Length; i++)
		{
			maxIndex = Math.Max(maxIndex, diskRendererManagerComponents[i].ManagerIndex);
		}
		this.diskRendererManagers = new DiskRendererManager[maxIndex + 1];
		for (int j = 0; j < diskRendererManagerComponents.Length; j++)
		{
			int managerIndex = diskRendererManagerComponents[j].ManagerIndex;
			this.diskRendererManagers[managerIndex] = diskRendererManagerComponents[j];
		}
		// Loaded turns true only once the table is filled.
		this.loaded = true;
		yield break;
	}

	public override void Unload()
	{
		this.loaded = false;
		for (int i = 0; i < this.diskRendererManagers.Length; i++)
		{
			this.diskRendererManagers[i] = null;
		}
		this.diskRendererManagers = null;
		base.Unload();
	}

	private bool loaded;

	private DiskRendererManager[] diskRendererManagers;
}
