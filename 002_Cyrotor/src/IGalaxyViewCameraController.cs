/*
 * Extends ICameraController with one read-only float zoom ratio.
 */
using Cyrotor.Unity.View;

public interface IGalaxyViewCameraController : ICameraController
{
    float ZoomRatio { get; }
}
