/// <summary>
/// Combines the galaxy position, vision, fog-of-war and empire contracts. It adds one toggle for
/// vision and fog-of-war provision, a dirty marker, and the OnServerSeeEntity callback.
/// </summary>
public interface IGameEntityWithVision : IGameEntityWithGalaxyPosition, IVisionEntity, IFogOfWarProviderEntity, IGameEntity, IEmpireProvider
{
    void SetVisionActive(bool visionActive, bool fogOfWarProviderActive);

    void SetVisionAndFogOfWarDirty();

    void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders);
}
