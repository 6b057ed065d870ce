/// <summary>
/// Exposes a diplomatic term alignment.
/// </summary>
public interface IAlignmentProvider
{
	DiplomaticTermAlignment Alignment { get; }
}
