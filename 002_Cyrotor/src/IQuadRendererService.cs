/*
 * Graphics service that creates quads from a position, two axes, a size, a colour, a material
 * type, an atlas element and a layer, and then shows, hides and releases them. It maps materials
 * to integer types and adds and removes IQuadRenderer hooks.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public interface IQuadRendererService : IGraphicsService, IService
{
	bool Loaded { get; }

	int RendererContextIndex { get; }

	void AddHook(IQuadRenderer quadRenderer);

	void RemoveHook(IQuadRenderer quadRenderer);

	int GetOrAddMaterialType(Material material);

	QuadToRender CreateQuad(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, Vector2 size, Color32 color, int materialType, IAtlasElement atlasElement, PrimitiveLayer.Index layerIndex);

	void ReleaseQuad(QuadToRender quad);

	void ShowQuad(QuadToRender quadToRender);

	void HideQuad(QuadToRender quadToRender);
}
