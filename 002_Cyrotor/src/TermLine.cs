/*
 * Shows one diplomatic term as a row. Bind copies the term's icon, title, cost, enabled state, AI
 * preview marker and tooltip onto the row's widgets, and registers a tutorial key built from the
 * term name; Unbind clears the term and removes that key. Subclasses can override the protected
 * virtual refresh and cost methods to change how the icon, name and cost are shown. A click is
 * forwarded to the bound client object as an OnSelectTerm message. Hovering a contextual term that
 * is still flagged new tells the contextual diplomacy service it has been seen, then redraws the
 * icon.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class TermLine : GuiBehaviour
{
    public AgePrimitiveImage TypeIcon;
    public AgePrimitiveLabel NameLabel;
    public AgePrimitiveLabel AIPreviewLabel;
    public AgePrimitiveLabel CostLabel;
    public AgePrimitiveLabel CooldownLabel;

    public AgeTooltip Tooltip;

    /// <summary>
    /// Set only by Bind and cleared by Unbind. The refresh methods read it without null checks, so
    /// they must only run while a term is bound.
    /// </summary>
    public IGuiDiplomaticTerm GuiTerm { get; private set; }
    protected GameObject client;
    protected AgeTransform tooltipAnchor;
    protected AgeTooltipAnchorMode tooltipAnchorMode;
    /// <summary>
    /// Key registered with the tutorial service for the bound term. It is kept so that a rebind or
    /// Unbind can remove the previous key before a new one is added.
    /// </summary>
    private string tutorialKey = null;
    private bool showAIPreview;

    /// <summary>
    /// The client, term and preview flag must be stored before the refresh steps below, because
    /// each of those steps reads them.
    /// </summary>
    public virtual void Bind(GameObject client, IGuiDiplomaticTerm guiDiplomaticTerm, bool showAIPreview)
    {
        this.client = client;
        this.GuiTerm = guiDiplomaticTerm;
        Gui.AssertNotNull(this.GuiTerm);
        this.showAIPreview = showAIPreview;
        this.AgeTransform.Visible = true;

        RefreshTypeIcon();
        RefreshNameLabel();
        CostLabel.Text = GetCostString();
        // A non-empty FailureInfos disables the row while leaving it visible. GenerateTooltip also
        // adds the same text to the tooltip, so the user can see why the term is unavailable.
        this.AgeTransform.Enable = string.IsNullOrEmpty(this.GuiTerm.FailureInfos);
        RefreshAIFeedback();

        GenerateTooltip();

        ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
        if (tutorialManagementService != null)
        {
            // Removes the key of a previously bound term, so rebinding without Unbind leaves no
            // stale key. For example, a row bound to term A and then to term B ends with only
            // DiplomaticTermItem_B registered.
            if (string.IsNullOrEmpty(this.tutorialKey) == false)
            {
                tutorialManagementService.RemoveKey(this.tutorialKey);
            }
            this.tutorialKey = string.Format("DiplomaticTermItem_{0}", this.GuiTerm.Name);
            tutorialManagementService.AddKey(this.tutorialKey);
        }
    }

    public void Unbind()
    {
        this.GuiTerm = null;
        this.client = null;
        this.AgeTransform.Visible = false;
        // The key is cleared only when the service is found. If the service is missing, the key is
        // kept for a later Bind to remove.
        if (string.IsNullOrEmpty(this.tutorialKey) == false)
        {
            ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
            if (tutorialManagementService != null)
            {
                tutorialManagementService.RemoveKey(this.tutorialKey);
                this.tutorialKey = null;
            }
        }
    }

    protected virtual void RefreshTypeIcon()
    {
        TypeIcon.Image = this.GuiTerm.GetImage(Gui.ImageSize.Small);
        TypeIcon.TintColor = this.GuiTerm.Color;
    }

    protected virtual void RefreshNameLabel()
    {
        NameLabel.Text = this.GuiTerm.Title;
        // A resource term appends its stock amount in parentheses, and a positive cooldown is
        // appended after it. A resource term with a cooldown of 3 reads "Title (amount)
        // (3[turn])".
        if (this.GuiTerm.Category == GuiDiplomaticTerm.TermCategoryResource)
        {
            NameLabel.Text += string.Format(" ({0})", Gui.FormatAmount(this.GuiTerm.ResourceStockValue, true, true, false));
        }
        if (GuiTerm.Cooldown > 0)
        {
            NameLabel.Text += string.Format(" ({0}[turn])", GuiTerm.Cooldown);

        }
    }

    protected virtual void RefreshConsequences()
    {
    }

    protected virtual string GetCostString()
    {
        // Positive costs are rounded up before formatting, so 12.2 shows as 13. A cost of zero or
        // less shows the localized free label instead.
        if (this.GuiTerm.EmpirePointCost > 0)
        {
            return string.Format("{0} [prestigeColored]", Gui.FormatAmount(Mathf.Ceil(this.GuiTerm.EmpirePointCost), true, false, false));
        }
        return Gui.Localize("%NegotiationModalWindowTermFreeCostTitle");
    }

    /// <summary>
    /// Finds the FactionPact descriptor and returns the base value of its
    /// FactionPactEmpirePointUpkeep property, with at most one decimal: 4.0 prints as "4" and 4.5
    /// as "4.5". If the descriptor or the property is absent, it returns an empty string.
    /// </summary>
    protected string GetFactionPactUpkeepString()
    {
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        SimulationDescriptor simulationDescriptor = null;
        if (database.TryGetValue("FactionPact", out simulationDescriptor))
        {
            for (int i = 0; i < simulationDescriptor.SimulationPropertyDescriptors.Length; i++)
            {
                SimulationPropertyDescriptor simulationPropertyDescriptor = simulationDescriptor.SimulationPropertyDescriptors[i];
                if (simulationPropertyDescriptor != null && new StaticString("FactionPactEmpirePointUpkeep").CompareHandleTo(simulationPropertyDescriptor.NameHandle) == 0)
                {
                    return simulationPropertyDescriptor.BaseValue.ToString("0.#");
                }
            }
        }
        return string.Empty;
    }

    private void RefreshAIFeedback()
    {
        if (AIPreviewLabel == null)
        {
            return;
        }

        // The marker is hidden first so that it clears on a rebind. It shows only when previews
        // are on and the feedback is beyond ±0.7: 0.8 gives a green "+", -0.9 gives a red "-", and
        // 0.5 gives nothing.
        AIPreviewLabel.Visible = false;

        float feedback = GuiTerm.AIPreviewFeedbackValue; 
        if ((feedback != 0) && (showAIPreview))
        {
            if (feedback > 0.7)
            {
                AIPreviewLabel.Visible = true;
                AIPreviewLabel.TintColor = Gui.GetColor("ColorGrowthPositive", false);
                AIPreviewLabel.Text        = "+";
                return;
            }

            if (feedback < -0.7)
            {
                AIPreviewLabel.Visible = true;
                AIPreviewLabel.TintColor = Gui.GetColor("ColorGrowthNegative", false);
                AIPreviewLabel.Text = "-";
                return;
            }
        }
    }

    private void GenerateTooltip()
    {
        Tooltip.Class = this.GuiTerm.TooltipClass;
        Tooltip.Target = this.GuiTerm.TooltipTarget;
        Tooltip.Context = this.GuiTerm.TooltipContext;
        // Simple and Advanced classes show the description, with the failure text on a new line
        // when there is one. Any other class shows only the failure text, which is empty for a
        // usable term.
        if (Tooltip.Class == "Simple" || Tooltip.Class == "Advanced")
        {
            if (string.IsNullOrEmpty(this.GuiTerm.FailureInfos))
            {
                Tooltip.Content = this.GuiTerm.Description;
            }
            else
            {
                Tooltip.Content = this.GuiTerm.Description + "\n" + this.GuiTerm.FailureInfos;
            }
        }
        else
        {
            Tooltip.Content = this.GuiTerm.FailureInfos;
        }

        // When the client carries a negotiation window, the tooltip uses that window's custom
        // anchor and mode. Otherwise the anchor is reset, so a reused row does not keep an old
        // anchor.
        if (this.client != null && this.client.GetComponent<NegotiationModalWindow>() != null)
        {
            NegotiationModalWindow negotiationModalWindow = this.client.GetComponent<NegotiationModalWindow>();
            Tooltip.Anchor = negotiationModalWindow.CustomTooltipAnchor;
            Tooltip.AnchorMode = negotiationModalWindow.CustomTooltipAnchorMode;
        }
        else
        {
            Tooltip.Anchor = null;
            Tooltip.AnchorMode = AgeTooltipAnchorMode.CLASSIC;
        }
    }

    #region Callbacks
    void OnSelectTermCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            // This goes through Unity's SendMessage, so a component on the client needs an
            // OnSelectTerm method that accepts the term.
            this.client.SendMessage("OnSelectTerm", this.GuiTerm);
        }
    }

    private void OnMouseEnterCb(GameObject obj = null)
    {
        if (this.GuiTerm is GuiContextualDiplomaticTerm)
        {
            GuiContextualDiplomaticTerm guiContextualDiplomaticTerm = (GuiContextualDiplomaticTerm)this.GuiTerm;
            IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();

            // Only contextual terms carry the IsNew flag. After the service is notified, the icon
            // is redrawn because the term is no longer new.
            if (contextualDiplomacyService != null 
                && guiContextualDiplomaticTerm != null 
                && guiContextualDiplomaticTerm.IsNew)
            {
                contextualDiplomacyService.NotifyTermNoLongerNewlyAvailable(
                    guiContextualDiplomaticTerm.Name,
                    guiContextualDiplomaticTerm.FirstEmpire,
                    guiContextualDiplomaticTerm.SecondEmpire,
                    guiContextualDiplomaticTerm.ContextGUID);
                RefreshTypeIcon();
            }
        }
    }




    #endregion
}
