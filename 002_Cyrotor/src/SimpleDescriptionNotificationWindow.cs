/*
 * Centres a single-line notification description and right-aligns one with several lines. On each
 * refresh it resizes the optional DescriptionGroup to fit the text plus its top and bottom
 * margins.
 */
using Cyrotor;

public class SimpleDescriptionNotificationWindow : NotificationWindow
{
    public AgeTransform DescriptionGroup;

    #region Methods

    protected override void Refresh()
    {
        base.Refresh();

        if (NotificationDescription.TextLines.Count > 1)
        {
            NotificationDescription.Alignement = AgeTextAnchor.MiddleRight;
        }
        else
        {
            NotificationDescription.Alignement = AgeTextAnchor.MiddleCenter;
        }

        if (this.DescriptionGroup != null)
        {
            // Example: text height 60 with margins 8 and 4 gives a group height of 72.
            this.DescriptionGroup.Height = this.NotificationDescription.AgeTransform.Height + this.NotificationDescription.AgeTransform.PixelMarginTop + this.NotificationDescription.AgeTransform.PixelMarginBottom;
        }
    }
    #endregion
}
