/// <summary>
/// Ships management panel subclass that adds only an empty constructor.
/// </summary>
public class MilitaryShipsListPanel : ShipsManagementPanel {
	#region Hide/Show

	public MilitaryShipsListPanel() {
	}
	#endregion
}
