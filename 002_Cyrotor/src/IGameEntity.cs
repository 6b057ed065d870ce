/// <summary>
/// Base entity contract: each implementer exposes one GameEntityGUID through a read-only property.
/// </summary>
public interface IGameEntity
{
    GameEntityGUID GUID { get; }
}
