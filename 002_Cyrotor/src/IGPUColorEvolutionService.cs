/*
 * Graphics service built on integer color slots. RegisterColorSlot and GetPredefinedColorSlotIndex
 * return indexes that ChangeColorSlot and FreeColorSlot take, and a Loaded flag is exposed
 * alongside them.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public interface IGPUColorEvolutionService : IGraphicsService, IService
{
    bool Loaded { get; }

    int GetPredefinedColorSlotIndex(PredefinedGPUColor predefinedColor);

    int RegisterColorSlot(Color color);

    void FreeColorSlot(int colorSlot);

    void ChangeColorSlot(int colorSlot, Color color, float evolutionSpeed);

    /// <summary>
    /// Adds a linear evolution speed beside the evolutionSpeed of the three-argument overload.
    /// </summary>
    void ChangeColorSlot(int colorSlot, Color color, float evolutionSpeed, float linearEvolutionSpeed);
}
