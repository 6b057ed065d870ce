/// <summary>
/// Galaxy entity with settable visibility, a dirty flag and a radius.
/// </summary>
public interface IVisibleEntity : IGameEntityWithGalaxyPosition, IGameEntity
{
	EntityVisibility Visibility { get; set; }
	bool VisibilityDirty { get; set; }
	float VisibilityRadius { get; }
}
