/// <summary>
/// Movable entity with vision and a galaxy position that also keeps a settable previous galaxy
/// position and a method to force it.
/// </summary>
public interface IMovableGameEntityWithVision : IGameEntityWithVision, IGameEntityWithGalaxyPosition, IVisionEntity, IFogOfWarProviderEntity, IGameEntity, IEmpireProvider
{
	GalaxyPosition PreviousGalaxyPosition { get; set; }

	void ForcePreviousGalaxyPosition(GalaxyPosition galaxyPosition);
}
