/*
 * Shows the winner of an exploration minigame objective, or hides the element when the objective
 * has no winner. When there is a winner, its small texture becomes the icon and the tooltip gets a
 * localized description that embeds the winner's symbol and title, colored with the variable
 * color.
 */
namespace Cyrotor.Unity.Framework
{
    using Gui = global::Gui;
    using Cyrotor.Unity.Gui;

    public class StarSystemLabelExplorationWinner : GuiBehaviour
    {
        public AgePrimitiveImage WinnerIcon;
        public AgeTooltip Tooltip;

        public void Refresh(ExplorationMinigameObjective minigameObjective)
        {
            if (StaticString.IsNullOrEmpty(minigameObjective.Winner))
            {
                AgeTransform.Visible = false;
                return;
            }

            WinnerIcon.Image = Gui.GetTexture(minigameObjective.Winner, Gui.ImageSize.Small);
            string titleString = Gui.ColorizeText(Gui.GetSymbolString(minigameObjective.Winner, false, false) + " " + Gui.GetLocalizedTitle(minigameObjective.Winner), Gui.VariableColorString);
            Tooltip.Content = Gui.Localize("%StarSystemLabelExplorationWinnerDescription", titleString);            
            AgeTransform.Visible = true;
        }
    }
}
