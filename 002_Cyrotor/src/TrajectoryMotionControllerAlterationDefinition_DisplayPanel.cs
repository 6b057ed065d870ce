/// <summary>
/// Alteration definition named Display Panel that carries no settings beyond its trigger and builds
/// a TrajectoryMotionControllerAlteration_DisplayPanel.
/// </summary>
public class TrajectoryMotionControllerAlterationDefinition_DisplayPanel : TrajectoryMotionControllerAlterationDefinition
{
    public override string Name
    {
        get
        {
            return "Display Panel";
        }
    }

    public override TrajectoryMotionControllerAlteration BuildAlteration()
    {
        return new TrajectoryMotionControllerAlteration_DisplayPanel(this);
    }
}
