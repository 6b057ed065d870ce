/*
 * Section with inner Bounds, a center-to-section matrix, a name, a settable health proportion, and
 * a setter for the center transform.
 */
using UnityEngine;

public interface IGalaxyModuleSection
{
    Bounds InnerBounds { get; }
    Matrix4x4 CenterToSectionMatrix { get; }
    string SectionName { get; }
    float HealthProportion { get; set; }

    void SetCenterTransform(Transform transform);
}
