using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;
using Cyrotor.Unity.Game;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using Cyrotor.Xml.Serialization;
#if ENABLE_DIAGNOSTICS
using Debug = UnityEngine.Debug;
#endif
#pragma warning disable 618

public class GodGalaxyCursor : GalaxyCursor
{
	private static Dictionary<StaticString, int> defaultShipDesignsToCreate;

	private static readonly StaticString DistanceLocalizationKey = "%FailureDebugDistanceDescription";

	private GalaxyPosition measuringStartPosition;

	public static ShipDesign[] ShipDesignsToCreate = null;

	public static int SelectedEmpireForFleetCreation = 0;

	public static bool IsGuiInGodMode()
	{
		return (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Cyrotor.Accessibility.Protected || Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools) && Gui.GetCursor() is GodGalaxyCursor;
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		if (!activate)
		{
			Gui.GuiService.ClearFailureInfos();
		}
		base.OnCursorActivate(activate, parameters);
	}

	public override bool ValidateSelection(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		return false;
	}

	public override void LateUpdate()
	{
		base.LateUpdate();
		if (Input.GetMouseButtonDown(2))
		{
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			View.AssertNotNull(empire);
			ICameraService cameraService = Services.GetService<ICameraService>();
			View.AssertNotNull(cameraService);
			GalaxyViewCameraController galaxyViewCameraController = cameraService.CameraController as GalaxyViewCameraController;
			View.AssertNotNull(galaxyViewCameraController);
			Vector3 mouseWorldPosition = galaxyViewCameraController.InterpolateMousePositionOnWorldPlane(Input.mousePosition);
			GalaxyPosition position = new GalaxyPosition(mouseWorldPosition);
			OrderRevealAround order = new OrderRevealAround(empire.Index, position, 5f);
			Gui.GetActivePlayerController().PostOrder(order);
		}
		if (Input.GetKeyDown(KeyCode.LeftShift))
		{
			ICameraService startCameraService = Services.GetService<ICameraService>();
			View.AssertNotNull(startCameraService);
			GalaxyViewCameraController startCameraController = startCameraService.CameraController as GalaxyViewCameraController;
			View.AssertNotNull(startCameraController);
			Vector3 startWorldPosition = startCameraController.InterpolateMousePositionOnWorldPlane(Input.mousePosition);
			this.measuringStartPosition = new GalaxyPosition(startWorldPosition);
		}
		if (Input.GetKey(KeyCode.LeftShift))
		{
			ICameraService measureCameraService = Services.GetService<ICameraService>();
			View.AssertNotNull(measureCameraService);
			GalaxyViewCameraController measureCameraController = measureCameraService.CameraController as GalaxyViewCameraController;
			View.AssertNotNull(measureCameraController);
			Vector3 mouseWorldPosition = measureCameraController.InterpolateMousePositionOnWorldPlane(Input.mousePosition);
			GalaxyPosition galaxyPosition = new GalaxyPosition(mouseWorldPosition);
			float distance = GalaxyPosition.Distance(this.measuringStartPosition, galaxyPosition);
			string info = string.Format("Distance: {0}", distance.ToString("00.0"));
			Gui.GuiService.SetFailureInfos(info, null);
		}
		if (Input.GetKeyUp(KeyCode.LeftShift))
		{
			Gui.GuiService.ClearFailureInfos();
		}
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		bool key = Input.GetKey(KeyCode.LeftControl);
		if (mouseButton == MouseButton.Left)
		{
			GalaxyNode firstHoveredGalaxyNode = this.GetFirstHoveredGalaxyNode(cursorTargets);
			if (firstHoveredGalaxyNode != null)
			{
				if (GodGalaxyCursor.ShipDesignsToCreate == null || GodGalaxyCursor.ShipDesignsToCreate.Length == 0)
				{
					if (GodGalaxyCursor.defaultShipDesignsToCreate == null)
					{
						GodGalaxyCursor.defaultShipDesignsToCreate = GodGalaxyCursor.GetDefaultShipDesignsToCreateFromRegistry();
					}
					Order order = new OrderCreateFleetFromShipDesignName(this.GetTargetEmpire().Index, firstHoveredGalaxyNode.Node.NodePosition, GodGalaxyCursor.defaultShipDesignsToCreate);
					playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out Ticket _, new System.EventHandler<TicketRaisedEventArgs>(this.OnGodFleetCreated));
				}
				else
				{
					OrderCreateFleet createFleetOrder = new OrderCreateFleet(GodGalaxyCursor.SelectedEmpireForFleetCreation, firstHoveredGalaxyNode.Node.NodePosition, GodGalaxyCursor.ShipDesignsToCreate);
					playerControllerRepositoryService.ActivePlayerController.PostOrder(createFleetOrder, out Ticket _, new System.EventHandler<TicketRaisedEventArgs>(this.OnGodFleetCreated));
				}
			}
		}
		else if (mouseButton == MouseButton.Middle)
		{
			ColonizedStarSystem starSystem = this.GetStarSystem(cursorTargets);
			if (starSystem != null)
			{
				float systemInfluenceStock = starSystem.SimulationObject.GetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock);
				int sign = key ? -1 : 1;
				systemInfluenceStock += systemInfluenceStock * sign * 0.5f;
				starSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock, systemInfluenceStock);
				starSystem.Refresh(true);
			}
		}
		else if (mouseButton == MouseButton.Right)
		{
			Empire empire = this.GetTargetEmpire();
			Gui.AssertNotNull(empire);
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			Gui.AssertNotNull(departmentOfTheInterior);
			bool canRootSystems = empire.CanRootSystems;
			GalaxyNode hoveredRootNode = this.GetFirstHoveredGalaxyNode(cursorTargets);
			if (hoveredRootNode != null && canRootSystems)
			{
				SpaceRoots roots = hoveredRootNode.Node.Roots;
				if (!key && roots.Owner != empire)
				{
					roots.BindAndComplete(empire);
					return;
				}
				if (key)
				{
					hoveredRootNode.Node.Roots.Unbind();
				}
			}
			GalaxyStarSystem firstHoveredGalaxyStarSystem = this.GetFirstHoveredGalaxyStarSystem(cursorTargets);
			if (!(firstHoveredGalaxyStarSystem != null))
			{
				return;
			}
			IColonizedStarSystemRepositoryService starSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			starSystemRepositoryService.TryGetValue(empire, firstHoveredGalaxyStarSystem.StarSystemNode.NodePosition, out ColonizedStarSystem value);
			if (value != null && value.State != StarSystemState.Lost)
			{
				if (value.PopulationCount == 0 || value.State == StarSystemState.Colony)
				{
					if (value.PopulationCount == value.MaximumPopulationCount)
					{
						this.ColonizePlanet(empire, firstHoveredGalaxyStarSystem.StarSystemNode, playerControllerRepositoryService);
					}
					Order transferPopulationOrder = new OrderTransferPopulationOnSystem(empire.Index, value.GUID, (StaticString)empire.Faction.MajorPopulationAffinity.Affinity, 1);
					playerControllerRepositoryService.ActivePlayerController.PostOrder(transferPopulationOrder);
				}
				if (value.State == StarSystemState.Outpost)
				{
					foreach (ColonizedStarSystem outpost in starSystemRepositoryService.GetValues(firstHoveredGalaxyStarSystem.StarSystemNode.NodePosition))
					{
						if (outpost.Empire.Index != empire.Index && outpost.State == StarSystemState.Outpost)
						{
							Order swapOutpostOrder = new OrderSwapColonizedStarSystemOwner(outpost.Empire.Index, outpost, empire, empire, false, false, false, false);
							playerControllerRepositoryService.ActivePlayerController.PostOrder(swapOutpostOrder);
						}
					}
					Order changeStateOrder = new OrderChangeStarSystemState(empire.Index, value.GUID, StarSystemState.Colony);
					playerControllerRepositoryService.ActivePlayerController.PostOrder(changeStateOrder);
					Order clearQueueOrder = new OrderClearConstructionQueue(empire.Index, value);
					playerControllerRepositoryService.ActivePlayerController.PostOrder(clearQueueOrder);
				}
			}
			else if (starSystemRepositoryService.CanSettleOutpost(empire, firstHoveredGalaxyStarSystem.StarSystemNode.NodePosition))
			{
				this.ColonizePlanet(empire, firstHoveredGalaxyStarSystem.StarSystemNode, playerControllerRepositoryService);
			}
			else
			{
				foreach (ColonizedStarSystem otherSystem in starSystemRepositoryService.GetValues(firstHoveredGalaxyStarSystem.StarSystemNode.NodePosition))
				{
					if (otherSystem.Empire != empire && otherSystem.State != StarSystemState.Lost)
					{
						Order swapOwnerOrder = new OrderSwapColonizedStarSystemOwner(otherSystem.Empire.Index, otherSystem, empire, empire, true, false, false, false);
						playerControllerRepositoryService.ActivePlayerController.PostOrder(swapOwnerOrder);
						break;
					}
				}
			}
		}
	}

	private static Dictionary<StaticString, int> GetDefaultShipDesignsToCreateFromRegistry()
	{
		Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
		string[] arrayValue = Cyrotor.Unity.Runtime.Runtime.Registry.GetArrayValue<string>("Miscellaneous/DebugShipDesigns", "ShipDesignAttack01Sophons");
		for (int i = 0; i < arrayValue.Length; i++)
		{
			if (dictionary.ContainsKey(arrayValue[i]))
			{
				dictionary[arrayValue[i]]++;
			}
			else
			{
				dictionary[arrayValue[i]] = 1;
			}
		}
		return dictionary;
	}

	private void ColonizePlanet(Empire empire, StarSystemNode node, IPlayerControllerRepositoryService playerControllerRepositoryService)
	{
		Planet planet = node.Planets.FirstOrDefault((Planet p) => p.IsColonizable(empire));
		if (planet == null)
		{
			planet = node.Planets.FirstOrDefault((Planet p) => p.ColonizedPlanet == null);
		}
		if (planet != null)
		{
			OrderColonize orderColonize = new OrderColonize(empire.Index, planet.GUID);
			orderColonize.Context = ColonizationContext.Quest;
			playerControllerRepositoryService.ActivePlayerController.PostOrder(orderColonize);
		}
	}

	private List<Garrison> GetGarrison(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		List<Garrison> list = new List<Garrison>();
		for (int i = 0; i < cursorTargets.Length; i++)
		{
			if (cursorTargets[i] is IGalaxyGarrisonContainer galaxyGarrisonContainer)
			{
				foreach (GalaxyGarrison galaxyGarrison in galaxyGarrisonContainer.GalaxyGarrisons)
				{
					list.Add(galaxyGarrison.Garrison);
				}
			}
		}
		return list;
	}

	private List<Ship> GetShips(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		List<Ship> list = new List<Ship>();
		for (int i = 0; i < cursorTargets.Length; i++)
		{
			if (cursorTargets[i] is IGalaxyGarrisonContainer galaxyGarrisonContainer)
			{
				foreach (GalaxyGarrison galaxyGarrison in galaxyGarrisonContainer.GalaxyGarrisons)
				{
					list.AddRange(galaxyGarrison.Garrison.Ships);
					if (galaxyGarrison.Garrison.HeroShip != null)
					{
						list.Add(galaxyGarrison.Garrison.HeroShip);
					}
				}
			}
		}
		return list;
	}

	private ColonizedStarSystem GetStarSystem(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		GalaxyStarSystem firstHoveredGalaxyStarSystem = this.GetFirstHoveredGalaxyStarSystem(cursorTargets);
		if (firstHoveredGalaxyStarSystem != null)
		{
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			if (colonizedStarSystemRepositoryService.TryGetValue(Gui.PlayerEmpire, firstHoveredGalaxyStarSystem.StarSystemNode.NodePosition, out ColonizedStarSystem value) && value.State != StarSystemState.Lost)
			{
				return value;
			}
		}
		return null;
	}

	private void OnGodFleetCreated(object sender, TicketRaisedEventArgs args)
	{
		if (args.Result != PostOrderResponse.Processed)
		{
			return;
		}
		GameEntityGUID gameEntityGUID = GameEntityGUID.Zero;
		OrderCreateFleet orderCreateFleet = args.Order as OrderCreateFleet;
		if (orderCreateFleet != null)
		{
			gameEntityGUID = orderCreateFleet.FleetGUID;
		}
		else
		{
			OrderCreateFleetFromShipDesignName orderCreateFleetFromShipDesignName = args.Order as OrderCreateFleetFromShipDesignName;
			if (orderCreateFleetFromShipDesignName != null)
			{
				gameEntityGUID = orderCreateFleetFromShipDesignName.FleetGUID;
			}
		}
		if (!gameEntityGUID.IsValid)
		{
			return;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService.TryGetValue(gameEntityGUID, out Fleet value))
		{
			for (int i = 0; i < value.ShipsCount; i++)
			{
				Ship ship = value.Ships[i];
				ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, ship.SimulationObject.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower));
				ship.Refresh(true);
			}
		}
	}

	private Empire GetTargetEmpire()
	{
		for (int i = (int)KeyCode.Keypad0; i <= (int)KeyCode.Keypad9; i++)
		{
			int empireIndex = i - (int)KeyCode.Keypad0;
			if (Input.GetKey((KeyCode)i))
			{
				IGameService gameService = Services.GetService<IGameService>();
				Gui.AssertNotNull(gameService);
				Game game = gameService.Game as Game;
				Gui.AssertNotNull(game);
				if (empireIndex < game.EmpiresCount)
				{
					return game.Empires[empireIndex];
				}
				return Gui.PlayerEmpire;
			}
		}
		return Gui.PlayerEmpire;
	}
}
