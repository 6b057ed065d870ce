/// <summary>
/// Base panel with empty Load/Unload hooks; clears Dirty whenever hiding begins.
/// </summary>
public class GuiPanel : Cyrotor.Unity.Gui.GuiPanel
{
	#region Public Methods

	public virtual void Load()
	{
	}

	public virtual void Unload()
	{
	}
		
	protected override void OnBeginHide(bool instant)
	{
		Dirty = false;
		base.OnBeginHide(instant);
	}

	#endregion
}
