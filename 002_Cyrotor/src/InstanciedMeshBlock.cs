/*
 * Holds one batch of instanced mesh entries: one mesh index per instance in MeshIndices and
 * PixelsPerInstance colors per instance in MeshColors. Closing the block can sort the entries by
 * mesh index. The sort is an in-place iterative quicksort that moves each color group along with
 * its index. Close then writes PerTypeIndices as (mesh index, end position) pairs, so each run of
 * one mesh type can be found. The sort works in large static buffers shared by all blocks, so
 * PrepareInstanciedMeshBlockMemoryIFN must run first. Blocks also link into a doubly linked list
 * and drive a chain of animators, one at a time, from Animate.
 */
using UnityEngine;
using System.Collections.Generic;
using Cyrotor;

public class InstanciedMeshBlock
{
	/// <summary>
	/// Upper bound for PixelsPerInstance that Close can sort; the sort switch has cases 1 to 4
	/// only.
	/// </summary>
	public static readonly int MaxPixelPerInstanceCount = 4;
	
	/// <summary>
	/// One mesh index per instance; sorting orders this list ascending.
	/// </summary>
	public List<int> MeshIndices;
	/// <summary>
	/// Holds PixelsPerInstance consecutive colors per instance: the colors of entry i start at i *
	/// PixelsPerInstance.
	/// </summary>
	public List<Color32> MeshColors;
	/// <summary>
	/// Filled by Close as pairs: a mesh index, then the exclusive end position of its run in
	/// MeshIndices; for sorted indices [3, 3, 5] it holds [3, 2, 5, 3].
	/// </summary>
	public List<int> PerTypeIndices;
	
    private static bool bufferForSortlocked;
    /// <summary>
    /// Scratch arrays shared by every block and created once; each Close copies the lists in, sorts
    /// there and copies back, so no per-call arrays are allocated.
    /// </summary>
    private static Color32[] colorBufferForSort;
    private static int[] intBufferForSort;
    /// <summary>
    /// Explicit quicksort stack: each pending range takes two slots, left then right.
    /// </summary>
    private static int[] stackForSort;
	
	/// <summary>
	/// Creates the shared buffers on the first call only; later calls leave them as they are. Close
	/// with sorting or per-type indices copies into these buffers, so this must be called before
	/// that.
	/// </summary>
	public static void PrepareInstanciedMeshBlockMemoryIFN()
	{
		if(colorBufferForSort == null)
		{
            colorBufferForSort = new Color32[1000000];
            intBufferForSort = new int[1000000];
            stackForSort = new int[200];
			bufferForSortlocked = false;
		}
	}
	
	/// <summary>
	/// Starts empty and not inserted in any list, with matrix index and layer mask at zero; this
	/// overrides the field initializer that sets inserted to true.
	/// </summary>
	public InstanciedMeshBlock(int pixelsPerInstance)
	{
		this.pixelsPerInstance = pixelsPerInstance;
		MeshIndices = new List<int>();
		MeshColors = new List<Color32>();
		PerTypeIndices = new List<int>();
		inserted = false;
		matrixIndex = 0;
		layerMask = 0;
		inPool = false;
	}
	
	public InstanciedMeshBlock Next { get { return next; } }
	public bool Empty { get { return MeshIndices.Count == 0;} }
	public bool Inserted { get { return inserted; } }
	public bool Closed { get { return closed; } }
	public bool HasPerTypeIndices { get { return hasPerTypeIndices; } }
	public int MatrixIndex { get { return matrixIndex; } }
	public ulong LayerMask { get { return layerMask; } }
	public int PixelsPerInstance { get { return pixelsPerInstance; } }

    public void SetLayerMask(ulong layerMask)
    {
        this.layerMask = layerMask;
    }
	/// <summary>
	/// An unchanged index does nothing. When the block is in a list, it is removed and added again
	/// through meshHolders, so the holders see the new matrix index.
	/// </summary>
	public void SetMatrixIndex(int matrixIndex, InstanciedMeshHolders meshHolders)
	{
		if(matrixIndex != this.matrixIndex)
		{
			this.matrixIndex = matrixIndex;
			if(Inserted)
			{
				meshHolders.RemoveInstanciedMeshBlock(this);
				meshHolders.AddInstanciedMeshBlock(this);
			}
        }
    }
	
