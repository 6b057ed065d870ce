/// <summary>
/// How a modifier item drives its target property.
/// </summary>
public enum AgeModifierMode
{
	Static,
	InteractionSwitch,
	InteractionPropagator,
	Interpolation,
	Array,

	// The names the game's presets use.
	None = Static,
	Fixed = Static,
	Setter = Static,
	Interpolator = Interpolation,
	ArrayIndexSet = Array,
	Append,
}
