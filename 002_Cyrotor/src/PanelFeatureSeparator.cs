/// <summary>
/// Empty panel feature whose IsSeparator override always returns true.
/// </summary>
public class PanelFeatureSeparator : GuiPanelFeature
{
	public override bool IsSeparator
	{
		get
		{
			return true;
		}
	}

	public PanelFeatureSeparator()
	{
	}
}
