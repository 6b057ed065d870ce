/*
 * Event object for an input action: ActionName is set by whoever creates it, and Turn is copied
 * from Game once the base fill coroutine has yielded. Both the destroy-after-sending and
 * send-at-turn-end overrides return true.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismInputActionEvent : PrismGameEvent
{
    public static readonly StaticString Id = "5.15.01";

    public static readonly StaticString Name = "Input Action";

    [JsonProperty("turn")]
    public int Turn;

    [JsonProperty("actionName")]
    public string ActionName;

    public PrismInputActionEvent()
    {
        EventID = Id;
        EventName = Name;
    }

    public override bool DestroyAfterSending => true;

    public override bool SendAtTurnEnd => true;

    /// <summary>
    /// The base fill runs first; if Game is null, Turn keeps its default of 0 and ActionName is
    /// never touched here.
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
