/*
 * Shows a constellation ownership-change notification together with its colony bonuses. On show it
 * finds, in the constellation status service, the status whose Constellation matches the
 * notification's, parses its ColonyBonusSimulationDescriptors and loads the resulting effects into
 * EffectMapper; hiding unloads them. Refresh positions the description group and picks the lost or
 * gained effects title from PlayerLostControl.
 */
#region using declarations

using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;

#endregion

public class ConstellationEventNotificationWindow : InformationNotificationWindow
{
    #region Fields

    public AgeTransform ConstellationDescriptionGroup;
    public AgePrimitiveLabel ConstellationEffectTitle;
    public GuiEffectMapper EffectMapper;

    #endregion

    #region Properties
    /// <summary>
    /// Null when the current notification is of another type; OnBeginShow asserts that it isn't
    /// null.
    /// </summary>
    public NotificationConstellationOwnerChanged NotificationConstellationOwnerChanged
    {
        get { return this.GuiNotification as NotificationConstellationOwnerChanged; }
    }
    #endregion

    #region Methods

    #region Gui Callbacks

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        Gui.AssertNotNull(this.NotificationConstellationOwnerChanged);
        Bind(this.NotificationConstellationOwnerChanged.Constellation);
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        Unbind();
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Sets the constellation group's bottom margin to the description group's height plus its
        // own bottom margin, placing it just above that group. For example, a height of 80 and a
        // margin of 10 give 90.
        ConstellationDescriptionGroup.PixelMarginBottom = DescriptionGroup.Height + DescriptionGroup.PixelMarginBottom;
        ConstellationEffectTitle.Text = this.NotificationConstellationOwnerChanged.PlayerLostControl
                                            ? Gui.Localize("%NotificationConstellationOwnerChangedEffectsLostTitle")
                                            : Gui.Localize("%NotificationConstellationOwnerChangedEffectsGainedTitle");
    }

    private void Bind(Constellation constellation)
    {
        IConstellationStatusManagementService constellationStatusManagementService = Services.GetService<IConstellationStatusManagementService>();
        Gui.AssertNotNull(constellationStatusManagementService);
        IConstellationOwnershipStatus constellationOwnershipStatus = null;
        // Linear search by reference that keeps the first matching status; the assert below fires
        // when none matches.
        foreach (IConstellationOwnershipStatus cos in constellationStatusManagementService.ConstellationStatuses)
        {
            if (cos.Constellation == constellation)
            {
                constellationOwnershipStatus = cos;
                break;
            }
        }
        Gui.AssertNotNull(constellationOwnershipStatus);
        RefreshConstellationBonuses(constellationOwnershipStatus);
    }

    private void Unbind()
    {
        this.EffectMapper.UnloadEffects();
    }

    private void RefreshConstellationBonuses(IConstellationOwnershipStatus constellationStatus)
    {
        if (constellationStatus != null)
        {
            SimulationDescriptor[] descriptors = constellationStatus.ColonyBonusSimulationDescriptors;
            // An empty descriptor array skips parsing and loading altogether.
            if (descriptors.Length > 0)
            {
                List<EffectDescription> effects = new List<EffectDescription>();
                var simulationEffectParser = new SimulationEffectParser();
                // The descriptors are parsed against the "ClassColonizedStarSystem" class before
                // the effects are handed to the mapper.
                simulationEffectParser.ParseSimulationDescriptors(constellationStatus.ColonyBonusSimulationDescriptors, ref effects, "ClassColonizedStarSystem", null, null, true, false, 0, 1f);
                this.EffectMapper.LoadEffects(effects, true, false, true);
            }
        }
    }
    #endregion

    #endregion
}
