/*
 * Graphics service that adds text at a position with a size, custom data and a material id; one
 * variant also takes a duration. Text is removed through the TextToRender handle that the add
 * methods return.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
public interface ITextRendererService : IGraphicsService, IService
{
    TextToRender AddText(string text, Vector3 position, float size, Vector4 customData, int materialId);

    TextToRender AddAutoSuicideText(string text, Vector3 position, float size, float duration, Vector4 customData, int materialId);

    void RemoveText(TextToRender text);
}
