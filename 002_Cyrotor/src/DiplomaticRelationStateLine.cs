/*
 * Refreshes one line of a relation list: the relation state's name selects both the medium icon
 * and the localized tooltip text, and the label shows the other empire's leader name as seen by
 * the watching empire.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class DiplomaticRelationStateLine : GuiBehaviour
{
    public AgePrimitiveImage RelationStateIcon;
    public AgePrimitiveLabel EmpireNameLabel;
    public AgeTooltip RelationTooltip;

    public void Refresh(GuiEmpire watchingGuiEmpire, GuiEmpire otherGuiEmpire, DiplomaticRelationState relationState)
    {
        this.RelationStateIcon.Image = Gui.GetTexture(relationState.Name, Gui.ImageSize.Medium, null);
        this.EmpireNameLabel.Text = otherGuiEmpire.GetLeaderName(watchingGuiEmpire.Empire, false, true, true, false, "%EmpireYouTitle");
        this.RelationTooltip.Content = Gui.GetLocalizedDescription(relationState.Name);
    }
}
