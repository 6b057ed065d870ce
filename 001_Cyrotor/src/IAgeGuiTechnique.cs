/*
 * Links a GUI pass to a screen, holding GUI and pixel-to-uniform matrices with a dirty flag, point
 * conversion, and command-buffer push and pop.
 */
using UnityEngine;

public interface IAgeGuiTechnique
{
	AgeScreen Screen { get; }

	bool DirtyMatrix { get; set; }

	Matrix4x4 GuiMatrix { get; }

	Matrix4x4 PixelToUniformMatrix { get; }

	void RefreshMatrix();

	Vector2 CameraToLocalPoint(Vector2 cameraPoint);

	Vector2 LocalToCameraPoint(Vector2 localPoint);

	void Push(AgeCommandBuffer commandBuffer);

	void Pop(AgeCommandBuffer commandBuffer);

	void DrawGizmos();
}
