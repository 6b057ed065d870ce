/*
 * Shows a notification about a step in a diplomatic exchange between two empires, lets the local
 * player pick one of the current term's choices, and posts that pick as an order. OnBeginShow
 * resolves the notification, the exchange, the term definition and both empires, binds the
 * portrait and the relation, then calls RefreshNow, which rebuilds the choice table through
 * BindChoiceItem. Picking a choice posts a non-validating order at once, and validating posts the
 * same order with the validate flag set. OnTicketRaised re-enables the table and dismisses the
 * window once a validated order is processed. OnEndHide unbinds the items and clears Exchange, so
 * a ticket that arrives after hiding stops early.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ContextualDiplomaticExchangeUpdateNotificationWindow : NotificationWindow
{
    private NotificationOnContextualDiplomaticExchange NotificationContextualDiplomaticExchangeUpdated
    {
        get;
        set;
    }

    private ContextualDiplomaticExchange Exchange
    {
        get;
        set;
    }

    private GuiEmpire MyGuiEmpire
    {
        get;
        set;
    }

    private GuiEmpire HisGuiEmpire
    {
        get;
        set;
    }

    /// <summary>
    /// The setter unsubscribes from the previous relation before subscribing to the new one, so
    /// rebinding on every show never stacks AttitudeChange handlers, and assigning null leaves no
    /// subscription.
    /// </summary>
    private DiplomaticRelation DiplomaticRelation
    {
        get
        {
            return this.privateDiplomaticRelation;
        }
        set
        {
            if (this.privateDiplomaticRelation != null)
            {
                this.privateDiplomaticRelation.AttitudeChange -= this.DiplomaticRelation_AttitudeChange;
            }
            this.privateDiplomaticRelation = value;
            if (this.privateDiplomaticRelation != null)
            {
                this.privateDiplomaticRelation.AttitudeChange += this.DiplomaticRelation_AttitudeChange;
            }
        }
    }

    private ContextualDiplomaticTermDefinition CurrentTermDefinition
    {
        get;
        set;
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();
        this.ChoiceTable.StrictVisibility = true;
        // The table starts enabled; RespondToExchange disables it while an order is pending and
        // OnTicketRaised enables it again.
        this.ChoiceTable.Enable = true;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // The notification must be of the contextual exchange type; the cast yields null
        // otherwise, which the assert reports.
        this.NotificationContextualDiplomaticExchangeUpdated = (this.GuiNotification as NotificationOnContextualDiplomaticExchange);
        Gui.AssertNotNull(this.NotificationContextualDiplomaticExchangeUpdated);
        this.Exchange = this.NotificationContextualDiplomaticExchangeUpdated.Exchange;
        // Without an exchange the window hides itself and returns before anything is bound, so
        // nothing below runs for that show.
        if (this.Exchange == null)
        {
            Gui.LogWarning("Trying to show a ContextualDiplomaticExchangeUpdateNotificationWindow without any exchange.");
            Gui.GuiService.HideWindow(this, false);
            return;
        }
        ContextualDiplomaticTermDefinition currentTermDefinition;
        // TryGetValue leaves the definition null for an unknown term name; Refresh then hides the
        // whole choice group.
        Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false).TryGetValue(this.NotificationContextualDiplomaticExchangeUpdated.CurrentTermName, out currentTermDefinition);
        this.CurrentTermDefinition = currentTermDefinition;
        // Seeds the selection from the choice the exchange already stores, so reopening the window
        // shows the earlier pick.
        this.selectedChoice = this.Exchange.SelectedChoiceName;
        // FirstEmpireIsActive decides which side of the exchange is "mine". The relation below is
        // read from the other empire's foreign affairs toward me, so the mood circle shows his
        // attitude toward me.
        if (this.NotificationContextualDiplomaticExchangeUpdated.FirstEmpireIsActive)
        {
            this.MyGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Exchange.FirstEmpire);
            this.HisGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Exchange.SecondEmpire);
        }
        else
        {
            this.MyGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Exchange.SecondEmpire);
            this.HisGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Exchange.FirstEmpire);
        }
        DepartmentOfForeignAffairs hisForeignAffairs = this.HisGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
        this.DiplomaticRelation = hisForeignAffairs.GetDiplomaticRelation(this.MyGuiEmpire.Empire);
        this.BindPortrait();
        this.NotificationDescription.TintColor = this.HisGuiEmpire.Color;
        // The typewriter is set up only on a first show. Each such setup uses the current delay
        // and then adds the 0.2 increment, so with delay starting at 0 the first setup gets 0 and
        // the next gets 0.2.
        if (base.FirstShow)
        {
            this.DescriptionTypewriter.SetupModifier(this.NotificationDescription.Text, 0, 50f);
            this.DescriptionTypewriter.StartDelay = this.delay;
            this.delay += this.increment;
        }
        if (this.NotificationContextualDiplomaticExchangeUpdated.LastChoice != null)
        {
            this.LastChoiceEffectsScrollView.AgeTransform.Visible = true;
            this.LastChoiceEffectsDescription.Text = this.NotificationContextualDiplomaticExchangeUpdated.LastChoice.GetEffectDescriptions(this.Exchange, this.HisGuiEmpire.Empire, this.MyGuiEmpire.Empire, this.Exchange.GetContext());
            // Three lines or fewer are stretched to the scroll view's height and centred. Longer
            // text grows to fit its content and is anchored top-left so it scrolls.
            if (this.LastChoiceEffectsDescription.TextLines.Count <= 3)
            {
                this.LastChoiceEffectsDescription.AdjustHeightToContent = false;
                this.LastChoiceEffectsDescription.AgeTransform.Height = this.LastChoiceEffectsScrollView.AgeTransform.Height;
                this.LastChoiceEffectsDescription.Alignement = AgeTextAnchor.MiddleCenter;
            }
            else
            {
                this.LastChoiceEffectsDescription.AdjustHeightToContent = true;
                this.LastChoiceEffectsDescription.Alignement = AgeTextAnchor.UpperLeft;
            }
        }
        else
        {
            this.LastChoiceEffectsScrollView.AgeTransform.Visible = false;
        }
        // Re-arranges after the effects panel may have been shown or hidden, so the message layout
        // matches.
        this.MessagePanelContentGroup.ArrangeChildren(false);
        this.EmpireInfoPanel.Bind(this.HisGuiEmpire, this.MyGuiEmpire);
        this.RefreshNow();
        // Runs after RefreshNow rebuilt the items, to turn on only the toggle whose choice name
        // matches the stored selection. It is skipped when choices are hidden or nothing is
        // selected.
        if (this.ChoiceGroup.Visible && !string.IsNullOrEmpty(this.selectedChoice))
        {
            foreach (ContextualDiplomaticTermChoiceItem contextualDiplomaticTermChoiceItem in this.ChoiceTable.GetChildren<ContextualDiplomaticTermChoiceItem>(true))
            {
                if (contextualDiplomaticTermChoiceItem != null && contextualDiplomaticTermChoiceItem.Choice != null)
                {
                    contextualDiplomaticTermChoiceItem.Toggle.State = (contextualDiplomaticTermChoiceItem.Choice.Name == this.selectedChoice);
                }
            }
        }
        // Restarts the typewriter on a first show, or when a previous animation did not finish.
        if (base.FirstShow || !this.DescriptionTypewriter.Completed)
        {
            this.DescriptionTypewriter.StartAnimation();
        }
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();
        // The mood dialogue plays only on a first show, and only when the portrait, its lip sync
        // and the notification are all present.
        if (this.PortraitDisplay != null && this.PortraitDisplay.Portrait != null && this.PortraitDisplay.Portrait.LipSync != null && this.GuiNotification != null && base.FirstShow)
        {
            ((DiplomaticPortraitLipSync)this.PortraitDisplay.Portrait.LipSync).PlayDialogue(DiplomaticDialogueType.Mood, true, false, DiplomaticLipSyncAttitudeType.Unset);
        }
    }

    /// <summary>
    /// Unbinds every choice item, including hidden ones. Clearing Exchange makes OnTicketRaised
    /// return early for any order still pending.
    /// </summary>
    protected override void OnEndHide()
    {
        foreach (ContextualDiplomaticTermChoiceItem contextualDiplomaticTermChoiceItem in this.ChoiceTable.GetChildren<ContextualDiplomaticTermChoiceItem>(true))
        {
            contextualDiplomaticTermChoiceItem.Unbind();
        }
        this.Exchange = null;
        this.EmpireInfoToggle.State = false;
        this.EmpireInfoPanel.Hide(true);
        this.EmpireInfoPanel.Unbind();
        this.PortraitDisplay.Unbind();
        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();
        this.ChoiceGroup.Visible = true;
        // Choices are hidden when there is no definition, when it has no choices, or when the
        // exchange has moved past the term this notification was raised for.
        if (this.CurrentTermDefinition == null || this.CurrentTermDefinition.Choices.Length == 0 || this.CurrentTermDefinition.Name != this.Exchange.CurrentTermName)
        {
            this.ChoiceGroup.Visible = false;
        }
        else
        {
            // The title asks how to react when a previous choice exists, and asks for a decision
            // otherwise.
            if (this.NotificationContextualDiplomaticExchangeUpdated.LastChoice != null)
            {
                this.ChoiceTitle.Text = Gui.Localize("%NotificationContextualDiplomaticExchangeUpdateHowReactTitle");
            }
            else
            {
                this.ChoiceTitle.Text = Gui.Localize("%NotificationContextualDiplomaticExchangeUpdateMakeDecisionTitle");
            }
            ContextualDiplomaticTermChoice choice = this.CurrentTermDefinition.GetChoice(this.selectedChoice);
            // A selected choice that leads to a further term gets the decision text naming the
            // other leader. No selection, or a choice with no resulting term, gets the reaction
            // text. OnChoiceSelected applies the same rule.
            if (choice == null || choice.ResultingTermDefinition == null)
            {
                this.ChoiceDescription.Text = Gui.Localize("%NotificationContextualDiplomaticExchangeUpdateHowReactDescription");
            }
            else
            {
                this.ChoiceDescription.Text = Gui.Localize("%NotificationContextualDiplomaticExchangeUpdateMakeDecisionDescription", new object[]
                {
                this.HisGuiEmpire.GetLeaderName(this.MyGuiEmpire.Empire, false, true, true, false, "%EmpireYouTitle")
                });
            }
            this.ChoiceTable.IsTable = true;
            // Reserves one item per choice, then binds each choice to its item through
            // BindChoiceItem.
            this.ChoiceTable.ReserveChildren(this.CurrentTermDefinition.Choices.Length, this.EventChoiceItemPrefab, "Item");
            this.ChoiceTable.RefreshChildrenArray<ContextualDiplomaticTermChoice>(this.CurrentTermDefinition.Choices, new AgeTransform.RefreshTableItem<ContextualDiplomaticTermChoice>(this.BindChoiceItem));
            this.ChoiceTable.ArrangeChildren(false);
            this.ChoiceScrollView.OnPositionRecomputed();
            // A single choice drops table layout and is centred horizontally instead of placed in
            // a cell.
            if (this.CurrentTermDefinition.Choices.Length == 1)
            {
                this.ChoiceTable.IsTable = false;
                this.ChoiceTable.CenterOnParentHorizontally();
            }
        }
        this.RefreshMoodCircle();
        this.RefreshButtons();
    }

    /// <summary>
    /// Fills the status icon and tooltip from the relation state's name, and the attitude label
    /// from the other empire's attitude toward mine. Annotations are joined with newlines in the
    /// tooltip.
    /// </summary>
    private void RefreshMoodCircle()
    {
        this.DiplomaticStatusIcon.Image = Gui.GetTexture(this.DiplomaticRelation.State.Name, Gui.ImageSize.Medium, null);
        this.DiplomaticStatusIcon.AgeTransform.AgeTooltip.Content = Gui.GetLocalizedDescription(this.DiplomaticRelation.State.Name);
        this.AttitudeLabel.Text = this.HisGuiEmpire.GetLocalizedAttitudeNameWith(this.MyGuiEmpire.Empire);
        this.AttitudeLabel.AgeTransform.AgeTooltip.Content = string.Join("\n", this.HisGuiEmpire.GetLocalizedAttitudeAnnotationsWith(this.MyGuiEmpire.Empire));
    }

    private void BindPortrait()
    {
        // When the faction model loads, it drives an animated portrait with lip sync and the
        // static image is hidden. Otherwise the static image stays visible.
        GameObject gameObject = this.HisGuiEmpire.GuiFaction.LoadModel(false);
        if (gameObject != null)
        {
            bool lipSync = true;
            this.PortraitDisplay.Bind(gameObject, null, lipSync, true, null, this.MyGuiEmpire.Empire, this.HisGuiEmpire.Empire);
            this.NotificationImage.AgeTransform.Visible = false;
        }
        else
        {
            this.NotificationImage.AgeTransform.Visible = true;
        }
    }

    private void RefreshButtons()
    {
        // Validate is offered only while the exchange still sits on the term this notification is
        // about. For example, a notification for term A on an exchange that has moved to term B
        // hides Validate and shows Dismiss. Exactly one of the two buttons is visible.
        this.ValidateButton.Visible = (!string.IsNullOrEmpty(this.Exchange.CurrentTermName) && this.Exchange.CurrentTermName == this.NotificationContextualDiplomaticExchangeUpdated.CurrentTermName);
        this.ValidateButton.Enable = true;
        this.DismissButton.Visible = !this.ValidateButton.Visible;
        this.DismissButton.Enable = true;
    }

    private void RespondToExchange(bool validate)
    {
        // The order carries the exchange GUID, the notification's term name and the current
        // selection. validate is false for a plain selection and true for confirmation.
        OrderRespondToContextualDiplomaticExchange order = new OrderRespondToContextualDiplomaticExchange(this.Exchange.GUID, this.NotificationContextualDiplomaticExchangeUpdated.CurrentTermName, this.selectedChoice, validate, string.Empty);
        Ticket ticket;
        Gui.GetActivePlayerController().PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnTicketRaised));
        // Input is locked until OnTicketRaised answers, so a second order cannot be posted from
        // this table meanwhile.
        this.ChoiceTable.Enable = false;
        this.ValidateButton.Enable = false;
    }

    private void OnTicketRaised(object sender, TicketRaisedEventArgs e)
    {
        // The table is re-enabled whatever the outcome, even after the window was hidden. The
        // Validate button comes back only through RefreshButtons, which needs the exchange.
        this.ChoiceTable.Enable = true;
        if (this.Exchange == null)
        {
            return;
        }
        this.RefreshButtons();
        // Only a processed order updates the selection from the order, and only a processed
        // validating order dismisses the window.
        if (e.Result != PostOrderResponse.Processed)
        {
            return;
        }
        OrderRespondToContextualDiplomaticExchange orderRespondToContextualDiplomaticExchange = e.Order as OrderRespondToContextualDiplomaticExchange;
        Gui.AssertNotNull(orderRespondToContextualDiplomaticExchange);
        this.selectedChoice = orderRespondToContextualDiplomaticExchange.ChoiceName;
        if (orderRespondToContextualDiplomaticExchange.Validate)
        {
            this.OnDismissCb(null);
        }
    }

    private void BindChoiceItem(AgeTransform tableItem, ContextualDiplomaticTermChoice choice, int index)
    {
        ContextualDiplomaticTermChoiceItem component = tableItem.GetComponent<ContextualDiplomaticTermChoiceItem>();
        if (component != null)
        {
            Empire empire = Gui.PlayerEmpire;
            // The opponent is whichever exchange empire is not Gui.PlayerEmpire.
            component.Bind(this.Exchange, choice, empire, (empire == this.Exchange.FirstEmpire) ? this.Exchange.SecondEmpire : this.Exchange.FirstEmpire, this.Exchange.GetContext(), base.gameObject, index);
        }
    }

    /// <summary>
    /// Records the pick, updates the description, and sets each visible item's toggle so only the
    /// clicked one stays on. It then sends a non-validating order so the exchange stores the
    /// selection.
    /// </summary>
    private void OnChoiceSelected(ContextualDiplomaticTermChoiceItem choiceItem)
    {
        this.selectedChoice = choiceItem.Choice.Name;
        if (choiceItem.Choice.ResultingTermDefinition == null)
        {
            this.ChoiceDescription.Text = Gui.Localize("%NotificationContextualDiplomaticExchangeUpdateHowReactDescription");
        }
        else
        {
            this.ChoiceDescription.Text = Gui.Localize("%NotificationContextualDiplomaticExchangeUpdateMakeDecisionDescription", new object[]
            {
            this.HisGuiEmpire.GetLeaderName(this.MyGuiEmpire.Empire, false, true, true, false, "%EmpireYouTitle")
            });
        }
        for (int i = 0; i < this.ChoiceTable.Children.Count; i++)
        {
            AgeTransform ageTransform = this.ChoiceTable.Children[i];
            if (ageTransform != null)
            {
                if (ageTransform.Visible)
                {
                    ContextualDiplomaticTermChoiceItem component = ageTransform.GetComponent<ContextualDiplomaticTermChoiceItem>();
                    if (component != null)
                    {
                        component.Toggle.State = (component == choiceItem);
                    }
                }
            }
        }
        this.RefreshButtons();
        this.RespondToExchange(false);
    }

    private void OnValidateCb(GameObject obj = null)
    {
        this.RespondToExchange(true);
    }

    /// <summary>
    /// Posts two orders in sequence: the selection, then the validation of that selection.
    /// </summary>
    private void OnChoiceDoubleClick(ContextualDiplomaticTermChoiceItem choiceItem)
    {
        this.OnChoiceSelected(choiceItem);
        this.OnValidateCb(null);
    }

    /// <summary>
    /// The info panel simply follows the toggle's state.
    /// </summary>
    private void OnEmpireInfoCb(GameObject obj = null)
    {
        if (this.EmpireInfoToggle.State)
        {
            this.EmpireInfoPanel.Show();
            return;
        }
        this.EmpireInfoPanel.Hide();
    }

    /// <summary>
    /// An attitude change only refreshes the mood circle; choices and buttons are left as they are.
    /// </summary>
    private void DiplomaticRelation_AttitudeChange(object sender, EventArgs e)
    {
        this.RefreshMoodCircle();
    }

    public AnimatedPortraitDisplay PortraitDisplay;

    public AgeModifierTypewriter DescriptionTypewriter;

    public AgeTransform MessagePanelContentGroup;

    public AgeControlScrollView LastChoiceEffectsScrollView;

    public AgePrimitiveLabel LastChoiceEffectsDescription;

    public AgeTransform ChoiceGroup;

    public AgePrimitiveLabel ChoiceTitle;

    public AgePrimitiveLabel ChoiceDescription;

    public AgeControlScrollView ChoiceScrollView;

    public AgeTransform ChoiceTable;

    public Transform EventChoiceItemPrefab;

    public AgePrimitiveImage DiplomaticStatusIcon;

    public AgePrimitiveLabel AttitudeLabel;

    public AgeControlToggle EmpireInfoToggle;

    public NegotiationEmpireInfoPanel EmpireInfoPanel;

    public AgeControlButton ValidateButton;

    private DiplomaticRelation privateDiplomaticRelation;

    private int numberOfChoices;

    /// <summary>
    /// Name of the chosen option. It is seeded from the exchange, changed by selection and by
    /// processed tickets, and sent in every order.
    /// </summary>
    private StaticString selectedChoice;

    /// <summary>
    /// Start delay for the description typewriter. It grows by increment at each first-show setup
    /// and is never reset here.
    /// </summary>
    private float delay;

    private float increment = 0.2f;
}
