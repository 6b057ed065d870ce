/// <summary>
/// Shows the localized name of an ILocationProvider target and hides the panel when that name is
/// null or empty; other targets fail and hide the panel.
/// </summary>
public class PanelFeatureLocation : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
        ILocationProvider locationProvider = target as ILocationProvider;
        if (locationProvider == null)
        {
            this.FailAndHide("{0} expected ILocationProvider. Got {1}", new object[]
            {
                base.GetType(), 
                target.GetType()
            });
            return;
        }
        this.LocationLabel.Text = locationProvider.LocalizedName;
        // Visibility is read back from the label, so it follows whatever text the label now holds.
        base.AgeTransform.Visible = !string.IsNullOrEmpty(this.LocationLabel.Text);
	}

	public AgePrimitiveLabel LocationLabel;
}
