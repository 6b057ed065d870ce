/*
 * Target contract queried by a float time for inner and outer Bounds, liveness and a predicted
 * Matrix4x4. Sections are looked up from a name to an id, and from that id to an
 * IGalaxyModuleSection. It also exposes an HxFx collider index.
 */
using Cyrotor.Unity.Math;
using UnityEngine;

public interface IGalaxyTarget
{
    Bounds GetInnerBounds(float time);
    Bounds GetOuterBounds(float time);
    Matrix4x4 GetPredictedPositionInfo(float absoluteTime, float relativeTime);
    int GetSectionId(string sectionName);
    IGalaxyModuleSection GetSection(int sectionId);
    bool StillAlive(float time);
    int HxFxColliderIndex();
}
