/*
 * Shows the trading company state of the active player's empire. BuildContext resolves that empire
 * again on every call. RenderWindowBody reads the empire's DepartmentOfCommerce each frame. If the
 * empire has no access, it offers an unlock button. Otherwise it shows the headquarters and
 * subsidiary counts against their limits, then each company's line followed by its route tables.
 * The shared TradingCompaniesGUILayoutDebugger draws these inside one scroll view.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Ues to look at all trading company related informations for a player empire.
/// </summary>
public class DebugUIWindow_TradingCompanies : DebugUIWindow_Draggable
{
	private Empire empire;

	/// <summary>
	/// One debugger instance is shared by all the rows this window draws.
	/// </summary>
	private TradingCompaniesGUILayoutDebugger debugger = new TradingCompaniesGUILayoutDebugger();

	/// <summary>
	/// Kept between frames so the scroll view stays where the user left it.
	/// </summary>
	private Vector2 scrollviewPosition = Vector2.zero;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}

		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
		{
			return false;
		}

		this.empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		if (this.empire == null)
		{
			return false;
		}

		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		this.size = new Vector2(860f, 500f);
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;
		DepartmentOfCommerce departmentOfCommerce = this.empire.GetAgency<DepartmentOfCommerce>();
		// Returns before the scroll view opens, so the window body stays empty when the empire has
		// no commerce department.
		if (departmentOfCommerce == null)
		{
			return;
		}

		this.scrollviewPosition = GUILayout.BeginScrollView(this.scrollviewPosition, new GUILayoutOption[0]);
		if (!departmentOfCommerce.HasAccessToTradingCompanies)
		{
			// The unlock button uses the Gui active player controller's empire index, not
			// this.empire. EndScrollView runs before the early return to keep the Begin/End calls
			// paired.
			this.debugger.DisplayUnlockButton(Gui.GetActivePlayerController().Empire.Index);
			GUILayout.EndScrollView();
			return;
		}

		GUI.color = Color.gray;
		// Property values are cast to int, which truncates them; values of 2 and 3 show as "2/3".
		GUILayout.Label(string.Concat(new object[]
		{
			"Number of Headquarters: ",
			(int)departmentOfCommerce.Empire.GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanyHeadquarters),
			"/",
			(int)departmentOfCommerce.Empire.GetPropertyValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters)
		}), new GUILayoutOption[0]);
		GUILayout.Label(string.Concat(new object[]
		{
			"Number of Subsidiaries: ",
			(int)departmentOfCommerce.Empire.GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanySubsidiaries),
			"/",
			(int)departmentOfCommerce.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanySubsidiaries)
		}), new GUILayoutOption[0]);
		GUI.color = Color.white;
		// With no companies, hint text replaces the company list.
		if (departmentOfCommerce.TradingCompanies.Count == 0)
		{
			GUI.color = Color.yellow;
			GUILayout.Label("Empire doesn't have any trading companies yet...", new GUILayoutOption[0]);
			GUILayout.Space(12f);
			GUI.color = Color.gray;
			GUILayout.Label("Build StarSystem improvements (Headquarters) in your colonized star systems in order to create new trading companies.", new GUILayoutOption[0]);
			GUI.color = Color.white;
		}
		else
		{
			for (int index = 0; index < departmentOfCommerce.TradingCompanies.Count; index++)
			{
				TradingCompany tradingCompany = departmentOfCommerce.TradingCompanies[index];
				// Each company line is followed by a table for every one of its trading routes.
				this.debugger.RenderTradingCompanyLine(tradingCompany);
				foreach (TradingRoute tradingRoute in tradingCompany.EnumerableTradingRoutes)
				{
					this.debugger.RenderTradingRouteTable(tradingRoute);
				}

				GUILayout.Space(20f);
			}
		}

		GUILayout.EndScrollView();
	}
}
