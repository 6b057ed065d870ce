/// <summary>
/// Docks the fleets of a galaxy node in its slots.
/// </summary>
public interface IFleetDockingController
{
}