	/// <summary>
	/// With addAtEnd and an existing chain, the animator is appended after the last one without
	/// being started; it starts when Animate reaches it. Otherwise each animator in the current
	/// chain gets OnAnimatorInterrupted and is dropped. The new one, which may be null, then
	/// becomes current and gets OnAnimationStart.
	/// </summary>
	public void SetAnimator(InstanciedMeshBlockAnimator animator, float currentTime, bool addAtEnd)
	{
		if(this.animator != null && addAtEnd)
		{
			InstanciedMeshBlockAnimator lastAnimator = this.animator;
			while(lastAnimator.NextAnimator != null)
			{
				lastAnimator = lastAnimator.NextAnimator;
			}
			lastAnimator.SetNextAnimator(animator);
		}
		else
		{
			while(this.animator != null)
			{
				this.animator.OnAnimatorInterrupted(this, currentTime);
				this.animator = this.animator.NextAnimator;
			}
			this.animator = animator;
			
			if(this.animator != null)
			{
				this.animator.OnAnimationStart(this, currentTime);
			}
        }
    }
	
	/// <summary>
	/// Head of the animator chain; only the head runs, and later ones follow through NextAnimator.
	/// </summary>
	private InstanciedMeshBlockAnimator animator;
	
	/// <summary>
	/// An animator that returns a time at or before unityTime ends, and the next one starts at that
	/// returned time within the same call. For example, at unityTime 10 an animator returning 8
	/// ends, and the next starts at 8 and is animated at 10. Returns true only when an
	/// OnAnimationEnd call returns true, which stops the loop even if a next animator has just
	/// started. Returns false when an animator asks for a later time or the chain runs out.
	/// </summary>
	public bool Animate(float unityTime)
	{
		while(animator != null)
		{
			float nextTimeForAnimate = animator.Animate(this, unityTime);
			if(nextTimeForAnimate <= unityTime)
			{
				bool animationEnds = animator.OnAnimationEnd(this);
				animator = animator.NextAnimator;
				if(animator != null)
				{
					Diagnostics.Log ("switching animator");
					animator.OnAnimationStart(this, nextTimeForAnimate);
				}
				if(animationEnds)
				{
					return animationEnds;
				}
			}
			else
			{
				return false;
			}
		}
		return false;
	}
    
    /// <summary>
    /// Sorts by mesh index, then builds PerTypeIndices from the sorted order.
    /// </summary>
    public void CloseAndSort()
    {
        Close(true, true);
    }
	
	/// <summary>
	/// Builds PerTypeIndices from the current order without sorting; an unsorted [3, 5, 3] gives
	/// three runs.
	/// </summary>
	public void CloseAndBuildPerTypeIndice()
	{
		Close(false, true);
	}
    
    /// <summary>
    /// Marks the block closed without any PerTypeIndices.
    /// </summary>
    public void CloseDontSort()
    {
        Close(false, false);
    }

    #region Private methods and variables
	
	bool closed;

    bool hasPerTypeIndices;

    /// <summary>
    /// Both paths skip an empty block and leave PerTypeIndices empty, but still set the flags
    /// below.
    /// </summary>
    void Close(bool sort, bool buildPerTypeIndice)
    {
		if(sort)
		{
			if(MeshIndices.Count > 0)
			{
	            bufferForSortlocked = true;
	            // The lists are copied into the shared buffers, sorted there and copied back
	            // element by element; List.CopyTo throws if a list is longer than its buffer.
	            MeshIndices.CopyTo(intBufferForSort);
	            MeshColors.CopyTo(colorBufferForSort);

	            // A PixelsPerInstance outside 1 to 4 matches no case, so the lists are copied back
	            // in their old order.
	            switch (PixelsPerInstance)
	            {
                    case 1:
                        QuickSortInArray1(stackForSort, intBufferForSort, colorBufferForSort, MeshIndices.Count);
                        break;
                    case 2:
                        QuickSortInArray2(stackForSort, intBufferForSort, colorBufferForSort, MeshIndices.Count);
                        break;
                    case 3:
                        QuickSortInArray3(stackForSort, intBufferForSort, colorBufferForSort, MeshIndices.Count);
                        break;
                    case 4:
                        QuickSortInArray4(stackForSort, intBufferForSort, colorBufferForSort, MeshIndices.Count);
                        break;
	            }

	            for (int i = 0; i < MeshIndices.Count; i++)
	            {
	                MeshIndices[i] = intBufferForSort[i];
	            }

	            for (int i = 0; i < MeshColors.Count; i++)
	            {
	                MeshColors[i] = colorBufferForSort[i];
	            }
	            // Runs on the sorted buffer, so each mesh index forms exactly one run.
	            BuildPerTypeIndices(intBufferForSort, MeshIndices.Count);
	            bufferForSortlocked = false;
			}
		}
		else if(buildPerTypeIndice)
		{
			if(MeshIndices.Count > 0)
			{
	            bufferForSortlocked = true;
	            MeshIndices.CopyTo(intBufferForSort);
				BuildPerTypeIndices(intBufferForSort, MeshIndices.Count);
	            bufferForSortlocked = false;
			}
		}
		// Sorting always builds the per-type pairs as well, so either flag sets HasPerTypeIndices.
		hasPerTypeIndices = buildPerTypeIndice || sort;
		closed = true;
    }

