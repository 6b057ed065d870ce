/*
 * A game event that carries the maximum AI message and decision counts and stage timings,
 * serialized to JSON under the key on each field. Fill copies the seven maxima from a
 * PrismPerformanceEntry, and FillCoroutine adds the turn once the base coroutine has looked up the
 * game. The two write separate fields, so calling them in either order gives the same values. The
 * event is marked for destruction after sending.
 */
using Cyrotor;
using Cyrotor.AI.Common.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Prism;
using Cyrotor.Unity.Session;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PrismAIPerformanceEvent : PrismGameEvent
{
    public static readonly StaticString Id = "5.20.02";
    public static readonly StaticString Name = "AIPerformanceEvent";

    [JsonProperty("turn")]
    public int Turn;

    [JsonProperty("maxBlackboardMessageCount")]
    public int MaxBlackboardMessageCount;

    [JsonProperty("maxDecisionCount")]
    public int MaxDecisionCount;

    [JsonProperty("maxSyncronizationTime")]
    public long MaxSyncronizationTime;

    /// <summary>
    /// The JSON key, not the field name, is what gets serialized, so renaming the field alone
    /// leaves the output unchanged.
    /// </summary>
    [JsonProperty("maxAnaysisTime")]
    public long MaxAnalysisTime;

    [JsonProperty("maxStrategicTime")]
    public long MaxStrategicTime;

    [JsonProperty("maxDecisionTime")]
    public long MaxDecisionTime;

    [JsonProperty("maxActuatorTime")]
    public long MaxActuatorTime;

    public PrismAIPerformanceEvent()
        : base()
    {
        this.EventID = Id;
        this.EventName = Name;
    }

    public override bool DestroyAfterSending { get { return true; } }

    public override IEnumerator FillCoroutine()
    {
        yield return base.FillCoroutine();
        // Game stays null when the base coroutine stopped waiting for the game service; Turn then
        // keeps its default of 0.
        if (this.Game != null)
        {
            Turn = Game.Turn;
        }
    }

    /// <summary>
    /// Copies values only; a null entry throws on the first field read.
    /// </summary>
    public void Fill(PrismPerformanceEntry prismPerformanceMessage)
    {
        this.MaxBlackboardMessageCount = prismPerformanceMessage.MaxBlackboardMessageCount;
        this.MaxDecisionCount = prismPerformanceMessage.MaxDecisionCount;
        this.MaxSyncronizationTime = prismPerformanceMessage.MaxSyncronizationTime;
        this.MaxAnalysisTime = prismPerformanceMessage.MaxAnalysisTime;
        this.MaxStrategicTime = prismPerformanceMessage.MaxStrategicTime;
        this.MaxDecisionTime = prismPerformanceMessage.MaxDecisionTime;
        this.MaxActuatorTime = prismPerformanceMessage.MaxActuatorTime;
    }
}
