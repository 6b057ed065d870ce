/*
 * Places one diplomacy label over each galaxy node in the scan view and keeps the labels current.
 * When a game is created, the window creates or reuses one label per node, binds it, hides it, and
 * then waits for the encounter and layer services. Label content is flagged dirty when the window
 * shows, when the player department's diplomatic relations change, or when an encounter at a
 * labelled node changes. Visibility and screen position are recomputed on refresh, when the window
 * starts hiding, and whenever the camera moves. All position passes read the camera service that
 * Load waits for.
 */
using Cyrotor;
using Cyrotor.AI;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiplomacyScanViewWindow : GuiLayeredScanViewWindow
{
	protected override IEnumerator Load()
	{
		yield return base.Load();
		// Waits for the camera service. SpecificUpdate and the position pass both read its Target,
		// so they depend on this assignment.
		yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>((Cyrotor.WeakReference<ICameraService> serviceWeakRef) =>
		{
			this.cameraService = serviceWeakRef;
		});
	}

	protected override void Unload()
	{
		this.cameraService = null;
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		// Assigning through the property also subscribes to this department's relation-change
		// event.
		this.DepartmentOfForeignAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
		for (int i = 0; i < this.GameNodes.Length; i++)
		{
			GameNode gameNode = this.GameNodes[i];
			// The list grows only when its count equals i, so the label at index i always belongs
			// to node i. Labels that already exist are reused.
			if (i >= this.scanViewDiplomacyLabels.Count)
			{
				this.InstantiateNodeLabel();
			}
			this.scanViewDiplomacyLabels[i].Parent = this;
			this.scanViewDiplomacyLabels[i].BindGameNode(gameNode);
			// Labels start hidden; RefreshLabelsVisibilityAndPosition decides which ones to show.
			this.scanViewDiplomacyLabels[i].Hide();
		}
		yield return Gui.WaitForServiceThenAssignWeakRef<IEncounterRepositoryService>((Cyrotor.WeakReference<IEncounterRepositoryService> serviceWeakRef) =>
		{
			this.EncounterRepositoryService = serviceWeakRef;
		});
		// The setter detaches from the previously held service before attaching, so assigning it
		// again after the base class did moves the subscription instead of doubling it, as long as
		// the earlier target is still alive.
		yield return Gui.WaitForServiceThenAssignWeakRef<ILayerService>((Cyrotor.WeakReference<ILayerService> serviceWeakRef) =>
		{
			this.LayerService = serviceWeakRef;
		});
		yield break;
	}

	protected override void OnGameReleasing()
	{
		// Labels are unbound before DestroyAllNodeLabels removes their objects and empties the
		// list.
		for (int i = 0; i < this.scanViewDiplomacyLabels.Count; i++)
		{
			this.scanViewDiplomacyLabels[i].UnbindGameNode();
		}
		this.DestroyAllNodeLabels();
		// Setting these to null unsubscribes the relation-change and layer handlers. Clearing the
		// node cache makes the next game read its own galaxy.
		this.DepartmentOfForeignAffairs = null;
		this.privateGameNodes = null;
		this.LayerService = null;
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		// Labels re-evaluate their visibility and position as the window starts hiding.
		this.RefreshLabelsVisibilityAndPosition();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Content is flagged both before and after the visibility pass. The first call covers
		// labels that were already shown, and the second catches labels the visibility pass has
		// just shown.
		this.RefreshLabelsContent();
		this.RefreshLabelsVisibilityAndPosition();
		this.RefreshLabelsContent();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		// This runs every update but repositions labels only when the camera has moved. Unity
		// compares Vector3 values approximately, so moves below its tolerance are ignored. Because
		// the stored position starts at zero, a camera sitting exactly at the origin does not
		// trigger a pass on the first update.
		Vector3 position = this.cameraService.Target.Camera.transform.position;
		if (this.previousCameraPosition == position)
		{
			return;
		}
		this.previousCameraPosition = position;
		this.RefreshLabelsVisibilityAndPosition();
	}

	protected override void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		// Does not call the base method, so InspectedEmpire is not updated for this window. A null
		// empire keeps the previous department and its subscription.
		this.Dirty = true;
		if (playerEmpire != null)
		{
			this.DepartmentOfForeignAffairs = playerEmpire.GetAgency<DepartmentOfForeignAffairs>();
		}
	}

	/// <summary>
	/// Visibility is judged against the player empire. Position and size are computed with the
	/// camera only for labels that end up shown.
	/// </summary>
	private void RefreshLabelsVisibilityAndPosition()
	{
		for (int i = 0; i < this.scanViewDiplomacyLabels.Count; i++)
		{
			ScanViewDiplomacyLabel scanViewDiplomacyLabel = this.scanViewDiplomacyLabels[i];
			scanViewDiplomacyLabel.RefreshVisibility(Gui.PlayerEmpire);
			if (scanViewDiplomacyLabel.Shown)
			{
				scanViewDiplomacyLabel.RefreshPositionAndSize(this.cameraService.Target.Camera);
			}
		}
	}

	/// <summary>
	/// Only shown labels are flagged; hidden labels are left as they are until they are shown and
	/// flagged by a later pass.
	/// </summary>
	private void RefreshLabelsContent()
	{
		for (int i = 0; i < this.scanViewDiplomacyLabels.Count; i++)
		{
			if (this.scanViewDiplomacyLabels[i].Shown)
			{
				this.scanViewDiplomacyLabels[i].Dirty = true;
			}
		}
	}

	private ScanViewDiplomacyLabel InstantiateNodeLabel()
	{
		// Creates the label from the prefab under NodeLabelsContainer and appends it, so list
		// order matches creation order.
		ScanViewDiplomacyLabel scanViewDiplomacyLabel = this.NodeLabelsContainer.InstantiateChild<ScanViewDiplomacyLabel>(this.ScanViewDiplomacyLabelPrefab, "Child");
		this.scanViewDiplomacyLabels.Add(scanViewDiplomacyLabel);
		return scanViewDiplomacyLabel;
	}

	private void DestroyAllNodeLabels()
	{
		// The container may be unset; the list is cleared either way.
		if (this.NodeLabelsContainer != null)
		{
			this.NodeLabelsContainer.DestroyAllChildren();
		}
		this.scanViewDiplomacyLabels.Clear();
	}

	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		// A relation change can affect any label, so the whole window is flagged, but only while
		// it is shown.
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void EncounterRepository_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
	{
		Encounter encounter;
		// Acts only when the window is shown and the encounter GUID resolves. It flags the first
		// shown label whose node GUID matches the encounter's orbit GUID, then stops.
		if (base.Shown && this.EncounterRepositoryService.Target.TryGetValue(e.EncounterGUID, out encounter))
		{
			for (int i = 0; i < this.scanViewDiplomacyLabels.Count; i++)
			{
				if (this.scanViewDiplomacyLabels[i].GameNode != null && this.scanViewDiplomacyLabels[i].GameNode.GUID == encounter.Orbit.GUID && this.scanViewDiplomacyLabels[i].Shown)
				{
					this.scanViewDiplomacyLabels[i].Dirty = true;
					return;
				}
			}
		}
	}

	private void OnApplyHighDefinition(float scale)
	{
		// The scale argument is not read; a shown window is simply flagged for refresh.
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	public float RealStarPoleBottomOffsetFactor
	{
		get
		{
			// The inspector factor is scaled by the current upscale factor, for example 10 × 1.5 =
			// 15. The next two properties scale their values the same way.
			return this.StarPoleBottomOffsetFactor * AgeUtils.CurrentUpscaleFactor();
		}
	}

	public float RealLabelHeightFactor
	{
		get
		{
			return this.LabelHeightFactor * AgeUtils.CurrentUpscaleFactor();
		}
	}

	public float RealMaximumPoleHeight
	{
		get
		{
			return this.MaximumPoleHeight * AgeUtils.CurrentUpscaleFactor();
		}
	}

	public DepartmentOfForeignAffairs DepartmentOfForeignAffairs
	{
		get
		{
			return this.privateDepartmentOfForeignAffairs;
		}
		private set
		{
			// Moves the relation-change subscription from the old department to the new one. A
			// null value on either side skips that half of the swap.
			if (this.privateDepartmentOfForeignAffairs != null)
			{
				this.privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange -= new EventHandler<DiplomaticRelationStateChangeEventArgs>(this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange);
			}
			this.privateDepartmentOfForeignAffairs = value;
			if (this.privateDepartmentOfForeignAffairs != null)
			{
				this.privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange += new EventHandler<DiplomaticRelationStateChangeEventArgs>(this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange);
			}
		}
	}

	public Cyrotor.WeakReference<IEncounterRepositoryService> EncounterRepositoryService
	{
		get
		{
			return this.privateEncounterRepositoryService;
		}
		set
		{
			// This is the same swap as the department setter, but each half also needs a live
			// Target. If the old target is already gone, its handler is not removed.
			if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService.Target != null)
			{
				this.privateEncounterRepositoryService.Target.EncounterRepositoryChange -= new EventHandler<EncounterRepositoryChangeEventArgs>(this.EncounterRepository_EncounterRepositoryChange);
			}
			this.privateEncounterRepositoryService = value;
			if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService.Target != null)
			{
				this.privateEncounterRepositoryService.Target.EncounterRepositoryChange += new EventHandler<EncounterRepositoryChangeEventArgs>(this.EncounterRepository_EncounterRepositoryChange);
			}
		}
	}

	private GameNode[] GameNodes
	{
		get
		{
			// Read from the galaxy on first access and cached until OnGameReleasing clears it.
			if (this.privateGameNodes == null)
			{
				this.privateGameNodes = Gui.Game.Galaxy.GameNodes;
			}
			return this.privateGameNodes;
		}
	}

	/// <summary>
	/// The label at index i is bound to GameNodes[i].
	/// </summary>
	private List<ScanViewDiplomacyLabel> scanViewDiplomacyLabels = new List<ScanViewDiplomacyLabel>();

	private Vector3 previousCameraPosition = Vector3.zero;

	public Transform ScanViewDiplomacyLabelPrefab;

	public AgeTransform NodeLabelsContainer;

	public float StarPoleBottomOffsetFactor;

	public float LabelHeightFactor;

	public float MaximumPoleHeight;

	private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;

	private Cyrotor.WeakReference<ICameraService> cameraService;

	private Cyrotor.WeakReference<IEncounterRepositoryService> privateEncounterRepositoryService;

	private GameNode[] privateGameNodes;
}
