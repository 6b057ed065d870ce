using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;

/// <summary>
/// Implements a PositioningService
/// </summary>
public class PositioningService : GameAncillary, IPositioningService
{
	/// <summary>
	/// Caches the observed galaxy.
	/// </summary>
	private Galaxy galaxy;

	/// <summary>
	/// Constructor
	/// </summary>
	public PositioningService()
	{
	}

	/// <secret>
	/// Binds a PositioningService
	/// </secret>
	public override System.Collections.IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);

		Game.AssertNotNull(serviceContainer);
		serviceContainer.AddService<IPositioningService>(this);
	}

	/// <secret>
	/// Unbinds a PositioningService
	/// </secret>
	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IPositioningService>();
		base.UnbindServices(serviceContainer);
	}

	/// <secret>
	/// Caches the loaded galaxy
	/// </secret>
	public override System.Collections.IEnumerator OnGalaxyLoaded(Galaxy galaxy)
	{
		yield return base.OnGalaxyLoaded(galaxy);
		// Every query below needs this cached galaxy, so none may run before the galaxy is loaded.
		this.galaxy = galaxy;
	}

	/// <secret>
	/// Gets the game node at the specified position.
	/// </secret>
	public GameNode GetGameNode(NodePosition position)
	{
		Game.AssertNotNull(this.galaxy);
		return this.galaxy.GetGameNode(position);
	}

	/// <summary>
	/// Gets the position of a specified node in the galaxy.
	/// </summary>
	public GalaxyPosition Get3DPosition(NodePosition position)
	{
		Game.AssertNotNull(this.galaxy);
		GameNode gameNode = this.galaxy.GetGameNode(position);
		if (gameNode == null)
		{
			// GetGameNode passes the galaxy's result through unchanged, but this method throws
			// when the position has no node.
			throw new Cyrotor.Diagnostics.Exception("Can't retrieve galaxy node at position {0}.", position);
		}
		return gameNode.GalaxyPosition;
	}

	/// <summary>
	/// Gets a value indicating wether a given cell is contained inside the galaxy map.
	/// </summary>
	public bool IsPositionValid(NodePosition position)
	{
		Game.AssertNotNull(this.galaxy);
		return this.galaxy.IsPositionValid(position);
	}

	/// <summary>
	/// Gets the game world position for movement algorithm. Each object that moves to another node
	/// will actually start from a position on the orbit of its start node, facing the goal.
	/// </summary>
	public GalaxyPosition GetMovementStartPosition(NodePosition start, NodePosition goal)
	{
		Game.AssertNotNull(this.galaxy);

		GameNode startNode = this.galaxy.GetGameNode(start);
		GameNode goalNode = this.galaxy.GetGameNode(goal);
		GalaxyPosition startPosition = startNode.GalaxyPosition;
		GalaxyPosition direction = (goalNode.GalaxyPosition - startPosition).Normalized;
		// Offsets the start by the orbit radius toward the goal. E.g. start (0,0,0), goal (10,0,0)
		// and radius 2 give (2,0,0).
		return startPosition + startNode.OrbitRadius * direction;
	}
}