    /// <summary>
    /// Iterative quicksort of meshIndicesBuffer[0..size-1] into ascending order, with colorBuffer
    /// entries swapped in step so each color stays with its index. Each pass pops a range and moves
    /// the middle element to the right end as the pivot. It sweeps values not above the pivot to
    /// the front, then places the pivot just after them. Trace [5, 2, 7]: pivot 2 moves to the end,
    /// giving [5, 7, 2]. Nothing else is at most 2, so the pivot swaps to position 0, giving [2, 7,
    /// 5]. Range 1..2 is pushed and then sorted to [2, 5, 7].
    /// </summary>
    static void QuickSortInArray1(int[] stack, int[] meshIndicesBuffer, Color32[] colorBuffer, int size)
    {
        stack[0] = 0;
        stack[1] = size - 1;

        int idxStack = 1;
        while (idxStack > 0)
        {
            idxStack--;
            int left = stack[idxStack * 2 + 0];
            int right = stack[idxStack * 2 + 1];
            int center = (left + right) / 2;

            int ordernedIdx = 0;

            int value = meshIndicesBuffer[center];

            int temp = meshIndicesBuffer[center];
            meshIndicesBuffer[center] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = temp;

            var tempColor = colorBuffer[center];
            colorBuffer[center] = colorBuffer[right];
            colorBuffer[right] = tempColor;

            int idx = left;
            for (int i = left; i < right; i++)
            {
                // Values equal to the pivot also go to its left.
                if (value >= meshIndicesBuffer[i])
                {
                    temp = meshIndicesBuffer[i];
                    meshIndicesBuffer[i] = meshIndicesBuffer[idx];
                    meshIndicesBuffer[idx] = temp;

                    tempColor = colorBuffer[i];
                    colorBuffer[i] = colorBuffer[idx];
                    colorBuffer[idx] = tempColor;
                    idx++;
                }
            }

            temp = meshIndicesBuffer[idx];
            meshIndicesBuffer[idx] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = temp;

            tempColor = colorBuffer[idx];
            colorBuffer[idx] = colorBuffer[right];
            colorBuffer[right] = tempColor;

            ordernedIdx = idx;

            // Ranges of one element or none are not pushed. The right part is pushed first, so the
            // left part is popped and sorted next.
            if (ordernedIdx + 1 < right)
            {
                stack[idxStack * 2 + 0] = ordernedIdx + 1;
                stack[idxStack * 2 + 1] = right;
                idxStack++;
            }
            if (left < ordernedIdx - 1)
            {
                stack[idxStack * 2 + 0] = left;
                stack[idxStack * 2 + 1] = ordernedIdx - 1;
                idxStack++;
            }
        }
    }

