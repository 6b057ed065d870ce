/*
 * Event object for a finished quest, holding its name, category, subcategory, state, id and chosen
 * index as JSON fields; only Turn is filled here, from Game.Turn after the base fill.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismQuestFinishedEvent : PrismGameEvent
{
    public static readonly StaticString Id = "5.18.03";

    public static readonly StaticString Name = "Quest Finished";

    [JsonProperty("turn")]
    public int Turn;

    [JsonProperty("questName")]
    public string QuestName;

    [JsonProperty("category")]
    public string Category;

    [JsonProperty("subcategory")]
    public string Subcategory;

    [JsonProperty("state")]
    public string State;

    /// <summary>
    /// Serialized by Json.NET as a JSON number under the all-lowercase key questid.
    /// </summary>
    [JsonProperty("questid")]
    public ulong QuestId;

    [JsonProperty("choiceIndex")]
    public int ChoiceIndex;

    public PrismQuestFinishedEvent()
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
