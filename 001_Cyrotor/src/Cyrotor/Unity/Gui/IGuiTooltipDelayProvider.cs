namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// Gives the time, in seconds, a tooltip waits under the cursor before it is shown.
    /// </summary>
    public interface IGuiTooltipDelayProvider
    {
        float TooltipDelay { get; }
    }
}
