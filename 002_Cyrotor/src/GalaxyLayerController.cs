using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the Layer components found under this object and switches the current named layer
/// descriptor, telling every layer so it can fade in or out.
/// </summary>
public class GalaxyLayerController : GalaxyViewTechniqueAncillary, ILayerService
{
    [SerializeField]
    private LayerDescriptor[] layerDescriptors;
    public Layer[] Layers { get; private set; }
    public StaticString LayerDescriptorCurrent { get; private set; }

    public StaticString NextLayerDescriptor {  get; set; }

    public event EventHandler<LayerDescriptorChangedEventArgs> LayerDescriptorChanged = delegate { };

    public LayerDescriptor[] LayerDescriptors { get { return this.layerDescriptors; } }


    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {

        yield return base.BindServices(serviceContainer);


        if (this.layerDescriptors != null)
        {
            // Descriptors build their StaticString names here, before anything compares against
            // them.
            for (int i = 0; i < this.layerDescriptors.Length; i++)
                this.layerDescriptors[i].Init();   
        }

        // GetComponentsInChildren also returns components on this object itself and skips inactive
        // children. Layers load one after another in hierarchy order.
        Component[] components = base.GetComponentsInChildren(typeof(Layer));
        if (components == null || components.Length == 0)
            Diagnostics.LogWarning("The current layer controller has found no layer to manage.");
        else
        {
            Layers = new Layer[components.Length];
            for (int i = 0; i < Layers.Length; i++)
            {
                Layers[i] = components[i] as Layer;
                yield return Layers[i].Load();
            }
        }
        if (Layers == null || Layers.Length == 0)
            Diagnostics.LogWarning("The current layer controller has found no layer to manage.");

        // The service is only published once every layer has finished loading.
        serviceContainer.AddService<ILayerService>(this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        serviceContainer.RemoveService<ILayerService>();
    }
    /// <summary>
    /// Gets a reference to a <see cref="Layer"/> of a given type.
    /// </summary>
    /// <typeparam name="T">The type of the <see cref="Layer"/> we are looking for.</typeparam>
    /// <returns>A reference to a <see cref="Layer"/> of a given type.</returns>
    public Layer GetLayer<T>() where T : Layer
    {
        if (this.Layers == null)
            return null;
        return Array.Find(Layers, layer => layer is T);
    }
    /// <summary>
    /// Gets a reference to a <see cref="Layer"/> of a given type and with a given name.
    /// </summary>
    /// <typeparam name="T">The type of the <see cref="Layer"/> we are looking for.</typeparam>
    /// <param name="layerName">The name of the <see cref="Layer"/> we are looking for.</param>
    /// <returns>A reference to a <see cref="Layer"/> of a given type and with a given name.</returns>
    public Layer GetLayer<T>(string layerName) where T : Layer
    {
        if (this.Layers == null)
            return null;
        return Array.Find(Layers, layer => layer is T && layer.LayerName == layerName);
    }
    public void SwapLayerDescriptor(StaticString layerDescriptorName)
    {
        // Requesting the current descriptor again does nothing: no layer is notified and no event
        // fires.
        if (layerDescriptorName == this.LayerDescriptorCurrent)
            return;
        if (this.IsLayerDescriptorValid(layerDescriptorName))
        {
            // Layers are told before LayerDescriptorCurrent is updated, so the second argument
            // they get is the previous descriptor.
            for (int i = 0; i < this.Layers.Length; i++)
                this.Layers[i].CurrentLayerDescriptorChange(layerDescriptorName, this.LayerDescriptorCurrent);
            this.LayerDescriptorCurrent = layerDescriptorName;
            // NextLayerDescriptor can be set from outside ahead of a swap; it is brought back in
            // line here, and the shader value controller targets it.
            this.NextLayerDescriptor = layerDescriptorName;
            this.OnLayerDescriptorChanged();
        }
        else
            Diagnostics.LogWarning("The requested layer descriptor '{0}' is not supported by this layer controller. Operation aborted.", layerDescriptorName);
    }
    private bool IsLayerDescriptorValid(StaticString layerDescriptorName)
    {
        if (this.layerDescriptors == null)
            return false;
        // A null name counts as valid whenever the descriptor array exists.
        if (layerDescriptorName == null)
            return true;
        for (int i = 0; i < this.layerDescriptors.Length; i++)
        {
            if (this.layerDescriptors[i].Name == layerDescriptorName)
                return true;
        }
        return false;
    }
    private void OnLayerDescriptorChanged()
    {
        if (this.LayerDescriptorChanged != null)
            this.LayerDescriptorChanged(this, new LayerDescriptorChangedEventArgs(this.LayerDescriptorCurrent));
    }
}
