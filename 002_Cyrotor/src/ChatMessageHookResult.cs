/// <summary>
/// Outcomes a chat message hook can report, including dropping the message.
/// </summary>
public enum ChatMessageHookResult
{
	Done, 
	Irrelevant, 
	DropMessage, 
	Error
}
