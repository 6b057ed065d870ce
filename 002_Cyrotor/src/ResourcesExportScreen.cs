/*
 * Lists ship and weapon prefabs and planet materials so one can be picked and exported. The list
 * is loaded on the first show: OnEndShow starts a coroutine that loads ships and then weapons, and
 * starts asynchronous planet material requests. SpecificUpdate then collects each finished
 * request. Three toggles filter the rows by resource type. Hiding the screen clears everything, so
 * the next show loads the list again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Runtime;
using UnityEngine;


public class ResourcesExportScreen : GuiWindow, IInputHandler
{
	public Transform ResourcePrefab;
	public AgeTransform ResourcesTable;
	public AgeTransform LoadingGroup;
	public AgePrimitiveLabel LoadingLabel;
	public AgeControlToggle ShipsToggle;
	public AgeControlToggle WeaponsToggle;
	public AgeControlToggle PlanetsToggle;
	public ResourceExportPanel ResourceExportPanel;
	private bool loadedResources;
	private UnityEngine.Object selectedResource;
	private List<ResourceItem> resources = new List<ResourceItem>();
	private List<ResourceRequest> planetMaterialRequests = new List<ResourceRequest>();
	/// <summary>
	/// Indexed by the ResourceType value: 0 ships, 1 weapons, 2 planets.
	/// </summary>
	private bool[] displayedTypes = new[] { true, true, true };


	public bool HandleInput(StaticString inputAction)
	{
		// Returning true while an export is running consumes every input, so the exit keys cannot
		// leave the screen during an export.
		if (this.ResourceExportPanel.ExportInProgress)
		{
			// Do not listen to input when an export is in progress ...
			return true;
		}

		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			MainMenuScreen mainMenuScreen = Gui.GuiService.GetWindow<MainMenuScreen>(true);
			Gui.GuiService.ShowWindow(mainMenuScreen, false);
			return true;
		}

		return false;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.ResourceExportPanel.Show();
		this.selectedResource = null;
		this.ShipsToggle.State = true;
		this.WeaponsToggle.State = true;
		this.PlanetsToggle.State = true;
		this.displayedTypes = new[] { true, true, true };
		// The first show only reveals the loading group, because loading starts in OnEndShow.
		// Later shows just mark the table for refresh.
		if (!this.loadedResources)
		{
			this.LoadingGroup.Visible = true;
		}
		else
		{
			this.Dirty = true;
		}
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		if (!this.loadedResources)
		{
			// The flag is set before the coroutine starts, so another end-of-show cannot start a
			// second load.
			this.loadedResources = true;
			UnityCoroutine.StartCoroutine(this, this.LoadResources(), null);
			this.Dirty = true;
		}
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.ResourceExportPanel.Hide();
		// Destroys the rows, clears the data and resets the flag so that the next show loads again
		// from scratch.
		this.ResourcesTable.DestroyAllChildren();
		this.resources.Clear();
		this.planetMaterialRequests.Clear();
		this.loadedResources = false;
		Resources.UnloadUnusedAssets();
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.ResourceExportPanel.Load();
		yield break;
	}

	protected override void Unload()
	{
		base.Unload();
		this.resources.Clear();
		this.ResourceExportPanel.Unload();
		// Unbinds every export item still in the table when the window is unloaded.
		ResourceExportItem[] resourceExportItems = this.ResourcesTable.GetComponentsInChildren<ResourceExportItem>();
		foreach (ResourceExportItem resourceExportItem in resourceExportItems)
		{
			resourceExportItem.Unbind();
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		// One row is reserved per loaded resource, whether or not its type is shown. Filtered rows
		// are hidden inside RefreshResourceItem.
		this.ResourcesTable.ReserveChildren(this.resources.Count, this.ResourcePrefab, "ResourceExportItem");
		this.ResourcesTable.RefreshChildrenIList<ResourceItem>(this.resources, new AgeTransform.RefreshTableItem<ResourceItem>(this.RefreshResourceItem));
		// The table and the export panel are disabled while an export runs.
		this.ResourcesTable.Enable = !this.ResourceExportPanel.ExportInProgress;
		this.ResourceExportPanel.AgeTransform.Enable = !this.ResourceExportPanel.ExportInProgress;
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (this.planetMaterialRequests.Count > 0)
		{
			// Goes backwards so that RemoveAt does not shift requests that have not been checked
			// yet.
			for (int i = this.planetMaterialRequests.Count - 1; i >= 0; i--)
			{
				if (this.planetMaterialRequests[i].IsDone)
				{
					Material material = this.planetMaterialRequests[i].Asset as Material;
					Gui.AssertNotNull(material);
					this.resources.Add(new ResourceItem(material, ResourceType.Planet));
					this.planetMaterialRequests.RemoveAt(i);
					this.Dirty = true;
				}
			}
			// The loading group disappears only once every planet request has finished.
			if (this.planetMaterialRequests.Count == 0)
			{
				this.LoadingGroup.Visible = false;
			}
		}
	}

	private void OnSteamWorkshopCb(GameObject obj = null)
	{
		var steamAPI = Cyrotor.Interop.Steamworks.SteamAPI.SteamFriends;
		steamAPI.ActivateGameOverlayToWebPage("http://steamcommunity.com/app/" + Cyrotor.Unity.Framework.Application.SteamAppID + "/workshop/");
	}

	private IEnumerator LoadResources()
	{
		this.LoadingGroup.Visible = true;
		this.LoadingLabel.Text = "%ResourcesExportScreenLoadingSpaceships";
		// Each yield lets a frame pass so the new loading text can be drawn before the next
		// blocking LoadAll.
		yield return null;
		this.Dirty = true;
		IDownloadableContentService dlcService = Services.GetService<IDownloadableContentService>();
		Gui.AssertNotNull(dlcService);
		// Prefabs with "Vaulters" in their name are listed only when that content is installed and
		// subscribed.
		bool hasVaultersDLC = dlcService.IsInstalledAndSubscribed(DownloadableContent9.ReadOnlyName);
		foreach (GameObject prefab in Resources.LoadAll<GameObject>("Prefabs/Game/SpaceShips"))
		{
			// Prefabs without a skinned mesh renderer anywhere below them are skipped.
			if (prefab.GetComponentInChildren<SkinnedMeshRenderer>() == null)
			{
				continue;
			}
			if (!hasVaultersDLC && prefab.name.Contains("Vaulters"))
			{
				continue;
			}
			this.resources.Add(new ResourceItem(prefab, ResourceType.Ship));
		}
		this.LoadingLabel.Text = "%ResourcesExportScreenLoadingWeapons";
		yield return null;
		this.Dirty = true;
		foreach (GameObject weaponPrefab in Resources.LoadAll<GameObject>("Prefabs/Game/Weapons"))
		{
			if (weaponPrefab.GetComponentInChildren<SkinnedMeshRenderer>() == null)
			{
				continue;
			}
			if (!hasVaultersDLC && weaponPrefab.name.Contains("Vaulters"))
			{
				continue;
			}
			this.resources.Add(new ResourceItem(weaponPrefab, ResourceType.Weapon));
		}
		this.LoadingLabel.Text = "%ResourcesExportScreenLoadingPlanets";
		yield return null;
		this.Dirty = true;
		// Fills planetMaterialRequests. The materials themselves are added later by SpecificUpdate
		// as each request finishes.
		ResourceManager.LoadAllAsyncFromBundlesOnly("Materials/Planets/Battle", this.planetMaterialRequests);
		yield break;
	}

	private void RefreshResourceItem(AgeTransform child, ResourceItem resource, int index)
	{
		ResourceExportItem component = child.GetComponent<ResourceExportItem>();
		if (component != null)
		{
			// Filtered rows stay in the table but are hidden. Visible rows are bound again, and
			// their toggle is on only for the selected resource.
			if (this.displayedTypes[(int)resource.Type])
			{
				component.AgeTransform.Visible = true;
				component.Bind(resource.Resource, base.gameObject);
				component.Toggle.State = (resource.Resource == this.selectedResource);
			}
			else
			{
				component.AgeTransform.Visible = false;
			}
		}
	}

	private void OnBackCb(GameObject obj = null)
	{
		this.HandleInput(InputAction.Exit);
	}


	/// <summary>
	/// Stores the selection, marks the table for refresh so only this row's toggle stays on, and
	/// passes the resource to the export panel.
	/// </summary>
	private void OnResourceExportPropertyItemClick(UnityEngine.Object resource)
	{
		this.selectedResource = resource;
		this.Dirty = true;
		this.ResourceExportPanel.SelectResource(resource);
	}

	private void OnToggleShipsCb(GameObject obj = null)
	{
		// Index 0 is Ship; the weapons and planets callbacks below write indices 1 and 2 in the
		// same way.
		this.displayedTypes[0] = this.ShipsToggle.State;
		this.Dirty = true;
		Gui.PlaySound(2801122287u);
	}

	private void OnToggleWeaponsCb(GameObject obj = null)
	{
		this.displayedTypes[1] = this.WeaponsToggle.State;
		this.Dirty = true;
		Gui.PlaySound(2801122287u);
	}

	private void OnTogglePlanetsCb(GameObject obj = null)
	{
		this.displayedTypes[2] = this.PlanetsToggle.State;
		this.Dirty = true;
		Gui.PlaySound(2801122287u);
	}

	/// <summary>
	/// Pairs a loaded asset with its type so that rows can be filtered by displayedTypes.
	/// </summary>
	private struct ResourceItem
	{
		public ResourceItem(UnityEngine.Object resource, ResourceType type)
		{
			this.Resource = resource;
			this.Type = type;
		}

		public UnityEngine.Object Resource;

		public ResourceType Type;
	}

	public enum ResourceType
	{
		Ship = 0,
		Weapon = 1,
		Planet = 2
	}
}
