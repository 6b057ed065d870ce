/*
 * Service holding the current and next layer descriptor names. It swaps descriptors, raises a
 * change event, and returns layers by type or by name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface ILayerService : IService
{
	event System.EventHandler<LayerDescriptorChangedEventArgs> LayerDescriptorChanged;

	StaticString LayerDescriptorCurrent { get; }

	StaticString NextLayerDescriptor { get; set; }

	Layer GetLayer<T>() where T : Layer;

	Layer GetLayer<T>(string layerName) where T : Layer;

	void SwapLayerDescriptor(StaticString layerDescriptorName);
}
