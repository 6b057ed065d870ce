/*
 * Contract for technology item clients: a highlight frame override, dequeueing a GUI technology
 * and toggling a technology item.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface ITechnologyItemClient
{
    AgeTransform HighlightFrameOverride { get; }

    void DequeueTechnology(GuiTechnology2 guiTechno);

    void OnToggleTechnologyItem(TechnologyItem2 technoItem);
}
