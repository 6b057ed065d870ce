/*
 * Keeps a time-ordered history of one named property's values and a running sum for computing
 * their mean. RecordValue accepts only non-negative times that are strictly later than the last
 * accepted one. Each accepted sample updates the sum, the extremes and the time-keyed dictionary
 * together, so AverageValue and ToString reflect exactly the stored samples.
 */
using Cyrotor;
using System;
using System.Collections.Generic;

public class EncounterPropertyRecords : IDisposable
{
    protected bool disposed;

    protected float accumulatedValues;

    /// <summary>
    /// Starts at -1 so the first non-negative time, including 0, is accepted, and RecordsDuration
    /// reads -1 until then.
    /// </summary>
    protected double lastRecordTime = -1.0;

    protected float highestValue = float.NegativeInfinity;

    protected float lowestValue = float.PositiveInfinity;

    public EncounterPropertyRecords(StaticString propertyName)
    {
        this.PropertyName = propertyName;
        this.ValueRecordsOvertime = new Dictionary<double, float>();
    }

    public StaticString PropertyName { get; private set; }

    public double RecordsDuration
    {
        get { return this.lastRecordTime; }
    }

    public float AverageValue
    {
        get
        {
            int count = this.ValueRecordsOvertime.Count;
            if (count > 0)
            {
                // Example: values 2 at time 1 and 4 at time 3 give 6 / 2 = 3. After Dispose the
                // dictionary is empty, so this returns 0 even though the sum is not reset.
                return this.accumulatedValues / count;
            }
            return 0f;
        }
    }

    public Dictionary<double, float> ValueRecordsOvertime { get; private set; }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public virtual void RecordValue(double time, float value)
    {
        // Negative times are dropped silently, without a warning.
        if (time < 0.0)
        {
            return;
        }
        // Because times must rise strictly, an equal time is refused here with a warning, so Add
        // below never meets a duplicate key.
        if (time > this.lastRecordTime)
        {
            this.accumulatedValues += value;
            if (value > this.highestValue)
            {
                this.highestValue = value;
            }
            if (value < this.lowestValue)
            {
                this.lowestValue = value;
            }
            this.ValueRecordsOvertime.Add(time, value);
            this.lastRecordTime = time;
        }
        else
        {
            Encounter.LogWarning("A more recent value has already been recorded for property {0} at time {1} (requested time={2})", new object[]
            {
                this.PropertyName,
                this.lastRecordTime,
                time
            });
        }
    }

    public override string ToString()
    {
        string text = string.Format("{0}\n", this.PropertyName);
        foreach (KeyValuePair<double, float> record in this.ValueRecordsOvertime)
        {
            // The key is rounded to a whole number padded to three digits, and the value is shown
            // with two decimals, e.g. time 7.25 with value 1.5 prints "    007: 1.50".
            text += string.Format("    {0:000}: {1:0.00}\n", record.Key, record.Value);
        }
        return text;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        if (disposing)
        {
            this.PropertyName = null;
            this.ValueRecordsOvertime.Clear();
            this.disposed = true;
        }
    }
}
