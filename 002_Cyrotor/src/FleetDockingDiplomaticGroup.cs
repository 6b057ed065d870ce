/// <summary>
/// Diplomatic groups for fleet docking: player (0), allied (1) and enemy (2).
/// </summary>
public enum FleetDockingDiplomaticGroup
{
	Player = 0, 
	Allied = 1, 
	Enemy = 2
}