    /// <summary>
    /// Same partition as QuickSortInArray1, but each entry owns two consecutive colors starting at
    /// index * 2, and both move together.
    /// </summary>
    static void QuickSortInArray2(int[] stack, int[] meshIndicesBuffer, Color32[] colorBuffer, int size)
    {
        stack[0] = 0;
        stack[1] = size - 1;

        int idxStack = 1;
        while (idxStack > 0)
        {
            idxStack--;
            int left = stack[idxStack * 2 + 0];
            int right = stack[idxStack * 2 + 1];
            int center = (left + right) / 2;

            int ordernedIdx = 0;

            int value = meshIndicesBuffer[center];

            int temp = meshIndicesBuffer[center];
            meshIndicesBuffer[center] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = temp;

            // temp is reused here as the color offset of center.
            temp = center * 2;
            var tempColor1 = colorBuffer[temp + 0];
            var tempColor2 = colorBuffer[temp + 1];
            
            temp = right * 2;
            colorBuffer[center * 2 + 0] = colorBuffer[temp + 0];
            colorBuffer[center * 2 + 1] = colorBuffer[temp + 1];

            colorBuffer[temp + 0] = tempColor1;
            colorBuffer[temp + 1] = tempColor2;

            int idx = left;
            for (int i = left; i < right; i++)
            {
                if (value >= meshIndicesBuffer[i])
                {
                    temp = meshIndicesBuffer[i];
                    meshIndicesBuffer[i] = meshIndicesBuffer[idx];
                    meshIndicesBuffer[idx] = temp;

                    temp = i * 2;
                    tempColor1 = colorBuffer[temp + 0];
                    tempColor2 = colorBuffer[temp + 1];
                    
                    int idxp = idx * 2;
                    colorBuffer[temp + 0] = colorBuffer[idxp + 0];
                    colorBuffer[temp + 1] = colorBuffer[idxp + 1];

                    colorBuffer[idxp + 0] = tempColor1;
                    colorBuffer[idxp + 1] = tempColor2;

                    idx++;
                }
            }

            temp = meshIndicesBuffer[idx];
            meshIndicesBuffer[idx] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = temp;

            temp = idx * 2;
            tempColor1 = colorBuffer[temp + 0];
            tempColor2 = colorBuffer[temp + 1];
            
            int rightp = right * 2;
            colorBuffer[temp + 0] = colorBuffer[rightp + 0];
            colorBuffer[temp + 1] = colorBuffer[rightp + 1];
            
            colorBuffer[rightp + 0] = tempColor1;
            colorBuffer[rightp + 1] = tempColor2;

            ordernedIdx = idx;

            if (ordernedIdx + 1 < right)
            {
                stack[idxStack * 2 + 0] = ordernedIdx + 1;
                stack[idxStack * 2 + 1] = right;
                idxStack++;
            }
            if (left < ordernedIdx - 1)
            {
                stack[idxStack * 2 + 0] = left;
                stack[idxStack * 2 + 1] = ordernedIdx - 1;
                idxStack++;
            }
        }
    }

    /// <summary>
    /// Same partition with three colors per entry, starting at index * 3.
    /// </summary>
    static void QuickSortInArray3(int[] stack, int[] meshIndicesBuffer, Color32[] colorBuffer, int size)
    {
        stack[0] = 0;
        stack[1] = size - 1;

        int idxStack = 1;
        while (idxStack > 0)
        {
            idxStack--;
            int left = stack[idxStack * 2 + 0];
            int right = stack[idxStack * 2 + 1];
            int center = (left + right) / 2;

            int ordernedIdx = 0;

            int value = meshIndicesBuffer[center];

            int temp = meshIndicesBuffer[center];
            meshIndicesBuffer[center] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = temp;

            temp = center * 3;
            var tempColor1 = colorBuffer[temp + 0];
            var tempColor2 = colorBuffer[temp + 1];
            var tempColor3 = colorBuffer[temp + 2];

            int rightp = right * 3;
            colorBuffer[temp + 0] = colorBuffer[rightp + 0];
            colorBuffer[temp + 1] = colorBuffer[rightp + 1];
            colorBuffer[temp + 2] = colorBuffer[rightp + 2];
            
            colorBuffer[rightp + 0] = tempColor1;
            colorBuffer[rightp + 1] = tempColor2;
            colorBuffer[rightp + 2] = tempColor3;

            int idx = left;
            for (int i = left; i < right; i++)
            {
                if (value >= meshIndicesBuffer[i])
                {
                    temp = meshIndicesBuffer[i];
                    meshIndicesBuffer[i] = meshIndicesBuffer[idx];
                    meshIndicesBuffer[idx] = temp;

                    temp = i * 3;
                    tempColor1 = colorBuffer[temp + 0];
                    tempColor2 = colorBuffer[temp + 1];
                    tempColor3 = colorBuffer[temp + 2];
                    
                    int idxp = idx * 3;
                    colorBuffer[temp + 0] = colorBuffer[idxp + 0];
                    colorBuffer[temp + 1] = colorBuffer[idxp + 1];
                    colorBuffer[temp + 2] = colorBuffer[idxp + 2];

                    colorBuffer[idxp + 0] = tempColor1;
                    colorBuffer[idxp + 1] = tempColor2;
                    colorBuffer[idxp + 2] = tempColor3;

                    idx++;
                }
            }

            temp = meshIndicesBuffer[idx];
            meshIndicesBuffer[idx] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = temp;

            temp = idx * 3;
            tempColor1 = colorBuffer[temp + 0];
            tempColor2 = colorBuffer[temp + 1];
            tempColor3 = colorBuffer[temp + 2];
            
            rightp = right * 3;
            colorBuffer[temp + 0] = colorBuffer[rightp + 0];
            colorBuffer[temp + 1] = colorBuffer[rightp + 1];
            colorBuffer[temp + 2] = colorBuffer[rightp + 2];

            colorBuffer[rightp + 0] = tempColor1;
            colorBuffer[rightp + 1] = tempColor2;
            colorBuffer[rightp + 2] = tempColor3;

            ordernedIdx = idx;

            if (ordernedIdx + 1 < right)
            {
                stack[idxStack * 2 + 0] = ordernedIdx + 1;
                stack[idxStack * 2 + 1] = right;
                idxStack++;
            }
            if (left < ordernedIdx - 1)
            {
                stack[idxStack * 2 + 0] = left;
                stack[idxStack * 2 + 1] = ordernedIdx - 1;
                idxStack++;
            }
        }
    }

