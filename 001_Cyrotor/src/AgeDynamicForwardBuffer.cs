using System;

/// <summary>
/// Buffer-Allocator that expands and sizes-up as needed...
/// 
/// Has the same restrictions as AgeDynamicForwardIndexAllocator.
/// </summary>
public class AgeDynamicForwardBuffer<Data>
{
    /// <summary>
    /// The allocator component that manages the allocations.
    /// </summary>
    public AgeDynamicForwardIndexAllocator Allocator; // Public for optims, don't touch it from code

    /// <summary>
    /// Grown in step with the allocator through OnCapacityChanged; it must stay at least
    /// Allocator.Capacity long.
    /// </summary>
    public Data[] Datas; // Public for optims, don't touch it from code

    public AgeDynamicForwardBuffer(int size)
    {
        Allocator = new AgeDynamicForwardIndexAllocator(size);
        Datas = new Data[Allocator.Capacity];

        // The allocator is a struct held in a field; its own callback field receives this handler.
        Allocator.OnCapacityChanged += OnAllocatorCapacityChanged;
    }

    public int Add(ref Data data)
    {
        // The dynamic allocator always reports true, so this branch never runs with it.
        if (!Allocator.CanReserve())
        {
            Age.LogError("Can not add to Buffer");
            return -1;
        }
            
        int idx = Allocator.ReserveIndex();
        Age.Assert(idx >= 0, "Buffer allocator received invalid data");
        Age.Assert(idx < Datas.Length, "Fatal: This Bufferhas gone wild!");
        Datas[idx] = data;
        return idx;
    }

    public void Clear(bool forceClear)
    {
        if (forceClear)
        {
			// Only the first Count slots were written since the last Clear, so clearing them drops
			// all references.
			Array.Clear(Datas, 0, Allocator.Count);
        }

        Allocator.Clear();
    }

    void OnAllocatorCapacityChanged(
        ref AgeDynamicForwardIndexAllocator allocator, int previousCapacity, int newCapacity)
    {
        //Expand
        var newDatas = new Data[Allocator.Capacity];

        Array.Copy(Datas, newDatas, Datas.Length);

        Datas = newDatas;
    }
}
