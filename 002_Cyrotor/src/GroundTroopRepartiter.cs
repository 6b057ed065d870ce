/*
 * Shows one troop type's share of a total weight as a circular gauge with plus, minus and lock
 * controls. Clicks are only reported through events; a listener picks the amount and calls
 * ApplyDelta. Reset fixes the committed share as the baseline arc, and ApplyDelta draws the gap
 * from that baseline as a positive or negative arc. Button availability combines the lock, the
 * weight bounds and the force-disable flags that a listener sets, and UpdateButtonsState
 * recomputes it after each setter, Reset and ApplyDelta.
 */
using System;
using Cyrotor.Extensions;
using UnityEngine;

public class GroundTroopRepartiter : GroundTroopParametrer
{
    #region Events
    public event Action<GroundTroopRepartiter, bool> RatioChangeRequested;
    public event Action<GroundTroopRepartiter, bool> LockStateChanged;
    #endregion

    public float CurrentWeight
    {
        get
        {
            return this.currentWeight;
        }
    }

    #region Properties
    /// <summary>
    /// True only while the filter group is enabled and the lock is off; CanApplyDelta, and through
    /// it the manager's compensation search, refuses any line for which this is false.
    /// </summary>
    public bool AcceptDelta
    {
        get
        {
            return this.FilterGroup.Enable && !this.IsLocked;
        }
    }

    public bool IsLocked
    {
        get
        {
            return this.LockToggle.State;
        }
    }

    /// <summary>
    /// Write-only: gives all three force flags the same value and refreshes the buttons once.
    /// </summary>
    public bool ForceButtonsDisable
    {
        set
        {
            this.forcePlusButtonDisable = value;
            this.forceMinusButtonDisable = value;
            this.forceLockButtonDisable = value;
            this.UpdateButtonsState();
        }
    }

    public bool ForceLockButtonDisable
    {
        get
        {
            return this.forceLockButtonDisable;
        }

        set
        {
            this.forceLockButtonDisable = value;
            this.UpdateButtonsState();
        }
    }

    public bool ForceMinusButtonDisable
    {
        get
        {
            return this.forceMinusButtonDisable;
        }

        set
        {
            this.forceMinusButtonDisable = value;
            this.UpdateButtonsState();
        }
    }

