/*
 * Shows a notification about a change in diplomatic relation with another empire. It has a major
 * layout, with relation icons, both alliance tables and a war-disagreement button, and a simpler
 * minor layout; which one is used depends on whether the other empire is a MajorEmpire. On the
 * very first show, OnBeginShow hides every group so that OnEndShow can reveal them and start their
 * modifiers once the window has appeared; on later shows the groups appear at once. Refresh fills
 * icons, labels and alliance tables from the cached notification, and RefreshPortrait picks
 * between an animated portrait and a still image. OnEndHide releases the portrait binding.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;

public class DiplomaticRelationChangeNotificationWindow : SimpleDescriptionNotificationWindow
{
    /// <summary>
    /// Term name passed to the negotiation modal so that it opens with this term already selected.
    /// </summary>
    public static readonly StaticString RenounceAllianceTermName = "RenounceAlliance";

    /// <summary>
    /// Container for the major-empire layout; it is hidden whenever the other empire is not a
    /// MajorEmpire.
    /// </summary>
    public AgeTransform DetailsGroup;

    /// <summary>
    /// Minor-layout counterpart of DetailsGroup; the code never makes both visible at the same
    /// time.
    /// </summary>
    public AgeTransform DetailsGroupMinor;

    public AgeTransform DidNotAgreeWarButton;

    /// <summary>
    /// Prefab instantiated for each row of both alliance tables.
    /// </summary>
    public Transform MemberLinePrefab;

    public AnimatedPortraitDisplay PortraitDisplay;

    public AgePrimitiveImage PreviousRelationIcon;

    public AgePrimitiveImage PreviousRelationIconMinor;

    public AgePrimitiveLabel PreviousRelationLabel;

    public AgePrimitiveLabel PreviousRelationLabelMinor;

    public AgePrimitiveImage NewRelationIcon;

    public AgePrimitiveImage NewRelationIconMinor;

    public AgePrimitiveLabel NewRelationLabel;

    public AgePrimitiveLabel NewRelationLabelMinor;

    public AgeTransform MyAllianceGroup;

    public AgeTransform MyAllianceTable;

    public AgeTransform TheirAllianceGroup;

    public AgeTransform TheirAllianceTable;

    public AnimatedPortrait AnimatedPortrait { get; set; }

    /// <summary>
    /// Cached cast of GuiNotification, set in both OnBeginShow and Refresh. OnEndShow,
    /// RefreshPortrait and the negotiation callback read it and rely on one of those two having run
    /// first.
    /// </summary>
    private NotificationDiplomaticRelationChange NotificationDiplomaticRelationChange { get; set; }

    #region Methods

    protected override void OnBeginShow(bool instant)
    {
        this.NotificationDiplomaticRelationChange = this.GuiNotification as NotificationDiplomaticRelationChange;
        Gui.Assert(this.NotificationDiplomaticRelationChange != null);
        base.OnBeginShow(instant);
        // First show: hide everything now so that OnEndShow can reveal and animate the groups
        // after the window finishes appearing.
        if (this.FirstShow)
        {
            this.MyAllianceGroup.Visible = false;
            this.TheirAllianceGroup.Visible = false;
            this.DetailsGroup.Visible = false;
            this.DetailsGroupMinor.Visible = false;
        }
        else
        {
            // Later shows: the matching layout is displayed immediately with its modifiers reset
            // rather than played. Each alliance group appears only when it has at least one
            // member.
            if (this.NotificationDiplomaticRelationChange.OtherEmpire is MajorEmpire)
            {
                this.DetailsGroup.Visible = true;
                this.DetailsGroup.ResetAllModifiers(false);
                this.DetailsGroupMinor.Visible = false;
                if (this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Count > 0)
                {
                    this.MyAllianceGroup.Visible = true;
                    this.MyAllianceGroup.ResetAllModifiers(false);
                }
                else
                {
                    this.MyAllianceGroup.Visible = false;
                }

                if (this.NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires.Count > 0)
                {
                    this.TheirAllianceGroup.Visible = true;
                    this.TheirAllianceGroup.ResetAllModifiers(false);
                }
                else
                {
                    this.TheirAllianceGroup.Visible = false;
                }
            }
            else
            {
                this.DetailsGroup.Visible = false;
                this.DetailsGroupMinor.Visible = true;
                this.DetailsGroupMinor.ResetAllModifiers(false);
            }
        }
    }

    /// <summary>
    /// Completes the first-show reveal prepared in OnBeginShow by showing the layout for the other
    /// empire's kind and starting its modifiers. Each alliance group that has members gets the same
    /// treatment. On later shows nothing happens here, because OnBeginShow has already made the
    /// groups visible.
    /// </summary>
    protected override void OnEndShow()
    {
        base.OnEndShow();
        if (this.FirstShow)
        {
            if (this.NotificationDiplomaticRelationChange.OtherEmpire is MajorEmpire)
            {
                this.DetailsGroup.Visible = true;
                this.DetailsGroup.StartAllModifiers();

                if (this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Count > 0)
                {
                    this.MyAllianceGroup.Visible = true;
                    this.MyAllianceGroup.StartAllModifiers();
                }

                if (this.NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires.Count > 0)
                {
                    this.TheirAllianceGroup.Visible = true;
                    this.TheirAllianceGroup.StartAllModifiers();
                }
            }
            else
            {
                this.DetailsGroupMinor.Visible = true;
                this.DetailsGroupMinor.StartAllModifiers();
            }
        }
    }

    /// <summary>
    /// Releases the portrait model bound in RefreshPortrait before the base hide completes.
    /// </summary>
    protected override void OnEndHide()
    {
        this.PortraitDisplay.Unbind();
        base.OnEndHide();
    }

    protected override void Refresh()
    {
        this.NotificationDiplomaticRelationChange = this.GuiNotification as NotificationDiplomaticRelationChange;
        Gui.Assert(this.NotificationDiplomaticRelationChange != null);
        base.Refresh();
        this.RefreshPortrait();

        // Major layout: relation icons and labels plus both alliance tables; the else branch fills
        // only the minor icons and labels.
        if (this.NotificationDiplomaticRelationChange.OtherEmpire is MajorEmpire)
        {
            // Setup previous relation icon and label.
            this.PreviousRelationIcon.Image = Gui.GetTexture(this.NotificationDiplomaticRelationChange.PreviousStateName, Gui.ImageSize.Medium);
            this.PreviousRelationLabel.Text = Gui.GetLocalizedTitle(this.NotificationDiplomaticRelationChange.PreviousStateName);

            // Setup new relation icon and label.
            this.NewRelationIcon.Image = Gui.GetTexture(this.NotificationDiplomaticRelationChange.NewStateName, Gui.ImageSize.Medium);
            this.NewRelationLabel.Text = Gui.GetLocalizedTitle(this.NotificationDiplomaticRelationChange.NewStateName);

            // Setup my alliance table.
            if (this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Count > 0)
            {
                // Reserve one row per alliance member, bind each row through BindMemberLine, then
                // arrange the rows so the table's Height is settled before the group height is
                // computed.
                this.MyAllianceTable.ReserveChildren(this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Count, this.MemberLinePrefab, "MyAllianceMemberLine");
                this.MyAllianceTable.RefreshChildrenIList(this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires, this.BindMemberLine);
                this.MyAllianceTable.ArrangeChildren();
                // The group height covers the table's top offset, its height and its bottom
                // spacing; for example Y 20, Height 90, margin 5 and offset 5 give 120. An empty
                // alliance collapses the group to 0.
                this.MyAllianceGroup.Height = this.MyAllianceTable.Y + this.MyAllianceTable.Height + this.MyAllianceTable.PixelMarginBottom + this.MyAllianceTable.PixelOffsetBottom;
            }
            else
            {
                this.MyAllianceGroup.Height = 0f;
            }

            // Setup their alliance table.
            if (NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires.Count > 0)
            {
                this.TheirAllianceTable.ReserveChildren(this.NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires.Count, this.MemberLinePrefab, "TheirAllianceMemberLine");
                this.TheirAllianceTable.RefreshChildrenIList(this.NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires, this.BindMemberLine);
                this.TheirAllianceTable.ArrangeChildren();
                // Same sizing rule as for the player's alliance group.
                this.TheirAllianceGroup.Height = this.TheirAllianceTable.Y + this.TheirAllianceTable.Height + this.TheirAllianceTable.PixelMarginBottom + this.TheirAllianceTable.PixelOffsetBottom;
            }
            else
            {
                this.TheirAllianceGroup.Height = 0f;
            }
        }
        else
        {
            // Setup previous relation icon and label.
            this.PreviousRelationIconMinor.Image = Gui.GetTexture(this.NotificationDiplomaticRelationChange.PreviousStateName, Gui.ImageSize.Medium);
            this.PreviousRelationLabelMinor.Text = Gui.GetLocalizedTitle(this.NotificationDiplomaticRelationChange.PreviousStateName);

            // Setup new relation icon and label.
            this.NewRelationIconMinor.Image = Gui.GetTexture(this.NotificationDiplomaticRelationChange.NewStateName, Gui.ImageSize.Medium);
            this.NewRelationLabelMinor.Text = Gui.GetLocalizedTitle(this.NotificationDiplomaticRelationChange.NewStateName);
        }

        // Setup the diplomatic term reset (such as resetting an alliance).
        if (this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Count >= 2 && this.NotificationDiplomaticRelationChange.NewStateName == DiplomaticRelationState.Names.Major.War && this.NotificationDiplomaticRelationChange.InitiatorEmpire != null && this.NotificationDiplomaticRelationChange.InitiatorEmpire.Index != Gui.PlayerEmpire.Index && this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Contains(Gui.GuiWrapperProviderService.GetGuiEmpire(this.NotificationDiplomaticRelationChange.InitiatorEmpire)))
        {
            // The button shows only when all of the following hold: the new state is war, the
            // player's alliance has at least two members, and the initiator is a non-null empire
            // other than the player that belongs to that alliance. An example is an ally of the
            // player starting the war. A null initiator, the player as initiator, or an initiator
            // outside the alliance hides the button.
            this.DidNotAgreeWarButton.Visible = true;
        }
        else
        {
            this.DidNotAgreeWarButton.Visible = false;
        }
    }

    /// <summary>
    /// Table callback that binds the row's AllianceMemberLine, when it has one, to the member
    /// empire with centred text; rows without that component are left untouched.
    /// </summary>
    private void BindMemberLine(AgeTransform tableItem, GuiEmpire guiEmpire, int index)
    {
        AllianceMemberLine component = tableItem.GetComponent<AllianceMemberLine>();

        if (component != null)
        {
            component.Bind(guiEmpire, AgeTextAnchor.MiddleCenter);
        }
    }

    /// <summary>
    /// Uses the notification's own image when the other side has alliance members. Otherwise it
    /// uses the faction's animated portrait if its model loads, and falls back to the faction's
    /// mood image. In every branch exactly one of the portrait and the image stays visible.
    /// </summary>
    private void RefreshPortrait()
    {
        GameObject model = this.NotificationDiplomaticRelationChange.GuiFaction.LoadModel();

        if (this.NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires.Count > 0)
        {
            this.PortraitDisplay.AgeTransform.Visible = false;
            this.NotificationImage.AgeTransform.Visible = true;
            this.NotificationImage.Image = this.NotificationDiplomaticRelationChange.GetImage();
        }
        else if (model != null)
        {
            bool playIdle = true;
            this.PortraitDisplay.AgeTransform.Visible = true;
            this.NotificationImage.AgeTransform.Visible = false;
            // The portrait receives the player empire and the other empire as its last two
            // arguments.
            this.PortraitDisplay.Bind(model, null, playIdle, true, null, Gui.PlayerEmpire, this.NotificationDiplomaticRelationChange.OtherEmpire);
        }
        else
        {
            this.PortraitDisplay.AgeTransform.Visible = false;
            this.NotificationImage.AgeTransform.Visible = true;
            this.NotificationImage.Image = this.NotificationDiplomaticRelationChange.GuiFaction.GetImage(Gui.ImageSize.Mood);
        }
    }

    /// <summary>
    /// Opens the negotiation modal against the empire that initiated the change, with the
    /// RenounceAlliance term selected as provider-only. Nothing happens when the initiator is the
    /// player.
    /// </summary>
    private void OnNegotiationScreenCb(GameObject obj = null)
    {
        GuiEmpire otherGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.NotificationDiplomaticRelationChange.InitiatorEmpire);

        if (otherGuiEmpire.Index != Gui.PlayerEmpire.Index)
        {
            var modal = Gui.GuiService.GetWindow<NegotiationModalWindow>();
            modal.Bind(Gui.PlayerGuiEmpire, otherGuiEmpire);
            modal.AutoSelectTerm(DiplomaticRelationChangeNotificationWindow.RenounceAllianceTermName, DiplomaticTerm.ApplicationMethod.ProviderOnly);

            Gui.GuiService.ShowWindow(modal);
            return;
        } 
    }

    #endregion
}
