/// <summary>
/// Exposes one read-only witness, typed as an entity that has vision.
/// </summary>
public interface IEventWitnessed
{
    IGameEntityWithVision Witness { get; }
}
