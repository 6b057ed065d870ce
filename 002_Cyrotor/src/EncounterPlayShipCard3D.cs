/*
 * Abstract card that gathers ship items for a set of requested ship data, files them into four
 * lists by hull size and lays them out as side-by-side blocks. RefreshShipItemList asks the owning
 * container for one shared item per data entry and attaches it. Each addition, or a ResetContent,
 * sets a dirty flag. Refresh, which the container calls every frame, redoes the layout only when
 * that flag or forceRefresh is set. Layout sizes each block, derives the card height from the
 * tallest one, recomputes the card rectangles and places the mothership, large, medium and small
 * blocks in that order from the aligned edge. Hidden cards skip refreshing and item gathering.
 */
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public abstract class EncounterPlayShipCard3D : GuiBehaviour
{
	public abstract IEnumerable<IEncounterShipRequestedData> ShipsData { get; }
	public delegate void ShipCardCallback(EncounterPlayShipCard3D card);

	public AgeTransform CardAgeTransform;
	public AgePrimitiveFrame Frame;
	public AgePrimitiveImage Trail;
	public RectOffset ExpandCardMargin;
	public EncounterPlayShipItemBlock.FillingMethods FillingMethod;
	public EncounterPlayShipItemBlock.Alignment ShipAlignment;
	public ShipCardCallback OnShipListChanged;
	public float FighterBomberPictosPixelRightMargin = 8.0f;

	/// <summary>
	/// Card rectangles are kept local to this transform and shifted by its position on each read.
	/// </summary>
	public Rect CardRect
	{
		get { return new Rect(AgeTransform.Position.position + this.localCardRect.position, this.localCardRect.size); }
	}

	public Rect ExpandCardRect
	{
		get { return new Rect(AgeTransform.Position.position + this.localExpandCardRect.position, this.localExpandCardRect.size); }
	}

	public EncounterPlayShipCardContainer Container { get; set; }

	/// <summary>
	/// Builds a fresh array in mothership, large, medium, small order; it needs the four lists to
	/// exist, which CheckShipLists ensures.
	/// </summary>
	public EncounterPlayShipItem[] AllShips
	{
		get
		{
			List<EncounterPlayShipItem> items = new List<EncounterPlayShipItem>();

			items.AddRange(this.mothershipShipItems);
			items.AddRange(this.largeShipItems);
			items.AddRange(this.mediumShipItems);
			items.AddRange(this.smallShipItems);

			return items.ToArray();
		}
	}

	public Color Color { get; set; }

	protected bool hiddenCard = false;

	protected bool dirtyShipPositions = true;

	protected AgeTransform ageTransform;

	protected List<EncounterPlayShipItem> mothershipShipItems;
	protected List<EncounterPlayShipItem> largeShipItems;
	protected List<EncounterPlayShipItem> mediumShipItems;
	protected List<EncounterPlayShipItem> smallShipItems;

	protected EncounterPlayShipItemBlock smallShipBlock;
	protected EncounterPlayShipItemBlock mediumShipBlock;
	protected EncounterPlayShipItemBlock largeShipBlock;
	protected EncounterPlayShipItemBlock mothershipShipBlock;

	protected Rect localCardRect;
	protected Rect localExpandCardRect;

	/// <summary>
	/// Returns true only when a layout pass ran, so callers can tell whether anything was
	/// repositioned.
	/// </summary>
	public virtual bool Refresh(bool forceRefresh = false)
	{
		if (this.hiddenCard)
			return false;

		if (forceRefresh || this.dirtyShipPositions)
		{
			this.RefreshInfo();
			this.ComputeAllShipsPosition();
			this.dirtyShipPositions = false;
			return true;
		}

		return false;
	}

	public void RefreshShipItemList()
	{
		if (this.hiddenCard)
		{
			return;
		}

		foreach (IEncounterShipRequestedData requestData in this.ShipsData)
		{
			// The container keys items by ship data, so the same data yields the same item, and an
			// item already on this card is skipped by AddShipItem_Internal.
			EncounterPlayShipItem shipItem = this.Container.GetOrAddShipItem(requestData);
			this.AddShipItem_Internal(shipItem);
		}
	}

	public void Show()
	{
		this.AgeTransform.Visible = true;
		this.hiddenCard = false;
	}

	public void Hide()
	{
		this.AgeTransform.Visible = false;
		this.hiddenCard = true;
	}

	public void ComputeAllShipsPosition()
	{
		// Container must already be set, since sizes, spacing and per-column caps are all read
		// from it.
		this.CheckShipLists();

		// Each block is sized from its item count and the container's quad size and per-column
		// maximum for that hull size.
		Vector2 spaces = new Vector2(this.Container.HorizontalSpace, this.Container.VerticalSpace);
		this.smallShipBlock.SetupBlock(this.smallShipItems.Count, this.Container.SmallShipQuadSize, this.Container.MaxSmallShipPerColumn, spaces, this.ShipAlignment);
		this.mediumShipBlock.SetupBlock(this.mediumShipItems.Count, this.Container.MediumShipQuadSize, this.Container.MaxMediumShipPerColumn, spaces, this.ShipAlignment);
		this.largeShipBlock.SetupBlock(this.largeShipItems.Count, this.Container.LargeShipQuadSize, this.Container.MaxLargeShipPerColumn, spaces, this.ShipAlignment);
		this.mothershipShipBlock.SetupBlock(this.mothershipShipItems.Count, this.Container.MothershipShipQuadSize, this.Container.MaxMothershipShipPerColumn, spaces, this.ShipAlignment);

		// Card height is the tallest block plus vertical space above and below; for example, block
		// heights 40, 60, 30 and 0 with VerticalSpace 2 give 64.
		float cardHeight = Mathf.Max(
			Mathf.Max(
				Mathf.Max(
					this.smallShipBlock.BlockSize.y,
					this.mediumShipBlock.BlockSize.y),
				this.largeShipBlock.BlockSize.y),
				this.mothershipShipBlock.BlockSize.y
		) + 2 * this.Container.VerticalSpace;

		this.RecomputeCardRects(cardHeight);

		// Placement starts at the card's left edge, or at its right edge for right alignment, at
		// the card's vertical middle.
		float offsetFactor = (this.ShipAlignment == EncounterPlayShipItemBlock.Alignment.Right) ? 1.0f : 0.0f;
		Vector2 offset =
			this.AgeTransform.Position.position +
			this.localCardRect.position +
			new Vector2(offsetFactor * this.localCardRect.width, 0.5f * this.localCardRect.height);

		// PlaceShips moves offset past each block, so this order puts the largest hulls nearest
		// the aligned edge.
		this.PlaceShips(ref offset, this.mothershipShipBlock, this.mothershipShipItems);
		this.PlaceShips(ref offset, this.largeShipBlock, this.largeShipItems);
		this.PlaceShips(ref offset, this.mediumShipBlock, this.mediumShipItems);
		this.PlaceShips(ref offset, this.smallShipBlock, this.smallShipItems);
	}

	public void ResetContent()
	{
		// Detaches every item from this card and marks the layout dirty so the next Refresh lays
		// out the emptied card again.
		this.ClearShipLists();
		this.dirtyShipPositions = true;
	}

	public void RefreshFighterBombers(EncounterFighterBomberCard2D fignterBomberCard, bool isSetup)
	{
		// Data is refreshed even when the fighter bomber card ends up hidden; only its placement
		// is skipped.
		this.RefreshFighterBomberData(fignterBomberCard, isSetup);
		if (!fignterBomberCard.AgeTransform.Visible)
		{
			return;
		}

		bool isLeft = this.ShipAlignment == EncounterPlayShipItemBlock.Alignment.Left;

		// Starts from the card transform's local corner, or from zero for fleet cards. For right
		// alignment it moves to the right edge, then steps the margin inward, scaled by the
		// current upscale factor.
		var cardPosition = new Vector2(this.CardAgeTransform.X, this.CardAgeTransform.Y);
		if (this is EncounterPlayFleetCard3D)
			cardPosition = Vector2.zero;
		if (!isLeft)
			cardPosition.x += this.CardAgeTransform.Width;
		cardPosition.x += (isLeft ? 1 : -1) * this.FighterBomberPictosPixelRightMargin * AgeUtils.CurrentUpscaleFactor();
		// y position is card bottom line. which is y.

		var screenGlobaPos = this.AgeTransform.GetGlobalPosition().position;
		// The point is made global by adding this transform's global position, then converted to
		// camera space for placing the fighter bomber card.
		cardPosition = this.AgeTransform.Screen.LocalToCameraPoint(screenGlobaPos + cardPosition);
		switch (this.ShipAlignment)
		{
			case EncounterPlayShipItemBlock.Alignment.Left:
				// Left-aligned cards pin the fighter bomber card's left edge and right-aligned
				// ones its right edge; any other alignment leaves it where it is.
				fignterBomberCard.AgeTransform.X = cardPosition.x;
				fignterBomberCard.AgeTransform.Bottom = cardPosition.y;
				break;
			case EncounterPlayShipItemBlock.Alignment.Right:
				fignterBomberCard.AgeTransform.Right = cardPosition.x;
				fignterBomberCard.AgeTransform.Bottom = cardPosition.y;
				break;
		}
	}

	protected virtual void RefreshInfo()
	{
		this.Frame.TintColor = this.Color;
		this.Trail.TintColor = this.Color;
	}

	protected abstract void RefreshFighterBomberData(EncounterFighterBomberCard2D fighterBomberCard, bool useSetup);

	/// <summary>
	/// Lists and blocks are created only once; blocks take FillingMethod at that moment, so a later
	/// change to it does not reach existing blocks.
	/// </summary>
	protected void CheckShipLists()
	{
		if (this.mothershipShipItems == null)
		{
			this.mothershipShipItems = new List<EncounterPlayShipItem>();
		}

		if (this.largeShipItems == null)
		{
			this.largeShipItems = new List<EncounterPlayShipItem>();
		}

		if (this.mediumShipItems == null)
		{
			this.mediumShipItems = new List<EncounterPlayShipItem>();
		}

		if (this.smallShipItems == null)
		{
			this.smallShipItems = new List<EncounterPlayShipItem>();
		}

		if (this.mothershipShipBlock == null)
		{
			this.mothershipShipBlock = new EncounterPlayShipItemBlock(this.FillingMethod);
		}

		if (this.largeShipBlock == null)
		{
			this.largeShipBlock = new EncounterPlayShipItemBlock(this.FillingMethod);
		}

		if (this.mediumShipBlock == null)
		{
			this.mediumShipBlock = new EncounterPlayShipItemBlock(this.FillingMethod);
		}

		if (this.smallShipBlock == null)
		{
			this.smallShipBlock = new EncounterPlayShipItemBlock(this.FillingMethod);
		}
	}

	protected void AddShipItem_Internal(EncounterPlayShipItem shipItem)
	{
		// An item already attached to this card is not added twice.
		if (shipItem.Card == this)
			return;

		this.CheckShipLists();

		// Show must come first: it refreshes the item, which sets the Size used to pick the list.
		shipItem.Show(this);
		this.GetShipListFromSize(shipItem.Size).Add(shipItem);
		this.dirtyShipPositions = true;
	}

	/// <summary>
	/// Matches the four hull size names and returns null for any other size.
	/// </summary>
	protected List<EncounterPlayShipItem> GetShipListFromSize(StaticString size)
	{
		if (size == Ship.ShipSizeSmall)
			return this.smallShipItems;
		if (size == Ship.ShipSizeMedium)
			return this.mediumShipItems;
		if (size == Ship.ShipSizeLarge)
			return this.largeShipItems;
		if (size == Ship.ShipSizeMothership)
			return this.mothershipShipItems;

		return null;
	}

	protected EncounterPlayShipItemBlock GetShipItemBlockFromSize(StaticString size)
	{
		if (size == Ship.ShipSizeSmall)
			return this.smallShipBlock;
		if (size == Ship.ShipSizeMedium)
			return this.mediumShipBlock;
		if (size == Ship.ShipSizeLarge)
			return this.largeShipBlock;
		if (size == Ship.ShipSizeMothership)
			return this.mothershipShipBlock;

		return null;
	}

	protected void ClearShipLists()
	{
		if (this.mothershipShipItems != null)
		{
			for (int i = 0; i < this.mothershipShipItems.Count; ++i)
			{
				// Card references are cleared before the lists are emptied, so items no longer
				// point at this card.
				this.mothershipShipItems[i].Card = null;
			}
			this.mothershipShipItems.Clear();
		}

		if (this.largeShipItems != null)
		{
			for (int i = 0; i < this.largeShipItems.Count; ++i)
			{
				this.largeShipItems[i].Card = null;
			}
			this.largeShipItems.Clear();
		}

		if (this.mediumShipItems != null)
		{
			for (int i = 0; i < this.mediumShipItems.Count; ++i)
			{
				this.mediumShipItems[i].Card = null;
			}
			this.mediumShipItems.Clear();
		}

		if (this.smallShipItems != null)
		{
			for (int i = 0; i < this.smallShipItems.Count; ++i)
			{
				this.smallShipItems[i].Card = null;
			}
			this.smallShipItems.Clear();
		}
	}

	protected void PlaceShips(ref Vector2 offset, EncounterPlayShipItemBlock block, List<EncounterPlayShipItem> list)
	{
		// The block was set up with list.Count items, and each yielded position is written to the
		// item at the same index.
		var positions = block.GetPositions(offset);

		var rator = positions.GetEnumerator();
		int i = 0;
		while (rator.MoveNext())
		{
			Vector2 pos = rator.Current;
			list[i].AgeTransform.X = pos.x;
			list[i].AgeTransform.Y = pos.y;
			++i;
		}

		// Example: with left alignment, HorizontalMargin 8 and block width 100, offset.x moves
		// right by 108; with right alignment it moves left by 108.
		float sign = (this.ShipAlignment == EncounterPlayShipItemBlock.Alignment.Right) ? -1.0f : 1.0f;
		offset.x += sign * (this.Container.HorizontalMargin + block.BlockSize.x);
	}

	protected virtual void RecomputeCardRects(float cardHeight)
	{
		// The expand rectangle is the transform size minus the margins, starting at the top
		// margin. The card rectangle keeps that width and takes cardHeight clamped between
		// MinCardHeight and the expand height, centred vertically. Example: height 200, top and
		// bottom margins 10, MinCardHeight 50 and cardHeight 64 give expand height 180, card
		// height 64 and card y 68.
		Rect cardRect = new Rect();

		Rect expandCardRect = new Rect();
		expandCardRect.position = new Vector2(0.0f, this.ExpandCardMargin.top);
		expandCardRect.size = this.AgeTransform.Position.size - new Vector2(this.ExpandCardMargin.horizontal, this.ExpandCardMargin.vertical);
		this.localExpandCardRect = expandCardRect;

		float clampedHeight = Mathf.Min(expandCardRect.size.y, Mathf.Max(this.Container.MinCardHeight, cardHeight));

		cardRect.position = new Vector2(0.0f, 0.5f * (this.AgeTransform.Position.height - clampedHeight));
		cardRect.size = new Vector2(expandCardRect.size.x, clampedHeight);
		this.localCardRect = cardRect;

		if (this.CardAgeTransform != null)
		{
			// Only the vertical placement is pushed to the card transform; its X and width are
			// left as they are.
			this.CardAgeTransform.Y = this.localCardRect.y;
			this.CardAgeTransform.Height = this.localCardRect.height;
		}
	}
}
