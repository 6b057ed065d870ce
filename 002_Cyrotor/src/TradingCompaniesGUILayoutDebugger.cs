/*
 * Draws debug rows for trading companies, their structures and trading routes with Unity's
 * immediate-mode GUILayout, and offers a button to research the technology that unlocks trading.
 * Each Render method is meant for an OnGUI pass and balances its own Begin/End layout calls. The
 * two RenderIncome overloads are shared by the rows: the ResourceIncome one spaces out each item
 * and the item one draws an icon or name plus the amount. Tint and enabled state are global GUI
 * settings, so the methods set them just before a control and restore them afterwards.
 * DisplayUnlockButton caches the technology name found by RetrieveTechnologyName.
 */
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;


public class TradingCompaniesGUILayoutDebugger
{
	#region Fields

	/// <summary>
	/// Null until RetrieveTechnologyName has run; StaticString.Empty afterwards means no technology
	/// carries the trading feature descriptor.
	/// </summary>
	private StaticString technologyName;

	#endregion

	#region Public methods

	public void RenderTradingCompanyStructureLine(TradingCompanyStructure structure)
	{
		GUILayout.BeginHorizontal();

		// Location
		string caption;
		IGameEntityWithGalaxyPosition seatOfPower;
		Color captionColor;
		// The caption colour comes back with the location and is reset to white right after the
		// label so it does not tint the income icons.
		GuiTradingCompany.GetStructureLocation(structure, out caption, out seatOfPower, out captionColor);
		GUI.color = captionColor;
		GUILayout.Label(caption, GUILayout.Width(90f));
		GUI.color = Color.white;

		// Income
		for (int resourceIndex = 0; resourceIndex < structure.ResourceIncome.Items.Count; resourceIndex++)
		{
			ResourceIncomeItem income = structure.ResourceIncome.Items[resourceIndex];
			this.RenderIncome(income);
		}

		// Pushes the buttons to the right edge of the row.
		GUILayout.FlexibleSpace();

		// Refresh income.
		if (GUILayout.Button("R", GUILayout.Width(30f)))
		{
			// Only flags the structure; the income is recomputed by whatever code checks
			// IncomeDirty, not here.
			structure.IncomeDirty = true;
		}
		if (GUILayout.Button("S", GUILayout.Width(30f)))
		{
			// Asks the game window service to show the galaxy overview for the seat of power
			// returned with the location.
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(seatOfPower);
		}
		
		GUILayout.EndHorizontal();
	}
	
	public void RenderTradingCompanyLine(TradingCompany tradingCompany)
	{
		GUILayout.BeginVertical("Box", GUILayout.ExpandWidth(true));
		GUILayout.Label(tradingCompany.LocalizedName);

		int level = tradingCompany.Level;
		// Experience values are truncated to int for display, so 149.9 of 300 shows as (149/300).
		int experience = (int)tradingCompany.Experience;
		int thresholdForNextLevel = (int)tradingCompany.ExperienceThreshold;
		// The route count adds internal and external routes, e.g. 3 + 2 gives "Routes: 5".
		int totalTradingRouteCount = tradingCompany.TradingRoutes.Count + tradingCompany.ExternalTradingRoutes.Count;
		string levelCaption = string.Format("Level {0} ({1}/{2}); Routes: {3}", level, experience, thresholdForNextLevel, totalTradingRouteCount);
		GUILayout.Label(levelCaption);

		string tradingCompanyStatus = string.Empty;
		if (tradingCompany.IsLost)
		{
			tradingCompanyStatus += "Lost (" + tradingCompany.TurnsBeforeDestruction + " turns remaining)";
		}

		if (tradingCompany.IsDisabled)
		{
			// Joins the two states with a comma, giving "Lost (2 turns remaining), Deactivated"
			// when both hold and an empty status when neither does.
			if (!string.IsNullOrEmpty(tradingCompanyStatus))
			{
				tradingCompanyStatus += ", ";
			}
			tradingCompanyStatus += "Deactivated";
		}
		GUILayout.Label("Status: " + tradingCompanyStatus);

		int tradingRouteBlockaded = 0;
		int tradingRouteDisabled = 0;
		foreach (TradingRoute tradingRoute in tradingCompany.EnumerableTradingRoutes)
		{
			if (tradingRoute.IsBlockaded)
			{
				tradingRouteBlockaded++;
			}
			if (tradingRoute.IsDisabled)
			{
				tradingRouteDisabled++;
			}
		}
		// Each counter turns yellow only when it is non-zero.
		GUI.color = tradingRouteBlockaded > 0 ? Color.yellow : Color.white;
		GUILayout.Label(string.Format("{0} blockaded", tradingRouteBlockaded));
		GUI.color = Color.white;
		GUI.color = tradingRouteDisabled > 0 ? Color.yellow : Color.white;
		GUILayout.Label(string.Format("{0} disabled", tradingRouteDisabled));
		GUI.color = Color.white;

		if (tradingCompany.ResourceIncome.Count > 0)
		{
			GUILayout.BeginHorizontal();
			// A disabled company's income is drawn greyed out; enabled is restored before the row
			// closes.
			GUI.enabled = !tradingCompany.IsDisabled;
			GUILayout.Label("Income:", GUILayout.Width(95f));
			this.RenderIncome(tradingCompany.ResourceIncome);
			GUI.enabled = true;
			GUILayout.EndHorizontal();
		}
		else
		{
			GUILayout.BeginHorizontal();
			GUI.color = Color.red;
			GUILayout.Label("No income.");
			GUI.color = Color.white;
			GUILayout.EndHorizontal();
		}

		GUILayout.EndVertical();
	}

