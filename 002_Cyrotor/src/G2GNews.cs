/*
 * One news entry parsed from the feed's JSON array. JsonProperty maps the feed's field names onto
 * the properties, and it also lets Json.NET set the private setters. ToString lists every field
 * for logging.
 */
using System;
using Newtonsoft.Json;

public class G2GNews
{
    public G2GNews()
    {
    }

    [JsonProperty("Id")]
    public int ID { get; private set; }

    [JsonProperty("Id_Universe")]
    public int UniverseID { get; private set; }

    [JsonProperty("Text")]
    public string Text { get; private set; }

    [JsonProperty("Link")]
    public string Link { get; private set; }

    [JsonProperty("CreatedAt")]
    public DateTime CreatedOn { get; private set; }

    [JsonProperty("UpdatedAt")]
    public DateTime UpdatedOn { get; private set; }

    public override string ToString()
    {
        return string.Format("id={0}, id_universe={1}, text='{2}', link='{3}', created_on={4}, updated_on={5}", this.ID, this.UniverseID, this.Text, this.Link, this.CreatedOn, this.UpdatedOn);
    }
}
