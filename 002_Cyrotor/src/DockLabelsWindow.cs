/*
 * Keeps one DockLabel for each docking slot in the visible docking slot repository, using the base
 * window's label pool with a predicate to find the label for a slot. Repository changes add,
 * remove or reposition labels, turn begin marks the window dirty, and label clicks are forwarded
 * through DockLabelClicked. The end turn service is held between Load and Unload, the repository
 * between OnGameCreated and OnGameReleasing, and their setters move handlers from the old target
 * to the new one.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;

public class DockLabelsWindow : BaseGarrisonsLabelsWindow<DockLabel>
{
	/// <summary>
	/// Backing field; assign through VisibleDockingSlotRepository so the collection handler follows
	/// the repository.
	/// </summary>
	private Cyrotor.WeakReference<IVisibleDockingSlotRepositoryService> privateVisibleDockingSlotRepository;

	/// <summary>
	/// Backing field; assign through EndTurnService so the state change handler follows the
	/// service.
	/// </summary>
	private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;

	public event DockLabelsWindow.OnDockLabelClickedDelegate DockLabelClicked;

	private Cyrotor.WeakReference<IVisibleDockingSlotRepositoryService> VisibleDockingSlotRepository
	{
		get
		{
			return this.privateVisibleDockingSlotRepository;
		}
		set
		{
			if (this.privateVisibleDockingSlotRepository != null && this.privateVisibleDockingSlotRepository.Target != null)
			{
				this.privateVisibleDockingSlotRepository.Target.DockingSlotCollectionChanged -= new CollectionChangeEventHandler(this.VisibleDockingSlotRepository_DockingSlotCollectionChanged);
			}
			this.privateVisibleDockingSlotRepository = value;
			if (this.privateVisibleDockingSlotRepository != null && this.privateVisibleDockingSlotRepository.Target != null)
			{
				this.privateVisibleDockingSlotRepository.Target.DockingSlotCollectionChanged += new CollectionChangeEventHandler(this.VisibleDockingSlotRepository_DockingSlotCollectionChanged);
			}
		}
	}

	private Cyrotor.WeakReference<IEndTurnService> EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.IEndTurnService_GameClientStateChange);
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.IEndTurnService_GameClientStateChange);
			}
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>(delegate(Cyrotor.WeakReference<IEndTurnService> serviceWeakRef)
		{
			this.EndTurnService = serviceWeakRef;
		});
		yield break;
	}

	protected override void Unload()
	{
		this.EndTurnService = null;
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForServiceThenAssignWeakRef<IVisibleDockingSlotRepositoryService>(delegate(Cyrotor.WeakReference<IVisibleDockingSlotRepositoryService> serviceWeakRef)
		{
			this.VisibleDockingSlotRepository = serviceWeakRef;
		});
		yield break;
	}

	protected override void OnGameReleasing()
	{
		// Labels are hidden while the repository is still attached, and Dirty is cleared so no
		// refresh runs against a released game.
		this.HideAllLabels();
		this.VisibleDockingSlotRepository = null;
		this.Dirty = false;
		base.OnGameReleasing();
	}

	protected override void ShowAllLabels()
	{
		// Does nothing when no repository or no live target is attached.
		if (this.VisibleDockingSlotRepository != null && this.VisibleDockingSlotRepository.Target != null)
		{
			for (int i = 0; i < this.VisibleDockingSlotRepository.Target.DockingSlots.Count; i++)
			{
				this.ShowLabel(this.VisibleDockingSlotRepository.Target.DockingSlots[i]);
			}
		}
	}

	private void ShowLabel(DockingSlotCursorTarget dockingSlot)
	{
		// The initializer binds the pooled label to the slot and routes its clicks to this window.
		base.ShowLabel((DockLabel label) => {
			label.Bind(this, dockingSlot);
			label.OnClick += this.OnDockLabelClicked;
			return true;
		});
	}

	private void HideLabel(DockingSlotCursorTarget dockingSlot)
	{
		// A label is matched to its slot by reference.
		base.HideLabel((DockLabel label) => label.DockingSlot == dockingSlot);
	}

	private void OnDockLabelClicked(DockLabel dockLabel)
	{
		if (this.DockLabelClicked != null)
		{
			this.DockLabelClicked(dockLabel);
		}
	}

	private void VisibleDockingSlotRepository_DockingSlotCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		DockingSlotCursorTarget dockingSlot = e.Element as DockingSlotCursorTarget;
		// An element that is not a docking slot, null included, resets every label; Add and Remove
		// show or hide that slot's label, and any other action only repositions it. The window is
		// marked dirty in every case.
		if (dockingSlot == null)
		{
			this.ResetAllLabels();
		}
		else if (e.Action == CollectionChangeAction.Add)
		{
			this.ShowLabel(dockingSlot);
		}
		else if (e.Action == CollectionChangeAction.Remove)
		{
			this.HideLabel(dockingSlot);
		}
		else
		{
			this.RefreshLabelPositionAndSize((DockLabel label) => label.DockingSlot == dockingSlot);
		}
		this.Dirty = true;
	}

	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Only the start of a turn marks the window dirty; other client states are ignored.
		if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
		{
			this.Dirty = true;
		}
	}

	public delegate void OnDockLabelClickedDelegate(DockLabel docklabel);
}
