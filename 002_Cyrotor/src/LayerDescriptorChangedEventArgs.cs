/*
 * Event data carrying the descriptor that a change switched to, set once in the constructor.
 */
using Cyrotor;
using System;

public class LayerDescriptorChangedEventArgs : EventArgs
{
    public LayerDescriptorChangedEventArgs(StaticString targetLayerDescriptor)
    {
        this.TargetLayerDescriptor = targetLayerDescriptor;
    }

    public StaticString TargetLayerDescriptor { get; private set; }
}
