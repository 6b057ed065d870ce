/*
 * Graphics service for drawing circles. Renderers are hooked in and out, materials are turned into
 * integer material types, and circles are created from position, two axes, radius, width, color,
 * material type and primitive layer. Circles can then be shown, hidden or released, and Loaded and
 * RendererContextIndex report the service's readiness and context.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;
public interface ICircleRendererService : IGraphicsService, IService
{
	bool Loaded { get; }

	int RendererContextIndex { get; }

	void AddHook(ICircleRenderer circleRenderer);

	void RemoveHook(ICircleRenderer circleRenderer);

	/// <summary>
	/// The two overloads map a single material or an array of materials to the int id that
	/// CreateCircle takes as materialType.
	/// </summary>
	int GetOrAddMaterialType(Material material);

	int GetOrAddMaterialType(Material[] materials);

	CircleToRender CreateCircle(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, float radius, float width, Color32 color, int materialType, PrimitiveLayer.Index layerIndex);

	void ReleaseCircle(CircleToRender circle);

	void ShowCircle(CircleToRender circleToRender);

	void HideCircle(CircleToRender circleToRender);
}
