/// <summary>
/// Pairs an owner object with a public SequenceId that the constructor leaves at 0.
/// </summary>
public class DialogueCallbackCookie
{
	public object Owner;
	public uint SequenceId;
	public DialogueCallbackCookie(object owner)
	{
		this.Owner = owner;
	}
}
