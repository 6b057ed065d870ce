/*
 * Models one war between two sides. WarInstance owns an attacker WarGroup and a defender WarGroup.
 * Each group holds its WarEmpire members, a war exhaust value kept in [-100, 100], a force-truce
 * cooldown and per-entity exhaust compensations. Registry-configured formulas are evaluated
 * through the interpreter to derive each side's exhaust trend and the dust tribute amount and
 * duration of a forced truce; their tokens and interpreter contexts live in static fields shared
 * by every instance, and each evaluation locks its context. After deserialization, LoadGame must
 * run to restore the back-references from groups and members to their war.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One side of a war: enumerating it yields its WarEmpire entries in insertion order. The private
/// parameterless constructor leaves WarInstance null until LoadGame sets it.
/// </summary>
public class WarGroup : ISerializable, IEnumerable<WarEmpire>, IEnumerable, IDisposable
{
    /// <summary>
    /// None is what WarInstance.GetRole returns for an empire in neither group; GetWarPointsTrend
    /// and TransferWarExhaust reject it with ArgumentException.
    /// </summary>
    public enum Role
    {
        None,
        Attacker,
        Defender
    }

    /// <summary>
    /// Makes a second Dispose call a no-op.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// One compensation value per provider GUID; recording the same GUID again overwrites rather
    /// than accumulates. The values are summed by GetTotalWarExhaustCompensation and saved with the
    /// group.
    /// </summary>
    private Dictionary<GameEntityGUID, float> compensationsPerEntity = new Dictionary<GameEntityGUID, float>();

    /// <summary>
    /// AddEmpire keeps at most one entry per Empire.Index. Dispose sets this to null, after which
    /// members that read it, such as EmpireCount or BarCode, throw NullReferenceException.
    /// </summary>
    private List<WarEmpire> warEmpires = new List<WarEmpire>();

    /// <summary>
    /// Back-reference to the owning war, set by the public constructor or by LoadGame and cleared
    /// by Dispose.
    /// </summary>
    public WarInstance WarInstance
    {
        get;
        private set;
    }

    public WarGroup.Role GroupRole
    {
        get;
        private set;
    }

    /// <summary>
    /// Changed only through TransferWarExhaust, which clamps it to [-100, 100], or by
    /// deserialization; WarInstance treats the group with the lower value as the loser.
    /// </summary>
    public float WarExhaust
    {
        get;
        private set;
    }

    public int EmpireCount
    {
        get
        {
            return this.warEmpires.Count;
        }
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException on an empty group. The formulas read empire-wide
    /// properties such as game speed from this entry, which is the earliest added member still
    /// present.
    /// </summary>
    public WarEmpire FirstWarEmpire
    {
        get
        {
            return this.warEmpires[0];
        }
    }

    /// <summary>
    /// Bitmask with one bit per member, set at the member's Empire.Index; e.g. members at indices 0
    /// and 3 give 1 | 8 = 9. C# takes a ulong shift count modulo 64, so index 64 would set the same
    /// bit as index 0.
    /// </summary>
    public ulong BarCode
    {
        get
        {
            ulong barCode = 0uL;
            for (int i = 0; i < this.warEmpires.Count; i++)
            {
                barCode |= 1uL << this.warEmpires[i].Empire.Index;
            }
            return barCode;
        }
    }

    /// <summary>
    /// Sum of the members' WarPoints; 0 for an empty group.
    /// </summary>
    public float WarPoints
    {
        get
        {
            float totalWarPoints = 0f;
            for (int i = 0; i < this.warEmpires.Count; i++)
            {
                totalWarPoints += this.warEmpires[i].WarPoints;
            }
            return totalWarPoints;
        }
    }

    /// <summary>
    /// DecrementForceTruceCooldown stops at 0, but the setter is public, and only exactly 0 counts
    /// as ready, so a negative value set directly would never be ready.
    /// </summary>
    public int ForceTruceCooldown
    {
        get;
        set;
    }

    public bool ForceTruceCooldownReady
    {
        get
        {
            return this.ForceTruceCooldown == 0;
        }
    }

    public WarGroup(WarInstance warInstance, WarGroup.Role role)
    {
        if (warInstance == null)
        {
            throw new ArgumentNullException("warInstance");
        }
        this.WarInstance = warInstance;
        this.GroupRole = role;
    }

    private WarGroup()
    {
    }

    /// <summary>
    /// Restores role, exhaust and cooldown; the WarInstance back-reference is not saved and is
    /// rebuilt by LoadGame.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GroupRole = serializer.SerializeAttribute<WarGroup.Role>("Role", this.GroupRole);
        this.WarExhaust = serializer.SerializeAttribute<float>("WarExhaust", this.WarExhaust);
        this.ForceTruceCooldown = serializer.SerializeAttribute<int>("ForceTruceCooldown", this.ForceTruceCooldown);
    }

    /// <summary>
    /// The serializer's returned collections replace the current list and dictionary, so both are
    /// new objects after loading.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.warEmpires = serializer.SerializeElement<WarEmpire>("WarEmpires", this.warEmpires, "WarEmpire");
        this.compensationsPerEntity = serializer.SerializeElement<GameEntityGUID, float>("CompensationsPerEntity", this.compensationsPerEntity);
    }

    /// <summary>
    /// If the provider's computation throws, the error is logged and 0 is stored, overwriting any
    /// earlier value for that GUID. compensatedEmpire is passed through unchecked.
    /// </summary>
    public void RecordWarExhaustCompensation(IWarExhaustCompensationProvider provider, Empire compensatedEmpire)
    {
        if (provider == null)
        {
            throw new ArgumentNullException("provider");
        }
        float value = 0f;
        try
        {
            value = provider.ComputeWarExhaustCompensation(compensatedEmpire);
        }
        catch (Exception arg)
        {
            Game.LogError("Something went wrong while computing the war exhaust compensation of entity #{0}. See exception below.", new object[]
            {
                provider.GUID
            });
            Game.LogException(arg);
        }
        // Add-or-overwrite, so each provider GUID keeps only its latest value.
        if (!this.compensationsPerEntity.ContainsKey(provider.GUID))
        {
            this.compensationsPerEntity.Add(provider.GUID, value);
        }
        else
        {
            this.compensationsPerEntity[provider.GUID] = value;
        }
    }

    /// <summary>
    /// Same overwrite rule as the provider overload, for a value computed elsewhere.
    /// </summary>
    public void RecordWarExhaustCompensation(GameEntityGUID guid, float value)
    {
        if (!this.compensationsPerEntity.ContainsKey(guid))
        {
            this.compensationsPerEntity.Add(guid, value);
        }
        else
        {
            this.compensationsPerEntity[guid] = value;
        }
    }

    /// <summary>
    /// Lazily walks the live dictionary, so recording a compensation for a new GUID while a caller
    /// is still iterating makes the Dictionary enumerator throw InvalidOperationException.
    /// </summary>
    public IEnumerable<KeyValuePair<GameEntityGUID, float>> EnumerateCompensationsPerEntity()
    {
        using (Dictionary<GameEntityGUID, float>.Enumerator kvp = this.compensationsPerEntity.GetEnumerator())
        {
            while (kvp.MoveNext())
            {
                yield return kvp.Current;
            }
        }
        yield break;
    }

    /// <summary>
    /// Returns 0 for no entries. The tribute amount uses losing total minus winning total, e.g. 12
    /// - 5 = 7.
    /// </summary>
    public float GetTotalWarExhaustCompensation()
    {
        float totalCompensation = 0f;
        foreach (KeyValuePair<GameEntityGUID, float> entityCompensation in this.compensationsPerEntity)
        {
            totalCompensation += entityCompensation.Value;
        }
        return totalCompensation;
    }

    /// <summary>
    /// Must run after deserialization and before anything needs WarInstance: it reattaches the
    /// back-reference, then lets each WarEmpire relink itself to the game, the war and this group.
    /// </summary>
    public void LoadGame(Game game, WarInstance warInstance)
    {
        this.WarInstance = warInstance;
        for (int i = 0; i < this.warEmpires.Count; i++)
        {
            this.warEmpires[i].LoadGame(game, warInstance, this);
        }
    }

    /// <summary>
    /// Adds amount, clamps the sum to [-100, 100] and returns the change actually applied. Example:
    /// exhaust 95 plus 10 clamps to 100 and returns 5; exhaust -100 plus -3 stays -100 and returns
    /// 0.
    /// </summary>
    public float TransferWarExhaust(float amount)
    {
        float clampedExhaust = Mathf.Clamp(this.WarExhaust + amount, -100f, 100f);
        float result = clampedExhaust - this.WarExhaust;
        this.WarExhaust = clampedExhaust;
        return result;
    }

    /// <summary>
    /// Reads the ForceTruceCooldown property of contextEmpire's empire and rounds it with
    /// Mathf.RoundToInt, which rounds halves to the even integer (2.5 gives 2).
    /// </summary>
    public void SetForceTruceCooldown(WarEmpire contextEmpire)
    {
        this.ForceTruceCooldown = Mathf.RoundToInt(contextEmpire.Empire.GetPropertyValue(SimulationProperties.Empire.ForceTruceCooldown));
    }

    /// <summary>
    /// Never takes the cooldown below 0; a group already at 0 stays ready.
    /// </summary>
    public void DecrementForceTruceCooldown()
    {
        if (this.ForceTruceCooldown > 0)
        {
            this.ForceTruceCooldown--;
        }
    }

    /// <summary>
    /// Duplicates are detected by Empire.Index; a duplicate is logged and null is returned instead
    /// of throwing, so callers must handle null. The new WarEmpire gets this group as its owner and
    /// goes to the end of the list.
    /// </summary>
    public WarEmpire AddEmpire(Empire empire)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }
        if (this.Contains(empire))
        {
            Game.LogError("The empire already is in this wargroup.", new object[0]);
            return null;
        }
        WarEmpire warEmpire = new WarEmpire(empire, this);
        this.warEmpires.Add(warEmpire);
        return warEmpire;
    }

    /// <summary>
    /// Looks the member up by Empire.Index and logs if it is absent. Removing the first member
    /// makes the next one FirstWarEmpire.
    /// </summary>
    public void RemoveEmpire(Empire empire)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }
        WarEmpire warEmpire = this.GetWarEmpire(empire);
        if (warEmpire == null)
        {
            Game.LogError("The empire is not in this wargroup.", new object[0]);
            return;
        }
        this.warEmpires.Remove(warEmpire);
    }

    /// <summary>
    /// Matches through the list's own equality check rather than by empire index; an absent entry
    /// is only logged.
    /// </summary>
    public void RemoveEmpire(WarEmpire warEmpire)
    {
        if (warEmpire == null)
        {
            throw new ArgumentNullException("warEmpire");
        }
        if (!this.warEmpires.Contains(warEmpire))
        {
            Game.LogError("The empire is not in this wargroup.", new object[0]);
            return;
        }
        this.warEmpires.Remove(warEmpire);
    }

    /// <summary>
    /// Skips entries whose Empire is null. A null argument throws only once the group has at least
    /// one entry with a non-null Empire, because empire.Index is read only during the comparison.
    /// </summary>
    public bool Contains(Empire empire)
    {
        for (int i = 0; i < this.warEmpires.Count; i++)
        {
            if (this.warEmpires[i].Empire != null && this.warEmpires[i].Empire.Index == empire.Index)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike Contains(Empire), this does not skip entries with a null Empire and would throw on
    /// one.
    /// </summary>
    public bool Contains(int empireIndex)
    {
        for (int i = 0; i < this.warEmpires.Count; i++)
        {
            if (this.warEmpires[i].Empire.Index == empireIndex)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first member whose Empire.Index matches, or null.
    /// </summary>
    public WarEmpire GetWarEmpire(Empire empire)
    {
        for (int i = 0; i < this.warEmpires.Count; i++)
        {
            if (this.warEmpires[i].Empire.Index == empire.Index)
            {
                return this.warEmpires[i];
            }
        }
        return null;
    }

    public WarEmpire GetWarEmpire(int empireIndex)
    {
        for (int i = 0; i < this.warEmpires.Count; i++)
        {
            if (this.warEmpires[i].Empire.Index == empireIndex)
            {
                return this.warEmpires[i];
            }
        }
        return null;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public IEnumerator<WarEmpire> GetEnumerator()
    {
        return this.warEmpires.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    /// <summary>
    /// Clears and drops the member list and the back-reference; the compensation dictionary is left
    /// untouched. disposed is set only inside the disposing branch, which is the only path
    /// Dispose() takes.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        if (disposing)
        {
            if (this.warEmpires != null)
            {
                this.warEmpires.Clear();
                this.warEmpires = null;
            }
            this.WarInstance = null;
            this.disposed = true;
        }
    }

    /// <summary>
    /// Trend for this group's side, computed by the owning war; needs WarInstance set and a role
    /// other than None.
    /// </summary>
    private float GetWarExhaustTrend()
    {
        return this.WarInstance.GetWarPointsTrend(this.GroupRole);
    }
}

/// <summary>
/// A war identified by a GameEntityGUID; enumerating it yields AttackerGroup and then
/// DefenderGroup.
/// </summary>
public class WarInstance : ISerializable, IGameEntity, IEnumerable<WarGroup>, IEnumerable, IDisposable
{
    /// <summary>
    /// -1 marks the cap as not yet read from the registry; once read, the value is shared by every
    /// war.
    /// </summary>
    private static float warExhaustTrendCap = -1f;

    /// <summary>
    /// RPN tokens of the trend formula, re-parsed on every trend computation.
    /// </summary>
    private static object[] warExhaustTrendFormulaTokens;

    /// <summary>
    /// Parsed once, when the amount context is first created.
    /// </summary>
    private static object[] dustTributeAmountFormulaTokens;

    /// <summary>
    /// Parsed once, when the duration context is first created.
    /// </summary>
    private static object[] dustTributeDurationFormulaTokens;

    /// <summary>
    /// Each static context is shared across wars and is locked while variables are registered and
    /// the formula runs, so one evaluation's variables don't mix with another's.
    /// </summary>
    private static InterpreterContext warExhaustTrendInterpreterContext;

    private static InterpreterContext dustTributeAmountInterpreterContext;

    private static InterpreterContext dustTributeDurationInterpreterContext;

    private bool disposed;

    public GameEntityGUID GUID
    {
        get;
        private set;
    }

    public WarGroup AttackerGroup
    {
        get;
        private set;
    }

    public WarGroup DefenderGroup
    {
        get;
        private set;
    }

    /// <summary>
    /// The attacker wins only with strictly higher exhaust, so a tie goes to the defender; e.g.
    /// both at 0 gives the defender.
    /// </summary>
    public WarGroup WinnerWarGroup
    {
        get
        {
            if (this.AttackerGroup.WarExhaust > this.DefenderGroup.WarExhaust)
            {
                return this.AttackerGroup;
            }
            return this.DefenderGroup;
        }
    }

    /// <summary>
    /// Mirrors WinnerWarGroup with ties going to the attacker, so winner and loser are always
    /// different groups.
    /// </summary>
    public WarGroup LooserWarGroup
    {
        get
        {
            if (this.AttackerGroup.WarExhaust <= this.DefenderGroup.WarExhaust)
            {
                return this.AttackerGroup;
            }
            return this.DefenderGroup;
        }
    }

    /// <summary>
    /// Saved with the war and fed to the trend formula as Duration; nothing here advances it.
    /// </summary>
    public int Duration
    {
        get;
        set;
    }

    /// <summary>
    /// May be null; LoadGame relinks it only when present.
    /// </summary>
    public ForceTruce ForceTruce { get; set; }

    /// <summary>
    /// Read lazily from the registry with 10 passed as the fallback value, then cached in the
    /// static field.
    /// </summary>
    public static float WarExhaustTrendCap
    {
        get
        {
            if (WarInstance.warExhaustTrendCap == -1f)
            {
                WarInstance.warExhaustTrendCap = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("Gameplay/Diplomacy/WarInstance/WarExhaustTrendCap", 10f);
            }
            return WarInstance.warExhaustTrendCap;
        }
    }

    /// <summary>
    /// Starts with two empty groups whose roles are fixed for the life of the war.
    /// </summary>
    public WarInstance(GameEntityGUID guid)
    {
        this.GUID = guid;
        this.AttackerGroup = new WarGroup(this, WarGroup.Role.Attacker);
        this.DefenderGroup = new WarGroup(this, WarGroup.Role.Defender);
    }

    /// <summary>
    /// Leaves both groups null until SerializeElements fills them.
    /// </summary>
    private WarInstance()
    {
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.Duration = serializer.SerializeAttribute<int>("Duration", this.Duration);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.AttackerGroup = serializer.SerializeElement<WarGroup>("AttackerGroup", this.AttackerGroup);
        this.DefenderGroup = serializer.SerializeElement<WarGroup>("DefenderGroup", this.DefenderGroup);
        this.ForceTruce = serializer.SerializeElement<ForceTruce>("ForceTruce", this.ForceTruce);
    }

    /// <summary>
    /// Variables: WarExhaustToPayBack is the loser's absolute exhaust (-40 gives 40), and
    /// WarExhaustCompensation is loser total minus winner total. The formula is tokenized only when
    /// the context is first created; if parsing throws, the error is logged, the tokens stay unset,
    /// and since the context now exists parsing is not retried.
    /// </summary>
    public static float ComputeForcedTruceDustTributeAmount(WarGroup winningWarGroup, WarGroup losingWarGroup)
    {
        float warExhaustToPayBack = Mathf.Abs(losingWarGroup.WarExhaust);
        float warExhaustCompensation = losingWarGroup.GetTotalWarExhaustCompensation() - winningWarGroup.GetTotalWarExhaustCompensation();
        if (WarInstance.dustTributeAmountInterpreterContext == null)
        {
            WarInstance.dustTributeAmountInterpreterContext = new InterpreterContext();
            string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Diplomacy/WarInstance/ForcedTruce/DustTributeAmount");
            try
            {
                WarInstance.dustTributeAmountFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
            }
            catch (Exception ex)
            {
                Diagnostics.LogError("An exception has been raised while parsing the ForcedTruce/DustTributeAmount formula : {0}", new object[]
                {
                    ex.ToString()
                });
            }
        }
        // The winning group's first member supplies GameSpeed, DustInflation and CurrentTurn, so
        // an empty winning group throws here.
        lock (WarInstance.dustTributeAmountInterpreterContext)
        {
            Empire empire = winningWarGroup.FirstWarEmpire.Empire;
            WarInstance.dustTributeAmountInterpreterContext.Register("GameSpeed", empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
            WarInstance.dustTributeAmountInterpreterContext.Register("WarExhaustToPayBack", warExhaustToPayBack);
            WarInstance.dustTributeAmountInterpreterContext.Register("WarExhaustCompensation", warExhaustCompensation);
            WarInstance.dustTributeAmountInterpreterContext.Register("NumberOfEmpiresInWinningWarGroup", winningWarGroup.EmpireCount);
            WarInstance.dustTributeAmountInterpreterContext.Register("DustInflation", empire.GetPropertyValue(SimulationProperties.Empire.DustInflation));
            WarInstance.dustTributeAmountInterpreterContext.Register("CurrentTurn", empire.GetPropertyValue(SimulationProperties.Empire.CurrentTurn));
            try
            {
                // Any exception while executing or casting the result is caught and logged, and
                // the method falls through to return 0.
                return (float)Interpreter.Execute(WarInstance.dustTributeAmountFormulaTokens, WarInstance.dustTributeAmountInterpreterContext);
            }
            catch (Exception executionException)
            {
                Diagnostics.LogError("An exception has been raised while executing the ForcedTruce/DustTributeAmount formula : {0}", new object[]
                {
                    executionException.ToString()
                });
            }
        }
        return 0f;
    }

    /// <summary>
    /// LosingWarGroupDustIncome is the sum of NetEmpireMoney over the losing group's members, 0
    /// when it is empty. Parsing is cached the same way as for the amount, and the formula result
    /// is rounded to an int, e.g. 7.6 gives 8; a failure logs and returns 0.
    /// </summary>
    public static int ComputeForcedTruceDustTributeDuration(WarGroup winningWarGroup, WarGroup losingWarGroup, float dustAmountFlat)
    {
        float losingWarGroupDustIncome = 0f;
        foreach (WarEmpire warEmpire in losingWarGroup)
        {
            losingWarGroupDustIncome += warEmpire.Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney);
        }
        if (WarInstance.dustTributeDurationInterpreterContext == null)
        {
            WarInstance.dustTributeDurationInterpreterContext = new InterpreterContext();
            string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Diplomacy/WarInstance/ForcedTruce/DustTributeDuration");
            try
            {
                WarInstance.dustTributeDurationFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
            }
            catch (Exception ex)
            {
                Diagnostics.LogError("An exception has been raised while parsing the ForcedTruce/DustTributeDuration formula : {0}", new object[]
                {
                    ex.ToString()
                });
            }
        }
        lock (WarInstance.dustTributeDurationInterpreterContext)
        {
            Empire empire = winningWarGroup.FirstWarEmpire.Empire;
            WarInstance.dustTributeDurationInterpreterContext.Register("GameSpeed", empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
            WarInstance.dustTributeDurationInterpreterContext.Register("DustAmountFlat", dustAmountFlat);
            WarInstance.dustTributeDurationInterpreterContext.Register("LosingWarGroupDustIncome", losingWarGroupDustIncome);
            WarInstance.dustTributeDurationInterpreterContext.Register("DustInflation", empire.GetPropertyValue(SimulationProperties.Empire.DustInflation));
            WarInstance.dustTributeDurationInterpreterContext.Register("CurrentTurn", empire.GetPropertyValue(SimulationProperties.Empire.CurrentTurn));
            try
            {
                return Mathf.RoundToInt((float)Interpreter.Execute(WarInstance.dustTributeDurationFormulaTokens, WarInstance.dustTributeDurationInterpreterContext));
            }
            catch (Exception executionException)
            {
                Diagnostics.LogError("An exception has been raised while executing the ForcedTruce/DustTributeDuration  formula : {0}", new object[]
                {
                    executionException.ToString()
                });
            }
        }
        return 0;
    }

    /// <summary>
    /// Clears the registered variables of each existing context but keeps the context objects, so
    /// the amount and duration formulas are not re-read from the registry afterwards.
    /// </summary>
    public static void ClearInterpreters()
    {
        if (WarInstance.warExhaustTrendInterpreterContext != null)
        {
            WarInstance.warExhaustTrendInterpreterContext.Clear();
        }
        if (WarInstance.dustTributeAmountInterpreterContext != null)
        {
            WarInstance.dustTributeAmountInterpreterContext.Clear();
        }
        if (WarInstance.dustTributeDurationInterpreterContext != null)
        {
            WarInstance.dustTributeDurationInterpreterContext.Clear();
        }
    }

    /// <summary>
    /// Unlike the tribute formulas, this reads and tokenizes the registry formula on every call. If
    /// parsing throws, the tokens from the last successful parse stay in use. Any execution error
    /// is logged and 0 is returned.
    /// </summary>
    private static float ComputeWarExhaustTrend(WarInstance warInstance, WarGroup groupFrom, WarGroup groupOn)
    {
        if (WarInstance.warExhaustTrendInterpreterContext == null)
        {
            WarInstance.warExhaustTrendInterpreterContext = new InterpreterContext();
        }
        string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Diplomacy/WarInstance/WarExhaustTrend");
        try
        {
            WarInstance.warExhaustTrendFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
        }
        catch (Exception parseException)
        {
            Game.LogError("An exception has been raised while executing the WarExhaustTrend formula.", new object[0]);
            Game.LogException(parseException);
        }
        lock (WarInstance.warExhaustTrendInterpreterContext)
        {
            WarInstance.warExhaustTrendInterpreterContext.Register("GroupFromWarPoints", groupFrom.WarPoints);
            WarInstance.warExhaustTrendInterpreterContext.Register("GroupOnWarPoints", groupOn.WarPoints);
            WarInstance.warExhaustTrendInterpreterContext.Register("Duration", warInstance.Duration);
            // With an empty groupFrom these four variables are not registered in this call, so the
            // formula sees whatever the shared context already holds for them.
            if (groupFrom.EmpireCount > 0)
            {
                Empire empire = groupFrom.FirstWarEmpire.Empire;
                WarInstance.warExhaustTrendInterpreterContext.Register("DustInflation", empire.GetPropertyValue(SimulationProperties.Empire.DustInflation));
                WarInstance.warExhaustTrendInterpreterContext.Register("CurrentTurn", empire.GetPropertyValue(SimulationProperties.Empire.CurrentTurn));
                WarInstance.warExhaustTrendInterpreterContext.Register("GameSpeed", empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
                WarInstance.warExhaustTrendInterpreterContext.Register("WarExhaustTrendCap", WarInstance.WarExhaustTrendCap);
            }
            try
            {
                return (float)Interpreter.Execute(WarInstance.warExhaustTrendFormulaTokens, WarInstance.warExhaustTrendInterpreterContext);
            }
            catch (Exception executionException)
            {
                Game.LogError("An exception has been raised while executing the WarExhaustTrend formula.", new object[0]);
                Game.LogException(executionException);
            }
        }
        return 0f;
    }

    /// <summary>
    /// Attacker gives the attacker's trend against the defender; Defender gives the reverse, from
    /// the same formula.
    /// </summary>
    public float GetWarPointsTrend(WarGroup.Role role)
    {
        switch (role)
        {
            case WarGroup.Role.Attacker:
                return this.ComputeWarPointsTrendBetweenWarGroups(this.AttackerGroup, this.DefenderGroup);
            case WarGroup.Role.Defender:
                return this.ComputeWarPointsTrendBetweenWarGroups(this.DefenderGroup, this.AttackerGroup);
            case WarGroup.Role.None:
                throw new ArgumentException(role.ToString());
            default:
                throw new ArgumentOutOfRangeException(role.ToString());
        }
    }

    /// <summary>
    /// Splits a side's trend by war-point source name and adds the parts into the caller's
    /// dictionary, which is not cleared first. scale is +1 for the attacker and -1 otherwise,
    /// multiplied by |trend / total war points| when that total is nonzero. Example: attacker role,
    /// trend 2, total 50 gives scale 0.04; an attacker source of 30 adds 1.2 and a defender source
    /// of the same name with 20 subtracts 0.8, netting 0.4.
    /// </summary>
    public void GetWarPointsTrendReasons(WarGroup.Role role, Dictionary<StaticString, float> trendBySourceName)
    {
        float warPointsTrend = this.GetWarPointsTrend(role);
        float totalWarPoints = this.AttackerGroup.WarPoints + this.DefenderGroup.WarPoints;
        float scale = (role != WarGroup.Role.Attacker) ? -1f : 1f;
        if (totalWarPoints != 0f)
        {
            scale *= Math.Abs(warPointsTrend / totalWarPoints);
        }
        foreach (WarEmpire attackerEmpire in this.AttackerGroup)
        {
            foreach (KeyValuePair<StaticString, float> attackerSource in attackerEmpire.WarPointsSources)
            {
                // Missing keys start at 0 before the attacker's weighted value is added.
                if (!trendBySourceName.ContainsKey(attackerSource.Key))
                {
                    trendBySourceName[attackerSource.Key] = 0f;
                }
                trendBySourceName[attackerSource.Key] = trendBySourceName[attackerSource.Key] + attackerSource.Value * scale;
            }
        }
        using (IEnumerator<WarEmpire> defenderEnumerator = this.DefenderGroup.GetEnumerator())
        {
            while (defenderEnumerator.MoveNext())
            {
                WarEmpire defenderEmpire = defenderEnumerator.Current;
                foreach (KeyValuePair<StaticString, float> defenderSource in defenderEmpire.WarPointsSources)
                {
                    // Defender sources are subtracted, so for the defender role (negative scale)
                    // they count positively.
                    if (!trendBySourceName.ContainsKey(defenderSource.Key))
                    {
                        trendBySourceName[defenderSource.Key] = 0f;
                    }
                    trendBySourceName[defenderSource.Key] = trendBySourceName[defenderSource.Key] - defenderSource.Value * scale;
                }
            }
        }
    }

    /// <summary>
    /// Each side gets its own formula trend. Clamping in WarGroup.TransferWarExhaust may absorb
    /// part of it, and the applied amounts are discarded.
    /// </summary>
    public void ApplyWarPointsTrendsOnWarExhaust()
    {
        this.AttackerGroup.TransferWarExhaust(this.ComputeWarPointsTrendBetweenWarGroups(this.AttackerGroup, this.DefenderGroup));
        this.DefenderGroup.TransferWarExhaust(this.ComputeWarPointsTrendBetweenWarGroups(this.DefenderGroup, this.AttackerGroup));
    }

    /// <summary>
    /// Adds value to the named side and subtracts it from the other. Each side is clamped
    /// separately, so near the bounds the exchange is not symmetric: attacker 98 and defender -50
    /// with value 5 end at 100 (+2) and -55 (-5).
    /// </summary>
    public void TransferWarExhaust(WarGroup.Role role, float value)
    {
        switch (role)
        {
            case WarGroup.Role.Attacker:
                this.AttackerGroup.TransferWarExhaust(value);
                this.DefenderGroup.TransferWarExhaust(-value);
                return;
            case WarGroup.Role.Defender:
                this.AttackerGroup.TransferWarExhaust(-value);
                this.DefenderGroup.TransferWarExhaust(value);
                return;
            case WarGroup.Role.None:
                throw new ArgumentException(role.ToString());
            default:
                throw new ArgumentOutOfRangeException(role.ToString());
        }
    }

    private float ComputeWarPointsTrendBetweenWarGroups(WarGroup groupFrom, WarGroup groupOn)
    {
        return WarInstance.ComputeWarExhaustTrend(this, groupFrom, groupOn);
    }

    /// <summary>
    /// Groups are relinked before ForceTruce, so the truce can rely on restored group
    /// back-references.
    /// </summary>
    public void LoadGame(Game game)
    {
        foreach (WarGroup warGroup in this)
        {
            warGroup.LoadGame(game, this);
        }
        if (this.ForceTruce != null)
            this.ForceTruce.LoadGame(game, this);
    }

    /// <summary>
    /// Searches the attacker group first, then the defender group.
    /// </summary>
    public bool Contains(Empire empire)
    {
        using (IEnumerator<WarGroup> warGroupEnumerator = this.GetEnumerator())
        {
            while (warGroupEnumerator.MoveNext())
            {
                WarGroup warGroup = warGroupEnumerator.Current;
                if (warGroup.Contains(empire))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool Contains(int empireIndex)
    {
        using (IEnumerator<WarGroup> warGroupEnumerator = this.GetEnumerator())
        {
            while (warGroupEnumerator.MoveNext())
            {
                WarGroup warGroup = warGroupEnumerator.Current;
                if (warGroup.Contains(empireIndex))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the matching member from the first group that contains the index, or null.
    /// </summary>
    public WarEmpire GetWarEmpire(int empireIndex)
    {
        using (IEnumerator<WarGroup> warGroupEnumerator = this.GetEnumerator())
        {
            while (warGroupEnumerator.MoveNext())
            {
                WarGroup warGroup = warGroupEnumerator.Current;
                if (warGroup.Contains(empireIndex))
                {
                    return warGroup.GetWarEmpire(empireIndex);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns None when the empire is in neither group; if an empire were in both, the attacker
    /// role would be reported.
    /// </summary>
    public WarGroup.Role GetRole(Empire empire)
    {
        using (IEnumerator<WarGroup> warGroupEnumerator = this.GetEnumerator())
        {
            while (warGroupEnumerator.MoveNext())
            {
                WarGroup warGroup = warGroupEnumerator.Current;
                if (warGroup.Contains(empire))
                {
                    return warGroup.GroupRole;
                }
            }
        }
        return WarGroup.Role.None;
    }

    /// <summary>
    /// Calls the predicate on the attacker group, then the defender group, stopping at the first
    /// match; null if neither matches.
    /// </summary>
    public WarGroup GetWarGroup(Predicate<WarGroup> predicate)
    {
        using (IEnumerator<WarGroup> warGroupEnumerator = this.GetEnumerator())
        {
            while (warGroupEnumerator.MoveNext())
            {
                WarGroup warGroup = warGroupEnumerator.Current;
                if (predicate(warGroup))
                {
                    return warGroup;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the group with that role, or null, which is what None yields.
    /// </summary>
    public WarGroup GetWarGroup(WarGroup.Role role)
    {
        using (IEnumerator<WarGroup> warGroupEnumerator = this.GetEnumerator())
        {
            while (warGroupEnumerator.MoveNext())
            {
                WarGroup warGroup = warGroupEnumerator.Current;
                if (warGroup.GroupRole == role)
                {
                    return warGroup;
                }
            }
        }
        return null;
    }

    public WarGroup GetWarGroup(int empireIndex)
    {
        using (IEnumerator<WarGroup> warGroupEnumerator = this.GetEnumerator())
        {
            while (warGroupEnumerator.MoveNext())
            {
                WarGroup warGroup = warGroupEnumerator.Current;
                if (warGroup.Contains(empireIndex))
                {
                    return warGroup;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Yields the current property values, so after Dispose it yields two nulls.
    /// </summary>
    public IEnumerator<WarGroup> GetEnumerator()
    {
        yield return this.AttackerGroup;
        yield return this.DefenderGroup;
        yield break;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    /// <summary>
    /// Formats the runtime type name, '#' and the GUID.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}#{1}", base.GetType(), this.GUID);
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Disposes and clears both groups and the ForceTruce reference; the disposed flag makes
    /// repeated calls no-ops.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        if (disposing)
        {
            if (this.AttackerGroup != null)
            {
                this.AttackerGroup.Dispose();
                this.AttackerGroup = null;
            }
            if (this.DefenderGroup != null)
            {
                this.DefenderGroup.Dispose();
                this.DefenderGroup = null;
            }
            this.ForceTruce = null;
            this.disposed = true;
        }
    }
}
