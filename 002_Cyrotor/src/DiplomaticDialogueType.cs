/// <summary>
/// Kinds of diplomatic dialogue line, where None is the zero value.
/// </summary>
public enum DiplomaticDialogueType
{
	None, 
	Accepted, 
	Declined, 
	Hello, 
	Proposal, 
	Thinking, 
	DeclarationSent, 
	DeclarationReceived, 
	Mood, 
	Demand, 
	FactionHello, 
	OneTimeGreeting, 
	HelloAgain
}