	public void RenderTradingRouteTable(TradingRoute tradingRoute)
	{
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		IGameService gameService = Services.GetService<IGameService>();

		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);

		GUILayout.BeginHorizontal();
		GUILayout.Space(10f);
		GUILayout.BeginVertical("box", GUILayout.ExpandWidth(true));

		// Reads the first and last entries of Path, so the route must have at least one node.
		GameNode origin = positioningService.GetGameNode(tradingRoute.Path[0]);
		GameNode destination = positioningService.GetGameNode(tradingRoute.Path[tradingRoute.Path.Length - 1]);
		// Taken before the node loop, which indexes its NodeInfo by the same position as Path.
		TradingRouteBlockade tradingRouteBlockade = tradingRoute.Blockade;

		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Format("{0} -> {1}", origin, destination));
		if (GUILayout.Button("R", GUILayout.Width(30f)))
		{
			tradingRoute.BlockadeDirty = true;
		}
		GUILayout.EndHorizontal();

		string stateCaption = string.Empty;
		if (tradingRoute.IsBlockaded)
		{
			stateCaption += "Blockaded";
		}
		if (tradingRoute.IsDisabled)
		{
			if (!string.IsNullOrEmpty(stateCaption))
			{
				stateCaption += ", ";
			}
			stateCaption += "Deactivated";
		}
		GUILayout.Label("Status: " + stateCaption);
		GUILayout.Label(string.Format("Length: {0} ({1})", tradingRoute.Path.Length, tradingRoute.LengthModifier.ToString(0, true, false)));

		if (tradingRoute.ResourceIncome.Count > 0)
		{
			GUI.enabled = !tradingRoute.IsDisabled;
			GUILayout.BeginHorizontal();
			GUILayout.Label("Income:", GUILayout.Width(90f));
			this.RenderIncome(tradingRoute.ResourceIncome);
			GUILayout.EndHorizontal();
			GUI.enabled = true;
		}
		else
		{
			GUILayout.BeginHorizontal();
			GUI.color = Color.red;
			GUILayout.Label("No income.");
			GUI.color = Color.white;
			GUILayout.EndHorizontal();
		}
		// Each leeching empire gets its own row, keyed by empire index into the game's empire
		// list, with a label tinted halfway between its colour and white; a Total row then shows
		// the raw income.
		if (tradingRoute.LeechedIncomeByEmpireIndex.Count > 0)
		{
			foreach (var pair in tradingRoute.LeechedIncomeByEmpireIndex)
			{
				Empire otherEmpire = game.Empires[pair.Key];
				ResourceIncome income = pair.Value;

				GUILayout.BeginHorizontal();
				GUI.color = Color.Lerp(otherEmpire.Color, Color.white, 0.5f);
				GUILayout.Label("Empire #" + pair.Key + ":", GUILayout.Width(90f)); 
				this.RenderIncome(income);
				GUILayout.EndHorizontal();
			}

			GUILayout.BeginHorizontal();
			GUILayout.Label("Total:", GUILayout.Width(90f));
			this.RenderIncome(tradingRoute.RawResourceIncome);
			GUILayout.EndHorizontal();
		}

		for (int nodeIndex = 0; nodeIndex < tradingRoute.Path.Length; nodeIndex++)
		{
			GameNode node = positioningService.GetGameNode(tradingRoute.Path[nodeIndex]);
			TradingRouteBlockadedNodeInfo blockadeInfo = null;
			// Without blockade data or node info the row shows two dashes, keeping the soft and
			// hard columns aligned.
			if (tradingRouteBlockade != null && tradingRouteBlockade.NodeInfo != null)
			{
				blockadeInfo = tradingRouteBlockade.NodeInfo[nodeIndex];
			}

			GUILayout.BeginHorizontal();
			GUILayout.Label(node.ToString(), GUILayout.Width(250f));
			if (blockadeInfo != null)
			{
				if (blockadeInfo.IsBeingSoftBlockaded)
				{
					GUI.color = Color.yellow;
					// When the effective leech ratio differs from the potential one, both are
					// shown, effective first and potential in parentheses.
					if (blockadeInfo.PotentialSoftBlockadeLeechRatio != blockadeInfo.EffectiveSoftBlockadeLeechRatio)
					{
						GUILayout.Label(string.Format("Soft (Empire#{0}): {1} ({2})", blockadeInfo.IsBeingSoftBlockadedByEmpireIndex, blockadeInfo.EffectiveSoftBlockadeLeechRatio.ToString(0, true, false), blockadeInfo.PotentialSoftBlockadeLeechRatio.ToString(0, true, false)), GUILayout.Width(250f));
					}
					else
					{
						GUILayout.Label(string.Format("Soft (Empire#{0}): {1}", blockadeInfo.IsBeingSoftBlockadedByEmpireIndex, blockadeInfo.EffectiveSoftBlockadeLeechRatio.ToString(0, true, false)), GUILayout.Width(250f));
					}
					GUI.color = Color.white;
				}
				else
				{
					GUILayout.Label("-", GUILayout.Width(250f));
				}
				if (blockadeInfo.IsBeingHardBlockaded)
				{
					GUI.color = Color.red;
					GUILayout.Label(string.Format("Hard (Empire#{0})", blockadeInfo.IsBeingHardBlockadedByEmpireIndex), GUILayout.Width(250f));
					GUI.color = Color.white;
				}
				else
				{
					GUILayout.Label("-", GUILayout.Width(250f));
				}
			}
			else
			{
				GUILayout.Label("-", GUILayout.Width(250f));
				GUILayout.Label("-", GUILayout.Width(250f));
			}
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("S", GUILayout.Width(30f)))
			{
				Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(node);
			}
			GUILayout.EndHorizontal();
		}

		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
	}

	public void RenderIncome(ResourceIncome income)
	{
		// 12 pixels of space precede every item, including the first.
		for (int i = 0; i < income.Items.Count; i++)
		{
			GUILayout.Space(12f);
			this.RenderIncome(income.Items[i]);
		}
	}

	public void RenderIncome(ResourceIncomeItem income)
	{
		GUILayout.BeginHorizontal(GUILayout.Width(92f));
		// Falls back to the resource name as text when no small icon exists; the icon is tinted
		// with the colour of the resource's extended GUI element and sized to one label line.
		Texture2D texture = Gui.GetTexture(income.ResourceDefinitionName, Gui.ImageSize.Small, null);
		if (texture != null)
		{
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(income.ResourceDefinitionName);
			GUI.color = extendedGuiElement.Color;
			GUILayout.Label(texture, GUILayout.Height(GUI.skin.label.lineHeight));
			GUI.color = Color.white;
		}
		else
		{
			GUILayout.Label(income.ResourceDefinitionName);
		}
		GUILayout.Label(income.Amount.ToString(2, false, false), GUILayout.Width(60f));
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Retrieves the trading technology name if needed and displays a button to research it.
	/// </summary>
	/// <param name="empireIndex">The empire that would be eligible to receive the trading features.</param>
	public void DisplayUnlockButton(int empireIndex)
	{
		// The lookup runs once; later calls reuse the cached name, even when it is empty.
		if (this.technologyName == null)
		{
			this.RetrieveTechnologyName();
		}

		GUILayout.BeginVertical("box");
		GUI.color = Color.red;
		GUILayout.Label("Empire doesn't have access to the trading features yet.");
		GUILayout.Label("The trading technology hasn't been researched yet.");
		GUI.color = Color.white;
		GUILayout.Space(12f);

		GUILayout.BeginHorizontal();
		// An empty name disables only the Research button; enabled is reset before anything else
		// is drawn.
		if (this.technologyName == StaticString.Empty)
		{
			GUI.enabled = false;
		}
		bool click = GUILayout.Button("Research");
		GUI.enabled = true;
		if (click)
		{
			// The unlock order is posted through the active player's controller for the given
			// empire index.
			OrderUnlockTechnology order = new OrderUnlockTechnology(empireIndex, this.technologyName);
			PlayerController playerController = Gui.GetActivePlayerController();
			playerController.PostOrder(order);
		}
		GUI.color = Color.gray;
		GUILayout.Label(this.technologyName.ToString());
		GUI.color = Color.white;

		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}

	public void RetrieveTechnologyName()
	{
		IDatabase<ScienceConstructibleElement> scienceConstructibleElementDatabase = Databases.GetDatabase<ScienceConstructibleElement>(true);
		// Picks the first science element that has any descriptor named after the trading feature
		// reference name; if none matches, the empty name records the failed search.
		ScienceConstructibleElement scienceConstructibleElement = scienceConstructibleElementDatabase.FirstOrDefault(element =>
		{
			return element.GetDescriptors().Any(descriptor => descriptor.Name == DepartmentOfCommerce.TradingFeatureTechnologyReferenceName);
		});
		if (scienceConstructibleElement != null)
		{
			this.technologyName = scienceConstructibleElement.Name;
		}
		else
		{
			this.technologyName = StaticString.Empty;
		}
	}

	#endregion
}
