/// <summary>
/// What a client sends the server of its game state at the end of a turn: nothing, a checksum,
/// or a binary dump. Sent as a byte.
/// </summary>
public enum DumpingMethod : byte
{
	None,
	Checksum,
	Binary,
	ModalForAI
}
