/*
 * Hands out consecutive pages of one growable array. Each ReservePage starts where the last page
 * ended, and Clear rewinds the position to zero without erasing any data. When a page does not
 * fit, Expand replaces Buffer with a larger copy and notifies OnBufferExpanded, so holders must
 * re-read Buffer after a reservation.
 */
using System;
using UnityEngine;

public class AgeSharedBuffer<TData>
{
	public delegate void BufferExpansionCallback(AgeSharedBuffer<TData> buffer, int oldSize, int newSize);

	public TData[] Buffer;

	public AgeSharedBuffer<TData>.BufferExpansionCallback OnBufferExpanded;

	private AgeBufferPage lastPage;

	public AgeSharedBuffer(int capacity)
	{
		this.Buffer = new TData[capacity];
	}

	public bool CanReservePage(int pageSize)
	{
		return this.lastPage.Offset + this.lastPage.Size + pageSize <= this.Buffer.Length;
	}

	/// <summary>
	/// With expandIFN false, a page that does not fit returns AgeBufferPage.Invalid instead of
	/// growing the array.
	/// </summary>
	public AgeBufferPage ReservePage(int pageSize, bool expandIFN = true)
	{
		if (!this.CanReservePage(pageSize))
		{
			if (expandIFN)
			{
				this.Expand(pageSize);
			}
			else
			{
				return AgeBufferPage.Invalid;
			}
		}
		Age.Assert(this.CanReservePage(pageSize));
		this.lastPage = new AgeBufferPage(this.lastPage.Offset + this.lastPage.Size, pageSize);
		return this.lastPage;
	}

	public void Clear()
	{
		this.lastPage = AgeBufferPage.Zero;
	}

	public void Expand(int expansionSize)
	{
		// The array grows by at least the requested size and at least its current length, so
		// capacity at least doubles; for example, length 8 with a request of 3 becomes 16. Because
		// growth is never below the request, the page always fits after one expansion.
		int growth = Math.Max(1, Math.Max(expansionSize, this.Buffer.Length));
		int oldSize = this.Buffer.Length;
		int newSize = oldSize + growth;
		Age.Assert(newSize > oldSize);
		TData[] expandedBuffer = new TData[newSize];
		Array.Copy(this.Buffer, expandedBuffer, oldSize);
		this.Buffer = expandedBuffer;
		if (this.OnBufferExpanded != null)
		{
			this.OnBufferExpanded(this, oldSize, newSize);
		}
	}
}
