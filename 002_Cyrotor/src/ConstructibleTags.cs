/*
 * Shared StaticString tag names that constructible elements can carry; Construction checks
 * NoBuyout to return a zero buyout cost.
 */
using Cyrotor;

/// <summary>
/// Common constructible tags
/// </summary>
public class ConstructibleTags
{
    public static readonly StaticString TagFree = "Free";
    public static readonly StaticString TagNoBuyout = "NoBuyout";
    public static readonly StaticString TagNoNotification = "NoNotification";
    public static readonly StaticString TagNoOmniscience = "NoOmniscience";
}
