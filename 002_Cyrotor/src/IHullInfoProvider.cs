using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// Reports a hull's size and role as StaticString values, its command points and slot multiplier as
/// floats, and its available weapons.
/// </summary>
public interface IHullInfoProvider
{
    StaticString Size { get; }

    StaticString Role { get; }

    float CommandPoints { get; }

    float SlotMultiplier { get; }

    IEnumerable<StaticString> AvailableWeapons { get; }
}
