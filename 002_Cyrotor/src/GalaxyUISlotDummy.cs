/*
 * Scene marker for a UI slot, carrying a serialized, read-only slot name alongside enums of
 * predefined slot names and slot categories.
 */
using Cyrotor;
using Cyrotor.Unity.Graphics;
using UnityEngine;

/// <summary>
/// GalaxyUISlot represents an UI Slot
/// </summary>
public class GalaxyUISlotDummy : HxFxBehaviour
{
    public enum PredefinedSlotName
    {
        None,
        UIFront,
        UIFrontLeft,
        UILeft,
        UIBackLeft,
        UIBack,
        UIBackRight,
        UIRight,
        UIFrontRight,
        UICore
    }

    public enum SlotCategory
    {
        Default,
        Weapon,
        ReflectionPlane,
        Pivot,
        FrontPraticeTargetHeight,
        SidePraticeTargetHeight
    }

    [SerializeField]
    private string slotName = string.Empty;

    /// <summary>
    /// Six icon file names that match the six SlotCategory values position by position; both
    /// practice-target heights reuse the default icon.
    /// </summary>
    private static string[] gizmoFilenames = new string[]
    {
        "UISlotGizmo.png", 
        "UISlotGizmoWeapon.png", 
        "UISlotGizmoReflectionPlane.png", 
        "UISlotGizmoReflectionPivot.png", 
        "UISlotGizmo.png", 
        "UISlotGizmo.png"
    };

    public string SlotName
    {
        get
        {
            return this.slotName;
        }
    }
}
