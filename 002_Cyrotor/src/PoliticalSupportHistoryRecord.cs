/*
 * Captures one turn's support value for each politics, copied from a Senate at construction, and
 * persists the turn as an attribute and the values as an element.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;

public class PoliticalSupportHistoryRecord : ISerializable, IEnumerable<KeyValuePair<StaticString, float>>, IEnumerable
{
    private Dictionary<StaticString, float> supportPerPolitics;

    public PoliticalSupportHistoryRecord(int turn, Senate senate)
    {
        this.Turn = turn;
        this.supportPerPolitics = new Dictionary<StaticString, float>();
        foreach (var keyValuePair in senate.PopulationPoliticsSupport)
        {
            // The pairs go into a new dictionary, so the record keeps the values as they were at
            // this turn even if the senate's support changes later.
            this.supportPerPolitics.Add(keyValuePair.Key, keyValuePair.Value);
        }
    }

    /// <summary>
    /// This constructor sets nothing, so supportPerPolitics stays null until SerializeElements
    /// assigns it.
    /// </summary>
    private PoliticalSupportHistoryRecord()
    {
    }

    public int Turn { get; private set; }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.Turn = serializer.SerializeAttribute("Turn", this.Turn);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.supportPerPolitics = serializer.SerializeElement("SupportPerPolitics", this.supportPerPolitics);
    }

    public IEnumerator<KeyValuePair<StaticString, float>> GetEnumerator()
    {
        return this.supportPerPolitics.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
}
