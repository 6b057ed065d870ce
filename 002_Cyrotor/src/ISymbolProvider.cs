/// <summary>
/// Exposes a symbol as a string through one read-only property.
/// </summary>
public interface ISymbolProvider
{
  string SymbolString { get; }
}
