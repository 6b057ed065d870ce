/*
 * A GUI panel that keeps a pool of six label items for one colonized star system, creating them
 * from a prefab in Load and destroying them in Unload. BindStarSystem stores the system, binds
 * every label with its slot index and the renderer service, then shows the panel; UnbindStarSystem
 * reverses this, hiding before unbinding and clearing the system last. Sizing values are exposed
 * to the label interfaces scaled by the current upscale factor.
 */
using System;
using UnityEngine;

public class ScanViewSystemOverviewFidsiLabelsPanel : GuiPanel, ILabelsWithPolePanel, ILabelsPanel
{
	public Transform FidsiLabelPrefab;

	public float LabelHeightFactor;

	public float DockPoleBottomOffsetFactor;

	public float MaximumPoleHeight;

	private Cyrotor.WeakReference<IFIDSIRendererService> fidsiRenderer;

	private ScanViewSystemOverviewFidsiLabel[] labels = new ScanViewSystemOverviewFidsiLabel[6];

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	/// <summary>
	/// Each Real value multiplies the inspector setting by the current upscale factor, e.g. a
	/// factor of 0.5 at upscale 2 gives 1.0.
	/// </summary>
	float ILabelsPanel.RealLabelHeightFactor => LabelHeightFactor * AgeUtils.CurrentUpscaleFactor();

	float ILabelsWithPolePanel.RealDockPoleBottomOffsetFactor => DockPoleBottomOffsetFactor * AgeUtils.CurrentUpscaleFactor();

	float ILabelsWithPolePanel.RealMaximumPoleHeight => MaximumPoleHeight * AgeUtils.CurrentUpscaleFactor();

	private IFIDSIRendererService FidsiRenderer
	{
		get
		{
			// Fetch the weak reference again when it is missing or its target is no longer alive.
			if (fidsiRenderer == null || !fidsiRenderer.IsAlive)
			{
				fidsiRenderer = global::Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IFIDSIRendererService>();
				Gui.AssertNotNull(fidsiRenderer);
				Gui.Assert(fidsiRenderer.IsAlive);
			}
			return fidsiRenderer.Target;
		}
	}

	public override void Load()
	{
		base.Load();
		base.AgeTransform.ReserveChildren(labels.Length, FidsiLabelPrefab, "Item");
		// Slot i takes the label component of child i.
		for (int i = 0; i < base.AgeTransform.Children.Count; i++)
		{
			labels[i] = base.AgeTransform.Children[i].GetComponent<ScanViewSystemOverviewFidsiLabel>();
		}
	}

	public override void Unload()
	{
		// Empty the slots before destroying the children so none keep a destroyed label.
		System.Array.Clear(labels, 0, labels.Length);
		base.AgeTransform.DestroyAllChildren();
		base.Unload();
	}

	public void BindStarSystem(ColonizedStarSystem starSystem)
	{
		this.ColonizedStarSystem = starSystem;
		ShowAllLabels();
		Show();
	}

	public void UnbindStarSystem()
	{
		Hide(true);
		HideAllLabels();
		this.ColonizedStarSystem = null;
	}

	public void ShowAllLabels()
	{
		for (int i = 0; i < labels.Length; i++)
		{
			// No null check here, so Load must have filled every slot before a system is bound.
			labels[i].Bind(this, ColonizedStarSystem, i, FidsiRenderer);
		}
	}

	public void HideAllLabels()
	{
		for (int i = 0; i < labels.Length; i++)
		{
			ScanViewSystemOverviewFidsiLabel scanViewSystemOverviewFidsiLabel = labels[i];
			// Empty slots and labels that are not bound are skipped, so this can run before Load
			// or twice in a row.
			if (scanViewSystemOverviewFidsiLabel != null && scanViewSystemOverviewFidsiLabel.IsBound)
			{
				labels[i].Unbind();
			}
		}
	}

	public void RefreshAllLabelsPositionAndSize()
	{
		for (int i = 0; i < labels.Length; i++)
		{
			ScanViewSystemOverviewFidsiLabel scanViewSystemOverviewFidsiLabel = labels[i];
			if (scanViewSystemOverviewFidsiLabel != null && scanViewSystemOverviewFidsiLabel.IsBound)
			{
				scanViewSystemOverviewFidsiLabel.RefreshPositionAndSize();
			}
		}
	}
}
