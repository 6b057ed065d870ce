/*
 * Keeps a FleetLabel for each visible galaxy fleet and groups overlapping labels into
 * MergedFleetLabels. It follows the visible-fleet repository service. A fleet added with at least
 * Tagged visibility for the player gets a label, a removed fleet loses its label, and a change
 * without a fleet resets all labels. Each new label is tried for merging at once and again
 * whenever its anchor moves. Merged labels sit in an active list, are updated each frame, and
 * return to a pool when they empty. The repository is attached after game creation and detached,
 * with all labels hidden, on release.
 */
using System;
using System.Collections;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using System.ComponentModel;
using System.Collections.Generic;

[AddComponentMenu("CyrotorTools/FleetLabels/FleetLabelsWindow")]

public class FleetLabelsWindow : BaseGarrisonsLabelsWindow<FleetLabel>
{
	#region Fields

	/// <summary>
	/// Always set through the property, which moves the collection-changed handler from the old
	/// target to the new one; assigning null only unsubscribes.
	/// </summary>
	private Cyrotor.WeakReference<IVisibleGalaxyFleetRepositoryService> visibleGalaxyFleetRepository;

	/// <summary>
	/// Active merged labels; each one is updated per frame, relaid out and told about layer
	/// changes.
	/// </summary>
	private List<MergedFleetLabels> mergedFleetLabels = new List<MergedFleetLabels>();

	/// <summary>
	/// Emptied merged labels wait here for reuse. They keep their EmptyMergedLabel and
	/// LabelUnmerged handlers, which CreateMergedLabel attaches only when instantiating.
	/// </summary>
	private Stack<MergedFleetLabels> poolMergedFleetLabels = new Stack<MergedFleetLabels>();

	#endregion

	#region GuiBehaviour Members
	#endregion

	#region GarrisonsLabelsWindow Members

	public Transform MergedFleetLabelsPrefab;
	#endregion

	#region Properties

	private Cyrotor.WeakReference<IVisibleGalaxyFleetRepositoryService> VisibleGalaxyFleetRepository
	{
		get
		{
			return this.visibleGalaxyFleetRepository;
		}
		set
		{
			if (this.visibleGalaxyFleetRepository != null && this.visibleGalaxyFleetRepository.Target != null)
			{
				this.visibleGalaxyFleetRepository.Target.GalaxyFleetCollectionChanged -= this.VisibleGalaxyFleetRepository_GalaxyFleetCollectionChanged;
			}
			this.visibleGalaxyFleetRepository = value;
			if (this.visibleGalaxyFleetRepository != null && this.visibleGalaxyFleetRepository.Target != null)
			{
				this.visibleGalaxyFleetRepository.Target.GalaxyFleetCollectionChanged += this.VisibleGalaxyFleetRepository_GalaxyFleetCollectionChanged;
			}
		}
	}
	#endregion

