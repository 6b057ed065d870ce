/*
 * Event object for the end of a turn that snapshots the empire's per-turn income, stocks,
 * population, trading income and owned systems and arks into JSON fields. FillCoroutine runs the
 * base fill first, then, only when Game is set, reads each value from Empire through
 * GetPropertyValue and sets Turn last. Unlike the other events it does not override
 * DestroyAfterSending, so whatever the base class returns applies.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Newtonsoft.Json;

public class PrismTurnEndEvent : PrismGameEvent
{
    public static readonly StaticString Id = "5.05.03";

    public static readonly StaticString Name = "Turn end";

    [JsonProperty("turn")]
    public int Turn;

    [JsonProperty("turnDuration")]
    public int TurnDuration;

    [JsonProperty("dustperturn")]
    public float DustPerTurn;

    [JsonProperty("influenceperturn")]
    public float InfluencePerTurn;

    [JsonProperty("scienceperturn")]
    public float SciencePerTurn;

    [JsonProperty("empirefood")]
    public float EmpireFood;

    [JsonProperty("empireindustry")]
    public float EmpireIndustry;

    [JsonProperty("empiremanpower")]
    public float EmpireManpower;

    [JsonProperty("empirepopulation")]
    public float EmpirePopulation;

    [JsonProperty("totaltradingincomedust")]
    public float TotalTradingIncomeDust;

    [JsonProperty("totaltradingincomescience")]
    public float TotalTradingIncomeScience;

    /// <summary>
    /// Kept as a float like every other value read through GetPropertyValue, even though it holds a
    /// count.
    /// </summary>
    [JsonProperty("ownedsystems")]
    public float OwnedSystems;

    [JsonProperty("ownedarks")]
    public float OwnedArks;

    public PrismTurnEndEvent()
    {
        EventID = Id;
        EventName = Name;
    }

    public override bool SendAtTurnEnd => true;

    public override IEnumerator FillCoroutine()
    {
        yield return base.FillCoroutine();

        if (Game != null)
        {
            // Each of the eleven reads maps one simulation property to one field; dust comes from
            // the net money property, influence from the net empire point property and food from
            // the growth property.
            DustPerTurn = Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney);
            InfluencePerTurn = Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireEmpirePoint);
            SciencePerTurn = Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireResearch);
            EmpireFood =  Empire.GetPropertyValue(SimulationProperties.Empire.EmpireGrowth);
            EmpireIndustry = Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireProduction);
            EmpireManpower = Empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
            EmpirePopulation = Empire.GetPropertyValue(SimulationProperties.Empire.Population);
            TotalTradingIncomeDust = Empire.GetPropertyValue(SimulationProperties.Empire.TradingRouteIncomeEmpireMoney);
            TotalTradingIncomeScience = Empire.GetPropertyValue(SimulationProperties.Empire.TradingRouteIncomeEmpireResearch);
            OwnedSystems = Empire.GetPropertyValue(SimulationProperties.Empire.SystemCount);
            OwnedArks = Empire.GetPropertyValue(SimulationProperties.Empire.MothershipCount);
            Turn = Game.Turn;
        }
    }
}
