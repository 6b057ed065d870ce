/*
 * Debug window that creates and destroys time bubbles. BuildContext caches the active player's
 * DepartmentOfTheInterior and the time bubble definitions. OnEnable builds the node list: each
 * empire's colonized star systems in that empire's color, then every other galaxy node in white.
 * RenderWindowBody first lets the user pick a definition, then shows a grid of nodes; clicking a
 * node posts a stock order and then a create order. A second section lists every major empire's
 * existing bubbles, each with a button that posts a destroy order.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Allows to create and delete time bubbles.
/// </summary>
public class DebugUIWindow_TimeBubbles : DebugUIWindow_Draggable
{
	/// <summary>
	/// Kept so that rendering can post orders through the active player controller.
	/// </summary>
	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private DepartmentOfTheInterior departmentOfTheInterior;

	private TimeBubbleDefinition[] timeBubbleDefinitions;

	/// <summary>
	/// Nodes shown in the grid; nodeColors holds the text color for the same index, so the two
	/// lists must always grow together.
	/// </summary>
	private List<GameNode> nodes;

	private List<Color> nodeColors;

	/// <summary>
	/// Index into timeBubbleDefinitions of the selected definition; -1 means nothing is selected,
	/// and the node grid stays hidden.
	/// </summary>
	private int definitionIndex = -1;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}

		// The lookup repeats only while the department is still null; any missing service,
		// controller, empire or agency makes BuildContext return false.
		if (this.departmentOfTheInterior == null)
		{
			this.playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			if (this.playerControllerRepositoryService == null || this.playerControllerRepositoryService.ActivePlayerController == null)
			{
				return false;
			}

			Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			if (empire == null)
			{
				return false;
			}

			this.departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			if (this.departmentOfTheInterior == null)
			{
				return false;
			}
		}

		if (this.timeBubbleDefinitions == null)
		{
			IDatabase<TimeBubbleDefinition> database = Databases.GetDatabase<TimeBubbleDefinition>(false);
			this.timeBubbleDefinitions = database.GetValues();
			if (this.timeBubbleDefinitions == null)
			{
				return false;
			}
		}

		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		// Height fills the screen minus 10 pixels and is set once here, so later screen resizes do
		// not change it.
		this.size = new Vector2(480f, Screen.height - 10);
	}

	protected virtual void OnEnable()
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			Game game = gameService.Game as Game;
			this.nodes = new List<GameNode>();
			this.nodeColors = new List<Color>();
			foreach (Empire empire in game.Empires)
			{
				DepartmentOfTheInterior empireDepartmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
				// Each empire's systems are sorted by localized name, so the grid groups nodes by
				// empire in game.Empires order, alphabetical within each group.
				ColonizedStarSystem[] starSystems = empireDepartmentOfTheInterior.ColonizedStarSystems.OrderBy(starSystem => starSystem.LocalizedName).ToArray();
				for (int index = 0; index < starSystems.Length; index++)
				{
					this.nodes.Add(starSystems[index].Node);
					this.nodeColors.Add(empire.Color);
				}
			}

			// Remaining galaxy nodes in alphabetical order; nodes already added as colonized
			// systems are skipped, so they keep their empire color.
			foreach (GameNode node in game.Galaxy.GameNodes.OrderBy(gameNode => gameNode.LocalizedName).ToArray())
			{
				if (!this.nodes.Contains(node))
				{
					this.nodes.Add(node);
					this.nodeColors.Add(Color.white);
				}
			}
		}
	}

	protected override void RenderWindowBody()
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return;
		}

		Game game = gameService.Game as Game;
		GUI.skin = DebugUIController.ContentSkin;
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		for (int index = 0; index < this.timeBubbleDefinitions.Length; index++)
		{
			if (this.definitionIndex == index)
			{
				GUI.skin.button.fontStyle = FontStyle.Bold;
			}

			TimeBubbleDefinition timeBubbleDefinition = this.timeBubbleDefinitions[index];
			// Button labels drop the "TimeBubble" part of the definition name.
			if (GUILayout.Button(timeBubbleDefinition.Name.ToString().Replace("TimeBubble", string.Empty), new GUILayoutOption[0]))
			{
				this.definitionIndex = index;
			}

			GUI.skin.button.fontStyle = FontStyle.Normal;
		}

		GUILayout.EndHorizontal();
		if (this.definitionIndex >= 0)
		{
			// Per-node colors are written into the shared skin, so the original button text color
			// is saved here and restored after the grid.
			Color buttonTextColor = GUI.skin.button.normal.textColor;
			GUILayout.Space(10f);
			// Columns follow the window width: a width of 480 gives floor(4.8) = 4 columns, and
			// each button is 480 / 4 - 10 = 110 wide.
			int columnCount = Mathf.FloorToInt(this.size.x / 100f);
			// Each row starts columnCount nodes after the last; the inner bound ends the final row
			// early, so 10 nodes in 4 columns give rows of 4, 4 and 2.
			for (int rowStart = 0; rowStart < this.nodes.Count; rowStart += columnCount)
			{
				GUILayout.BeginHorizontal(new GUILayoutOption[0]);
				for (int column = 0; column < columnCount && rowStart + column < this.nodes.Count; column++)
				{
					int nodeIndex = rowStart + column;
					GUI.skin.button.normal.textColor = this.nodeColors[nodeIndex];
					if (GUILayout.Button(this.nodes[nodeIndex].LocalizedName, new GUILayoutOption[] { GUILayout.Width(this.size.x / columnCount - 10f) }))
					{
						// Adds one unit of stock of the chosen definition to the active empire,
						// then posts the create order for the clicked node's GUID; both orders go
						// through the active player controller in that order.
						OrderAddTimeBubbleStock orderAddStock = new OrderAddTimeBubbleStock(this.playerControllerRepositoryService.ActivePlayerController.Empire.Index, this.timeBubbleDefinitions[this.definitionIndex].Name, 1);
						this.playerControllerRepositoryService.ActivePlayerController.PostOrder(orderAddStock);
						OrderCreateTimeBubble orderCreate = new OrderCreateTimeBubble(this.playerControllerRepositoryService.ActivePlayerController.Empire.Index, this.timeBubbleDefinitions[this.definitionIndex].Name, this.nodes[nodeIndex].GUID);
						this.playerControllerRepositoryService.ActivePlayerController.PostOrder(orderCreate);
					}
				}

				GUILayout.EndHorizontal();
			}

			GUI.skin.button.normal.textColor = buttonTextColor;
		}

		GUILayout.Space(20f);
		GUI.skin.button.fontStyle = FontStyle.Bold;
		GUILayout.Label("Delete Existing Bubbles", new GUILayoutOption[0]);
		GUI.skin.button.fontStyle = FontStyle.Normal;
		Color labelTextColor = GUI.skin.label.normal.textColor;
		// Bubbles of every major empire are listed in that empire's color, but each destroy order
		// carries the active player's empire index.
		foreach (MajorEmpire majorEmpire in game.EnumerableMajorEmpires)
		{
			GUI.skin.button.normal.textColor = majorEmpire.Color;
			DepartmentOfTheInterior empireDepartmentOfTheInterior = majorEmpire.GetAgency<DepartmentOfTheInterior>();
			for (int index = 0; index < empireDepartmentOfTheInterior.TimeBubbles.Count; index++)
			{
				TimeBubble timeBubble = empireDepartmentOfTheInterior.TimeBubbles[index];
				string text = string.Format("{0} on {1}", timeBubble.Definition.Name.ToString().Replace("TimeBubble", string.Empty), timeBubble.GameNode.LocalizedName);
				if (GUILayout.Button(text, new GUILayoutOption[0]))
				{
					OrderDestroyTimeBubble orderDestroy = new OrderDestroyTimeBubble(this.playerControllerRepositoryService.ActivePlayerController.Empire.Index, timeBubble.GUID);
					this.playerControllerRepositoryService.ActivePlayerController.PostOrder(orderDestroy);
				}
			}
		}

		GUI.skin.button.normal.textColor = labelTextColor;
		GUILayout.EndVertical();
		// Setting the skin to null returns later IMGUI drawing to Unity's default skin.
		GUI.skin = null;
	}
}
