/// <summary>
/// Shows TargetPanel after its own show begins, and hides it before its own hide.
/// </summary>
public class GuiPanelHolder : GuiPanel
{
	public GuiPanel TargetPanel;

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		TargetPanel.Show();
	}

	protected override void OnBeginHide(bool instant)
	{
		TargetPanel.Hide(instant);
		base.OnBeginHide(instant);
	}
}
