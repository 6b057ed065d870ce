/*
 * Switches a group of UI transforms between an editable look and a read-only look. SetReadOnly
 * fades one list to FadeAlpha, hides a second, shows a third, and disables this element's own
 * transform while read-only. Awake only logs null entries in each list along with the object's
 * path; it leaves them in place.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Framework;
using Cyrotor;
using UnityEngine;
using Cyrotor.Extensions;

public class GuiReadOnlyModifier : GuiBehaviour
{
    public List<AgeTransform> FadeOnReadOnlyTable;
    public List<AgeTransform> HideOnReadOnlyTable;
    public List<AgeTransform> ShowOnReadOnlyTable;
    /// <summary>
    /// Alpha applied to the fade list while read-only; 0.5 halves opacity. Leaving read-only sets
    /// alpha to 1 rather than restoring any earlier value.
    /// </summary>
    public float FadeAlpha = 0.5f;

    public bool ReadOnly { get; private set; }

    /// <summary>
    /// Each call reapplies all three lists from scratch, so entries added since the last call take
    /// the current state too.
    /// </summary>
    public void SetReadOnly(bool readOnly)
    {
        this.ReadOnly = readOnly;

        for (int i = 0; i < this.FadeOnReadOnlyTable.Count; i++)
        {
            this.FadeOnReadOnlyTable[i].Alpha = (this.ReadOnly ? this.FadeAlpha : 1f);
        }
        for (int i = 0; i < this.HideOnReadOnlyTable.Count; i++)
        {
            this.HideOnReadOnlyTable[i].Visible = !this.ReadOnly;
        }
        for (int i = 0; i < this.ShowOnReadOnlyTable.Count; i++)
        {
            this.ShowOnReadOnlyTable[i].Visible = this.ReadOnly;
        }

        this.AgeTransform.Enable = !this.ReadOnly;
    }

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < this.FadeOnReadOnlyTable.Count; i++)
        {
            if (this.FadeOnReadOnlyTable[i] == null)
                Gui.LogError("The GuiReadOnlyModifier '{0}' has a null element in its FadeOnReadOnlyTable.", this.gameObject.GetPath());
        }
        for (int i = 0; i < this.HideOnReadOnlyTable.Count; i++)
        {
            if (this.HideOnReadOnlyTable[i] == null)
                Gui.LogError("The GuiReadOnlyModifier '{0}' has a null element in its HideOnReadOnlyTable.", this.gameObject.GetPath());
        }
        for (int i = 0; i < this.ShowOnReadOnlyTable.Count; i++)
        {
            if (this.ShowOnReadOnlyTable[i] == null)
                Gui.LogError("The GuiReadOnlyModifier '{0}' has a null element in its ShowOnReadOnlyTable.", this.gameObject.GetPath());
        }
    }
}
