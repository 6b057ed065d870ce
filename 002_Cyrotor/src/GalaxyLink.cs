/*
 * Draws a link between two galaxy nodes as a line in the line renderer and drives its look through
 * two GPU colour slots: one for the exploration colour and one for the start/end highlight. Ignite
 * binds the Link, adds one cursor target per direction of travel, subscribes to player,
 * colonization and exploration events, fetches the renderer services and registers both slots.
 * SetLineToRender must then hand over a line before Refresh can run. Refresh packs slot indices
 * into the line's colours, ValidatePick decides whether a pick along the line counts for the
 * active empire, and Release unsubscribes and frees everything.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Services = Cyrotor.Unity.Framework.Services;

using UnityEngine;
using System;
using System.Collections;
using System.ComponentModel;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.View;


/// <summary>
/// Model script used to control the look of the galaxy links
/// Links are always visible
/// The 'link' object contains an elevated flat plane representing the link itself and helper plane for anti-aliasing
/// Its parameters can be altered in unity
/// </summary>
public class GalaxyLink : GalaxyEntity, ILineToRenderPickUtility
{
	/// <summary>
	/// Assigned by ExtractRendererService during Ignite; it owns the two colour slots registered
	/// there and freed in Release.
	/// </summary>
	IGPUColorEvolutionService colorEvolutionService;

	/// <summary>
	/// Both targets sit on the same GameObject: the start one points from ExtremityNode1 to
	/// ExtremityNode2, the end one the reverse.
	/// </summary>
	GalaxyLinkCursorTarget cursorTargetStart;
	GalaxyLinkCursorTarget cursorTargetEnd;
	/// <summary>
	/// Filled lazily by the first Refresh from the entity factory and then reused; ValidatePick
	/// reads their positions, so it relies on a Refresh having run.
	/// </summary>
	GalaxyNode galaxyNodeStart;
	GalaxyNode galaxyNodeEnd;

	ILineRendererService lineRendererService;
	LineToRender lineToRender;

	Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;
	Cyrotor.WeakReference<IVisibilityService> visibilityService;

	/// <summary>
	/// True while Blink_Coroutine runs; blinkCoroutine keeps the running enumerator so StopBlink
	/// can stop it.
	/// </summary>
	bool isBlinking;
	System.Collections.IEnumerator blinkCoroutine;
	/// <summary>
	/// Slot index from colorEvolutionService for the exploration colour; -1 means not registered or
	/// already freed.
	/// </summary>
	int extremityColorSlotIndex = -1;

	/// <summary>
	/// Fade speed used when either end becomes highlighted; unHighLightAnimationSpeed is used when
	/// both ends are off.
	/// </summary>
	[SerializeField]
	float highLightAnimationSpeed = 0.5f;
	/// <summary>
	/// Slot index for the highlight colour written by SetHighlight; also -1 when not registered.
	/// </summary>
	int internalColorSlotIndex = -1;

	public Galaxy Galaxy { get; private set; }

	public Link Link { get; private set; }

	/// <summary>
	/// Minimum distance along the line that a pick must keep from each end it is checked against.
	/// </summary>
	[SerializeField]
	float minDistancePickable = 1.5f;

	/// <summary>
	/// Margin handed to IsExplored when the picked point itself is tested.
	/// </summary>
	[SerializeField]
	float marginInFowForPick = 1f;

	public LineToRender Line
	{
		get
		{
			return this.lineToRender;
		}
	}

	protected ILineRendererService LineRendererService
	{
		get
		{
			return this.lineRendererService;
		}
	}

	[SerializeField]
	float unHighLightAnimationSpeed = 0.1f;

	#region Blink logic
	/// <summary>
	/// Time the highlight stays on, and then off, in one blink, so with the default of 1 a full
	/// blink lasts 2 seconds.
	/// </summary>
	[SerializeField]
	float blinkHalfPeriod = 1f;

	[SerializeField]
	float blinkAnimationSpeed = 0.05f;

	/// <summary>
	/// Cleared by Highlight while either end is highlighted, which blocks RequestBlink until both
	/// ends are released.
	/// </summary>
	bool canBlink = true;
	#endregion

	/// <summary>
	/// The factor runs from ExtremityNode1 at 0 to ExtremityNode2 at 1; the first half, 0.5
	/// included, maps to the start target, so 0.3 gives the start target and 0.7 the end target.
	/// </summary>
	public CursorTarget GetCursorTarget(float lastHighlightLerpFactor)
	{
		if (lastHighlightLerpFactor <= 0.5f)
		{
			return cursorTargetStart;
		}

		return cursorTargetEnd;
	}

	#region Unity & Component API
	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);

		this.Link = gameEntity as Link;

		if (this.Link == null)
		{
			throw new System.InvalidOperationException("The game entity is not a Link.");
		}

		cursorTargetStart = gameObject.AddComponent<GalaxyLinkCursorTarget>();
		cursorTargetStart.StartPosition = this.Link.ExtremityNode1.NodePosition;
		cursorTargetStart.DestinationPosition = this.Link.ExtremityNode2.NodePosition;
		cursorTargetStart.HighlightChanged += this.CursorTarget_HighlightChanged;

		cursorTargetEnd = gameObject.AddComponent<GalaxyLinkCursorTarget>();
		cursorTargetEnd.StartPosition = this.Link.ExtremityNode2.NodePosition;
		cursorTargetEnd.DestinationPosition = this.Link.ExtremityNode1.NodePosition;
		cursorTargetEnd.HighlightChanged += this.CursorTarget_HighlightChanged;


		this.playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
		Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);
		this.playerControllerRepository.Target.ActivePlayerControllerChange += this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;

		// Placed at the midpoint of the extremities: nodes at (0,0,0) and (10,0,4) put the link at
		// (5,0,2).
		transform.position = (this.Link.ExtremityNode1.GalaxyPosition + this.Link.ExtremityNode2.GalaxyPosition) * 0.5f;


		Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
		// Requires the running game to be a global Game; its Galaxy is kept so Release can
		// unsubscribe from it.
		this.Galaxy = (gameService.Game as global::Game).Galaxy;
		this.Galaxy.OnPlanetColonization += this.Galaxy_OnPlanetColonization;

		this.Link.ExplorationStateChanged += this.Link_ExplorationStateChanged;

		IGalaxyEntityFactoryService galaxyEntityFactory = Services.GetService<IGalaxyEntityFactoryService>();

		// Must come before the slot registration below, because this is where
		// colorEvolutionService gets assigned.
		this.ExtractRendererService();

		// Both slots start black; Refresh and SetHighlight change them later.
		extremityColorSlotIndex = colorEvolutionService.RegisterColorSlot(Color.black);
		internalColorSlotIndex = colorEvolutionService.RegisterColorSlot(Color.black);
	}

	/// <summary>
	/// Only the rendered line is hidden; OnEnable shows it again, and both do nothing until a line
	/// has been set.
	/// </summary>
	public void OnDisable()
	{
		if (this.lineToRender != null && this.lineToRender.Visible)
		{
			if (this.LineRendererService != null)
			{
				//Hide the rendered line during rendering but not the entity instance to keep the internal id and prevent null exception during the End of Turn
				this.LineRendererService.HideLine(this.lineToRender);
			}
		}
	}

	public void OnEnable()
	{
		if (this.lineToRender != null && !this.lineToRender.Visible)
		{
			if (this.LineRendererService != null)
			{
				this.LineRendererService.ShowLine(this.lineToRender);
			}
		}
	}

	public override void Release(UnbindType unbindType)
	{
		// The base release runs first here; each subscription is then removed and its field
		// nulled, so a repeated call skips those steps.
		base.Release(unbindType);

		Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
		if (this.Galaxy != null)
		{
			this.Galaxy.OnPlanetColonization -= this.Galaxy_OnPlanetColonization;
			this.Galaxy = null;
		}

		if (this.playerControllerRepository != null && this.playerControllerRepository.Target != null && this.playerControllerRepository.IsAlive)
		{
			this.playerControllerRepository.Target.ActivePlayerControllerChange -= this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;
			this.playerControllerRepository = null;
		}

		if (this.Link != null)
		{
			this.Link.ExplorationStateChanged -= this.Link_ExplorationStateChanged;
			this.Link = null;
		}

		if (this.cursorTargetStart != null)
		{
			this.cursorTargetStart.HighlightChanged -= this.CursorTarget_HighlightChanged;
			this.cursorTargetStart = null;
		}

		if (this.cursorTargetEnd != null)
		{
			this.cursorTargetEnd.HighlightChanged -= this.CursorTarget_HighlightChanged;
			this.cursorTargetEnd = null;
		}

		if (this.lineToRender != null)
		{
			// Unregister the line.
			if (this.LineRendererService != null)
			{
				// Must happen before lineRendererService is cleared below, since the release call
				// goes through that service.
				this.LineRendererService.ReleaseLine(this.lineToRender);
				this.lineToRender = null;
			}
		}

		this.lineRendererService = null;

		// Both slots were registered together, so checking the extremity index alone decides
		// whether to free both; resetting them to -1 prevents freeing them twice.
		if (this.colorEvolutionService != null && extremityColorSlotIndex != -1)
		{
			this.colorEvolutionService.FreeColorSlot(extremityColorSlotIndex);
			this.colorEvolutionService.FreeColorSlot(internalColorSlotIndex);
			this.extremityColorSlotIndex = -1;
			this.internalColorSlotIndex = -1;
			this.colorEvolutionService = null;
		}
	}

	/// <summary>
	/// Decides whether a pick at distanceOfPick along a line of lineLength is accepted, given an
	/// origin and a destination position.
	/// </summary>
	public bool ValidatePick(global::LineToRender lineToRender, float distanceOfPick, float lineLength, NodePosition originPosition, NodePosition destinationPosition)
	{
		// True when origin and destination are the link's two ends, in either order.
		bool isOriginNorDestinationPickable = ((this.Link.ExtremityNode1.NodePosition == destinationPosition && this.Link.ExtremityNode2.NodePosition == originPosition) ||
			(this.Link.ExtremityNode2.NodePosition == destinationPosition && this.Link.ExtremityNode1.NodePosition == originPosition));
		bool isAnEntryPoint = false;
		// With no valid destination, the origin must be one of the ends; with a valid destination,
		// the destination must be.
		isAnEntryPoint |= ((!destinationPosition.IsValid) && (this.Link.ExtremityNode1.NodePosition == originPosition || this.Link.ExtremityNode2.NodePosition == originPosition));
		isAnEntryPoint |= (destinationPosition.IsValid && (this.Link.ExtremityNode1.NodePosition == destinationPosition || this.Link.ExtremityNode2.NodePosition == destinationPosition));

		// A link that matches neither position is refused once the active empire has it Revealed
		// or beyond; otherwise the extremity tests below decide.
		if (!isOriginNorDestinationPickable && !isAnEntryPoint)
		{
			EntityExploration.State state = this.Link.Exploration.GetState(this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire);
			if (state >= EntityExploration.State.Revealed)
			{
				return false;
			}
		}

		// Test both extremities.
		EntityExploration.State explorationState1 = this.Link.ExtremityNode1.Exploration.GetState(this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire);
		EntityExploration.State explorationState2 = this.Link.ExtremityNode2.Exploration.GetState(this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire);
		bool pickableFromExtremity1 = Pickable(explorationState1);
		bool pickableFromExtremity2 = Pickable(explorationState2);

		// With both ends pickable, the pick must keep minDistancePickable from each end: with
		// lineLength 10 and the default 1.5, distance 1 is refused, 5 accepted, and 9 refused
		// because only 1 remains.
		if (pickableFromExtremity1 && pickableFromExtremity2)
		{
			return distanceOfPick >= this.minDistancePickable && (lineLength - distanceOfPick) >= this.minDistancePickable;
		}
		if (!pickableFromExtremity1 && !pickableFromExtremity2)
		{
			return false;
		}

		// Only one end is pickable, so the picked point, interpolated between the node positions
		// by distanceOfPick / lineLength, must also be explored; the visibility service reference
		// is fetched again if it was lost.
		bool pickableFromVisibility = false;
		if (this.playerControllerRepository != null)
		{
			Empire empire = this.playerControllerRepository.Target.ActivePlayerController.Empire as Empire;
			if (empire != null)
			{
				if (this.visibilityService == null || this.visibilityService.Target == null)
				{
					this.visibilityService = Services.GetServiceWeakRef<IVisibilityService>();
				}

				Vector3 startPosition = this.galaxyNodeStart.Position;
				Vector3 endPosition = this.galaxyNodeEnd.Position;
				float lerpFactor = distanceOfPick / lineLength;
				Vector3 pointOnLinkPosition = Vector3.Lerp(startPosition, endPosition, lerpFactor);
				pickableFromVisibility = this.visibilityService.Target.IsExplored(empire, pointOnLinkPosition, marginInFowForPick);
			}
		}

		// Test visibility
		if (pickableFromExtremity1 && pickableFromVisibility)
		{
			// The known end is the start, so only the distance from the start counts: distance 2
			// on a line of 10 passes.
			if (distanceOfPick >= this.minDistancePickable)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		if (pickableFromExtremity2 && pickableFromVisibility)
		{
			// The known end is the far end, so the distance is measured from there: distance 9 on
			// a line of 10 leaves 1 and fails.
			if ((lineLength - distanceOfPick) >= this.minDistancePickable)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		return false;
	}

	public bool CanLaunchBlink()
	{
		return this.canBlink && !this.isBlinking;
	}

	/// <summary>
	/// Ignored while a blink runs or while a highlight holds canBlink false.
	/// </summary>
	public void RequestBlink()
	{
		if (this.CanLaunchBlink())
		{
			this.blinkCoroutine = Blink_Coroutine();
			this.StartCoroutine(this.blinkCoroutine);
		}
	}

	/// <summary>
	/// The internal slot is left as it was last set; no colour is reset here.
	/// </summary>
	public void StopBlink()
	{
		if (this.blinkCoroutine != null)
		{
			StopCoroutine(this.blinkCoroutine);
			this.blinkCoroutine = null;
			this.isBlinking = false;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}


	/// <summary>
	/// Method called whenever a refresh is needed
	/// Updates the look of the link. To be overidden by subclasses if their look is dependent of other elements
	/// </summary>
	protected virtual void Refresh()
	{
		// Always true here, so the blue channel of linkColor is 1.
		bool displayInLayer = true;

		// Get the exploration state to determine the link color
		EntityExploration.State explorationState = this.Link.Exploration.GetState(this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire);
		// The same state is passed twice, so red and green are equal: PartiallyRevealed gives
		// (1,1,1,0) and Identified gives (0,0,1,0).
		UnityEngine.Color linkColor = this.GetColorFromState(explorationState, explorationState, displayInLayer);

		// on code les deux index de couleurs du link (extrémités et intérieur) sur 2 octets chacun.
		int premierOctet = 255;
		int deuxiemeOctet = 0xFF00;
		// Each index is split into a low and a high byte, with the extremity slot in r,g and the
		// internal slot in b,a: index 300 becomes 44 and 1, and only the low 16 bits are kept.
		Color32 colorSlotFirstNode = new Color32((byte)(extremityColorSlotIndex & premierOctet), (byte)((extremityColorSlotIndex & deuxiemeOctet) >> 8), (byte)(internalColorSlotIndex & premierOctet), (byte)((internalColorSlotIndex & deuxiemeOctet) >> 8));

		if (galaxyNodeStart == null)
		{
			// on sauve le galaxyNode pour éviter de le rechercher à chaque frame
			IGalaxyEntityFactoryService galaxyEntityFactory = Services.GetService<IGalaxyEntityFactoryService>();
			GameObject nodeGo;
			if (galaxyEntityFactory.TryGetValue(this.Link.ExtremityNode1.GUID, out nodeGo))
			{
				galaxyNodeStart = nodeGo.GetComponent<GalaxyNode>();
			}
			if (galaxyEntityFactory.TryGetValue(this.Link.ExtremityNode2.GUID, out nodeGo))
			{
				galaxyNodeEnd = nodeGo.GetComponent<GalaxyNode>();
			}
		}

		// au deuxième octet, on code deux index de couleurs de 2 octets pour les deux extremités du link, provenant des nœuds (nodes) qu'elle relie.
		Color32 colorSlotEndPoint = new Color32(0, 0, 0, 0);
		int predefinedColorSlotIndex = colorEvolutionService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);

		// A GalaxyNode that could not be found falls back to the predefined opaque white slot.
		int indexStatusColorExtremity1 = galaxyNodeStart != null ? galaxyNodeStart.StatusColorIndex : predefinedColorSlotIndex;
		int indexStatusColorExtremity2 = galaxyNodeEnd != null ? galaxyNodeEnd.StatusColorIndex : predefinedColorSlotIndex;
		colorSlotEndPoint = new Color32((byte)(indexStatusColorExtremity1 & premierOctet), (byte)((indexStatusColorExtremity1 & deuxiemeOctet) >> 8), (byte)(indexStatusColorExtremity2 & premierOctet), (byte)((indexStatusColorExtremity2 & deuxiemeOctet) >> 8));

		// Only the extremity slot changes here; the internal slot stays under SetHighlight's
		// control.
		this.colorEvolutionService.ChangeColorSlot(extremityColorSlotIndex, linkColor, 0.05f);

		// Requires SetLineToRender to have run first, because lineToRender is null until then.
		this.lineToRender.SetColors(colorSlotFirstNode, colorSlotEndPoint);
	}

	protected void SetLineToRender(LineToRender lineToRender)
	{
		// Makes this object the line's pick utility, which ties ValidatePick to this line, and
		// then shows the line.
		lineToRender.LineToRenderPickUtility = this;
		this.lineToRender = lineToRender;
		this.LineRendererService.ShowLine(this.lineToRender);
	}
	#endregion

	#region Messaging methods
	protected override void OnDrawGizmosSelected()
	{
		Camera camera = Camera.current;
		if (camera.name == "Default Camera")
		{
			Vector3 startPosition = (Vector3)this.Link.ExtremityNode1.GalaxyPosition + Vector3.up * 0.5f;
			Vector3 endPosition = (Vector3)this.Link.ExtremityNode2.GalaxyPosition + Vector3.up * 0.5f;
			Gizmos.color = Color.green;

			Gizmos.DrawLine(startPosition, endPosition);
		}
	}

	/// <summary>
	/// Runs one on/off cycle; clearing blinkCoroutine at the end lets CanLaunchBlink and StopBlink
	/// treat the blink as finished.
	/// </summary>
	System.Collections.IEnumerator Blink_Coroutine()
	{
		this.isBlinking = true;
		this.Blink(true);
		yield return new WaitForSeconds(this.blinkHalfPeriod);
		this.Blink(false);
		yield return new WaitForSeconds(this.blinkHalfPeriod);
		this.isBlinking = false;
		this.blinkCoroutine = null;
	}

	void Blink(bool highlight)
	{
		// A blink uses the same speed for fading both in and out.
		SetHighlight(highlight, highlight, blinkAnimationSpeed, blinkAnimationSpeed);
	}

	public void Highlight(bool highlightedStart, bool highlightedEnd)
	{
		// Blinking is allowed again only once neither end is highlighted, and any running blink is
		// stopped so it cannot overwrite the highlight.
		this.canBlink = !highlightedStart && !highlightedEnd;
		if (!this.canBlink)
		{
			this.StopBlink();
		}

		SetHighlight(highlightedStart, highlightedEnd, highLightAnimationSpeed, unHighLightAnimationSpeed);
	}

	void SetHighlight(bool highlightedStart, bool highlightedEnd, float hightlightSpeed, float unhighlightSpeed)
	{
		// If only the start is highlighted, the colour is (1,0,0,0) at hightlightSpeed; if both
		// are off, it is (0,0,0,0) at unhighlightSpeed.
		float highlightSpeed = highlightedStart || highlightedEnd ? hightlightSpeed : unhighlightSpeed;
		Color color = new Color(highlightedStart ? 1f : 0f, highlightedEnd ? 1f : 0f, 0f, 0);
		this.colorEvolutionService.ChangeColorSlot(internalColorSlotIndex, color, highlightSpeed);
	}

	void CursorTarget_HighlightChanged(object sender, CursorTargetEventArgs args)
	{
		// Reads both targets, so one handler serves either target's change.
		Highlight(this.cursorTargetStart.Highlighted, this.cursorTargetEnd.Highlighted);
	}

	void Link_ExplorationStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
	{
		MajorEmpire overEmpire = this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;

		// Changes seen by other empires are ignored.
		if (e.Empire != overEmpire)
		{
			return;
		}

		this.Refresh();
	}

	void ExtractRendererService()
	{
		// Requires the current view to be a GalaxyView; the colour service comes from the
		// always-activated camera context.
		IViewService viewService = Services.GetService<IViewService>();
		GalaxyView currentView = viewService.CurrentView as GalaxyView;
		GalaxyViewTechnique currentTechnique = currentView.CurrentGalaxyViewTechnique;

		this.lineRendererService = currentTechnique.GetService<ILineRendererService>();
		this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>((int)RendererContextIndex.AllwaysActivatedCamera);
	}

	void Galaxy_OnPlanetColonization(object sender, PlanetColonizationEventArgs e)
	{
		this.Refresh();
	}

	UnityEngine.Color GetColorFromState(EntityExploration.State explorationState1, EntityExploration.State explorationState2, bool layerVisibility)
	{
		float intensity1 = GetIntensityFromState(explorationState1);
		float intensity2 = GetIntensityFromState(explorationState2);
		return new UnityEngine.Color(intensity1, intensity2, layerVisibility ? 1 : 0, 0);
	}

	float GetIntensityFromState(EntityExploration.State explorationState)
	{
		// Unrevealed, Localized and Identified give 0; PartiallyRevealed, Revealed, Owned and any
		// unlisted state give 1.
		switch(explorationState)
		{
			case EntityExploration.State.Unrevealed:
				return 0f;
			case EntityExploration.State.Localized:
				return 0f;
			case EntityExploration.State.Identified:
				return 0f;
			case EntityExploration.State.PartiallyRevealed:
				return 1f;
			case EntityExploration.State.Revealed:
				return 1f;
			case EntityExploration.State.Owned:
				return 1f;
		}
		return 1f;
	}

	void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		this.Refresh();
	}

	bool Pickable(EntityExploration.State explorationState)
	{
		// Unlike the colour intensity, Localized and Identified count as pickable; only Unrevealed
		// and unlisted states are refused.
		switch(explorationState)
		{
			case EntityExploration.State.Unrevealed:
				return false;
			case EntityExploration.State.Revealed:
				return true;
			case EntityExploration.State.PartiallyRevealed:
				return true;
			case EntityExploration.State.Localized:
				return true;
			case EntityExploration.State.Identified:
				return true;
			case EntityExploration.State.Owned:
				return true;
		}

		return false;
	}
	#endregion
}
