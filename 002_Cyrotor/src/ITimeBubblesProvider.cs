/*
 * Returns the time bubbles to display as GuiTimeBubble objects.
 */
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
public interface ITimeBubblesProvider
{
    IEnumerable<GuiTimeBubble> GetTimeBubbles();
}
