/// <summary>
/// Fine-grained diplomatic attitudes: Unset is the zero value, and twenty-nine named attitudes
/// follow it.
/// </summary>
public enum DiplomaticMicroAttitudeType
{
	Unset, 
	Triumphant, 
	Confident, 
	Distressed, 
	Surprised, 
	Insulted, 
	Wounded, 
	Offended, 
	Recovering, 
	Reserved, 
	Wary, 
	Watchful, 
	Unsure, 
	Defensive, 
	Angry, 
	Hostile, 
	Vindictive, 
	Threatening, 
	Aggressive, 
	Cordial, 
	Welcoming, 
	Flattered, 
	Safe, 
	Happy, 
	Friendly, 
	Sneaky, 
	Worried, 
	Loyal, 
	Deceitful, 
	Terrified
}
