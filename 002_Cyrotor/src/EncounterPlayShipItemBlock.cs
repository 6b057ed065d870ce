/*
 * Splits a number of ships into columns and yields a position for each ship, for drawing a block
 * of ship items. The constructor picks a column strategy from the filling method and links it back
 * to the block. The strategy then reads and writes the block's own properties. SetupBlock must run
 * before GetPositions, because it fills ShipCount, MaxColumnShipCount, Columns and BlockSize,
 * which GetPositions reads.
 */
using Cyrotor;
using System;
using System.Collections.Generic;
using UnityEngine;

public class EncounterPlayShipItemBlock
{
	#region InnerType
	public enum Alignment
	{
		Left,
		Right
	}

	public enum FillingMethods
	{
		None,
		SimpleMaxHeight,
		Squared
	}

	/// <summary>
	/// Column strategy. ComputeMaxColumnShipCount reads Block.ShipCount, and ComputeColumns writes
	/// Block.Columns, so Block must be set first.
	/// </summary>
	private interface IShipItemBlockImplementation
	{
		EncounterPlayShipItemBlock Block { get; set; }

		int ComputeMaxColumnShipCount(FillingMethods method, int userMaxColumShipCount);

		void ComputeColumns(FillingMethods method);
	}

	private class MaxHeightShipItemBlock : IShipItemBlockImplementation
	{
		public EncounterPlayShipItemBlock Block { get; set; }

		public int ComputeMaxColumnShipCount(FillingMethods method, int userMaxColumShipCount)
		{
			// The user limit is capped by the ship count, so 2 ships with a limit of 5 give
			// columns of height 2.
			return Mathf.Min(userMaxColumShipCount, this.Block.ShipCount);
		}

		public void ComputeColumns(FillingMethods method)
		{
			if (this.Block.ShipCount == 0 || this.Block.MaxColumnShipCount == 0)
			{
				this.Block.Columns = new int[0];
				return;
			}

			// Gives full columns plus one partial column: 7 ships with a maximum of 3 give 3
			// columns, filled in the loop as [3, 3, 1].
			int columnCount = Mathf.CeilToInt(this.Block.ShipCount / (float)this.Block.MaxColumnShipCount);
			this.Block.Columns = new int[columnCount];

			int shipIndex = 0;
			for (int i = 0; i < this.Block.Columns.Length; i++)
			{
				this.Block.Columns[i] = Mathf.Min(this.Block.MaxColumnShipCount, this.Block.ShipCount - shipIndex);
				shipIndex += this.Block.Columns[i];
			}
		}
	}

	private class SquaredShipItemBlock : IShipItemBlockImplementation
	{
		public EncounterPlayShipItemBlock Block { get; set; }

		public int ComputeMaxColumnShipCount(FillingMethods method, int userMaxColumShipCount)
		{
			// Returns the tallest column that ComputeColumns will produce: floor(sqrt(n)), plus
			// one when n is not a perfect square. For example, 9 gives 3 and 10 gives 4.
			int minMaxColumnCount = (int)System.Math.Floor(System.Math.Sqrt(this.Block.ShipCount));
			int maxMaxColumnCount = minMaxColumnCount + 1;
			int minSpareShipCountForMinMaxColumnCount = this.Block.ShipCount - minMaxColumnCount * minMaxColumnCount;

			return (minSpareShipCountForMinMaxColumnCount == 0) ? minMaxColumnCount : maxMaxColumnCount;
		}

		public void ComputeColumns(FillingMethods method)
		{
			int maxColumnShipCount = (int)System.Math.Floor(System.Math.Sqrt(this.Block.ShipCount));
            int spareShipCountForMaxColumnShipCount = this.Block.ShipCount - maxColumnShipCount * maxColumnShipCount;
			int spareShipCountWithOneMoreColumnShipCountToMaintainSquare = spareShipCountForMaxColumnShipCount - maxColumnShipCount; // Beware this value can be negative
            // Trace for 14 ships: m = 3, spare = 5, extra = 2, 4 columns, filled as [2, 4, 4, 4].
            // For 10 ships: spare = 1, extra = -2, 3 columns, filled as [4, 3, 3]. Zero ships give
            // no columns.
            int columnCount = (spareShipCountForMaxColumnShipCount <= maxColumnShipCount) ? maxColumnShipCount : maxColumnShipCount + 1;

			this.Block.Columns = new int[columnCount];
			
            int shipCountRemainder = spareShipCountForMaxColumnShipCount;
            for (int i = 0; i < this.Block.Columns.Length; i++)
			{
                // Only the first column takes the short leftover. The loop then spreads the
                // remaining spare ships one each over the following columns, and the rest get m.
                if (i == 0 && spareShipCountWithOneMoreColumnShipCountToMaintainSquare > 0)
				{
                    this.Block.Columns[i] = spareShipCountWithOneMoreColumnShipCountToMaintainSquare;
					shipCountRemainder -= spareShipCountWithOneMoreColumnShipCountToMaintainSquare;
				}
				else
				{
                    int columnCountModifier = (shipCountRemainder > 0) ? 1 : 0;
					this.Block.Columns[i] = maxColumnShipCount + columnCountModifier;
                    shipCountRemainder--;
				}
			}
		}
	}
	#endregion

