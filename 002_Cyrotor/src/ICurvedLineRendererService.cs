/*
 * Service that creates, shows, hides and releases curved lines. Each line is built from two
 * endpoints with handles, a width, two colors and an integer material type. A second overload adds
 * an abscissa per endpoint. GetMaterialIndex maps a Material to that integer index.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface ICurvedLineRendererService : IService
{
	CurvedLineToRender CreateLine(Vector3 position0, Vector3 handle0, Vector3 position1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType);
	CurvedLineToRender CreateLine(Vector3 position0, float abscissa0, Vector3 handle0, Vector3 position1, float abscissa1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType);
	void ReleaseLine(CurvedLineToRender lineToRender);
	void ShowLine(CurvedLineToRender lineToRender);
	void HideLine(CurvedLineToRender lineToRender);
	int GetMaterialIndex(Material material);
}
