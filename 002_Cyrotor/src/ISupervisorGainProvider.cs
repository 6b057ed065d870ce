/*
 * Exposes supervisor gains as an array through one read-only property.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
public interface ISupervisorGainProvider
{
  SupervisorGain[] SupervisorGains { get; }
}
