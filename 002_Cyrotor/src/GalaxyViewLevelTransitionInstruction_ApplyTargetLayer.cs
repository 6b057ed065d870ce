/// <summary>
/// Applies the layer of the transition's target galaxy view level.
/// </summary>
public class GalaxyViewLevelTransitionInstruction_ApplyTargetLayer : GalaxyViewLevelTransitionInstruction
{
    #region Protected Methods

    protected override void BeginInstruction()
    {
        // Applies the target's layer at startTimeRatio. The end of the transition applies it
        // again.
        this.Transition.Target.ApplyLayer();

        base.BeginInstruction();
    }

    #endregion

}
