/*
 * Culling data for an entity: a static flag, settable visibility, a bounding sphere radius, a
 * Transform, and a settable internal index.
 */
using UnityEngine;

public interface IGalaxyEntityWithCulling
{
    bool Static { get; }

    bool Visible { get; set; }

    float BoundingSphereRadius { get; }

    Transform Transform { get; }

    int InternalIndex { get; set; }
}
