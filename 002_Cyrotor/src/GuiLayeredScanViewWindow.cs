/*
 * Base for scan view windows that animate their LabelMetaModifier children to the current layer.
 * The modifiers are collected once in Awake. When a game is created, the window waits for the
 * layer service and moves every modifier to the service's current descriptor. From then on it
 * follows the descriptor-changed event that the LayerService setter subscribes to.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using UnityEngine;

public abstract class GuiLayeredScanViewWindow : GuiScanViewWindow
{
	protected GuiLayeredScanViewWindow()
	{
	}

	protected override void Awake()
	{
		base.Awake();
		// Collected only once, so modifiers added to the hierarchy later are not animated. This
		// overload also skips inactive children.
		this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForServiceThenAssignWeakRef<ILayerService>((Cyrotor.WeakReference<ILayerService> serviceWeakRef) =>
		{
			this.LayerService = serviceWeakRef;
		});
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].AnimateToLayer(this.LayerService.Target.LayerDescriptorCurrent);
		}
		yield break;
	}

	protected override void OnGameReleasing()
	{
		base.OnGameReleasing();
		this.LayerService = null;
	}

	protected virtual void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		// The descriptor is recorded before the modifiers are animated.
		this.CurrentLayerDescriptor = e.TargetLayerDescriptor;
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].AnimateToLayer(this.CurrentLayerDescriptor);
		}
	}

	/// <summary>
	/// In this class, the value is set only by LayerService_LayerDescriptorChanged, not by the
	/// first sync in OnGameCreated.
	/// </summary>
	public StaticString CurrentLayerDescriptor { get; protected set; }

	protected Cyrotor.WeakReference<ILayerService> LayerService
	{
		get
		{
			return this.privateLayerService;
		}
		set
		{
			// Swaps the event subscription from the old service to the new one. A null reference
			// or a released Target skips that half.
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

	private Cyrotor.WeakReference<ILayerService> privateLayerService;

	private LabelMetaModifier[] metaModifiers;
}
