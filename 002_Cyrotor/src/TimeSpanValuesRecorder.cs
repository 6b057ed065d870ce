/*
 * Keeps a sliding time window of numeric samples with their running sum. RecordValue queues a
 * sample and adds it to the sum. Update drops samples older than the window and refreshes the
 * average, so AverageValue is only as current as the last Update. A negative span turns expiry
 * off.
 */
using System;
using System.Collections.Generic;

public class TimeSpanValuesRecorder : IDisposable
{
    // Fields.

    private bool disposed;
    private float accumulatedValue;
    private float averageValue;
    /// <summary>
    /// Samples are in arrival order; Update only inspects the head, so they must be recorded in
    /// non-decreasing time for every expired one to be dropped.
    /// </summary>
    private Queue<ValueRecords> records = new Queue<ValueRecords>();
    private double recordsTimeSpan = -1.0;

    // Structures.

    public struct ValueRecords
    {
        public double Time;
        public float Value;

        public ValueRecords(double time, float value)
        {
            this.Time = time;
            this.Value = value;
        }
    }

    // Constructors.

    public TimeSpanValuesRecorder(double timeSpan)
    {
        this.recordsTimeSpan = timeSpan;
    }

    // Public properties.

    public float AccumulatedValuePerSecond
    {
        get
        {
            // The sum is divided by the window length rather than by elapsed time; a zero span
            // yields 0 instead of dividing by zero.
            if (this.recordsTimeSpan != 0.0)
            {
                return this.accumulatedValue / (float)this.recordsTimeSpan;
            }
            return 0.0f;
        }
    }

    public float AccumulatedValue
    {
        get
        {
            return this.accumulatedValue;
        }
    }

    public float AverageValue
    {
        get
        {
            return this.averageValue;
        }
    }

    // Public methods.

    public void Dispose()
    {
        this.Dispose(true);
    }

    public void RecordValue(double time, float value)
    {
        this.records.Enqueue(new ValueRecords(time, value));
        this.accumulatedValue += value;
    }

    /// <summary>
    /// Returns true when at least one sample expired. With a negative span it returns false
    /// immediately and leaves the average untouched.
    /// </summary>
    public bool Update(double time)
    {
        if (this.recordsTimeSpan < 0.0)
        {
            return false;
        }
        bool result = false;
        // A sample expires when its time plus the span is at or before the given time, e.g. span 5
        // with samples (1, 2) and (4, 6): Update(6) drops the first since 1 + 5 <= 6, leaving sum
        // 6 and average 6 / 1 = 6.
        while (this.records.Count > 0 && this.records.Peek().Time + this.recordsTimeSpan <= time)
        {
            ValueRecords valueRecords = this.records.Dequeue();
            this.accumulatedValue -= valueRecords.Value;
            result = true;
        }
        // An empty window gives an average of 0.
        this.averageValue = this.records.Count > 0 ? this.accumulatedValue / this.records.Count : 0f;
        return result;
    }

    // Private methods.

    private void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        if (disposing)
        {
            this.records.Clear();

            this.disposed = true;
        }
    }
}
