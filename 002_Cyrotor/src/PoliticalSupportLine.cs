/*
 * Shows a politics title beside either a support figure or a representative count. Hover and click
 * are forwarded to a client GameObject through SendMessage, with this line as the argument so the
 * client can read GuiPolitics. After Unbind clears the client, the callbacks do nothing.
 */
using Cyrotor;
using Cyrotor.Extensions;

using UnityEngine;

public class PoliticalSupportLine : GuiBehaviour
{
    public AgePrimitiveLabel TitleLabel;

    public AgePrimitiveLabel SupportLabel;

    public AgeControlButton HoverArea;

    public AgeTooltip Tooltip;

    private GameObject client;

    public GuiPolitics GuiPolitics { get; private set; }

    /// <summary>
    /// Sets the title and tooltip through Bind, then shows support formatted with the ToString(0,
    /// true, false) extension.
    /// </summary>
    public void BindSupport(GuiPolitics guiPolitics, float support, GameObject client)
    {
        this.Bind(guiPolitics, client);
        this.SupportLabel.Text = support.ToString(0, true, false);
    }

    /// <summary>
    /// Same as BindSupport, but shows a plain integer count.
    /// </summary>
    public void BindRepresentatives(GuiPolitics guiPolitics, int representatives, GameObject client)
    {
        this.Bind(guiPolitics, client);
        this.SupportLabel.Text = representatives.ToString();
    }

    /// <summary>
    /// Sets the title and tooltip. The support label is left to the two callers above.
    /// </summary>
    public void Bind(GuiPolitics guiPolitics, GameObject client)
    {
        this.GuiPolitics = guiPolitics;
        this.client = client;
        this.TitleLabel.Text = this.GuiPolitics.Title;
        this.Tooltip.Class = this.GuiPolitics.TooltipClass;
        this.Tooltip.Content = this.GuiPolitics.Name;
        this.Tooltip.Target = this.GuiPolitics;
    }

    public void Unbind()
    {
        this.GuiPolitics = null;
        this.client = null;
    }

    /// <summary>
    /// The client receives OnMouseEnter, OnMouseLeave or OnClickSupportLine, each with this line as
    /// its argument.
    /// </summary>
    private void OnMouseEnterCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnMouseEnter", this);
        }
    }

    private void OnMouseLeaveCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnMouseLeave", this);
        }
    }

    private void OnMouseClickCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnClickSupportLine", this);
        }
    }
}
