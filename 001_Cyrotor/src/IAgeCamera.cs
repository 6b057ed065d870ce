/*
 * Exposes a camera's field of view, near plane, matrices, viewports and transform, and casts rays
 * from screen points.
 */
using UnityEngine;

public interface IAgeCamera
{
	float FieldOfView { get; }

	float NearClipPlane { get; }

	Matrix4x4 ProjectionMatrix { get; }

	Matrix4x4 LocalToWorldMatrix { get; }

	Matrix4x4 WorldToLocalMatrix { get; }

	Rect Viewport { get; }

	Rect PixelViewport { get; }

	Transform CameraTransform { get; }

	Ray ScreenPointToRay(Vector3 screenPoint);
}
