/*
 * Event object for an unlocked technology or stage, with the technology, stage and IsStage strings
 * set by the creator and Turn derived from Game during the fill.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismTechnologyUnlockEvent : PrismGameEvent
{
    public static readonly StaticString Id = "5.06.03";

    public static readonly StaticString Name = "Technology Unlock";

    [JsonProperty("technology")]
    public string Technology;

    [JsonProperty("stage")]
    public string Stage;

    [JsonProperty("turn")]
    public int Turn;

    [JsonProperty("isstage")]
    public string IsStage;

    public PrismTechnologyUnlockEvent()
    {
        EventID = Id;
        EventName = Name;
    }
    public override bool DestroyAfterSending => true;

    public override IEnumerator FillCoroutine()
    {
        yield return base.FillCoroutine();

        if (Game != null)
        {
            // Records one past the current turn: with Game.Turn at 7, Turn is 8, unlike the other
            // events, which copy Game.Turn as is.
            Turn = Game.Turn + 1;
        }
    }
}
