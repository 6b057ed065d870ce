/*
 * Describes a collider for the HxFx system: a Loaded flag with Load, world-to-local and
 * local-to-world matrices, a parameter index, and an impact id created from an IHxFxSystem.
 */
using Cyrotor.Unity.Graphics;
using UnityEngine;

public interface IHxFxCollider
{
    bool Loaded { get; }

    int ParameterIndex { get; }

    Matrix4x4 WorldToLocalMatrix { get; }

    Matrix4x4 LocalToWorldMatrix { get; }

    int ColliderImpactUniqueId { get; }

    void Load();

    void CreateColliderImpactUniqueId(IHxFxSystem hxFxSystemManager);
}
