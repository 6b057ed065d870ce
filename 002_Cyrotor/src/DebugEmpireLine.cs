/*
 * One row of a debug diplomacy list, describing another empire as seen from a center empire. Bind
 * fills the labels and sets whether the four relation buttons are enabled. The button callbacks
 * forward to the client GameObject through SendMessage, and Unbind clears the references so that
 * later callbacks do nothing.
 */
using UnityEngine;

public class DebugEmpireLine : GuiBehaviour
{
    public AgePrimitiveLabel EmpireNameLabel;
    public AgePrimitiveLabel FactionNameLabel;
    public AgePrimitiveLabel RelationStateLabel;
    public AgeControlButton WarButton;
    public AgeControlButton ColdWarButton;
    public AgeControlButton PeaceButton;
    public AgeControlButton AllianceButton;
    /// <summary>
    /// Receiver of every SendMessage call; while it is null, all the callbacks do nothing.
    /// </summary>
    private GameObject client;

    public GuiEmpire CenterGuiEmpire { get; private set; }
    public GuiEmpire OtherGuiEmpire { get; private set; }

    public void Bind(GuiEmpire centerGuiEmpire, GuiEmpire otherGuiEmpire, GameObject client)
    {
        CenterGuiEmpire = centerGuiEmpire;
        OtherGuiEmpire = otherGuiEmpire;
        this.client = client;
        DiplomaticRelationState relationStateWith = CenterGuiEmpire.GetRelationStateWith(OtherGuiEmpire);
        // All four relation buttons are enabled only when the center empire is the local player
        // and the two empires are not allied.
        bool isCenterLocalPlayer = CenterGuiEmpire.Index == Gui.PlayerEmpire.Index;
        bool isRelationAllianced = relationStateWith.Name == DiplomaticRelationState.Names.Major.Alliance;
        this.EmpireNameLabel.Text = Gui.ColorizeText(this.OtherGuiEmpire.LocalizedName, this.OtherGuiEmpire.Color);
        this.FactionNameLabel.Text = Gui.ColorizeText(this.OtherGuiEmpire.GuiFaction.Title, this.OtherGuiEmpire.Color);
        // Drops as many leading characters from the state name's string as
        // "DiplomaticRelationState" has.
        this.RelationStateLabel.Text = relationStateWith.Name.ToString().Substring("DiplomaticRelationState".Length);
        this.WarButton.Enable = isCenterLocalPlayer && !isRelationAllianced;
        this.ColdWarButton.Enable = isCenterLocalPlayer && !isRelationAllianced;
        this.PeaceButton.Enable = isCenterLocalPlayer && !isRelationAllianced;
        this.AllianceButton.Enable = isCenterLocalPlayer && !isRelationAllianced;
    }

    public void Unbind()
    {
        this.CenterGuiEmpire = null;
        this.OtherGuiEmpire = null;
        this.client = null;
    }

    /// <summary>
    /// Sends the other empire, so the receiver knows which empire to recenter on.
    /// </summary>
    private void OnSwapCb(Object obj = null)
    {
        if (this.client != null)
            this.client.SendMessage("OnSwapCenterEmpire", this.OtherGuiEmpire);
    }

    /// <summary>
    /// Passes this line itself, so the receiver can read both CenterGuiEmpire and OtherGuiEmpire.
    /// </summary>
    private void OnWarCb(Object obj = null)
    {
        if (this.client != null)
            this.client.SendMessage("OnChangeStateToWar", this);
    }

    private void OnColdWarCb(Object obj = null)
    {
        if (this.client != null)
            this.client.SendMessage("OnChangeStateToColdWar", this);
    }

    private void OnPeaceCb(Object obj = null)
    {
        if (this.client != null)
            this.client.SendMessage("OnChangeStateToPeace", this);
    }

    private void OnAllianceCb(Object obj = null)
    {
        if (this.client != null)
            this.client.SendMessage("OnChangeStateToAlliance", this);
    }
}
