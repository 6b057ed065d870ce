/*
 * Immutable event payloads for fleet events: a change of galaxy path, the start of a move, the use
 * of a portal, the start of a mothership reclaim, and the colonization of a planet. Each class
 * copies its constructor arguments into properties with private setters, so a handler reads a
 * fixed record of what happened. Moments in time are doubles, and movement progress values are
 * floats.
 */
using System;

public class FleetGalaxyPathChangeEventArgs : EventArgs
{
  public FleetGalaxyPathChangeEventArgs (Fleet fleet, GalaxyPath galaxyPath)
  {
    Fleet = fleet;
    GalaxyPath = galaxyPath;
  }

  public Fleet Fleet { get; private set; }

  public GalaxyPath GalaxyPath { get; private set; }
}

/// <summary>
/// Carries the progress values and estimated times for both departure and arrival, so a listener
/// gets the whole planned leg in one notification instead of having to query the fleet again.
/// </summary>
public class FleetMoveToStartedEventArgs : EventArgs
{
  public FleetMoveToStartedEventArgs (Fleet fleet,
                                      float movementProgressAtDeparture,
                                      float movementProgressAtArrival,
                                      double estimatedTimeOfDeparture,
                                      double estimatedTimeOfArrival)
  {
    Fleet = fleet;
    MovementProgressAtDeparture = movementProgressAtDeparture;
    MovementProgressAtArrival = movementProgressAtArrival;
    EstimatedTimeOfDeparture = estimatedTimeOfDeparture;
    EstimatedTimeOfArrival = estimatedTimeOfArrival;
  }

  public Fleet Fleet { get; private set; }

  public float MovementProgressAtDeparture { get; private set; }

  public float MovementProgressAtArrival { get; private set; }

  public double EstimatedTimeOfDeparture { get; private set; }

  public double EstimatedTimeOfArrival { get; private set; }
}

/// <summary>
/// Unlike the reclaim and colonization args, a portal jump records a single Time rather than a
/// start and end pair, together with the node positions at both ends of the jump.
/// </summary>
public class FleetUsedPortalEventArgs : EventArgs
{
  public FleetUsedPortalEventArgs (Fleet fleet, NodePosition start, NodePosition goal, double time)
  {
    Fleet = fleet;
    Start = start;
    Goal = goal;
    Time = time;
  }

  public Fleet Fleet { get; private set; }

  public NodePosition Start { get; private set; }

  public NodePosition Goal { get; private set; }

  public double Time { get; private set; }
}

/// <summary>
/// StartTime and EndTime bound the reclaim; the two values are stored exactly as given and are not
/// checked against each other.
/// </summary>
public class MothershipReclaimStartedEventArgs : EventArgs
{
  public MothershipReclaimStartedEventArgs (Fleet fleet, WreckedMothership wreckedMothership, double startTime, double endTime)
  {
    Fleet = fleet;
    WreckedMothership = wreckedMothership;
    StartTime = startTime;
    EndTime = endTime;
  }

  public Fleet Fleet { get; private set; }

  public WreckedMothership WreckedMothership { get; private set; }

  public double StartTime { get; private set; }

  public double EndTime { get; private set; }
}

/// <summary>
/// Same shape as the reclaim args, with the colonized planet in place of the wreck.
/// </summary>
public class PlanetColonizedByFleetEventArgs : EventArgs
{
  public PlanetColonizedByFleetEventArgs (Fleet fleet, Planet planet, double startTime, double endTime)
  {
    Fleet = fleet;
    Planet = planet;
    StartTime = startTime;
    EndTime = endTime;
  }

  public Fleet Fleet { get; private set; }

  public Planet Planet { get; private set; }

  public double StartTime { get; private set; }
    
  public double EndTime { get; private set; }
}
