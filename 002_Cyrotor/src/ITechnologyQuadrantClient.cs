/*
 * Receives clicks on quadrant sectors and supplies a highlight frame override.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;
public interface ITechnologyQuadrantClient
{
    AgeTransform HighlightFrameOverride { get; }

    void OnSectorClick(TechnologyQuadrantItem item);
}
