/*
 * Event object for an opened screen, with ScreenName set by the creator and Turn copied from Game
 * during the fill; both flag overrides return true.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismScreenOpenedEvent : PrismGameEvent
{
    public static readonly StaticString Id = "5.14.01";

    public static readonly StaticString Name = "Screen opened";

    [JsonProperty("turn")]
    public int Turn;

    [JsonProperty("screenName")]
    public string ScreenName;

    public PrismScreenOpenedEvent()
    {
        EventID = Id;
        EventName = Name;
    }

    public override bool DestroyAfterSending => true;


    public override bool SendAtTurnEnd => true;

    public override IEnumerator FillCoroutine()
    {
        yield return base.FillCoroutine();

        // Without a Game, Turn stays 0.
        if (Game != null)
        {
            Turn = Game.Turn;
        }
    }
}
