/*
 * Event object for a voted law: LawName is set outside this class, while FillCoroutine copies
 * Game.Turn into Turn after the base fill has yielded.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismLawVotedEvent : PrismGameEvent
{
    public static readonly StaticString Id = "5.13.01";

    public static readonly StaticString Name = "Law voted";

    [JsonProperty("turn")]
    public int Turn;

    [JsonProperty("lawName")]
    public string LawName;

    public PrismLawVotedEvent()
    {
        EventID = Id;
        EventName = Name;
    }

    public override bool DestroyAfterSending => true;

    public override IEnumerator FillCoroutine()
    {
        yield return base.FillCoroutine();

        // When Game is null, Turn keeps its default of 0.
        if (Game != null)
        {
            Turn = Game.Turn;
        }
    }
}
