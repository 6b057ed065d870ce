/// <summary>
/// Carries one visibility-layer change: the empire whose layer moved, and the new and previous
/// layer, with the entity held by the base class; the constructor takes the previous layer before
/// the new one.
/// </summary>
public class EntityVisibilityLayerChangedEventArgs : IVisibleEntityEventArgs
{
	public Empire MajorEmpire { get; private set; }

	public EntityVisibility.Layer Layer { get; private set; }

	public EntityVisibility.Layer PreviousLayer { get; private set; }

	public EntityVisibilityLayerChangedEventArgs(IVisibleEntity gameEntity, Empire majorEmpire, EntityVisibility.Layer previousLayer, EntityVisibility.Layer layer) : base(gameEntity)
	{
		this.MajorEmpire = majorEmpire;
		this.Layer = layer;
		this.PreviousLayer = previousLayer;
	}
}
