/*
 * Service that creates, shows, hides and releases disks from a 2D position, radius, width and
 * color under a manager index. It also holds disk renderer hooks per manager index and reports
 * whether it is loaded.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IDiskRendererService : IService
{
	bool Loaded { get; }
	void AddHook(IDiskRenderer diskRenderer, int managerIndex);
	void RemoveHook(IDiskRenderer diskRenderer, int managerIndex);
	DiskToRender CreateDisk(Vector2 pos2D, float radius, float width, Color32 color, int managerIndex);
	void ReleaseDisk(DiskToRender disk);
	void ShowDisk(DiskToRender disk);
	void HideDisk(DiskToRender disk);
}