    /// <summary>
    /// Same partition with four colors per entry, starting at index * 4.
    /// </summary>
    static void QuickSortInArray4(int[] stack, int[] meshIndicesBuffer, Color32[] colorBuffer, int size)
    {
        stack[0] = 0;
        stack[1] = size - 1;

        int idxStack = 1;
        while (idxStack > 0)
        {
            idxStack--;
            int left = stack[idxStack * 2 + 0];
            int right = stack[idxStack * 2 + 1];
            int center = (left + right) / 2;

            int ordernedIdx = 0;

            int value = meshIndicesBuffer[center];

            int temp = meshIndicesBuffer[center];
            meshIndicesBuffer[center] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = temp;

            temp = center * 4;
            var tempColor1 = colorBuffer[temp + 0];
            var tempColor2 = colorBuffer[temp + 1];
            var tempColor3 = colorBuffer[temp + 2];
            var tempColor4 = colorBuffer[temp + 3];
            
            int rightp = right * 4;
            colorBuffer[temp + 0] = colorBuffer[rightp + 0];
            colorBuffer[temp + 1] = colorBuffer[rightp + 1];
            colorBuffer[temp + 2] = colorBuffer[rightp + 2];
            colorBuffer[temp + 3] = colorBuffer[rightp + 3];

            colorBuffer[rightp + 0] = tempColor1;
            colorBuffer[rightp + 1] = tempColor2;
            colorBuffer[rightp + 2] = tempColor3;
            colorBuffer[rightp + 3] = tempColor4;

            int idx = left;
            for (int i = left; i < right; i++)
            {
                if (value >= meshIndicesBuffer[i])
                {
                    temp = meshIndicesBuffer[i];
                    meshIndicesBuffer[i] = meshIndicesBuffer[idx];
                    meshIndicesBuffer[idx] = temp;

                    temp = i * 4;
                    tempColor1 = colorBuffer[temp + 0];
                    tempColor2 = colorBuffer[temp + 1];
                    tempColor3 = colorBuffer[temp + 2];
                    tempColor4 = colorBuffer[temp + 3];
                    
                    int idxp = idx * 4;
                    colorBuffer[temp + 0] = colorBuffer[idxp + 0];
                    colorBuffer[temp + 1] = colorBuffer[idxp + 1];
                    colorBuffer[temp + 2] = colorBuffer[idxp + 2];
                    colorBuffer[temp + 3] = colorBuffer[idxp + 3];

                    colorBuffer[idxp + 0] = tempColor1;
                    colorBuffer[idxp + 1] = tempColor2;
                    colorBuffer[idxp + 2] = tempColor3;
                    colorBuffer[idxp + 3] = tempColor4;

                    idx++;
                }
            }

            temp = meshIndicesBuffer[idx];
            meshIndicesBuffer[idx] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = temp;

            temp = idx * 4;
            tempColor1 = colorBuffer[temp + 0];
            tempColor2 = colorBuffer[temp + 1];
            tempColor3 = colorBuffer[temp + 2];
            tempColor4 = colorBuffer[temp + 3];

            rightp = right * 4;
            colorBuffer[temp + 0] = colorBuffer[rightp + 0];
            colorBuffer[temp + 1] = colorBuffer[rightp + 1];
            colorBuffer[temp + 2] = colorBuffer[rightp + 2];

            colorBuffer[temp + 3] = colorBuffer[rightp + 3];
            colorBuffer[rightp + 0] = tempColor1;
            colorBuffer[rightp + 1] = tempColor2;
            colorBuffer[rightp + 2] = tempColor3;
            colorBuffer[rightp + 3] = tempColor4;

            ordernedIdx = idx;

            if (ordernedIdx + 1 < right)
            {
                stack[idxStack * 2 + 0] = ordernedIdx + 1;
                stack[idxStack * 2 + 1] = right;
                idxStack++;
            }
            if (left < ordernedIdx - 1)
            {
                stack[idxStack * 2 + 0] = left;
                stack[idxStack * 2 + 1] = ordernedIdx - 1;
                idxStack++;
            }
        }
    }