	#region Behaviour
	/// <summary>
	/// Stays null for FillingMethods.None.
	/// </summary>
	private IShipItemBlockImplementation implementation;

	public EncounterPlayShipItemBlock(FillingMethods method)
    {
		this.FillingMethod = method;
		switch (this.FillingMethod)
		{
			case FillingMethods.SimpleMaxHeight: this.implementation = new MaxHeightShipItemBlock(); break;
			case FillingMethods.Squared: this.implementation = new SquaredShipItemBlock(); break;
			default:
				{
					this.implementation = null;
					break;
				}
		}

		// Links the strategy back to this block, so it can read ShipCount and MaxColumnShipCount
		// and write Columns.
		if (this.implementation != null)
			this.implementation.Block = this;
    }
    #endregion

    #region Properties
    public FillingMethods FillingMethod { get; private set; }

	/// <summary>
	/// Until SetupBlock runs, this stays Left, the enum's default.
	/// </summary>
	public Alignment ShipAlignment { get; private set; }

	public int ShipCount { get; private set; }

	public Vector2 ShipSize { get; private set; }

	public int MaxColumnShipCount { get; private set; }

	public Vector2 BlockSize { get; private set; }

	public Vector2 Margin { get; private set; }

    /// <summary>
    /// Number of ships in each column, in placement order. Its values sum to ShipCount.
    /// </summary>
    public int[] Columns;
    #endregion

    #region Methods
    public virtual void SetupBlock(int shipCount, Vector2 shipSize, int userMaxColumShipCount, Vector2 margin, Alignment alignment)
    {
		this.ShipCount = shipCount;
        this.ShipSize = shipSize;
		// Order matters. ShipCount must be set before the maximum is computed, and the MaxHeight
		// strategy reads MaxColumnShipCount inside ComputeColumns. The Squared strategy ignores
		// the user limit.
		this.MaxColumnShipCount = this.implementation.ComputeMaxColumnShipCount(this.FillingMethod, userMaxColumShipCount);
		this.implementation.ComputeColumns(this.FillingMethod);

		this.Margin = margin;
		// Example: 3 columns, ship size 10x8, margin 2x2 and a tallest column of 3 give a size of
		// 36x30. Margin must already be set here.
		this.BlockSize = new Vector2(this.Columns.Length * (ShipSize.x + this.Margin.x), this.MaxColumnShipCount * (ShipSize.y + this.Margin.y));
		this.ShipAlignment = alignment;
	}

	/// <summary>
	/// Lazily walks the ships column by column, filling each column from the top row down. It uses
	/// the Columns counts to know when to move on to the next column.
	/// </summary>
	public virtual IEnumerable<Vector2> GetPositions(Vector2 offset)
	{
		int columnIndex = 0;
		int rowIndex = 0;
		float alignmentCoef = (this.ShipAlignment == Alignment.Right) ? -1.0f : +1.0f;
		float alignmentOffset = (this.ShipAlignment == Alignment.Right) ? 0.0f : this.ShipSize.x;

		for (int i = 0; i < this.ShipCount; i++)
		{
			// Centres each column vertically on offset.y: a column of 3 ships with height 8 and
			// margin 2 gets rows at -15, -5 and 5.
			float columunYOrigin = -0.5f * this.Columns[columnIndex] * (this.ShipSize.y + this.Margin.y);
			// Column 0 is placed farthest from the offset. With a block width of 36, ship width 10
			// and margin 2, Left gives x = 26, 14, 2 and Right gives x = -36, -24, -12.
			yield return offset + new Vector2((alignmentCoef * (this.BlockSize.x - columnIndex * (this.ShipSize.x + this.Margin.x))) - alignmentOffset, columunYOrigin + (rowIndex * (this.ShipSize.y + this.Margin.y)));

			rowIndex++;
			if (rowIndex >= this.Columns[columnIndex])
			{
				rowIndex = 0;
				columnIndex++;
			}
		}
	}

	#endregion
}
