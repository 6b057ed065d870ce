/*
 * Event object for probe usage, serialized with the keys turn and usage; Usage is assigned by the
 * creator and Turn is read from Game during the fill.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismProbeEvent : PrismGameEvent
{
    public static readonly StaticString Id = "5.09.02";

    public static readonly StaticString Name = "Probe Used";

    [JsonProperty("turn")]
    public int Turn;

    [JsonProperty("usage")]
    public string Usage;

    public PrismProbeEvent()
    {
        EventID = Id;
        EventName = Name;
    }

    public override bool DestroyAfterSending => true;

    /// <summary>
    /// The base coroutine's steps come before Turn is read from Game.
    /// </summary>
    public override IEnumerator FillCoroutine()
    {
        yield return base.FillCoroutine();

        if (Game != null)
        {
            Turn = Game.Turn;
        }
    }
}