    /// <summary>
    /// Walks the array once and writes the value each time it changes, preceded by the position
    /// where the previous run ended. The final run is closed with MeshIndices.Count, and -1 marks
    /// that no run has started yet. Pairs are appended without clearing PerTypeIndices first; only
    /// Clear empties it.
    /// </summary>
    void BuildPerTypeIndices(int[] meshIndicesAsAnArray, int meshIndexCount)
    {
        if (meshIndexCount > 0)
		{
	        int lastValue = -1;
	        for (int i = 0; i < meshIndexCount; i++)
	        {
	            int value = meshIndicesAsAnArray[i];
	            if (lastValue != value)
	            {
	                if (lastValue != -1)
	                {
	                    PerTypeIndices.Add(i);
	                }
	                PerTypeIndices.Add(value);
	            }
	            lastValue = value;

	        }
	        PerTypeIndices.Add(MeshIndices.Count);
		}
    }

    bool CheckPerTypeIndicesCorrectness()
    {
        int currentIdx = 0;
        for (int i = 0; i * 2 < PerTypeIndices.Count; i++)
        {
            int type = PerTypeIndices[i * 2 + 0];
            int end = PerTypeIndices[i * 2 + 1];

            for (int j = currentIdx; j < end; j++)
            {
            }

            currentIdx = end;
        }
	    return true;
    }
	
	bool CheckSorted()
	{
		for(int i=0; i +1 < MeshIndices.Count; i++)
		{
		}
		return true;
	}

    /// <summary>
    /// Neighbors in the doubly linked list, changed only by InsertIn and Remove.
    /// </summary>
    InstanciedMeshBlock next;
	InstanciedMeshBlock previous;
	
	/// <summary>
	/// The constructor resets this to false; InsertIn sets it and Remove clears it.
	/// </summary>
	bool inserted = true;
	/// <summary>
	/// Set by PutBackInPool and cleared by PullBackFromPool.
	/// </summary>
	bool inPool;
	int matrixIndex;
	ulong layerMask;
	int pixelsPerInstance;
	
	#endregion
	
	/// <summary>
	/// Empties the block for reuse. Each animator in the chain gets OnAnimatorForgotten rather than
	/// OnAnimatorInterrupted, and the block is no longer closed. List links, matrix index and layer
	/// mask are kept.
	/// </summary>
	public void Clear()
	{
		while(animator != null)
		{
			animator.OnAnimatorForgotten(this);
			animator = animator.NextAnimator;
		}
        MeshIndices.Clear();
        MeshColors.Clear();
		PerTypeIndices.Clear();
		closed = false;
		hasPerTypeIndices = false;
	}
	
	/// <summary>
	/// Clears the block and zeroes PixelsPerInstance until PullBackFromPool sets a new value; the
	/// block keeps its list links.
	/// </summary>
	public void PutBackInPool()
	{
		Clear();
		pixelsPerInstance = 0;
		inPool = true;
	}
	
	public void PullBackFromPool(int pixelsPerInstance)
	{
		inPool = false;
		this.pixelsPerInstance = pixelsPerInstance;
	}
	
	/// <summary>
	/// Links this block just before next and takes over next's previous neighbor. With null, the
	/// block has no neighbors but is still marked inserted. Old links are overwritten without being
	/// repaired, so a block already in a list must be removed first.
	/// </summary>
	public void InsertIn(InstanciedMeshBlock next)
	{
		if(next != null)
		{
		    previous = next.previous;
		    if(previous != null)
		    {
		        previous.next = this;
		    }
		    next.previous = this;
		    this.next = next;
		}
		else
		{
			previous = null;
			this.next = null;
		}
        inserted = true;
    }

    /// <summary>
    /// Joins the two neighbors to each other and clears this block's links; each side is checked
    /// for null, so this works at either end of the list.
    /// </summary>
    public void Remove()
	{
		if(previous != null){
	        previous.next = next;
		}
		if(next != null)
		{
	        next.previous = previous;
		}
		next = null;
		previous = null;
		inserted = false;
    }


}
