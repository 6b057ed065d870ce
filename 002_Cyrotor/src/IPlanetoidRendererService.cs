/*
 * Graphics service over planetoids read by index up to PlanetoidCount, with a revision number and
 * a pre-render hook. It registers materials and looks them up by quality level and option mask,
 * shows, hides and releases each planetoid, and loads and unloads explicitly with a Loaded flag.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public interface IPlanetoidRendererService : IGraphicsService, IService
{
	AbstractPlanetoidToRender.OnPreRenderHookDelegate OnPreRenderHook { get; set; }

	int PlanetoidCount { get; }

	int Revision { get; }

	bool Loaded { get; }

	AbstractPlanetoidToRender GetPlanetoidReadOnly(int index);

	int GetOrAddMaterialType(Material material);

	Material GetMaterialFromQualityLevel(int materialIndex, int qualityLevel, int optionMask);

	void ReleasePlanetoid(AbstractPlanetoidToRender planetoidToRender);

	void ShowPlanetoid(AbstractPlanetoidToRender planetoidToRender);

	void HidePlanetoid(AbstractPlanetoidToRender planetoidToRender);

	void LoadIFN();

	void UnloadIFN();
}
