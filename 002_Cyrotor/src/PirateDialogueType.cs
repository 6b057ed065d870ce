/// <summary>
/// Kinds of pirate dialogue; None is zero, so it is the default value.
/// </summary>
public enum PirateDialogueType : int
{
	None,
	BuyPirateMark,
	FirstTimeGreeting,
	Hello,
	HelloAgain,
	PirateLairAttacked,
	SabotagePirate,
	SupportPirate
}
