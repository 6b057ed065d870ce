/*
 * Shows one term category as a filter toggle. Its icon or title and its tooltip come from the GUI
 * element named "TermTypeFilter" plus the category. For the contextual-term category, the filter
 * subscribes to the contextual diplomacy service. It then shows an alert marker while the service
 * counts any newly available terms between the two empires, and refreshes the marker each time a
 * term stops being new. Bind always begins with Unbind, which drops the subscription and hides the
 * item.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;

public class TermTypeFilter : GuiBehaviour
{
    public AgePrimitiveLabel Label;
    public AgePrimitiveImage Icon;
    public AgeTooltip Tooltip;
    public AgeControlToggle Toggle;
    public AgeTransform ContextualAlertMarker;


    public string Category { get; private set; }
    private Empire OwnerEmpire { get; set; }
    private Empire OtherEmpire { get; set; }
    private IContextualDiplomacyService privateContextualDiplomacyService = null;
    /// <summary>
    /// Setting this property moves the handler from the old service to the new one, so assigning
    /// null is what unsubscribes. Writing the backing field directly would leave the handler
    /// attached, or attach it twice.
    /// </summary>
    private IContextualDiplomacyService ContextualDiplomacyService
    {
        get
        {
            return this.privateContextualDiplomacyService;
        }
        set
        {
            if (this.privateContextualDiplomacyService != null)
            {
                this.privateContextualDiplomacyService.OnTermNoLongerNewlyAvailable -= this.ContextualDiplomacyService_OnTermNoLongerNewlyAvailable;
            }
            this.privateContextualDiplomacyService = value;
            if (this.privateContextualDiplomacyService != null)
            {
                this.privateContextualDiplomacyService.OnTermNoLongerNewlyAvailable += this.ContextualDiplomacyService_OnTermNoLongerNewlyAvailable;
            }
        }
    }

    public void Bind(GameObject client, string category, Empire ownerEmpire, Empire otherEmpire)
    {
        this.Unbind();

        this.Category = category;
        this.OwnerEmpire = ownerEmpire;
        this.OtherEmpire = otherEmpire;

        GuiElement guiElement = Gui.GetGuiElement("TermTypeFilter" + this.Category);
        // With no element found, the item stays hidden from the earlier Unbind, even though
        // Category and both empires are already set.
        if (guiElement == null)
        {
            Gui.LogWarning("No GuiElement found for TermTypeFilter" + this.Category);
            return;
        }
        // The icon takes priority over the title; the title is used only when the small icon path
        // is empty.
        if (!string.IsNullOrEmpty(guiElement.Icons[Gui.ImageSize.Small]))
        {
            Icon.Visible = true;
            Label.Visible = false;
            Icon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small);
        }
        else
        {
            Icon.Visible = false;
            Label.Visible = true;
            Label.Text = Gui.Localize(guiElement.Title);
        }
        Tooltip.Content = Gui.Localize(guiElement.Description);

        if (this.Category == GuiContextualDiplomaticTerm.TermCategoryContextualTerm)
        {
            this.ContextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
        }

        // For any other category the service is null here, so the marker stays hidden as Unbind
        // left it.
        RefreshContextualAlertMarker();

        this.AgeTransform.Visible = true;
    }

    public void Unbind()
    {
        this.ContextualDiplomacyService = null;

        this.OtherEmpire = null;
        this.OwnerEmpire = null;
        this.Category = string.Empty;

        this.AgeTransform.Visible = false;
        this.ContextualAlertMarker.Visible = false;
    }

    public void Reset()
    {
        if (this.Toggle.State)
        {
            this.Toggle.State = false;
        }
    }

    private void RefreshContextualAlertMarker()
    {
        if (this.ContextualDiplomacyService != null)
        {
            int newTermsCount = this.ContextualDiplomacyService.GetNewlyAvailableTermCountWithEmpire(this.OwnerEmpire, this.OtherEmpire);
            this.ContextualAlertMarker.Visible = newTermsCount > 0;
        }
    }

    private void ContextualDiplomacyService_OnTermNoLongerNewlyAvailable(object sender, EventArgs e)
    {
        this.RefreshContextualAlertMarker();
    }
}
