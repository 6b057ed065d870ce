/*
 * A window type with no members of its own; everything it does comes from GuiWindow.
 */
using UnityEngine;


public class AnimatedLoadingIconWindow : GuiWindow
{
}
