/*
 * Event object for a random event, serialized with the keys turn and randomeventname; the name
 * comes from the creator and Turn from Game once the base fill coroutine has yielded.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismRandomEventEvent : PrismGameEvent
{
    public static readonly StaticString Id = "5.08.01";

    public static readonly StaticString Name = "Random Event";

    [JsonProperty("turn")]
    public int Turn;

    [JsonProperty("randomeventname")]
    public string RandomEventName;

    public PrismRandomEventEvent()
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
            Turn = Game.Turn;
        }
    }
}
