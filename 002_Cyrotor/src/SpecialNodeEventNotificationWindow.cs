/*
 * Shows a notification about a special map node. On show it binds the node's description text and
 * two effect lists into separate effect mappers, then arranges the effects table. Refresh lifts
 * the node description group above DescriptionGroup, and the location callback jumps the galaxy
 * overview to the node.
 */
#region

using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

#endregion

public class SpecialNodeEventNotificationWindow : InformationNotificationWindow
{
    public AgeTransform NodeDescriptionGroup;

    public AgeTransform EffectsTable;

    public AgePrimitiveLabel NodeDescriptionLabel;

    public GuiEffectMapper EffectMapper;

    public GuiEffectMapper SpecialEffectMapper;

    public AgeControlScrollView DescriptionScrollView;

    #region Properties

    public NotificationOnSpecialNode NotificationOnSpecialNode
    {
        // Null when the notification is of another type. OnBeginShow asserts against that.
        get { return this.GuiNotification as NotificationOnSpecialNode; }
    }

    #endregion

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        if (this.FirstShow)
        {
            // The scroll position is reset only on first show, so re-showing the same notification
            // keeps where the reader was.
            this.DescriptionScrollView.ResetUp();
        }

        Gui.AssertNotNull(this.NotificationOnSpecialNode);
        this.Bind(this.NotificationOnSpecialNode.SpecialNode);
    }

    protected override void Refresh()
    {
        base.Refresh();
        // Example: a DescriptionGroup of height 120 with bottom margin 10 gives a bottom margin of
        // 130, keeping the node text clear of it.
        this.NodeDescriptionGroup.PixelMarginBottom = this.DescriptionGroup.Height + this.DescriptionGroup.PixelMarginBottom;
    }

    protected override void OnShowLocationCb(GameObject obj = null)
    {
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification);
        // Toggles the notification first, then asks the view to move to the node.
        Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.NotificationOnSpecialNode.GameNode);
    }

    private void Bind(SpecialNode specialNode)
    {
        this.NodeDescriptionLabel.Text = Gui.GetDescription(specialNode.SpecialNodeDefinition.Name);

        // Fresh lists on every bind, so effects from an earlier node never carry over into the
        // mappers.
        List<EffectDescription> effectDescriptionList = new List<EffectDescription>();
        List<EffectDescription> specialEffectDescriptionList = new List<EffectDescription>();

        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
        // The definition's own effects go to EffectMapper. The special descriptors from
        // GuiSpecialNode are parsed with the definition's default class and go to
        // SpecialEffectMapper.
        simulationEffectParser.ParseDescriptorEffectProvider(specialNode.SpecialNodeDefinition, ref effectDescriptionList, null, true, false);

        var guiSpecialNode = new GuiSpecialNode(specialNode);
        simulationEffectParser.ParseSimulationDescriptors(guiSpecialNode.GetSpecialDescriptors(), ref specialEffectDescriptionList,
                                                                specialNode.SpecialNodeDefinition.DefaultClass,
                                                                null, null, true, false,
                                                                0, 1f);

        this.EffectMapper.LoadEffects(effectDescriptionList);
        this.SpecialEffectMapper.LoadEffects(specialEffectDescriptionList);

        // Arranged after both mappers load, so the layout counts every effect row.
        this.EffectsTable.ArrangeChildren();
    }
}
