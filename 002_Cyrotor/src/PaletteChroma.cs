/// <summary>
/// A Palette subtype that adds no members and differs from Palette only by type.
/// </summary>
public class PaletteChroma : Palette
{
}
