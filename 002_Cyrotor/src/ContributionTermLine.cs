/*
 * Shows one diplomatic term as a row in a negotiation, and for resource terms lets the player pick
 * an amount with the minus and plus buttons or by typing it. Bind lays out the row, loads the
 * amount from the term and starts UpdateQuantityCoroutine. Button clicks change CurrentQuantity at
 * once but only flag the change, and the coroutine sends "OnChangeTermLineQuantity" to the client
 * after the clicks pause. Typed values are clamped and checked when the field loses focus and are
 * sent at once. RefreshContent rebuilds the name, the consequences tooltip and the button dimming
 * from GuiTerm and CurrentQuantity.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class ContributionTermLine : TermLine
{
    /// <summary>
    /// Lowest amount a resource term may offer; the minus button, the clamp and the validity check
    /// all enforce it.
    /// </summary>
    public static readonly float MinimumQuantity = 1f;
    /// <summary>
    /// Seconds of quiet after the last minus or plus click before the coroutine notifies the
    /// client.
    /// </summary>
    public static readonly float DelayBeforeUpdateQuantity = 0.5f;
    public AgeTransform NameGroup;
    public AgeTransform ConsequencesIcon;
    public AgeTransform QuantityGroup;
    public AgeControlTextField QuantityTextField;
    public AgeControlButton QuantityMinusButton;
    public AgeControlButton QuantityPlusButton;
    private float currentQuantity;
    /// <summary>
    /// Set by the minus and plus buttons and cleared by UpdateQuantityCoroutine once the client has
    /// been notified.
    /// </summary>
    private bool quantityHasChanged;
    /// <summary>
    /// Seconds since the last button click, advanced in 0.1 steps by the coroutine and reset to
    /// zero on each click.
    /// </summary>
    private float timer;

    public ContributionTermLine() { }

    // Properties
    public float CurrentQuantity
    {
        get
        {
            return this.currentQuantity;
        }

        set
        {
            // Only resource terms store an amount; other categories are forced to zero and leave
            // the text field alone.
            Gui.AssertNotNull(GuiTerm);
            if (GuiTerm.Category == GuiDiplomaticTerm.TermCategoryResource)
            {
                currentQuantity = value;
                // The field shows the floored value, so 12.7 is shown as "12" while the float
                // keeps 12.7.
                QuantityTextField.ReplaceInputText(Mathf.FloorToInt(CurrentQuantity).ToString());
                RefreshContent();
            }
            else
            {
                currentQuantity = 0f;
            }
        }
    }

    // Methods
    public override void Bind(GameObject client, IGuiDiplomaticTerm guiDiplomaticTerm, bool showAIPreview)
    {
        // Everything below reads GuiTerm, so the base binding runs first.
        base.Bind(client, guiDiplomaticTerm, showAIPreview);
        if (GuiTerm.ApplicationMethod == DiplomaticTerm.ApplicationMethod.Symmetrical)
        {
            NameGroup.Arrangement = AgeTableArrangement.Right;
        }
        else
        {
            NameGroup.Arrangement = AgeTableArrangement.Left;
        }
        QuantityGroup.Visible = GuiTerm.IsQuantified;
        CurrentQuantity = GuiTerm.Amount;
        // Reserves room on the right of the name for the cost label and its margins, e.g. 4 + 60 +
        // 4 = 68 pixels.
        NameLabel.AgeTransform.PixelMarginRight = CostLabel.AgeTransform.PixelMarginRight + CostLabel.AgeTransform.Width + CostLabel.AgeTransform.PixelMarginLeft;
        if (QuantityGroup.Visible)
        {
            // When the quantity controls are shown their width is added too, e.g. 68 + (2 + 80 +
            // 2) = 152 pixels.
            NameLabel.AgeTransform.PixelMarginRight += QuantityGroup.PixelMarginRight + QuantityGroup.Width + QuantityGroup.PixelMarginLeft;
        }
        this.RefreshContent();
        // Clears any pending change left from an earlier binding so the coroutine does not send a
        // stale notification.
        this.quantityHasChanged = false;
        // Started by name; the coroutine runs only while this row stays visible.
        base.StartCoroutine("UpdateQuantityCoroutine");
    }

    public void RefreshContent()
    {
        // Logs an error and returns if no term is bound.
        if (GuiTerm == null)
        {
            Gui.LogError("No ContractTerm bound to the ContributionTermLine");
            return;
        }
        RefreshNameLabel();
        RefreshConsequences();
        NameGroup.ArrangeChildren(false);
        // The buttons are dimmed to half alpha at their limits; with stock 10 and quantity 1 the
        // minus button is dimmed and the plus button is not.
        if (GuiTerm.Category == GuiDiplomaticTerm.TermCategoryResource)
        {
            if (GuiTerm.ResourceStockValue > 0f)
            {
                QuantityMinusButton.AgeTransform.Alpha = (CurrentQuantity > MinimumQuantity) ? 1f : 0.5f;
                QuantityPlusButton.AgeTransform.Alpha = (CurrentQuantity < GuiTerm.ResourceStockValue) ? 1f : 0.5f;
            }
            else
            {
                // With no stock at all, both buttons stay dimmed.
                QuantityMinusButton.AgeTransform.Alpha = 0.5f;
                QuantityPlusButton.AgeTransform.Alpha = 0.5f;
            }
        }
    }

    protected override void RefreshNameLabel()
    {
        NameLabel.Text = GuiTerm.Title;
        if (GuiTerm.Category == GuiDiplomaticTerm.TermCategoryResource)
        {
            // Appends the stock left after this offer, e.g. stock 50 and quantity 12 give 38 in
            // parentheses.
            NameLabel.Text += string.Format(" ({0})", Gui.FormatAmount(GuiTerm.ResourceStockValue - CurrentQuantity, true, true, false));
        }
    }

    protected override string GetCostString()
    {
        return "(" + base.GetCostString() + ")";
    }

    protected override void RefreshConsequences()
    {
        // The tooltip starts hidden and is shown only if one of the term-type branches below
        // produces a description.
        if (ConsequencesIcon != null)
        {
            ConsequencesIcon.Visible = false;

            GuiDiplomaticTerm guiDiplomaticTerm = GuiTerm as GuiDiplomaticTerm;
            if (guiDiplomaticTerm != null)
            {
                string empireWhichReceievesAlliesNames = string.Empty;
                string empireWhichProposesAlliesNames = string.Empty;
                string description = string.Empty;
                // Tooltip class and target change only for faction pacts, which use a rich
                // consequences tooltip.
                string tooltipClass = "Simple";
                object content = null;
                if (guiDiplomaticTerm.Term is DiplomaticTermDeclareWar)
                {
                    // For war declarations, lists the allies of each side who would be drawn in,
                    // receiver first, separated by a blank line when both are present.
                    empireWhichReceievesAlliesNames = this.GetAlliesNames(guiDiplomaticTerm.Term.EmpireWhichReceives);
                    empireWhichProposesAlliesNames = this.GetAlliesNames(guiDiplomaticTerm.Term.EmpireWhichProposes);
                    if (!string.IsNullOrEmpty(empireWhichReceievesAlliesNames))
                    {
                        description += Gui.Localize(
                            "%NegotiationModalWindowWarConsequencesReceiverDescription",
                            empireWhichReceievesAlliesNames);
                    }

                    if (!string.IsNullOrEmpty(empireWhichProposesAlliesNames))
                    {
                        if (!string.IsNullOrEmpty(description))
                        {
                            description += "\r\n\n";
                        }
                        description += Gui.Localize(
                            "%NegotiationModalWindowWarConsequencesProposerDescription",
                            empireWhichProposesAlliesNames);
                    }
                }
                else if (guiDiplomaticTerm.Term is DiplomaticTermAlliance)
                {
                    IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
                    string empireWhichReceievesEnemiesNames = string.Empty;
                    // Goes through every war the receiving empire takes part in and collects the
                    // empires of the opposite group.
                    foreach (WarInstance warInstance in diplomaticWarRepositoryService)
                    {
                        WarGroup.Role warEmpireRole = warInstance.GetRole(guiDiplomaticTerm.Term.EmpireWhichReceives);
                        if (warEmpireRole != WarGroup.Role.None)
                        {
                            // If the receiver is the attacker, the defender group is listed; for
                            // any other role the attacker group is listed.
                            WarGroup warGroup = warEmpireRole != WarGroup.Role.Attacker ? warInstance.AttackerGroup : warInstance.DefenderGroup;
                            foreach (WarEmpire warEmpire in warGroup)
                            {
                                GuiEmpire guiEmpireProposingAllied = Gui.GuiWrapperProviderService.GetGuiEmpire(warEmpire.Empire);
                                empireWhichReceievesEnemiesNames = empireWhichReceievesEnemiesNames + "\n- " + guiEmpireProposingAllied.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(empireWhichReceievesEnemiesNames))
                    {
                        string key = guiDiplomaticTerm.Term is DiplomaticTermAlliance_JoinAlliance ? "%NegotiationModalWindowJoinAllianceConsequencesDescription" : "%NegotiationModalWindowProposeAllianceConsequencesDescription";
                        description = Gui.Localize(key, empireWhichReceievesEnemiesNames);
                    }
                }
                else if (guiDiplomaticTerm.Term is DiplomaticTermFactionPact)
                {
                    // Picks whichever party is not the player: the receiver when the player
                    // proposes, otherwise the proposer.
                    Empire empireWhichIsNotAFaction = (Gui.PlayerEmpire.Index == guiDiplomaticTerm.Term.EmpireWhichProposes.Index) ? guiDiplomaticTerm.Term.EmpireWhichReceives : guiDiplomaticTerm.Term.EmpireWhichProposes;
                    GuiDiplomaticConsequences diplomaticConsequences = new GuiDiplomaticConsequences(guiDiplomaticTerm.Term, empireWhichIsNotAFaction);
                    string factionPactUpkeepString = this.GetFactionPactUpkeepString();
                    // Only when there is an upkeep to report does the tooltip use the consequences
                    // object as its target.
                    if (!string.IsNullOrEmpty(factionPactUpkeepString))
                    {
                        tooltipClass = "DiplomaticConsequences";
                        content = diplomaticConsequences;
                        description = Gui.Localize("%NegotiationModalWindowFactionPactConsequencesDescription", Gui.HighlightText(factionPactUpkeepString));
                    }
                }
                else if (guiDiplomaticTerm.Term is DiplomaticTermStarSystemExchange)
                {
                    var colonizedStarSystemRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
                    Gui.AssertNotNull(colonizedStarSystemRepository);
                    var termStarSystemExchange = (DiplomaticTermStarSystemExchange)guiDiplomaticTerm.Term;
                    ColonizedStarSystem colonizedStarSystem = colonizedStarSystemRepository.GetValue(termStarSystemExchange.ColonizedStarSystemGUID);
                    if (colonizedStarSystem != null)
                    {
                        var hasTradeCompany = false;
                        // Stops at the first improvement that is a trade company headquarters or
                        // subsidiary.
                        for (int i = 0; i < colonizedStarSystem.StarSystemImprovements.Count; i++)
                        {
                            if (colonizedStarSystem.StarSystemImprovements[i].StarSystemImprovementDefinition is TradeCompanyHeadquartersStarSystemImprovementDefinition)
                            {
                                hasTradeCompany = true;
                                break;
                            }
                            if (colonizedStarSystem.StarSystemImprovements[i].StarSystemImprovementDefinition is TradeCompanySubsidiaryStarSystemImprovementDefinition)
                            {
                                hasTradeCompany = true;
                                break;
                            }
                        }

                        if (hasTradeCompany)
                        {
                            description = Gui.Localize("%NegotiationModalWindowExchangeSystemTradingCompanyConsequencesDescription");
                        }
                    }
                }
                if (!string.IsNullOrEmpty(description))
                {
                    ConsequencesIcon.Visible = true;
                    ConsequencesIcon.AgeTooltip.Class = tooltipClass;
                    ConsequencesIcon.AgeTooltip.Content = description;
                    ConsequencesIcon.AgeTooltip.Target = content;
                }
                else
                {
                    // With no description, the tooltip data is released and the icon stays hidden.
                    ConsequencesIcon.AgeTooltip.ReleaseData();
                }
            }
        }
    }

    /// <summary>
    /// Lists every other member of the empire's alliance, each on a new line after "- "; an
    /// alliance of fewer than two empires, or none, gives an empty string.
    /// </summary>
    private string GetAlliesNames(Empire empire)
    {
        var allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
        Alliance alliance = allianceRepositoryService.FindAllianceOf(empire);
        if (alliance != null && alliance.EmpireCount >= 2)
        {
            string alliesNames = string.Empty;
            foreach (AllianceEmpire allianceEmpire in alliance)
            {
                if (allianceEmpire.Empire.Index != empire.Index)
                {
                    GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(allianceEmpire.Empire);
                    alliesNames = alliesNames + "\n- " + guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
                }
            }
            return alliesNames;
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Checks the text as it is typed, which only colours it and sets the tooltip; nothing is
    /// committed here.
    /// </summary>
    private void OnChangeQuantityCb(GameObject obj)
    {
        this.CheckQuantityValidity();
    }

    private void OnQuantityFocusGainCb(GameObject obj)
    {
        // Clears the field and left-aligns it while the player types a new amount.
        QuantityTextField.Label.Alignement = AgeTextAnchor.MiddleLeft;
        QuantityTextField.ReplaceInputText(string.Empty);
    }

    /// <summary>
    /// Commits the typed amount and restores the white, centred look.
    /// </summary>
    private void OnQuantityFocusLostCb(GameObject obj)
    {
        if (GuiTerm == null || GuiTerm.Category != GuiDiplomaticTerm.TermCategoryResource)
        {
            return;
        }
        ChangeQuantityIfValid();
        QuantityTextField.Label.TintColor = Color.white;
        QuantityTextField.Label.Alignement = AgeTextAnchor.MiddleCenter;
    }

    private void OnValidateQuantityCb(GameObject obj)
    {
        // Clears the focused control, taking focus away from the quantity field.
        AgeManager.Instance.FocusedControl = null;
    }

    /// <summary>
    /// Clamps the text first, so an out-of-range number is replaced by the nearest allowed value
    /// before the check. A valid value is stored and sent to the client at once, with no delay;
    /// otherwise the current amount is shown again.
    /// </summary>
    private void ChangeQuantityIfValid()
    {
        this.ClampEnteredQuantity();
        if (this.CheckQuantityValidity())
        {
            float fEnteredQuantity;
            float.TryParse(QuantityTextField.Label.Text, out fEnteredQuantity);
            this.CurrentQuantity = fEnteredQuantity;
            if (client != null)
            {
                client.SendMessage("OnChangeTermLineQuantity", this);
            }
        }
        else
        {
            QuantityTextField.ReplaceInputText(Mathf.FloorToInt(this.CurrentQuantity).ToString());
        }
    }

    /// <summary>
    /// Only the first matching rule applies: non-numeric text restores the current amount,
    /// below-minimum becomes 1, above-stock becomes the floored stock, and too much for the
    /// receiver becomes its remaining room. For example, with stock 50, receiver stock 90 and
    /// receiver max 100, typing 30 becomes 10.
    /// </summary>
    private void ClampEnteredQuantity()
    {
        float fEnteredQuantity;
        bool validFloat = float.TryParse(QuantityTextField.Label.Text, out fEnteredQuantity);
        if (!validFloat)
        {
            QuantityTextField.ReplaceInputText(Mathf.FloorToInt(this.CurrentQuantity).ToString());
        }
        else if (fEnteredQuantity < MinimumQuantity)
        {
            QuantityTextField.ReplaceInputText(MinimumQuantity.ToString());
        }
        else if (fEnteredQuantity > GuiTerm.ResourceStockValue)
        {
            QuantityTextField.ReplaceInputText(Mathf.FloorToInt(GuiTerm.ResourceStockValue).ToString());
        }
        else if (GuiTerm.OtherEmpireResourceStockValue + fEnteredQuantity > GuiTerm.OtherEmpireResourceMaxValue)
        {
            QuantityTextField.ReplaceInputText(Mathf.FloorToInt(GuiTerm.OtherEmpireResourceMaxValue - GuiTerm.OtherEmpireResourceStockValue).ToString());
        }
    }

    /// <summary>
    /// Returns true only for a resource term whose text parses and lies between the minimum, our
    /// stock and the receiver's free room; each failure leaves the text red with a localized reason
    /// in the tooltip.
    /// </summary>
    private bool CheckQuantityValidity()
    {
        if (GuiTerm == null || GuiTerm.Category != GuiDiplomaticTerm.TermCategoryResource)
        {
            return false;
        }

        // Check the content of the entered quantity
        float fEnteredQuantity;
        bool validFloat = float.TryParse(QuantityTextField.Label.Text, out fEnteredQuantity);
        // Red is set up front and reset to white only on success, so every early return leaves the
        // text red.
        QuantityTextField.Label.TintColor = Color.red;
        // Empty text gets its own message even though it also fails to parse.
        if (QuantityTextField.Label.Text.Trim().Length == 0)
        {
            QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityCannotBeEmpty";
            return false;
        }
        if (!validFloat)
        {
            QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityContainsInvalidChars";
            return false;
        }

        if (fEnteredQuantity < MinimumQuantity)
        {
            // Below-minimum amounts use the same tooltip key as an empty entry.
            QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityCannotBeEmpty";
            return false;
        }

        if (fEnteredQuantity > GuiTerm.ResourceStockValue)
        {
            QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityHigherThanStock";
            return false;
        }

        if (GuiTerm.OtherEmpireResourceStockValue + fEnteredQuantity > GuiTerm.OtherEmpireResourceMaxValue)
        {
            QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityHigherThanMax";
            return false;
        }

        QuantityTextField.Label.TintColor = Color.white;
        QuantityTextField.AgeTransform.AgeTooltip.Content = null;
        return true;
    }

    private void OnQuantityMinusCb(GameObject obj)
    {
        // Steps down by one only if the result stays at or above the minimum.
        if (CurrentQuantity - 1f >= MinimumQuantity)
        {
            CurrentQuantity--;
            quantityHasChanged = true;
            // Restarting the timer delays the client notification until the clicks stop.
            timer = 0f;
        }
    }

    private void OnQuantityPlusCb(GameObject obj)
    {
        float fCurrentOfferedQuantity = CurrentQuantity + 1f;
        // Steps up by one only if we still have that much stock and the receiver stays within its
        // maximum.
        if (fCurrentOfferedQuantity <= GuiTerm.ResourceStockValue
            && GuiTerm.OtherEmpireResourceStockValue + fCurrentOfferedQuantity <= GuiTerm.OtherEmpireResourceMaxValue)
        {
            CurrentQuantity++;
            quantityHasChanged = true;
            timer = 0;
        }
    }

    /// <summary>
    /// Debounces button changes: the client is notified once the timer passes
    /// DelayBeforeUpdateQuantity, a little over half a second after the last click. The loop ends
    /// when the row is hidden.
    /// </summary>
    private IEnumerator UpdateQuantityCoroutine()
    {
        while (base.AgeTransform.Visible)
        {
            if (quantityHasChanged)
            {
                timer += 0.1f;
                if (timer > DelayBeforeUpdateQuantity)
                {
                    quantityHasChanged = false;
                    timer = 0f;
                    client.SendMessage("OnChangeTermLineQuantity", this);
                    Debug.Log("OnChangeTermLineQuantity");
                }
            }
            // Each tick is 0.1 seconds, matching the step added to timer.
            yield return Cyrotor.Coroutine.WaitForSeconds(0.1f);
        }
    }
}
