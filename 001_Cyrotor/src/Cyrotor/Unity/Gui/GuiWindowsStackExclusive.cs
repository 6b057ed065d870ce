namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// Showing a window hides every other visible window of the stack.
    /// </summary>
    public class GuiWindowsStackExclusive : GuiWindowsStack
    { 
        internal override void ShowWindow(GuiWindow guiWindow, bool instant = false)
        {
            // Other windows are hidden at once, even when the base call below puts off the show
            // until the window is loaded or game-ready.
            for (int indexGuiWindow = 0; indexGuiWindow < this.guiWindows.Count; indexGuiWindow++)
            {
                if (this.guiWindows[indexGuiWindow] != guiWindow && this.guiWindows[indexGuiWindow].Visible)
                {
                    this.HideWindow(this.guiWindows[indexGuiWindow], true);
                }
            }

            base.ShowWindow(guiWindow, instant);
        }
    }
}