    public bool ForcePlusButtonDisable
    {
        get
        {
            return this.forcePlusButtonDisable;
        }

        set
        {
            this.forcePlusButtonDisable = value;
            this.UpdateButtonsState();
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Commits weight out of totalWeight as the new baseline and clears the lock; totalWeight must
    /// be positive because every later ratio divides by it. Example: 3 of 10 gives ratio 0.3 and a
    /// 108° main arc, so the positive arc is anchored to start at 108° and the negative arc to end
    /// there.
    /// </summary>
    public void Reset(float weight, float totalWeight)
    {
        Gui.Assert(weight <= totalWeight && totalWeight > 0f, "Invalid repartition");
        this.currentWeight = weight;
        this.totalWeight = totalWeight;
        float ratio = weight / totalWeight;
        float maxAngle = 360f * ratio;
        this.RatioGauge.MinAngle = 0f;
        this.RatioGauge.MaxAngle = maxAngle;
        this.PositiveRatioGauge.MinAngle = maxAngle;
        this.NegativeRatioGauge.MaxAngle = maxAngle;
        this.LockToggle.State = false;
        this.ApplyDelta(0f);
        this.UpdateButtonsState();
    }

    /// <summary>
    /// Plus needs room below the total and minus needs weight above zero. Both are off while locked
    /// or forced off. The lock toggle stays enabled while locked, so a forced disable cannot trap a
    /// line in the locked state.
    /// </summary>
    public void UpdateButtonsState()
    {
        if (base.AgeTransform.Enable)
        {
            this.PlusButton.Enable = (!this.ForcePlusButtonDisable && !this.IsLocked && this.currentWeight < this.totalWeight);
            this.MinusButton.Enable = (!this.ForceMinusButtonDisable && !this.IsLocked && 0f < this.currentWeight);
            this.LockToggle.Enable = (!this.ForceLockButtonDisable || this.IsLocked);
        }
        else
        {
            this.PlusButton.Enable = true;
            this.MinusButton.Enable = true;
            this.LockToggle.Enable = true;
        }
    }

    /// <summary>
    /// Bounds are inclusive: with 2 of 10, a delta of -3 wishes for -1 and is refused, while -2 is
    /// accepted.
    /// </summary>
    public bool CanApplyDelta(float delta)
    {
        float wish = this.currentWeight + delta;
        return this.AcceptDelta && 0f <= wish && wish <= this.totalWeight;
    }

    /// <summary>
    /// No bounds check here; callers test CanApplyDelta first. With a 108° baseline (3 of 10), +1
    /// gives 144° and shows the positive arc from 108° to 144°. A delta of -1 gives 72° and shows
    /// the negative arc from 72° to 108°. An equal angle leaves both arcs hidden.
    /// </summary>
    public void ApplyDelta(float delta)
    {
        this.currentWeight += delta;
        this.PositiveRatioGauge.AgeTransform.Visible = false;
        this.NegativeRatioGauge.AgeTransform.Visible = false;
        float ratio = this.currentWeight / this.totalWeight;
        float ratioAngle = 360f * ratio;
        if (this.RatioGauge.MaxAngle < ratioAngle)
        {
            this.PositiveRatioGauge.MaxAngle = ratioAngle;
            this.PositiveRatioGauge.AgeTransform.Visible = true;
        }
        else if (ratioAngle < this.RatioGauge.MaxAngle)
        {
            this.NegativeRatioGauge.MinAngle = ratioAngle;
            this.NegativeRatioGauge.AgeTransform.Visible = true;
        }
        this.RatioLabel.Text = ratio.ToString(0, true, false);
        this.UpdateButtonsState();
    }

    /// <summary>
    /// Signed limits for a delta: with 4 of 10, minus is -4 and plus is 6.
    /// </summary>
    public void ManoeuvreRange(out float minus, out float plus)
    {
        minus = -this.CurrentWeight;
        plus = this.totalWeight - this.CurrentWeight;
    }

    private void OnPlusButtonCb(GameObject obj = null)
    {
        if (this.RatioChangeRequested != null)
        {
            this.RatioChangeRequested(this, true);
            Gui.PlaySound(1637111087u);
        }
    }

    private void OnMinusButtonCb(GameObject obj = null)
    {
        if (this.RatioChangeRequested != null)
        {
            this.RatioChangeRequested(this, false);
            Gui.PlaySound(2767224221u);
        }
    }

    /// <summary>
    /// Buttons are refreshed before listeners hear of the new lock state.
    /// </summary>
    private void OnLockToggled(GameObject obj = null)
    {
        this.UpdateButtonsState();
        if (this.LockStateChanged != null)
        {
            this.LockStateChanged(this, this.IsLocked);
        }
        if (this.LockToggle.State)
        {
            Gui.PlaySound(198889806u);
        }
        if (!this.LockToggle.State)
        {
            Gui.PlaySound(3593301855u);
        }
    }

    private void OnHintCb(GameObject obj = null)
    {
        Gui.GuiService.HideWindow<GroundTroopManagementModalWindow>(false);
        if (Gui.IsHintActive(this.HintButton.AgeTransform))
        {
            Gui.ActivateHint(this.HintButton.AgeTransform);
        }
    }
    #endregion

    #region Fields
    public AgeTransform FilterGroup;
    public AgePrimitiveArc RatioGauge;
    public AgePrimitiveArc PositiveRatioGauge;
    public AgePrimitiveArc NegativeRatioGauge;
    public AgePrimitiveLabel RatioLabel;
    public AgePrimitiveLabel CostLabel;
    public AgeControlButton PlusButton;
    public AgeControlButton MinusButton;
    public AgeControlToggle LockToggle;
    public AgeControlButton HintButton;
    private float currentWeight;
    /// <summary>
    /// Stays -1 until Reset supplies a real total.
    /// </summary>
    private float totalWeight = -1f;
    private bool forceLockButtonDisable;
    private bool forceMinusButtonDisable;
    private bool forcePlusButtonDisable;
    #endregion
}
