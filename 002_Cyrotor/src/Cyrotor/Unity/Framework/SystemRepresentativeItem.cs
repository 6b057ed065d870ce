namespace Cyrotor.Unity.Framework
{
    using Gui = global::Gui;
    using Cyrotor.Unity.Gui;
    using UnityEngine;

    /// <summary>
    /// Shows one politics entry with a number. The politics name is resolved to its GUI wrapper,
    /// whose small image and color style the icon. The count fills the label, and the element's
    /// tooltip points at the wrapper with the player empire as context, anchored to the given
    /// transform.
    /// </summary>
    public class SystemRepresentativeItem : GuiBehaviour
    {
        public AgePrimitiveImage ClassIcon;

        public AgePrimitiveLabel ProbabilityLabel;

        public void Refresh(StaticString politics, int count, AgeTransform anchor)
        {
            GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(politics);
            ClassIcon.Image = guiPolitics.GetImage(Gui.ImageSize.Small);
            ClassIcon.TintColor = guiPolitics.Color;
            ProbabilityLabel.Text = count.ToString();


            this.AgeTransform.AgeTooltip.Class = guiPolitics.TooltipClass;
            this.AgeTransform.AgeTooltip.Content = politics;
            this.AgeTransform.AgeTooltip.Target = guiPolitics;
            this.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;
            this.AgeTransform.AgeTooltip.Anchor = anchor;
        }
    }
}
