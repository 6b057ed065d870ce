/*
 * Lets a hint jump to the technology screen when either Control key is held. The jump happens only
 * if a technology is set, the tutorial has not disabled the screen toggle and the screen is
 * accessible; it then clears the overrolled transform, focuses that technology and shows the
 * screen.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Unity.Framework;

public class GuiButtonHint : GuiBehaviour
{
    public bool IsActive()
    {
        if (GuiTechnology != null)
            return true;
        else
            return false;
    }

    public bool ActivateHint()
    {
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            var tutorialGuiDisabler = Services.GetService<ITutorialGuiDisabler>();
            StaticString notificationName = "ControlBanner_TechnologyScreenToggle";
            TechnologyScreen techScreen = Gui.GuiService.GetWindow<TechnologyScreen>(true);

            if (GuiTechnology != null && !tutorialGuiDisabler.IsKeyDisabled(notificationName)
                && techScreen.IsAccessible)
            {
                AgeManager.Instance.OverrolledTransform = null;
                techScreen.FocusTechnology(GuiTechnology);
                Gui.GuiService.ShowWindow(techScreen, false);

                return true;
            }
        }

        // False means nothing was done: the key was not held or a condition failed.
        return false;
    }

    public GuiTechnology2 GuiTechnology { get; set; }
}
