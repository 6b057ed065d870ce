/*
 * Describes one tradable as shown in the GUI: its name, title, colour, quantity, unit price,
 * Tendancy value, image, and a total price for a quantity in a given currency.
 */
using UnityEngine;

public interface IGuiTradable
{
    Cyrotor.StaticString Name { get; }

    string Title { get; }

    Color Color { get; }

    int Quantity { get; }

    float UnitPrice { get; }

    float Tendancy { get; }

    float GetTotalPrice(int quantity, Cyrotor.StaticString currency);

    Texture2D GetImage(Cyrotor.StaticString size);
}
