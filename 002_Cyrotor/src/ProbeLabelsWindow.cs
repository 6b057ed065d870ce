/*
 * Keeps one ProbeLabel for each probe entity in the game entity repository, and reuses labels
 * whose Probe is null instead of destroying them. The camera service arrives on load, and the
 * culling, repository and layer services arrive on game creation; the repository and layer setters
 * move their event subscriptions along with the reference. Each refresh marks a label culled in
 * only if the culling service reports its GalaxyProbe as visible, then lets each culled-in label
 * show or hide for the looking empire and moves the shown ones. Between refreshes, culling and
 * positions are recomputed only when the camera has moved.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Controls the labels over the probes.</summary>
public class ProbeLabelsWindow : GuiWindow
{
	#region Fields

	public AgeTransform ProbeLabelsContainer;
	public Transform ProbeLabelPrefab;
	private Cyrotor.WeakReference<ICameraService> cameraService;
	private Cyrotor.WeakReference<IGalaxyEntityCullingService> galaxyEntityCullingService;
	private Cyrotor.WeakReference<IGameEntityRepositoryService> privateGameEntityRepositoryService;
	private Cyrotor.WeakReference<ILayerService> privateLayerService;
	private LabelMetaModifier[] metaModifiers;
	private List<ProbeLabel> probeLabels = new List<ProbeLabel>();
	/// <summary>
	/// Starts at zero, so the first update refreshes labels unless the camera sits at the origin.
	/// </summary>
	private Vector3 previousCameraPosition = Vector3.zero;

	#endregion

	#region Public Properties

	public MajorEmpire LookingEmpire { get; private set; }

	public StaticString CurrentLayerDescriptor { get; private set; }

	#endregion

	#region Protected Properties

	protected Cyrotor.WeakReference<ILayerService> LayerService
	{
		get
		{
			return this.privateLayerService;
		}
		set
		{
			// The handler is removed from the old target before replacing it, and setting null
			// unsubscribes. This is how OnGameReleasing detaches from the layer service.
			if (this.privateLayerService != null && this.privateLayerService.Target != null)
			{
				this.privateLayerService.Target.LayerDescriptorChanged -= new EventHandler<LayerDescriptorChangedEventArgs>(this.LayerService_LayerDescriptorChanged);
			}
			this.privateLayerService = value;
			if (this.privateLayerService != null && this.privateLayerService.Target != null)
			{
				this.privateLayerService.Target.LayerDescriptorChanged += new EventHandler<LayerDescriptorChangedEventArgs>(this.LayerService_LayerDescriptorChanged);
			}
		}
	}

	private Cyrotor.WeakReference<IGameEntityRepositoryService> GameEntityRepositoryService
	{
		get
		{
			return this.privateGameEntityRepositoryService;
		}
		set
		{
			if (this.privateGameEntityRepositoryService != null && this.privateGameEntityRepositoryService.Target != null)
			{
				this.privateGameEntityRepositoryService.Target.GameEntityRepositoryChange -= new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryChange);
			}
			this.privateGameEntityRepositoryService = value;
			if (this.privateGameEntityRepositoryService != null && this.privateGameEntityRepositoryService.Target != null)
			{
				// Subscribing here routes every later add and remove through
				// GameEntityRepositoryChange.
				this.privateGameEntityRepositoryService.Target.GameEntityRepositoryChange += new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryChange);
			}
		}
	}

	#endregion

	#region Protected Methods

	protected override void Awake()
	{
		base.Awake();
		this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>(delegate(Cyrotor.WeakReference<ICameraService> serviceWeakRef)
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
		yield return Gui.WaitForServiceThenAssignWeakRef<IGalaxyEntityCullingService>(delegate(Cyrotor.WeakReference<IGalaxyEntityCullingService> serviceWeakRef)
																						   {
																							   this.galaxyEntityCullingService = serviceWeakRef;
																						   });
		yield return Gui.WaitForServiceThenAssignWeakRef<IGameEntityRepositoryService>(delegate(Cyrotor.WeakReference<IGameEntityRepositoryService> serviceWeakRef)
																							{
																								// The repository is assigned, and therefore
																								// subscribed, before existing entities are scanned,
																								// so entities added after this point are handled by
																								// events.
																								this.GameEntityRepositoryService = serviceWeakRef;
																							});
		foreach (IGameEntity gameEntity in this.GameEntityRepositoryService.Target.GameEntities)
		{
			this.CreateProbeLabelIfNeeded(gameEntity);
		}
		yield return Gui.WaitForServiceThenAssignWeakRef<ILayerService>(delegate(Cyrotor.WeakReference<ILayerService> serviceWeakRef)
		{
			this.LayerService = serviceWeakRef;
		});
		// The meta modifiers get the current layer once the service is available.
		// LayerService_LayerDescriptorChanged handles later changes.
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].AnimateToLayer((string)this.LayerService.Target.LayerDescriptorCurrent);
		}
	}

	protected override void OnGameReleasing()
	{
		this.LayerService = null;
		for (int i = 0; i < this.probeLabels.Count; i++)
		{
			// Labels are only unbound, and they stay in the list for reuse in the next game.
			this.probeLabels[i].Unbind();
		}
		this.galaxyEntityCullingService = null;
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
		// Every label is marked culled out and then refreshed, so each one hides together with the
		// window.
		this.MarkLabelsCulledOut();
		this.RefreshLabelsVisibilityAndPosition();
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.RefreshLabelsCulling();
		this.RefreshLabelsVisibilityAndPosition();
		this.RefreshLabelsContent();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		Vector3 currentCameraPosition = this.cameraService.Target.Camera.transform.position;
		// Exact vector equality, so any camera movement at all triggers a culling and position
		// pass.
		if (this.previousCameraPosition == currentCameraPosition)
		{
			return;
		}
		this.previousCameraPosition = currentCameraPosition;
		this.RefreshLabelsCulling();
		this.RefreshLabelsVisibilityAndPosition();
	}

	private void RefreshLabelsVisibilityAndPosition()
	{
		for (int i = 0; i < this.probeLabels.Count; ++i)
		{
			ProbeLabel probeLabel = this.probeLabels[i];
			// A culled-out label hides whatever its visibility. A culled-in label defers to the
			// looking empire's visibility layer.
			if (!probeLabel.CulledIn)
			{
				probeLabel.Hide();
			}
			else
			{
				probeLabel.ShowOrHideIfVisibleByEmpire(this.LookingEmpire);
				if (probeLabel.Shown)
				{
					probeLabel.RefreshPositionAndSize(this.cameraService.Target.Camera);
				}
			}
		}
	}

	private void RefreshLabelsContent()
	{
		for (int i = 0; i < this.probeLabels.Count; ++i)
		{
			if (this.probeLabels[i].Shown)
			{
				this.probeLabels[i].Dirty = true;
			}
		}
	}

	private void RefreshLabelsCulling()
	{
		List<IGalaxyEntityWithCulling> list;
		// If no visible probes can be obtained, the list is empty and every label ends up culled
		// out.
		if (!this.galaxyEntityCullingService.Target.TryGetVisibleEntities<GalaxyProbe>(out list))
		{
			list = new List<IGalaxyEntityWithCulling>();
		}
		for (int i = 0; i < this.probeLabels.Count; ++i)
		{
			ProbeLabel probeLabel = this.probeLabels[i];
			probeLabel.CulledIn = false;
			// Linear match of this label's probe against each visible GalaxyProbe, stopping at the
			// first hit.
			for (int j = 0; j < list.Count; ++j)
			{
				GalaxyProbe galaxyProbe = list[j] as GalaxyProbe;
				View.AssertNotNull(galaxyProbe);
				if (probeLabel.Probe == galaxyProbe.Probe)
				{
					probeLabel.CulledIn = true;
					break;
				}
			}
		}
	}

	private void MarkLabelsCulledOut()
	{
		for (int i = 0; i < this.probeLabels.Count; ++i)
		{
			this.probeLabels[i].CulledIn = false;
		}
	}

	private ProbeLabel InstantiateLabel()
	{
		ProbeLabel probeLabel = this.ProbeLabelsContainer.InstantiateChild<ProbeLabel>(this.ProbeLabelPrefab, "Child");
		this.probeLabels.Add(probeLabel);
		return probeLabel;
	}

	private void CreateProbeLabelIfNeeded(IGameEntity gameEntity)
	{
		Probe probe = gameEntity as Probe;
		if (probe != null)
		{
			ProbeLabel probeLabel = null;
			// The first label with no probe is reused, and a new one is instantiated only when
			// none is free.
			for (int i = 0; i < this.probeLabels.Count; ++i)
			{
				if (this.probeLabels[i].Probe == null)
				{
					probeLabel = this.probeLabels[i];
					break;
				}
			}
			if (probeLabel == null)
			{
				probeLabel = this.InstantiateLabel();
			}
			probeLabel.Bind(probe);
			// Visibility is set right away, and position is computed only when the label is
			// visible, so a new label does not wait for the next refresh.
			probeLabel.ShowOrHideIfVisibleByEmpire(this.LookingEmpire);
			if (probeLabel.Visible)
			{
				probeLabel.RefreshPositionAndSize(Gui.GetCamera());
			}
		}
	}

	/// <summary>
	/// Nothing is destroyed: the first label bound to the GUID is unbound and kept for reuse.
	/// </summary>
	private void DestroyProbeLabelIfNeeded(GameEntityGUID guid)
	{
		for (int i = 0; i < this.probeLabels.Count; ++i)
		{
			ProbeLabel probeLabel = this.probeLabels[i];
			if (probeLabel.Probe != null && probeLabel.Probe.GUID == guid)
			{
				probeLabel.Unbind();
				return;
			}
		}
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		this.LookingEmpire = (playerEmpire as MajorEmpire);
		// A non-major empire sets LookingEmpire to null and triggers no refresh.
		if (this.LookingEmpire != null)
		{
			this.Dirty = true;
		}
	}

	private void GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		if (e.Action == GameEntityRepositoryChangeAction.Add)
		{
			IGameEntity gameEntity = null;
			// The GUID of an added entity is resolved through the repository.
			// CreateProbeLabelIfNeeded ignores anything that is not a Probe.
			this.GameEntityRepositoryService.Target.TryGetValue((GameEntityGUID)e.GameEntityGuid, out gameEntity);
			View.AssertNotNull(gameEntity);
			this.CreateProbeLabelIfNeeded(gameEntity);
		}
		else if (e.Action == GameEntityRepositoryChangeAction.Remove)
		{
			this.DestroyProbeLabelIfNeeded((GameEntityGUID)e.GameEntityGuid);
		}
	}

	private void OnApplyHighDefinition(float scale)
	{
		this.Dirty = true;
	}

	private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		this.CurrentLayerDescriptor = e.TargetLayerDescriptor;
		for (int i = 0; i < this.metaModifiers.Length; ++i)
		{
			this.metaModifiers[i].AnimateToLayer((string)this.CurrentLayerDescriptor);
		}
	}

	#endregion
}
