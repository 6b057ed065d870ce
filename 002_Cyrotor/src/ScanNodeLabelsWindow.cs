/*
 * Keeps one screen label per galaxy node on a layered scan view, in a label list whose index
 * matches the galaxy's node array. Labels are created and bound when a game is created, and
 * destroyed when it is released. Each refresh first marks which labels' galaxy objects pass
 * culling, then shows, hides and places the culled-in labels for the inspected empire, and then
 * refreshes the content of the visible ones; camera movement reruns only the first two steps.
 * Encounter, trading company and diplomatic relation events refresh content while the window is
 * visible, and each label gets this window as its IStarLabelInfoProvider for colors and scaled
 * widths.
 */
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

using UnityEngine;

public class ScanNodeLabelsWindow : GuiLayeredScanViewWindow, IStarLabelInfoProvider
{
	#region Prefabs
	public Transform ScanNodeLabelPrefab;
	#endregion

	#region Scene Links
	public AgeTransform LabelsContainer;
	#endregion

	#region Colors
	public Color OwnedSystemColor;
	public Color AlliedSystemColor;
	public Color NeutralSystemColor;
	public Color EnemySystemColor;
	#endregion

	#region Services
	/// <summary>
	/// Assigned by Load once the camera service is registered; SpecificUpdate and
	/// RefreshLabelsVisibilityAndPosition read its camera, so they depend on loading having
	/// completed.
	/// </summary>
	private WeakReference<ICameraService> cameraService;
	#endregion

	#region Repositories
	private WeakReference<IEncounterRepositoryService> privateEncounterRepositoryService;

	private DepartmentOfCommerce privatePlayerDepartmentOfCommerce;

	private DepartmentOfForeignAffairs privatePlayerDepartmentOfForeignAffairs;
	#endregion

	#region Game Entities
	/// <summary>
	/// Cached node array, filled lazily by GameNodes and cleared on unload and on game release so
	/// that the next game fetches its own.
	/// </summary>
	private GameNode[] privateGameNodes;
	#endregion

	#region Properties
	public float MinimumLabelWidth = 42f;
	public float MaximumLabelWidth = 84f;
	#endregion

	#region State
	/// <summary>
	/// Indexed in step with GameNodes: the label at index i is bound to node i. Every loop over
	/// GameNodes.Length indexes this list, so after OnGameCreated it must hold at least that many
	/// entries.
	/// </summary>
	private List<ScanNodeLabel> scanNodeLabels = new List<ScanNodeLabel>();
	#endregion

	#region Cache
	/// <summary>
	/// Last camera position seen by SpecificUpdate; it starts at zero, so the first frame with the
	/// camera anywhere else triggers a placement pass.
	/// </summary>
	private Vector3 previousCameraPosition = Vector3.zero;
	#endregion

	#region Useful Properties
	/// <summary>
	/// Scales the designer width by the current upscale factor, for example 42 at a factor of 2
	/// gives 84.
	/// </summary>
	public float RealMinimumLabelWidth
	{
		get
		{
			return this.MinimumLabelWidth * AgeUtils.CurrentUpscaleFactor();
		}
	}

	public float RealMaximumLabelWidth
	{
		get
		{
			return this.MaximumLabelWidth * AgeUtils.CurrentUpscaleFactor();
		}
	}

	public Color OwnedSystemColorProperty
	{
		get
		{
			return this.OwnedSystemColor;
		}
	}

	public Color AlliedSystemColorProperty
	{
		get
		{
			return this.AlliedSystemColor;
		}
	}

	public Color NeutralSystemColorProperty
	{
		get
		{
			return this.NeutralSystemColor;
		}
	}

	public Color EnemySystemColorProperty
	{
		get
		{
			return this.EnemySystemColor;
		}
	}

