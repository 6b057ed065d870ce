/*
 * Keeps a rolling, turn-stamped history of senate support snapshots, capped by a limit the owner
 * supplies through GetMaxRecordsDelegate. AddRecord appends a new record and then drops records
 * from index 0, so the list stays ordered oldest first. The list is exposed read-only through
 * Records or by enumeration, and SerializeElements replaces it as a whole.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Serialization;

public class PoliticalSupportHistory : ISerializable, IEnumerable<PoliticalSupportHistoryRecord>, IEnumerable
{
    private List<PoliticalSupportHistoryRecord> records;

    private ReadOnlyCollection<PoliticalSupportHistoryRecord> readOnlyRecords;

    public PoliticalSupportHistory()
    {
        this.records = new List<PoliticalSupportHistoryRecord>();
    }

    public Func<int> GetMaxRecordsDelegate { get; set; }

    public ReadOnlyCollection<PoliticalSupportHistoryRecord> Records
    {
        get
        {
            // The read-only wrapper is created on first access and reused on later reads.
            return this.readOnlyRecords ?? (this.readOnlyRecords = this.records.AsReadOnly());
        }
    }

    private int MaxSupportHistoryRecords
    {
        get
        {
            if (this.GetMaxRecordsDelegate == null)
            {
                Game.LogError("GetMaxRecordsDelegate is null.");
                // With no delegate, int.MaxValue means AddRecord never trims.
                return int.MaxValue;
            }
            return this.GetMaxRecordsDelegate();
        }
    }

    public void AddRecord(int turn, Senate senate)
    {
        this.records.Add(new PoliticalSupportHistoryRecord(turn, senate));
        var maxRecords = this.MaxSupportHistoryRecords;
        // Trimming runs after the add, so with a cap of 3 and 3 records stored, one old record is
        // removed; a cap of 0 leaves the list empty.
        while (this.records.Count > maxRecords)
        {
            this.records.RemoveAt(0);
        }
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.records = serializer.SerializeElement("Records", this.records, "Record");
    }

    public IEnumerator<PoliticalSupportHistoryRecord> GetEnumerator()
    {
        return this.records.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
}
