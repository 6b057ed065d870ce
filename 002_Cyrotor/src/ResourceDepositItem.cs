/*
 * Fills one resource deposit row from a GuiResourceDeposit. Refresh checks whether the player
 * empire can exploit the deposit and enables the row only in that case. It then sets the icon,
 * title and amount, and builds a tooltip from the reasons the check collected.
 * RefreshPlanetOverview writes only a symbol, title and size line plus a tooltip. Each widget is
 * touched only when it is assigned, except AmountLabel in RefreshPlanetOverview.
 */
using Cyrotor.Unity.View;
using System.Collections.Generic;

public class ResourceDepositItem : GuiBehaviour
{
    public void Refresh(GuiResourceDeposit guiResourceDeposit)
    {
        List<FailureInfo> failureInfos = new List<FailureInfo>();
        // CanBeExploited receives failureInfos, and the tooltip content below is formatted from
        // that list, so the check must run before the Tooltip block.
        base.AgeTransform.Enable = guiResourceDeposit.CanBeExploited(Gui.PlayerEmpire, failureInfos);
        if (this.IconImage != null)
        {
            this.IconImage.Image = guiResourceDeposit.GetImage("Small");
            this.IconImage.TintColor = guiResourceDeposit.Color;
        }
        if (this.TitleLabel != null)
        {
            this.TitleLabel.Text = guiResourceDeposit.Title;
        }
        if (this.AmountLabel != null)
        {
            // One decimal is shown only below 10, with floor rounding. For example, 7.46 can read
            // 7.4, while 12.9 reads 12.
            this.AmountLabel.Text = Gui.FormatAmount(guiResourceDeposit.DepositValue, true, Gui.Rounding.Floor, false, (guiResourceDeposit.DepositValue < 10f) ? 1 : 0);
        }
        if (this.Tooltip != null)
        {
            this.Tooltip.Class = guiResourceDeposit.TooltipClass;
            this.Tooltip.Target = guiResourceDeposit;
            this.Tooltip.Content = Gui.FormatFailureInfos(failureInfos);
        }
    }

    public void RefreshPlanetOverview(GuiResourceDeposit guiResourceDeposit)
    {
        // The size part is looked up as a localization key made of "%" followed by DepositSize.
        this.AmountLabel.Text = string.Concat(new string[]
        {
            guiResourceDeposit.SymbolString,
            Gui.Localize(guiResourceDeposit.Title),
            " (",
            Gui.Localize("%" + guiResourceDeposit.DepositSize),
            ")"
        });
        if (this.Tooltip != null)
        {
            // No exploitation check runs here, so this list stays empty and the tooltip content
            // comes from no failures.
            List<FailureInfo> failureInfos = new List<FailureInfo>();
            this.Tooltip.Class = guiResourceDeposit.TooltipClass;
            this.Tooltip.Target = guiResourceDeposit;
            this.Tooltip.Content = Gui.FormatFailureInfos(failureInfos);
        }
    }

    public AgePrimitiveImage IconImage;

    public AgePrimitiveLabel TitleLabel;

    public AgePrimitiveLabel AmountLabel;

    public AgeTooltip Tooltip;
}
