/*
 * Shows a notification for a discovered curiosity, listing its effects in a table whose items
 * animate in one after another. Load derives a base delay from the description's first animation
 * and enables strict visibility on the table. Refresh binds each effect info, hides items past
 * MaximumItems, and sets the description's right margin to the table width so the text does not
 * run under it. The look-at action closes the notification and opens the star system that holds
 * the curiosity.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CuriosityDiscoveredNotificationWindow : NotificationWindow
{
    private NotificationCuriosityDiscovered NotificationCuriosityDiscovered
    {
        get;
        set;
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();
        AgeModifierSet modifierSet = base.NotificationDescription.AgeTransform.AgeFirstModifierSet;
        // The items start once the description's first modifier has finished. For example, a
        // duration of 0.5 with a start delay of 0.25 gives an itemDelay of 0.75.
        this.itemDelay = modifierSet.ModifierItems[0].Duration + modifierSet.ModifierItems[0].StartDelay;
        this.CuriositiesEffectsTable.StrictVisibility = true;
    }

    protected override void Refresh()
    {
        base.Refresh();
        this.NotificationCuriosityDiscovered = (this.GuiNotification as NotificationCuriosityDiscovered);
        Gui.AssertNotNull(this.NotificationCuriosityDiscovered);
        this.CuriositiesEffectsTable.ReserveChildren(this.NotificationCuriosityDiscovered.CuriositiesEffectInfos.Count, this.CuriosityEffectItemPrefab, "CuriosityEffectItem");
        this.CuriositiesEffectsTable.RefreshChildrenIList<CuriosityEffectInfo>(this.NotificationCuriosityDiscovered.CuriositiesEffectInfos, new AgeTransform.RefreshTableItem<CuriosityEffectInfo>(this.BindCuriosityEffectItem));
        this.CuriositiesEffectsTable.ArrangeChildren(false);
        this.DescriptionGroup.PixelMarginRight = this.CuriositiesEffectsTable.Width;
    }

    private void BindCuriosityEffectItem(AgeTransform tableItem, CuriosityEffectInfo curiosityEffect, int index)
    {
        CuriosityEffectItem component = tableItem.GetComponent<CuriosityEffectItem>();
        // Items at index MaximumItems or beyond are hidden and not refreshed. With the default of
        // 2, only indices 0 and 1 show.
        if (index >= this.MaximumItems)
        {
            component.AgeTransform.Visible = false;
            return;
        }
        component.Refresh(curiosityEffect);
        AgeModifierSet ageModifierSet = tableItem.AgeFirstModifierSet;
        for (int i = 0; i < ageModifierSet.ModifierItems.Length; i++)
        {
            // Staggers each item by its own duration. For example, with itemDelay 0.75 and a
            // duration of 0.3, index 0 starts at 0.75 and index 1 at 1.05.
            ageModifierSet.ModifierItems[i].StartDelay = this.itemDelay + ageModifierSet.ModifierItems[i].Duration * index;
        }
    }

    private void OnLookAtSystemCb()
    {
        // Toggles the notification off before requesting the management view of the curiosity's
        // node.
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
        Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(this.NotificationCuriosityDiscovered.CuriosityController.GetNode().GUID);
    }

    public Transform CuriosityEffectItemPrefab;

    public AgeTransform CuriositiesEffectsTable;

    public AgeTransform DescriptionGroup;

    private float itemDelay;

    public int MaximumItems = 2;
}
