/*
 * Draws the player empire's trade routes on the galaxy view as lines, one per distinct pair of
 * connected nodes. The material of each line shows whether the routes over that link are
 * blockaded, open or both. Load is a coroutine that polls every frame until the line renderer,
 * positioning and color services exist, resolves the material indices, and subscribes to scan-view
 * switches and active-player changes. Lines are rebuilt only when scan view is entered; a player
 * change just stores the new empire. Line objects are pooled and reused across rebuilds, and
 * Unload releases all of them.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class TradeRouteRenderer : GalaxyViewTechniqueAncillary
{
	[SerializeField]
	private Material tradeRouteMaterial;

	[SerializeField]
	private Material blockadedTradeRouteMaterial;

	[SerializeField]
	private Material mixedTradeRouteMaterial;

	/// <summary>
	/// Stays at -1 until resolved, and is also -1 when the service lacks the material.
	/// </summary>
	private int tradeRouteMaterialIndex = -1;

	private int blockadedTradeRouteMaterialIndex = -1;

	private int mixedTradeRouteMaterialIndex = -1;

	private bool playerChangeRegistered;

	private bool scanViewChangeRegistered;

	private Empire playerEmpire;

	private ILineRendererService lineRendererService;

	private IGPUColorEvolutionService gpuColorEvolutionService;

	private IPositioningService positioningService;

	/// <summary>
	/// Pool of created lines; the first usedLineCount entries are in use after a rebuild.
	/// </summary>
	private List<LineToRender> lineToRenders;

	/// <summary>
	/// Maps a packed node-pair key to an index in addedLinkInfos. Both collections are scratch
	/// space, emptied at the end of each rebuild.
	/// </summary>
	private Dictionary<uint, int> addedLink;

	private List<LinkInfo> addedLinkInfos;

	public override IEnumerator Load()
	{
		yield return base.Load();
		lineToRenders = new List<LineToRender>();
		int warnCount = 0;
		// The warning threshold doubles after each warning, so a wait logs at polls 100, 200, 400,
		// 800 and so on. warnCount is shared by all three waits.
		int warnMessage = 100;
		lineRendererService = null;

		while (lineRendererService == null)
		{
			lineRendererService = global::Cyrotor.Unity.Framework.Services.GetService<ILineRendererService>();

			if (lineRendererService == null)
			{
				warnCount++;

				if (warnCount % warnMessage == 0)
				{
					Diagnostics.LogWarning("Still waiting for service [{0}]", new object[1] { typeof(ILineRendererService) });

					warnMessage *= 2;
				}

				yield return null;
			}
		}

		tradeRouteMaterialIndex = GetMaterialIndexWithReporting(tradeRouteMaterial);
		blockadedTradeRouteMaterialIndex = GetMaterialIndexWithReporting(blockadedTradeRouteMaterial);
		mixedTradeRouteMaterialIndex = GetMaterialIndexWithReporting(mixedTradeRouteMaterial);
		positioningService = null;

		while (positioningService == null)
		{
			positioningService = global::Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();

			if (positioningService == null)
			{
				warnCount++;

				if (warnCount % warnMessage == 0)
				{
					Diagnostics.LogWarning("Still waiting for service [{0}]", new object[1] { typeof(IPositioningService) });

					warnMessage *= 2;
				}

				yield return null;
			}
		}

		gpuColorEvolutionService = null;

		while (gpuColorEvolutionService == null)
		{
			gpuColorEvolutionService = global::Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);

			if (gpuColorEvolutionService == null)
			{
				warnCount++;

				if (warnCount % warnMessage == 0)
				{
					Diagnostics.LogWarning("Still waiting for service [{0}]", new object[1] { typeof(IGPUColorEvolutionService) });

					warnMessage *= 2;
				}

				yield return null;
			}
		}

		// The flags prevent a second subscription if Load runs again before Unload.
		if (!scanViewChangeRegistered)
		{
			IViewService viewService = global::Cyrotor.Unity.Framework.Services.GetService<IViewService>();
			viewService.ScanViewSwitched += ViewService_ScanViewSwitched;
			scanViewChangeRegistered = true;
		}

		addedLink = new Dictionary<uint, int>();
		addedLinkInfos = new List<LinkInfo>();
		lineToRenders = new List<LineToRender>();
		IPlayerControllerRepositoryService playerRepository = global::Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();

		if (!playerChangeRegistered)
		{
			playerRepository.ActivePlayerControllerChange += PlayerRepositoryService_OnChange;
			playerChangeRegistered = true;
		}

		if (playerRepository.ActivePlayerController != null)
		{
			playerEmpire = playerRepository.ActivePlayerController.Empire as Empire;
		}
		else
		{
			playerEmpire = null;
		}
	}

	/// <summary>
	/// Unsubscribes only what was registered, then returns every pooled line to the line renderer
	/// service before the base unload.
	/// </summary>
	public override void Unload()
	{
		if (playerChangeRegistered)
		{
			IPlayerControllerRepositoryService playerRepository = global::Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();

			if (playerRepository != null)
			{
				playerRepository.ActivePlayerControllerChange -= PlayerRepositoryService_OnChange;
			}

			playerChangeRegistered = false;
		}

		if (scanViewChangeRegistered)
		{
			IViewService viewService = global::Cyrotor.Unity.Framework.Services.GetService<IViewService>();

			if (viewService != null)
			{
				viewService.ScanViewSwitched -= ViewService_ScanViewSwitched;
			}

			scanViewChangeRegistered = false;
		}

		// lineRendererService is non-null only once Load has got past its first wait.
		if (lineRendererService != null)
		{
			for (int i = 0; i < lineToRenders.Count; i++)
			{
				lineRendererService.ReleaseLine(lineToRenders[i]);
			}

			lineToRenders.Clear();
			lineToRenders = null;
			lineRendererService = null;
			addedLink.Clear();
			addedLinkInfos.Clear();
			addedLink = null;
			addedLinkInfos = null;
		}

		base.Unload();
	}

	/// <summary>
	/// Only entering scan view rebuilds the lines; leaving it changes nothing.
	/// </summary>
	private void ViewService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
	{
		if (e.InScanViewMode)
		{
			UpdatePlayerEmpireDependantData();
		}
	}

	/// <summary>
	/// Stores the empire only; its lines refresh at the next scan-view entry.
	/// </summary>
	private void PlayerRepositoryService_OnChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
	{
		if (eventArgs.ActivePlayerController != null)
		{
			playerEmpire = eventArgs.ActivePlayerController.Empire as Empire;
		}
		else
		{
			playerEmpire = null;
		}
	}

	private void UpdatePlayerEmpireDependantData()
	{
		// With no empire, the method returns at once and lines shown earlier stay visible.
		if (playerEmpire == null)
		{
			return;
		}

		int usedLineCount = 0;

		// If the trade route material was not found, nothing is built, and the loop at the end
		// hides every pooled line because usedLineCount is still 0.
		if (playerEmpire != null && tradeRouteMaterialIndex >= 0)
		{
			DepartmentOfCommerce agency = playerEmpire.GetAgency<DepartmentOfCommerce>();
			global::System.Collections.ObjectModel.ReadOnlyCollection<TradingCompany> tradingCompanies = agency.TradingCompanies;
			// The slot index's low byte goes to r and b and its second byte to g and a. For
			// example, 300 (0x012C) gives r = b = 44 and g = a = 1, and bits above 16 are dropped.
			const int COLOR_MASK = 255;
			const int COLOR_SHIFT = 8;
			int predefinedColorSlotIndex = gpuColorEvolutionService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);
			Color32 color = new Color32((byte)(predefinedColorSlotIndex & COLOR_MASK), (byte)((predefinedColorSlotIndex & (COLOR_MASK << COLOR_SHIFT)) >> COLOR_SHIFT), (byte)(predefinedColorSlotIndex & COLOR_MASK), (byte)((predefinedColorSlotIndex & (COLOR_MASK << COLOR_SHIFT)) >> COLOR_SHIFT));

			for (int i = tradingCompanies.Count, j = 0; j < i; j++)
			{
				TradingCompany tradingCompany = tradingCompanies[j];

				foreach (TradingRoute tradingRoute in tradingCompany.EnumerableTradingRoutes)
				{
					NodePosition[] path = tradingRoute.Path;
					int segmentCount = path.Length - 1;
					var blockade = tradingRoute.Blockade;
					// The flag accumulates along the route. Once a segment is blockaded, that
					// segment and every later one count as blockaded, while earlier segments keep
					// the value they had.
					bool blockaded = blockade != null && (blockade.IsBeingSoftBlockadedOnHQ || blockade.IsBeingSoftBlockadedOnSubsidiary);

					for (int k = 0; k < segmentCount; k++)
					{
						NodePosition nodePosition = path[k];
						NodePosition nextNodePosition = path[k + 1];
						blockaded |= blockade != null && blockade[k] != null && blockade[k].IsBeingSoftBlockaded;
						// The smaller node index goes in the low 16 bits and the larger in the
						// high 16 bits, so A to B and B to A share a key. Nodes 5 and 3 give
						// 0x00050003. Indices above 65535 are truncated.
						uint lowIndex = (uint)((nodePosition.NodeIndex < nextNodePosition.NodeIndex) ? nodePosition.NodeIndex : nextNodePosition.NodeIndex);
						uint highIndex = (uint)((nodePosition.NodeIndex < nextNodePosition.NodeIndex) ? nextNodePosition.NodeIndex : nodePosition.NodeIndex);
						uint linkKey = (lowIndex & 0xFFFF) | ((highIndex & 0xFFFF) << 16);
						int value;

						if (!addedLink.TryGetValue(linkKey, out value))
						{
							value = addedLinkInfos.Count;
							// The start and end nodes are taken from the first route that uses the
							// link.
							addedLinkInfos.Add(new LinkInfo(nodePosition, nextNodePosition));
							addedLink.Add(linkKey, value);
						}

						// LinkInfo is a struct, so the copy is changed and written back; without
						// the write-back the count would be lost.
						var linkInfo = addedLinkInfos[value];
						linkInfo.AddTradeRoute(blockaded);
						addedLinkInfos[value] = linkInfo;
					}
				}
			}

			for (int count = addedLinkInfos.Count, x = 0; x < count; x++)
			{
				LinkInfo link = addedLinkInfos[x];
				LineToRender lineToRender = null;

				// Reuses a pooled line when one is free; otherwise it creates a new line and adds
				// it to the pool.
				if (usedLineCount < lineToRenders.Count)
				{
					lineToRender = lineToRenders[usedLineCount];
				}
				else
				{
					lineToRender = lineRendererService.CreateLine(Vector3.zero, Vector3.zero, 1f, color, color, tradeRouteMaterialIndex);
					lineToRenders.Add(lineToRender);
				}

				usedLineCount++;
				GalaxyPosition startPosition = positioningService.Get3DPosition(link.Start);
				GalaxyPosition endPosition = positioningService.Get3DPosition(link.End);
				// Galaxy X and Y map onto the world X and Z axes at height 0.
				lineToRender.Position0 = new Vector3(startPosition.X, 0f, startPosition.Y);
				lineToRender.Position1 = new Vector3(endPosition.X, 0f, endPosition.Y);
				lineToRender.Width = 1f;
				lineToRender.Color0 = color;
				lineToRender.Color1 = color;

				// Links with both blockaded and open routes get the mixed material, links with
				// only blockaded routes get the blockaded one, and all others get the normal one.
				if (link.TradeRouteBlockaded > 0 && link.TradeRouteOpen > 0)
				{
					lineToRender.MaterialType = mixedTradeRouteMaterialIndex;
				}
				else if (link.TradeRouteBlockaded > 0)
				{
					lineToRender.MaterialType = blockadedTradeRouteMaterialIndex;
				}
				else
				{
					lineToRender.MaterialType = tradeRouteMaterialIndex;
				}

				if (!lineToRender.Visible)
				{
					lineRendererService.ShowLine(lineToRender);
				}
			}
		}

		// Pooled lines beyond this rebuild's count are hidden but kept for reuse.
		for (int lineToRenderCount = lineToRenders.Count, y = usedLineCount; y < lineToRenderCount; y++)
		{
			if (lineToRenders[y].Visible)
			{
				lineRendererService.HideLine(lineToRenders[y]);
			}
		}

		// Clearing the scratch collections makes the next rebuild recount every link from zero.
		addedLink.Clear();
		addedLinkInfos.Clear();
	}

	/// <summary>
	/// A -1 index is logged with this object's name and the material's name, or "null" when the
	/// material is unassigned, and is still returned.
	/// </summary>
	private int GetMaterialIndexWithReporting(Material material)
	{
		int materialIndex = lineRendererService.GetMaterialIndex(material);

		if (materialIndex == -1)
		{
			Diagnostics.LogError("In [{0}] the material [{1}] is not present in the lineRenderService.", new object[2] { base.name, (material != null) ? material.name : "null" });
		}

		return materialIndex;
	}

	/// <summary>
	/// Per-link tally of how many route segments over it are blockaded and how many are open.
	/// </summary>
	private struct LinkInfo
	{
		public NodePosition Start;
		public NodePosition End;
		public int TradeRouteBlockaded;
		public int TradeRouteOpen;

		public LinkInfo(NodePosition start, NodePosition end)
		{
			Start = start;
			End = end;
			TradeRouteBlockaded = 0;
			TradeRouteOpen = 0;
		}

		public void AddTradeRoute(bool blockaded)
		{
			if (blockaded)
			{
				TradeRouteBlockaded++;
			}
			else
			{
				TradeRouteOpen++;
			}
		}
	}
}
