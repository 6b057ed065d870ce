/*
 * Service that creates, shows, hides and releases line handles drawn between two points with a
 * width and two colours. It gives each material an integer index and picks the line under the
 * mouse for a camera.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;

public interface ILineRendererService : IService
{
	int GetMaterialIndex(Material material);

	LineToRender GetCurrentPickedLineToRender(Camera unityCamera, Vector3 mousePosition, NodePosition originPosition, NodePosition destinationPosition);

	LineToRender CreateLine(Vector3 position0, Vector3 position1, float width, Color32 color0, Color32 color1, int materialType);

	void ReleaseLine(LineToRender lineToRender);

	void ShowLine(LineToRender lineToRender);

	void HideLine(LineToRender lineToRender);
}
