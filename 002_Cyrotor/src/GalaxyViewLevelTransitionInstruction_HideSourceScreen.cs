/*
 * Hides the source level's screen when the instruction begins. It passes the serialized duration
 * to HideRelatedScreen, which clears the game window's galaxy view level over that time.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Hides the active galaxy view screen.
/// </summary>
public class GalaxyViewLevelTransitionInstruction_HideSourceScreen : GalaxyViewLevelTransitionInstruction
{
    #region Serialize Members

    [SerializeField]
    private float duration;

    #endregion

    #region Protected Methods

    protected override void BeginInstruction()
    {
        this.Transition.Source.HideRelatedScreen(this.duration);

        base.BeginInstruction();
    }

    #endregion
}
