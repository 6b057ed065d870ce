using System;
using System.Runtime.InteropServices;


/// <summary>
/// Simple data queue. Can be iterated from 0.
/// </summary>
public class AgeQueue<Data>
{
    /// <summary>
    /// Count returns nextIndex and Clear rewinds to firstValidIndex, so the first firstValidIndex
    /// slots count without being pushed.
    /// </summary>
    int firstValidIndex;
    int nextIndex;
    Data[] buffer;

    static readonly bool DataIsPrimitive;
    static readonly int DataByteSize;

    static AgeQueue()
    {
        Type tType = typeof(Data);

        DataIsPrimitive = tType.IsPrimitive;
        // Marshal.SizeOf throws for types with no fixed unmanaged layout, failing the first use of
        // such a queue.
        DataByteSize = Marshal.SizeOf(tType);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AgeQueue`1"/> class.
    /// </summary>
    /// <param name="capacity">Initial capacity.</param>
    /// <param name="firstValidIdx">First valid index (default: 0).</param>
    public AgeQueue(int capacity, int firstValidIdx = 0)
    {
        this.firstValidIndex = firstValidIdx;
        this.nextIndex = firstValidIndex;
        this.buffer = new Data[capacity];
    }

    /// <summary>
    /// Current element count.
    /// </summary>
    public int Count { get { return nextIndex; } }

    /// <summary>
    /// Total storage size of this queue.
    /// </summary>
    public int Capacity { get { return buffer.Length; } }

    public int FirstValidIndex { get { return firstValidIndex; } }

    public Data this[int index]
    {
        get
        {
            // No bounds check against Count; slots past Count hold old or default values.
            return buffer[index];
        }
    }

    public void Push(Data value)
    {
        // Incremented before the grow, so the new capacity must exceed index; doubling ensures
        // this (0 → 2).
        int index = nextIndex++;
        if (index >= buffer.Length)
            Realloc();
        buffer[index] = value;
    }

    public bool IsIndexValid(int idx)
    {
        return idx >= FirstValidIndex && idx < Count;
    }

    /// <summary>
    /// Empty this queue in O(Count).
    /// </summary>
    public void Clear(bool forceClear = false)
    {
        if (forceClear)
        {
            int count = Count;
            for (int i = 0; i < count; i++)
            {
                buffer[i] = default(Data);
            }
        }
        nextIndex = FirstValidIndex;
    }

    /// <summary>
    /// Copies this buffer to the other.
    /// </summary>
    /// <param name="dst">Dst.</param>
    /// <param name="offset">Byte offset in dst.</param>
    public void CopyTo(Data[] dst, int offset)
    {
        // Copies the whole capacity, not just Count; dst needs that much room from offset. The
        // offset is in bytes, as Buffer.BlockCopy expects; other types take Array.Copy with the
        // offset converted to elements.
        if (DataIsPrimitive)
            Buffer.BlockCopy(buffer, 0, dst, offset, Buffer.ByteLength(buffer));
        else
            Array.Copy(buffer, 0, dst, offset / DataByteSize, buffer.Length);
    }

    protected virtual void Realloc()
    {
        int capacity = ComputeCapacity();
        Data[] newBuffer = new Data[capacity];
        // BlockCopy works only on primitive arrays; other types take Array.Copy.
        if (DataIsPrimitive)
        {
            Buffer.BlockCopy(buffer, 0, newBuffer, 0, Buffer.ByteLength(buffer));
        }
        else
        {
            Array.Copy(buffer, newBuffer, buffer.Length);
        }
        buffer = newBuffer;
    }

    protected virtual int ComputeCapacity()
    {
        // Doubling with a floor of 1: 0 → 2, 4 → 8.
        return Math.Max(1, buffer.Length) * 2;
    }
}
