/*
 * Window base that owns a set of world labels and keeps them in step with the camera and the layer
 * service. Load and OnGameCreated wait for the camera and layer services and hold them by weak
 * reference. The layer-change subscription is made through the LayerService setter. Showing the
 * window rebuilds all labels and hiding it hides them. Each update repositions the labels only
 * when the camera has moved, and subclasses supply the show, hide, reposition and layer handlers.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public abstract class BaseLabelsWindow : GuiWindow, ILabelsPanel
{
    public float LabelHeightFactor;

    public StaticString CurrentLayerDescriptor { get; private set; }

    /// <summary>
    /// Multiplied by the current upscale factor; labels read this value when computing their
    /// height.
    /// </summary>
    public float RealLabelHeightFactor
    {
        get
        {
            return this.LabelHeightFactor * AgeUtils.CurrentUpscaleFactor();
        }
    }

    private WeakReference<ILayerService> layerService;

    private WeakReference<ICameraService> cameraService;

    private Vector3 previousCameraPosition;

    private WeakReference<ILayerService> LayerService
    {
        get
        {
            return this.layerService;
        }

        // Unsubscribes from the old target before replacing it. A null reference or a null target
        // is neither unsubscribed nor subscribed.
        set
        {
            if (this.layerService != null && this.layerService.Target != null)
            {
                this.layerService.Target.LayerDescriptorChanged -= LayerService_LayerDescriptorChanged;
            }
            this.layerService = value;
            if (this.layerService != null && this.layerService.Target != null)
            {
                this.layerService.Target.LayerDescriptorChanged += LayerService_LayerDescriptorChanged;
            }
        }
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();
        yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>((WeakReference<ICameraService> serviceWeakRef) => this.cameraService = serviceWeakRef);
    }
    protected override void Unload()
    {
        this.cameraService = null;
        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
         yield return base.OnGameCreated();
        yield return Gui.WaitForServiceThenAssignWeakRef<ILayerService>((WeakReference<ILayerService> serviceWeakRef) => this.LayerService = serviceWeakRef);
        // Seeds the current layer, since the change event only reports later changes.
        this.CurrentLayerDescriptor = this.LayerService.Target.LayerDescriptorCurrent;
    }

    protected override void OnGameReleasing()
    {
        // Going through the setter drops the layer-change subscription.
        this.LayerService = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Zeroing the stored position makes the next update treat the camera as moved and
        // reposition all labels, unless the camera sits exactly at the origin.
        this.previousCameraPosition = Vector3.zero;
        this.ResetAllLabels();
    }
    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        this.HideAllLabels();
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();
        if (!this.Visible)
        {
            return;
        }
        // Labels are repositioned only when the camera position differs from the stored one; a
        // camera that has not moved costs one comparison per update.
        Vector3 cameraWorldPosition = this.cameraService.Target.Camera.transform.position;
        if (this.previousCameraPosition == cameraWorldPosition)
        {
            return;
        }
        this.previousCameraPosition = cameraWorldPosition;
        this.RefreshAllLabelsPositionAndSize();
    }

    protected abstract void ShowAllLabels();

    protected abstract void HideAllLabels();

    protected abstract void RefreshAllLabelsPositionAndSize();

    /// <summary>
    /// Hiding first returns every label to its unbound state, then ShowAllLabels binds them afresh.
    /// </summary>
    protected void ResetAllLabels()
    {
        this.HideAllLabels();
        this.ShowAllLabels();
    }

    protected abstract void OnLayerDescriptorChanged();

    private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
    {
        // Stored before the subclass handler runs, because that handler reads
        // CurrentLayerDescriptor.
        this.CurrentLayerDescriptor = e.TargetLayerDescriptor;
        this.OnLayerDescriptorChanged();
    }

    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        this.ResetAllLabels();
        this.Dirty = true;
    }

    private void OnApplyHighDefinition(float scale)
    {
        this.Dirty = true;
    }
}
