/// <summary>
/// Battle effect lifecycle states, where Undefined is the zero and default value.
/// </summary>
public enum BattleEffectState
{
	Undefined, 
	Started, 
	Running, 
	Reset, 
	Finished
}
