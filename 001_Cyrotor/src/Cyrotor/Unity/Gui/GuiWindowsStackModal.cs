/*
 * A window stack where showing a window sets aside the window already visible: it is pushed onto
 * modalWindowsStack and made not visible once its show/hide duration has passed. Hiding a window
 * pops the last one set aside and makes it visible again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// All windows are closed while this window stack is opened and reopen when this window stack is closed.
    /// </summary>
    public class GuiWindowsStackModal : GuiWindowsStack
    {
        /// <summary>
        /// Windows set aside by ShowWindow, most recent on top; HideWindow pops from here to
        /// restore them.
        /// </summary>
        private Stack<GuiWindow> modalWindowsStack = new Stack<GuiWindow>();
        internal override void ShowWindow(GuiWindow guiWindow, bool instant = false)
        {
            // Only the first other visible window in list order is set aside, because of the
            // break; further visible windows stay as they are.
            for (int indexGuiWindow = 0; indexGuiWindow < this.guiWindows.Count; indexGuiWindow++)
            {
                GuiWindow modalGuiWindow = this.guiWindows[indexGuiWindow];
                if (modalGuiWindow != guiWindow && modalGuiWindow.Visible)
                {
                    this.modalWindowsStack.Push(modalGuiWindow);

                    this.StartCoroutine(this.DeferredShowWindow(modalGuiWindow));
                    break;
                }
            }

            base.ShowWindow(guiWindow, instant);
        }

        internal override void HideWindow(GuiWindow guiWindow, bool instant = false)
        {
            // Acts only on a window that is visible or has been set aside, so hiding an already
            // hidden, unstacked window restores nothing.
            if (guiWindow.Visible || modalWindowsStack.Contains(guiWindow))
            {
                base.HideWindow(guiWindow, instant);

                // show previous windows
                if (this.modalWindowsStack.Count > 0)
                {
                    // Pops one entry per hide; if the popped window is the one being hidden, it is
                    // not made visible again.
                    GuiWindow modalGuiWindow = this.modalWindowsStack.Pop();
                    if (modalGuiWindow != null && guiWindow != modalGuiWindow)
                    {
                        modalGuiWindow.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Waits the window's show/hide duration, then sets Visible to false.
        /// </summary>
        private IEnumerator DeferredShowWindow(GuiWindow guiWindow)
        {
            yield return new WaitForSeconds(guiWindow.ShowHideDuration());
            guiWindow.Visible = false;
        }
    }
}
