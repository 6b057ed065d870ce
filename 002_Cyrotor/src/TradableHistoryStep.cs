/*
 * Displays one float as a formatted amount in its label.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class TradableHistoryStep : GuiBehaviour
{
    public AgePrimitiveLabel Label;

    public enum Axis
    {
        X,
        Y
    }

    public void Bind(float value)
    {
        Label.Text = Gui.FormatAmount(value, true, false, false);
    }
}
