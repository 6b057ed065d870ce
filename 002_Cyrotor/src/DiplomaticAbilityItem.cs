/*
 * Shows one diplomatic ability as a small icon, whose texture name is the ability prefix followed
 * by the ability name, with an optional tooltip.
 */
using UnityEngine;

public class DiplomaticAbilityItem : GuiBehaviour
{
    public AgePrimitiveImage Icon;
    public AgeTooltip Tooltip;

    public void Bind(DiplomaticAbility ability, GuiEmpire inspectedGuiEmpire, bool hasTooltip = true)
    {
        Gui.AssertNotNull(this.Icon);
        Gui.AssertNotNull(this.Tooltip);
        this.Icon.Image = Gui.GetTexture(GuiEmpire.DiplomaticAbilityPrefix + ability.Name, Gui.ImageSize.Small, null);
        if (hasTooltip == true)
        {
            // The tooltip wrapper pairs the local player's empire with the inspected empire; when
            // hasTooltip is false, the tooltip's data is released instead of set.
            GuiDiplomaticAbility guiDiplomaticAbility = new GuiDiplomaticAbility(ability, Gui.PlayerEmpire, inspectedGuiEmpire.Empire);
            this.Tooltip.Class = guiDiplomaticAbility.TooltipClass;
            this.Tooltip.Target = guiDiplomaticAbility;
            this.Tooltip.Content = ability.Name;
        }
        else
        {
            this.Tooltip.ReleaseData();
        }
        base.AgeTransform.Visible = true;
    }

    public void Unbind()
    {
    }
}
