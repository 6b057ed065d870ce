/*
 * Event object for a started quest, sharing the name, category, subcategory and questid keys with
 * the finished-quest event but adding a technology count; FillCoroutine sets only Turn, from
 * Game.Turn after the base fill.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismQuestStartedEvent : PrismGameEvent
{
    public static readonly StaticString Id = "5.17.03";

    public static readonly StaticString Name = "Quest Started";

    [JsonProperty("turn")]
    public int Turn;

    /// <summary>
    /// Never written in this class, so it stays 0 unless the creator sets it.
    /// </summary>
    [JsonProperty("technologyCount")]
    public int TechnologyCount;

    [JsonProperty("questName")]
    public string QuestName;

    [JsonProperty("category")]
    public string Category;

    [JsonProperty("subcategory")]
    public string Subcategory;

    [JsonProperty("questid")]
    public ulong QuestId;


    public PrismQuestStartedEvent()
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
