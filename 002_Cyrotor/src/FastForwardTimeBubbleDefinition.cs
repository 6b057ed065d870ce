/*
 * Factory and lifecycle hooks for fast-forward bubbles: it builds a FastForwardTimeBubble bound to
 * this definition, and its create and destroy hooks only forward to the base.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class FastForwardTimeBubbleDefinition : TimeBubbleDefinition
{
    public FastForwardTimeBubbleDefinition() : base()
    {
    }

    public override TimeBubble CreateTimeBubble(GameEntityGUID guid, Empire empire, GameNode node)
    {
        return new FastForwardTimeBubble(guid, this, empire, node);
    }

    public override void OnBubbleCreated(TimeBubble timeBubble)
    {
        base.OnBubbleCreated(timeBubble);
    }

    public override void OnBubbleDestroyed(TimeBubble timeBubble)
    {
        base.OnBubbleDestroyed(timeBubble);
    }
}
