/*
 * Scene view of a Constellation game entity. On Ignite it binds the entity, moves itself to the
 * mean galaxy position of the constellation's nodes, and writes that point back into the
 * constellation's GalaxyPosition. For culling it reports itself as static with a bounding radius
 * of 1. Views compare by constellation GUID, and unbound views sort last.
 */
using System;
using System.Collections;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;

using UnityEngine;


public class GalaxyConstellation : GalaxyEntity, IGalaxyEntityWithCulling, IComparable, IComparable<GalaxyConstellation>
{
    public Constellation Constellation { get; private set; }

    bool IGalaxyEntityWithCulling.Static
    {
        get
        {
            return true;
        }
    }

    float IGalaxyEntityWithCulling.BoundingSphereRadius
    {
        get
        {
            return 1f;
        }
    }
    Transform IGalaxyEntityWithCulling.Transform
    {
        get
        {
            return base.transform;
        }
    }

    bool IGalaxyEntityWithCulling.Visible { get; set; }
    int IGalaxyEntityWithCulling.InternalIndex { get; set; }

    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        // The base is ignited first, so GameEntity is already bound when the type check below
        // runs.
        yield return base.Ignite(gameEntity);

        this.Constellation = gameEntity as Constellation;
        if (this.Constellation == null)
        {
            // The exception is raised after the base has bound the entity, so the base's
            // GameEntity stays set when the cast fails.
            throw new InvalidOperationException("The game entity is not a Constellation.");
        }

        Vector3 barycentre = Vector3.zero;
        if (this.Constellation.GameNodes.Count > 0)
        {
            // Sums the node positions and divides by the node count. Example: nodes at (0,0,0) and
            // (2,0,4) give (1,0,2).
            barycentre = this.Constellation.GameNodes.Aggregate(Vector3.zero, (current, t) => current + (Vector3)t.GalaxyPosition) / this.Constellation.GameNodes.Count;
        }
        else
        {
            // An empty constellation stays at the origin; the count check above avoids a division
            // by zero.
            Diagnostics.LogWarning("Unable to compute the constellation [{0}] position because it is empty.", new object[] { this.Constellation.Name });
        }
        base.transform.position = barycentre;
        // Writes the computed centre back so the game model and the view agree on the
        // constellation's position.
        this.Constellation.GalaxyPosition = (GalaxyPosition)base.transform.position;
        Diagnostics.Log("[Galaxy] Ignite GalaxyConstellation '{0}'", new object[] { this.Constellation.Name });
    }

    public override void Release(GalaxyEntity.UnbindType unbindType)
    {
        base.Release(unbindType);
        this.Constellation = null;
    }

    public int CompareTo(object obj)
    {
        // Casts without a check, so a non-GalaxyConstellation argument throws
        // InvalidCastException.
        return this.CompareTo((GalaxyConstellation)obj);
    }

    public int CompareTo(GalaxyConstellation other)
    {
        // Views with no bound constellation compare equal to each other and sort after bound ones.
        // Example: an unbound view compared with a bound one returns 1.
        if (this.Constellation == null && other.Constellation == null)
        {
            return 0;
        }
        if (this.Constellation == null)
        {
            return 1;
        }
        if (other.Constellation == null)
        {
            return -1;
        }
        return this.Constellation.GUID.CompareTo(other.Constellation.GUID);
    }

    public override string ToString()
    {
        return string.Format("GalaxyConstellation: {0} (GUID: {1})", this.Constellation.Name, this.Constellation.GUID);
    }
}
