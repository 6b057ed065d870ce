using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Shows the screen associated to the transition's target galaxy view level.
/// </summary>
public class GalaxyViewLevelTransitionInstruction_ShowTargetScreen : GalaxyViewLevelTransitionInstruction
{
    #region Serialized Public Members

    [SerializeField]
    private float duration;

    #endregion

    #region Public Methods

    protected override void BeginInstruction()
    {
        // duration is the screen transition time. The transition's end shows the same screen again
        // with zero duration.
        this.Transition.Target.ShowRelatedScreen(this.duration);

        base.BeginInstruction();
    }

    #endregion
}
