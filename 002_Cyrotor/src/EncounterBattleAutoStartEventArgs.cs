/// <summary>
/// Event data with no fields; raising the event is itself the whole signal.
/// </summary>
public class EncounterBattleAutoStartEventArgs : System.EventArgs
{

}
