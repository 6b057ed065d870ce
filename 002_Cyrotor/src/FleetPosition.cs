/*
 * Tracks where a fleet is: either in orbit at a node, when nodePosition is valid, or travelling
 * between two nodes, when Movement is valid, together with a 3D GalaxyPosition kept in step with
 * both. Assigning a valid NodePosition looks up that node's 3D point through IPositioningService.
 * SetMovement stores the endpoints, caches their 3D points from the same service, and then calls
 * SetMovementProgress, which interpolates GalaxyPosition linearly between them. Serialization
 * saves the node and galaxy positions as attributes, and the cached endpoints and the Movement as
 * elements.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;

public class FleetPosition : ISerializable
{
  #region Fields

  private GalaxyPosition movementGoalGalaxyPosition;
  /// <summary>
  /// Starts invalid, so a new instance is not in orbit; together with a new Movement whose
  /// endpoints are invalid, it is not moving either.
  /// </summary>
  private NodePosition nodePosition = global::NodePosition.Invalid;
  private GalaxyPosition movementStartGalaxyPosition;

  #endregion

  #region Rules

  public FleetPosition ()
  {
  }

  #endregion

  /// <summary>
  /// Public and replaced as a whole when deserialized; the getters below assert it is non-null
  /// before reading it.
  /// </summary>
  public Movement Movement = new Movement ();

  #region ISerializable

  public void SerializeAttributes (IAttributesSerializer serializer, IVersionProvider versionProvider)
  {
    // Writes the field directly instead of going through the NodePosition setter, so loading does
    // not query the positioning service and the saved GalaxyPosition on the next line is kept as
    // stored.
    this.nodePosition = serializer.SerializeAttribute<NodePosition>("NodePosition", this.nodePosition);
    this.GalaxyPosition = serializer.SerializeAttribute<GalaxyPosition>("GalaxyPosition", this.GalaxyPosition);
  }

  public void SerializeElements (IElementsSerializer serializer, IVersionProvider versionProvider)
  {
    this.movementStartGalaxyPosition = serializer.SerializeElement<GalaxyPosition>("MovementStartGalaxyPosition", this.movementStartGalaxyPosition);
    this.movementGoalGalaxyPosition = serializer.SerializeElement<GalaxyPosition>("MovementGoalGalaxyPosition", this.movementGoalGalaxyPosition);
    this.Movement = serializer.SerializeElement<Movement>("Movement", this.Movement);
  }

  #endregion

  public GalaxyPosition GalaxyPosition { get; private set; }

  public bool IsInMovement
  {
    get
    {
      Game.AssertNotNull(this.Movement);

      return this.Movement.IsValid;
    }
  }

  public bool IsInOrbit
  {
    get
    {
      Game.AssertNotNull(this.Movement);

      // Orbit is decided only by nodePosition, and nothing in this class clears it when a movement
      // is set, so IsInOrbit and IsInMovement can both be true at once.
      return this.nodePosition != global::NodePosition.Invalid;
    }
  }

  /// <summary>
  /// Returns the orbit node when there is one, otherwise the goal of a valid movement, otherwise
  /// Invalid.
  /// </summary>
  public NodePosition NextValidNodePosition
  {
    get
    {
      if (this.nodePosition == global::NodePosition.Invalid)
      {
        return (this.Movement.IsValid ? this.Movement.Goal : global::NodePosition.Invalid);
      }
      return this.nodePosition;
    }
  }

  public NodePosition NodePosition
  {
    get
    {
      return this.nodePosition;
    }
    set
    {
      // Assigning the same value does nothing. Assigning Invalid leaves GalaxyPosition at its last
      // orbit point until movement progress moves it.
      if (this.nodePosition != value)
      {
        this.nodePosition = value;
        if (this.nodePosition != global::NodePosition.Invalid)
        {
          IPositioningService positioningService = Services.GetService<IPositioningService>();
          Game.AssertNotNull(positioningService);
          this.GalaxyPosition = positioningService.Get3DPosition(this.nodePosition);
        }
      }
    }
  }

  #region Methods

  /// <summary>
  /// Returns null when not in orbit, without touching the positioning service.
  /// </summary>
  public GameNode GetOrbit ()
  {
    if (this.nodePosition == global::NodePosition.Invalid)
    {
      return null;
    }

    IPositioningService positioningService = Services.GetService<IPositioningService>();
    Game.AssertNotNull(positioningService);

    return positioningService.GetGameNode(this.nodePosition);
  }

  public void SetMovement (NodePosition start, NodePosition goal, PathfindingRequestSettings settings, float progress)
  {
    Game.AssertNotNull(this.Movement);

    IPositioningService positioningService = Services.GetService<IPositioningService>();
    Game.AssertNotNull(positioningService);

    this.Movement.Start = start;
    this.Movement.Goal = goal;
    this.Movement.Settings = settings;
    // Both 3D endpoints come from GetMovementStartPosition with the arguments swapped, so the goal
    // point is the start point of the reverse trip from goal to start.
    this.movementStartGalaxyPosition = positioningService.GetMovementStartPosition(start, goal);
    this.movementGoalGalaxyPosition = positioningService.GetMovementStartPosition(goal, start);

    // Must come last because the interpolation reads the endpoints cached just above.
    this.SetMovementProgress(progress);
  }

  public void SetMovementProgress (float progress)
  {
    Game.AssertNotNull(this.Movement);

    this.Movement.Progress = progress;

    // Linear interpolation: with a start at (0,0,0), a goal at (10,0,0) and a progress of 0.25,
    // the result is (2.5,0,0). Progress is not clamped, so values outside 0..1 extrapolate past
    // the endpoints.
    this.GalaxyPosition = this.movementStartGalaxyPosition + progress * (this.movementGoalGalaxyPosition - this.movementStartGalaxyPosition);
  }

  /// <summary>
  /// Only the endpoints are reset; Progress, Settings and GalaxyPosition keep their values, whereas
  /// Movement.Release also sets Progress to NaN.
  /// </summary>
  public void UnsetMovement ()
  {
    Game.AssertNotNull(this.Movement);

    this.Movement.Start = global::NodePosition.Invalid;
    this.Movement.Goal = global::NodePosition.Invalid;
    this.movementStartGalaxyPosition = GalaxyPosition.Zero;
    this.movementGoalGalaxyPosition = GalaxyPosition.Zero;
  }

  public override string ToString ()
  {
    // Orbit takes precedence in the text even when a movement is also set.
    return (this.IsInOrbit ? "Orbit: " + this.nodePosition : "Movement: " + this.Movement.ToString());
  }

  #endregion
}
