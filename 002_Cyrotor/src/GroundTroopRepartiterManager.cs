/*
 * Keeps the weights of several troop lines summing to a fixed total. When one line asks to grow or
 * shrink, the same amount is taken from or given to the other enabled, unlocked lines.
 * ComputePossibleDelta sizes each request. PrepareWeightChange fills compensatorList with the
 * lines able to absorb equal shares, and ApplyWeightChange then moves the weights.
 * RefreshForceDisable reruns that check as a dry run for every unlocked line and greys out the
 * plus and minus buttons that would fail.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroundTroopRepartiterManager
{
    #region Event
    public event Action RepartitionChanged;
    #endregion

    #region Constructor
    public GroundTroopRepartiterManager(GroundTroopManagementLine[] lines)
    {
        this.repartiters = new GroundTroopRepartiter[lines.Length];
        for (int index = 0; index < lines.Length; index++)
        {
            GroundTroopRepartiter repartiter = lines[index].Repartiter;
            this.repartiters[index] = repartiter;
            repartiter.RatioChangeRequested += this.OnRatioChangeRequestedCb;
            repartiter.LockStateChanged += this.OnLockChangedCb;
            // GetCurrentWeight indexes the array by (int)troopType, so line i must carry troop
            // type i.
            Gui.Assert((int)repartiter.TroopType == index, "Invalid Line order. Be prepared to encounter unexpected behaviours.", new object[0]);
        }
    }
    #endregion

    #region Methods
    public void Clear()
    {
        for (int index = 0; index < this.repartiters.Length; index++)
        {
            GroundTroopRepartiter repartiter = this.repartiters[index];
            repartiter.RatioChangeRequested -= this.OnRatioChangeRequestedCb;
            repartiter.LockStateChanged -= this.OnLockChangedCb;
        }
        // Afterwards Reset and GetCurrentWeight would fail on the null array.
        this.repartiters = null;
    }

    /// <summary>
    /// Without a DepartmentOfDefense, every line is disabled and reset to 0 of 1, which keeps the
    /// total positive. Each line's Reset also clears its lock, so the force-disable flags are
    /// recomputed last.
    /// </summary>
    public void Reset()
    {
        if (this.DepartmentOfDefense != null)
        {
            this.totalWeight = this.DepartmentOfDefense.GetTroopTotalWeight();
            for (int index = 0; index < this.repartiters.Length; index++)
            {
                GroundTroopRepartiter repartiter = this.repartiters[index];
                float weight = this.DepartmentOfDefense.GetTroopWeight(repartiter.TroopType);
                repartiter.FilterGroup.Enable = this.DepartmentOfDefense.HasUnlockedTroopType(repartiter.TroopType, null);
                repartiter.Reset(weight, this.totalWeight);
            }
        }
        else
        {
            for (int index = 0; index < this.repartiters.Length; index++)
            {
                GroundTroopRepartiter repartiter = this.repartiters[index];
                repartiter.FilterGroup.Enable = false;
                repartiter.Reset(0f, 1f);
            }
        }
        this.RefreshForceDisable();
    }

    public float GetCurrentWeight(GroundBattleTroopType troopType)
    {
        return this.repartiters[(int)troopType].CurrentWeight;
    }

    /// <summary>
    /// A step is capped at delta (1) and at the line's room. With 0.4 of 10, down gives max(-0.4,
    /// -1) = -0.4 and up gives min(9.6, 1) = 1.
    /// </summary>
    private float ComputePossibleDelta(GroundTroopRepartiter repartiter, bool positive)
    {
        float minus = 0f;
        float plus = 0f;
        repartiter.ManoeuvreRange(out minus, out plus);
        float result = 0f;
        if (positive)
        {
            result = Mathf.Min(plus, this.delta);
        }
        else
        {
            result = Mathf.Max(minus, -this.delta);
        }
        return result;
    }

    /// <summary>
    /// Each pass scans compensatorList from the end, drops the first line that would leave its
    /// 0..total range, and then recomputes the share over fewer lines. Shares are floored at
    /// minimalDelta. Example: delta 1 over three lines gives 1/3, which is raised to 0.5 and signed
    /// to -0.5; 3 × 0.5 = 1.5 ≥ 1, so the change is allowed. The list is left filled for
    /// ApplyWeightChange.
    /// </summary>
    private bool PrepareWeightChange(GroundTroopRepartiter target, float delta, out float compensationDelta)
    {
        this.compensatorList.Clear();
        compensationDelta = 0f;
        for (int index = 0; index < this.repartiters.Length; index++)
        {
            GroundTroopRepartiter repartiter = this.repartiters[index];
            if (repartiter.TroopType != target.TroopType && repartiter.AcceptDelta)
            {
                this.compensatorList.Add(repartiter);
            }
        }
        float compensation = -delta;
        float compensationSign = Mathf.Sign(compensation);
        bool allAccepted = false;
        while (!allAccepted && this.compensatorList.Count > 0)
        {
            allAccepted = true;
            compensationDelta = Mathf.Abs(compensation / this.compensatorList.Count);
            compensationDelta = Mathf.Max(compensationDelta, this.minimalDelta);
            compensationDelta *= compensationSign;
            for (int index = this.compensatorList.Count - 1; index >= 0 && allAccepted; index--)
            {
                GroundTroopRepartiter repartiter = this.compensatorList[index];
                if (!repartiter.CanApplyDelta(compensationDelta))
                {
                    this.compensatorList.RemoveAt(index);
                    allAccepted = false;
                }
            }
        }
        float absorbable = Mathf.Abs(this.compensatorList.Count * compensationDelta);
        return absorbable >= Mathf.Abs(delta);
    }

    /// <summary>
    /// The target takes the whole delta, and -delta is then handed out in compensationDelta shares
    /// in list order, with the last share cut to what remains. Continuing the example, remainder -1
    /// becomes -0.5 and then 0, so the third line is untouched.
    /// </summary>
    private void ApplyWeightChange(GroundTroopRepartiter target, float delta)
    {
        float remainder = -delta;
        float compensationDelta = 0f;
        if (this.PrepareWeightChange(target, delta, out compensationDelta))
        {
            this.ApplyDelta(target, delta);
            for (int index = 0; index < this.compensatorList.Count && remainder != 0f; index++)
            {
                float share = Mathf.Abs(remainder) < Mathf.Abs(compensationDelta) ? remainder : compensationDelta;
                this.ApplyDelta(this.compensatorList[index], share);
                remainder -= share;
            }
            this.compensatorList.Clear();
        }
        this.RefreshForceDisable();
        Gui.Assert(remainder == 0f, "Weight not fully compensated ({0} balance)", remainder);
    }

    private void ApplyDelta(GroundTroopRepartiter repartiter, float delta)
    {
        Gui.Assert(repartiter.CanApplyDelta(delta));
        repartiter.ApplyDelta(delta);
    }

    /// <summary>
    /// Locked lines are skipped. The list is cleared after each dry run so no candidates carry
    /// over.
    /// </summary>
    private void RefreshForceDisable()
    {
        float delta = 0f;
        float compensationDelta = 0f;
        for (int index = 0; index < this.repartiters.Length; index++)
        {
            GroundTroopRepartiter repartiter = this.repartiters[index];
            if (!repartiter.IsLocked)
            {
                delta = this.ComputePossibleDelta(repartiter, true);
                repartiter.ForcePlusButtonDisable = (delta <= 0f || !this.PrepareWeightChange(repartiter, delta, out compensationDelta));
                this.compensatorList.Clear();
                delta = this.ComputePossibleDelta(repartiter, false);
                repartiter.ForceMinusButtonDisable = (delta >= 0f || !this.PrepareWeightChange(repartiter, delta, out compensationDelta));
                this.compensatorList.Clear();
            }
        }
    }

    /// <summary>
    /// A zero step means the line is at its limit, so nothing moves and RepartitionChanged is not
    /// raised.
    /// </summary>
    private void OnRatioChangeRequestedCb(GroundTroopRepartiter repartiter, bool positive)
    {
        float delta = this.ComputePossibleDelta(repartiter, positive);
        if (delta != 0f)
        {
            this.ApplyWeightChange(repartiter, delta);
            if (this.RepartitionChanged != null)
            {
                this.RepartitionChanged();
            }
        }
    }

    /// <summary>
    /// Locking changes which lines can compensate, so every line's plus and minus availability may
    /// change.
    /// </summary>
    private void OnLockChangedCb(GroundTroopRepartiter repartiter, bool locked)
    {
        this.RefreshForceDisable();
    }
    #endregion

    #region Fields
    public DepartmentOfDefense DepartmentOfDefense;
    private readonly float delta = 1f;
    private readonly float minimalDelta = 0.5f;
    private List<GroundTroopRepartiter> compensatorList = new List<GroundTroopRepartiter>();
    private GroundTroopRepartiter[] repartiters;
    private float totalWeight = -1f;
    #endregion
}
