/*
 * Service contract that takes 2D circles and capsules by position and radius, and refreshes fog of
 * war from one Empire's data.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IFOWRendererService : IService
{
    void AddCircle(Vector2 position, float radius);
    void AddCapsule(Vector2 position0, Vector2 position1, float radius);
    void RefreshFogOfWarFromGameplayData(Empire empire);
}
