using UnityEngine;

/// <summary>
/// Supplies a ship title and a ship image for a size. Unlike IImageProvider, the size here is a
/// plain string, not a StaticString.
/// </summary>
public interface IHeroShipProvider
{
    string ShipTitle { get; }

    Texture2D GetShipImage(string size);
}