	/// <summary>
	/// The setter moves the EncounterRepositoryChange handler from the old service's target to the
	/// new one, so no handler stays attached to a replaced service; assigning null only detaches.
	/// </summary>
	public WeakReference<IEncounterRepositoryService> EncounterRepositoryService
	{
		get
		{
			return this.privateEncounterRepositoryService;
		}
		set
		{
			if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService != null)
			{
				this.privateEncounterRepositoryService.Target.EncounterRepositoryChange -= this.EncounterRepository_EncounterRepositoryChange;
			}

			this.privateEncounterRepositoryService = value;
			if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService != null)
			{
				this.privateEncounterRepositoryService.Target.EncounterRepositoryChange += this.EncounterRepository_EncounterRepositoryChange;
			}
		}
	}

	/// <summary>
	/// Same swap pattern: both trading company handlers are detached from the previous department
	/// before being attached to the new one, and null only detaches.
	/// </summary>
	public DepartmentOfCommerce PlayerDepartmentOfCommerce
	{
		get
		{
			return this.privatePlayerDepartmentOfCommerce;
		}
		set
		{
			if (this.privatePlayerDepartmentOfCommerce != null)
			{
				this.privatePlayerDepartmentOfCommerce.TradingCompanyCollectionChange -= this.DepartmentOfCommerce_TradingCompanyCollectionChange;
				this.privatePlayerDepartmentOfCommerce.TradingCompanyStructureCollectionChanged -= this.DepartmentOfCommerce_TradingCompanyStructureCreated;
			}

			this.privatePlayerDepartmentOfCommerce = value;
			if (this.privatePlayerDepartmentOfCommerce != null)
			{
				this.privatePlayerDepartmentOfCommerce.TradingCompanyCollectionChange += this.DepartmentOfCommerce_TradingCompanyCollectionChange;
				this.privatePlayerDepartmentOfCommerce.TradingCompanyStructureCollectionChanged += this.DepartmentOfCommerce_TradingCompanyStructureCreated;
			}
		}
	}

	public DepartmentOfForeignAffairs PlayerDepartmentOfForeignAffairs
	{
		get
		{
			return this.privatePlayerDepartmentOfForeignAffairs;
		}
		set
		{
			if (this.privatePlayerDepartmentOfForeignAffairs != null)
			{
				this.privatePlayerDepartmentOfForeignAffairs.DiplomaticRelationStateChange -= this.PlayerDepartmentOfForeignAffairs_DiplomaticRelationStateChange;
			}

			this.privatePlayerDepartmentOfForeignAffairs = value;
			if (this.privatePlayerDepartmentOfForeignAffairs != null)
			{
				this.privatePlayerDepartmentOfForeignAffairs.DiplomaticRelationStateChange += this.PlayerDepartmentOfForeignAffairs_DiplomaticRelationStateChange;
			}
		}
	}

	/// <summary>
	/// Returns null until a game with a galaxy exists; after the first non-null read it keeps
	/// returning that array until the cache is cleared.
	/// </summary>
	private GameNode[] GameNodes
	{
		get
		{
			if (this.privateGameNodes == null && Gui.Game != null && Gui.Game.Galaxy != null)
			{
				this.privateGameNodes = Gui.Game.Galaxy.GameNodes;
			}

			return this.privateGameNodes;
		}
	}
	#endregion

	#region Loading
	/// <summary>
	/// Waits for the base loading first, then for the camera service, whose weak reference is
	/// stored once it is registered.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>(serviceWeakRef => this.cameraService = serviceWeakRef);
	}

	protected override void Unload()
	{
		this.cameraService = null;
		this.privateGameNodes = null;
		base.Unload();
	}

	/// <summary>
	/// The first pass binds each node to the label at the same index, instantiating labels only for
	/// indices beyond the current list. It hides every label until culling decides otherwise.
	/// </summary>
	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();

		for (int index = 0; index < this.GameNodes.Length; index++)
		{
			GameNode node = this.GameNodes[index];
			if (index >= this.scanNodeLabels.Count)
			{
				this.InstantiateLabel();
			}

			this.scanNodeLabels[index].BindStarSystemNode(node);
			this.scanNodeLabels[index].AgeTransform.Visible = false;
		}

		// The second pass pushes the current layer descriptor, so every label starts in the state
		// of the active layer.
		for (int index = 0; index < this.GameNodes.Length; index++)
		{
			ScanNodeLabel label = this.scanNodeLabels[index];
			label.OnLayerDescriptorChanged(this.LayerService.Target.LayerDescriptorCurrent);
		}

		// Assigned through the property so the encounter change handler gets attached.
		yield return Gui.WaitForServiceThenAssignWeakRef<IEncounterRepositoryService>(serviceWeakRef => this.EncounterRepositoryService = serviceWeakRef);
	}

	/// <summary>
	/// Unbinds every label before destroying them, then drops the node cache and detaches from the
	/// encounter repository before the base release runs.
	/// </summary>
	protected override void OnGameReleasing()
	{
		for (int index = 0; index < this.scanNodeLabels.Count; index++)
		{
			this.scanNodeLabels[index].UnbindStarSystemNode();
		}

		this.DestroyAllNodeLabels();

		this.privateGameNodes = null;
		
		this.EncounterRepositoryService = null;

		base.OnGameReleasing();
	}
	#endregion
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Captures the layer in effect at show time and marks the window dirty so content is
		// rebuilt for that layer.
		this.CurrentLayerDescriptor = this.LayerService.Target.LayerDescriptorCurrent;
		this.Dirty = true;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();

		// Forcing every label culled out makes the following pass hide all of them.
		this.MarkLabelsCulledOut();
		this.RefreshLabelsVisibilityAndPosition();
	}
	protected override void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		base.OnPlayerEmpireChanged(playerEmpire);

		// Departments are taken from InspectedEmpire; when it is null, the previously bound
		// departments stay attached.
		if (this.InspectedEmpire != null)
		{
			this.PlayerDepartmentOfCommerce = this.InspectedEmpire.GetAgency<DepartmentOfCommerce>();
			this.PlayerDepartmentOfForeignAffairs = this.InspectedEmpire.GetAgency<DepartmentOfForeignAffairs>();

			this.Dirty = true;
		}
	}
	/// <summary>
	/// Order matters: the content refresh only touches labels that the visibility pass left
	/// visible, and that pass reads the culling flags set just before it.
	/// </summary>
	protected override void Refresh()
	{
		this.MarkLabelsCullingSafe();
		this.RefreshLabelsVisibilityAndPosition();
		this.RefreshLabelsContent();
	}
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();

		// Unity's Vector3 equality treats nearly equal positions as equal, so a still camera costs
		// nothing per frame; movement reruns culling and placement but not content.
		Vector3 cameraPosition = cameraService.Target.Camera.transform.position;
		if (this.previousCameraPosition == cameraPosition)
		{
			return;
		}

		this.previousCameraPosition = cameraPosition;

		this.MarkLabelsCullingSafe();
		this.RefreshLabelsVisibilityAndPosition();
	}

	/// <summary>
	/// After the base handler, forwards the target layer to every label so each can animate toward
	/// it.
	/// </summary>
	protected override void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		base.LayerService_LayerDescriptorChanged(sender, e);

		for (int index = 0; index < this.GameNodes.Length; index++)
		{
			ScanNodeLabel label = this.scanNodeLabels[index];
			label.OnLayerDescriptorChanged(e.TargetLayerDescriptor);
		}
	}

	/// <summary>
	/// Labels not culled in are hidden outright. The rest decide their own visibility for the
	/// inspected empire, and only those that end up visible are repositioned against the camera.
	/// </summary>
	private void RefreshLabelsVisibilityAndPosition()
	{
		for (int index = 0; index < this.GameNodes.Length; index++)
		{
			ScanNodeLabel label = this.scanNodeLabels[index];
			if (!label.CulledIn)
			{
				label.AgeTransform.Visible = false;
				continue;
			}

			label.ShowOrHideIfVisibleByEmpire(this.InspectedEmpire);
			if (label.AgeTransform.Visible)
			{
				label.RefreshPositionAndSize(cameraService.Target.Camera);
			}
		}
	}

	private void RefreshLabelsContent()
	{
		for (int index = 0; index < this.GameNodes.Length; index++)
		{
			if (this.scanNodeLabels[index].AgeTransform.Visible)
			{
				this.scanNodeLabels[index].Refresh();
			}
		}
	}

	/// <summary>
	/// A label is culled in only when the factory has a scene object for its node GUID, that object
	/// has a GalaxyNode component, and that component reports itself visible; if any of these is
	/// missing, the label stays culled out.
	/// </summary>
	private void MarkLabelsCullingSafe()
	{
		IGalaxyEntityFactoryService ifac = Services.GetService<IGalaxyEntityFactoryService>();
		for (int i = this.GameNodes.Length, index = 0; index < i; index++)
		{
			ScanNodeLabel label = this.scanNodeLabels[index];
			bool cullingSafeValid = false;
			GalaxyNode galaxyNode;
			GameObject gobj;
			ifac.TryGetValue(label.GameNode.GUID, out gobj);

			galaxyNode = gobj != null ? gobj.GetComponent<GalaxyNode>() : null;

			if (galaxyNode != null)
			{
				cullingSafeValid = ((IGalaxyEntityWithCulling)galaxyNode).Visible;
			}

			label.CulledIn = cullingSafeValid;
		}
	}

	private void MarkLabelsCulledOut()
	{
		for (int index = 0; index < this.GameNodes.Length; index++)
		{
			this.scanNodeLabels[index].CulledIn = false;
		}
	}

	#region Labels Handling
	/// <summary>
	/// Creates a label under LabelsContainer from the prefab, hands it this window as its info
	/// provider, and appends it, so its index is the next node index.
	/// </summary>
	private ScanNodeLabel InstantiateLabel()
	{
		ScanNodeLabel output = this.LabelsContainer.InstantiateChild<ScanNodeLabel>(this.ScanNodeLabelPrefab, "Child");
		output.StarLabelInfoProvider = this;
		this.scanNodeLabels.Add(output);

		return output;
	}

	/// <summary>
	/// Destroying the container's children and clearing the list together keeps the list from
	/// holding destroyed labels.
	/// </summary>
	private void DestroyAllNodeLabels()
	{
		if (this.LabelsContainer != null)
		{
			this.LabelsContainer.DestroyAllChildren();
		}

		this.scanNodeLabels.Clear();
	}
	#endregion

	#region Event Management
	/// <summary>
	/// Refreshes at most one label: the first visible one whose node GUID equals the encounter's
	/// orbit GUID. Nothing happens while the window is hidden or when the encounter GUID is not
	/// found in the repository.
	/// </summary>
	private void EncounterRepository_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
	{
		Encounter encounter;
		if (this.Visible && this.EncounterRepositoryService.Target.TryGetValue(e.EncounterGUID, out encounter))
		{
			for (int index = 0; index < this.GameNodes.Length; index++)
			{
				if (this.scanNodeLabels[index].GameNode.GUID == encounter.Orbit.GUID && this.scanNodeLabels[index].AgeTransform.Visible)
				{
					this.scanNodeLabels[index].Refresh();
					break;
				}
			}
		}
	}

	/// <summary>
	/// A trading company change can alter any label's content, so all visible labels are refreshed
	/// while the window is visible.
	/// </summary>
	private void DepartmentOfCommerce_TradingCompanyCollectionChange(object sender, TradingCompanyCollectionChangeEventArgs e)
	{
		if (this.Visible)
		{
			this.RefreshLabelsContent();
		}
	}

	private void DepartmentOfCommerce_TradingCompanyStructureCreated(object sender, TradingCompanyStructureCollectionChangedEventArgs e)
	{
		if (this.Visible)
		{
			this.RefreshLabelsContent();
		}
	}

	private void PlayerDepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		if (this.Visible)
		{
			this.RefreshLabelsContent();
		}
	}
	#endregion

	/// <summary>
	/// Marks the window dirty after a scale change, since the real label widths depend on the
	/// upscale factor.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		this.Dirty = true;
	}
}
