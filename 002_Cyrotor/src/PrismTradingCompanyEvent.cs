/*
 * Event object for a created trading company that carries only the turn, copied from Game.Turn
 * after the base fill; with no Game, Turn stays 0.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismTradingCompanyEvent : PrismGameEvent
{
    public static readonly StaticString Id = "5.10.02";

    public static readonly StaticString Name = "Trading Company Created";

    [JsonProperty("turn")]
    public int Turn;

    public PrismTradingCompanyEvent()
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