	#region IGameEntity Members

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		// Assigns through the property so the collection handler is attached to the service.
		yield return Gui.WaitForServiceThenAssignWeakRef<IVisibleGalaxyFleetRepositoryService>((Cyrotor.WeakReference<IVisibleGalaxyFleetRepositoryService> serviceWeakRef) =>
		{
			this.VisibleGalaxyFleetRepository = serviceWeakRef;
		});
	}

	protected override void OnGameReleasing()
	{
		// Labels are hidden before the repository is dropped.
		this.HideAllLabels();
		this.VisibleGalaxyFleetRepository = null;
		this.Dirty = false;

		base.OnGameReleasing();
	}
	#endregion

	#region IGuiService Members
	#endregion

	#region IGuiPanelHelper Members
	#endregion

	#region IGuiPanel Members
	#endregion

	#region Private Methods
	/// <summary>
	/// Merged labels with PositionDirty are relaid out and drop their dissociated labels. A merged
	/// label that is neither visible nor shown is shown.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		for (int i = 0; i < this.mergedFleetLabels.Count; i++)
		{
			var mergedLabel = this.mergedFleetLabels[i];

			if (mergedLabel.PositionDirty)
			{
				mergedLabel.RefreshPositionAndSize();
				mergedLabel.ClearDissociatedLabels();
			}

			if (!mergedLabel.Visible && !mergedLabel.Shown)
			{
				mergedLabel.Show();
			}
		}
	}

	protected override void ShowAllLabels()
	{
		if (this.VisibleGalaxyFleetRepository != null && this.VisibleGalaxyFleetRepository.Target != null)
		{
			for (int i = 0; i < this.VisibleGalaxyFleetRepository.Target.GalaxyFleets.Count; i++)
			{
				// Only fleets at Tagged visibility or above for the player get labels, the same
				// threshold used when fleets are added.
				if (this.VisibleGalaxyFleetRepository.Target.GalaxyFleets[i].Fleet.Visibility[Gui.PlayerEmpire as MajorEmpire] >= EntityVisibility.Layer.Tagged)
				{
					this.ShowLabel(this.VisibleGalaxyFleetRepository.Target.GalaxyFleets[i]);
				}
			}
		}
	}

	protected override void OnLayerDescriptorChanged()
	{
		base.OnLayerDescriptorChanged();

		for (int i = 0; i < this.mergedFleetLabels.Count; i++)
		{
			this.mergedFleetLabels[i].OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
		}
	}

	protected override void RefreshAllLabelsPositionAndSize()
	{
		base.RefreshAllLabelsPositionAndSize();

		for (int i = 0; i < this.mergedFleetLabels.Count; i++)
		{
			this.mergedFleetLabels[i].RefreshPositionAndSize();
		}
	}

	private void ShowLabel(GalaxyFleet galaxyFleet)
	{
		// The base ShowLabel binds the label through this callback. AnchorMoved is hooked so later
		// moves retry merging, and a merge is tried at once.
		var fleetLabel = ShowLabel((FleetLabel label) =>
		{
			label.Bind(this, galaxyFleet);
			return true;
		});

		fleetLabel.AnchorMoved += this.FleetLabel_PositionAndSizeRefreshed;

		this.TryMerge(fleetLabel);
	}

	private void HideLabel(GalaxyFleet galaxyFleet)
	{
		// Unhooks AnchorMoved only when a label matched this fleet.
		var fleetLabel = HideLabel((FleetLabel label) => label.GalaxyFleet == galaxyFleet);

		if (fleetLabel != null)
		{
			fleetLabel.AnchorMoved -= this.FleetLabel_PositionAndSizeRefreshed;
		}
	}

	/// <summary>
	/// Pops a pooled label when one is available, or else instantiates one from the prefab and
	/// attaches the handlers once. Either way it is rebound and added to the active list.
	/// </summary>
	private MergedFleetLabels CreateMergedLabel()
	{
		MergedFleetLabels mergedLabel = null;

		if (this.poolMergedFleetLabels.Count > 0)
		{
			mergedLabel = this.poolMergedFleetLabels.Pop();
		}
		else
		{
			mergedLabel = this.AgeTransform.InstantiateChild<MergedFleetLabels>(this.MergedFleetLabelsPrefab, "Child");
			mergedLabel.EmptyMergedLabel += this.MergedFleetLabel_LabelEmpty;
			mergedLabel.LabelUnmerged += this.MergedFleetLabel_UnmergedLabel;
		}
		mergedLabel.Bind(this);

		this.mergedFleetLabels.Add(mergedLabel);

		return mergedLabel;
	}

	/// <summary>
	/// Runs when a merged label's sub-anchors move. It adds every free, mergeable fleet label whose
	/// box overlaps the group's box, possibly several at once.
	/// </summary>
	private void TryMerge(MergedFleetLabels label)
	{
		Rect myLabelRect = new Rect();
		Rect labelRect = new Rect();

		label.ComputeBoundingBox(ref myLabelRect);

		for (int i = 0; i < this.labels.Count; i++)
		{
			var fleetLabel = this.labels[i];
			if (fleetLabel.IsMergeable && !fleetLabel.IsMerged)
			{
				fleetLabel.ComputeBoundingBox(ref labelRect);
				if (myLabelRect.Overlaps(labelRect))
				{
					label.AddLabel(fleetLabel);
				}
			}
		}
	}

	/// <summary>
	/// An existing group overlapping the label takes it, and the first match wins. Otherwise the
	/// first free overlapping label is paired with it in a new group. Example: A and B overlap and
	/// neither is merged, so A finds no group, finds B and creates {A,B}. A later label C
	/// overlapping that group's box joins it directly. With no overlap, the label stays alone.
	/// </summary>
	private void TryMerge(FleetLabel label)
	{
		if (label.IsMergeable && !label.IsMerged)
		{
			Rect myLabelRect = new Rect();
			Rect labelRect = new Rect();

			label.ComputeBoundingBox(ref myLabelRect);

			for (int i = 0; i < this.mergedFleetLabels.Count; i++)
			{
				var mergedFleetLabels = this.mergedFleetLabels[i];

				mergedFleetLabels.ComputeBoundingBox(ref labelRect);
				if (myLabelRect.Overlaps(labelRect))
				{
					mergedFleetLabels.AddLabel(label);
					return;
				}
			}

			for (int i = 0; i < this.labels.Count; i++)
			{
				var fleetLabel = this.labels[i];
				if (label != fleetLabel && fleetLabel.IsMergeable && !fleetLabel.IsMerged)
				{
					fleetLabel.ComputeBoundingBox(ref labelRect);
					if (myLabelRect.Overlaps(labelRect))
					{
						MergedFleetLabels mergedLabel = this.CreateMergedLabel();
						mergedLabel.AddLabel(label);
						mergedLabel.AddLabel(fleetLabel);
						mergedLabel.OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
						// SubAnchorsMoved is hooked only when a group is created here and unhooked
						// before pooling, so a reused label gets it back here.
						mergedLabel.SubAnchorsMoved += this.MergedFleetLabel_PositionAndSizeRefreshed;
						return;
					}
				}
			}
		}
	}

	#endregion

	#region Callbacks

	#endregion
	#region EventHandlers

	private void FleetLabel_PositionAndSizeRefreshed(BaseLabel label)
	{
		FleetLabel fleetLabel = label as FleetLabel;

		if (fleetLabel != null && !fleetLabel.IsMerged)
		{
			this.TryMerge(fleetLabel);
		}
	}

	private void MergedFleetLabel_PositionAndSizeRefreshed(BaseLabel label)
	{
		MergedFleetLabels mergedLabel = label as MergedFleetLabels;
		if (mergedLabel != null)
		{
			this.TryMerge(mergedLabel);
		}
	}

	/// <summary>
	/// A label leaving a group gets the current layer descriptor back, but only while it is still
	/// bound.
	/// </summary>
	private void MergedFleetLabel_UnmergedLabel(FleetLabel label)
	{
		if (label.IsBound)
		{
			label.OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
		}
	}

	private void MergedFleetLabel_LabelEmpty(MergedFleetLabels label)
	{
		// Remove returns false if this label was already returned, so it is never pushed onto the
		// pool twice.
		if (this.mergedFleetLabels.Remove(label))
		{
			label.Hide(true);
			label.SubAnchorsMoved -= this.MergedFleetLabel_PositionAndSizeRefreshed;
			label.Unbind();
			this.poolMergedFleetLabels.Push(label);
		}

		else
		{
			Gui.LogWarning("A MergedFleetLabels had been hidden several time apparently. Something went wrong...");
		}
	}

	/// <summary>
	/// An element that is not a GalaxyFleet resets every label. Add needs Tagged visibility, Remove
	/// hides the label, and any other action only repositions the matching label. Dirty is set in
	/// every case.
	/// </summary>
	private void VisibleGalaxyFleetRepository_GalaxyFleetCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		var galaxyFleet = e.Element as GalaxyFleet;
		if (galaxyFleet == null)
		{
			this.ResetAllLabels();
		}
		else
		{
			if (e.Action == CollectionChangeAction.Add)
			{
				if (galaxyFleet.Fleet.Visibility[Gui.PlayerEmpire as MajorEmpire] >= EntityVisibility.Layer.Tagged)
				{
					this.ShowLabel(galaxyFleet);
				}
			}

			else if (e.Action == CollectionChangeAction.Remove)
			{
				this.HideLabel(galaxyFleet);
			}
			else
			{
				this.RefreshLabelPositionAndSize((FleetLabel label) => label.GalaxyFleet == galaxyFleet);
			}
		}

		this.Dirty = true;
	}
	#endregion
}
