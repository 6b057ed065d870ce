/*
 * Marker attribute with no members, usable on any kind of program element.
 */
using System;

[AttributeUsage(AttributeTargets.All)]
public class AgeModifierTargetAttribute : Attribute
{
    public AgeModifierTargetAttribute()
    {
    }
}
