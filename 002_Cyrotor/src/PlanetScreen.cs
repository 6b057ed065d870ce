/*
 * Shows one planet in the galaxy view's planet overview level, with a planet label and two side
 * panels for planet info and population. Show binds the focused planet when none is bound, and
 * every hide unbinds it, so each showing rebinds from current state. Input actions cycle through
 * the star system's planets or return to system management, and the static CyclePlanetHelper does
 * the cycling by requesting a view level change.
 */
#pragma warning disable 1573,CS1591

using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Unity.Gui;

public class PlanetScreen : GuiWindow, IInputHandler
{
	public Transform PlanetInfoSidePanelPrefab;
	public Transform PlanetPopulationSidePanelPrefab;
	public PlanetLabel_PlanetOverview PlanetLabel;

	private SidePanelsWindow sidePanelsWindow;
	private PlanetInfoSidePanel planetInfoSidePanel;
	private PlanetPopulationSidePanel planetPopulationSidePanel;
	private SidePanel[] sidePanels;

	public Planet Planet { get; private set; }

	/// <summary>
	/// Returns false, without changing anything, when the system has one planet or fewer or the
	/// current view is not a GalaxyView. The index wraps at both ends. With three planets, orbit 2
	/// and forward false gives (2 + 1) % 3 = 0, and orbit 0 and forward true gives 2. The planet's
	/// Orbit is used directly as an index into the system's Planets list.
	/// </summary>
	public static bool CyclePlanetHelper(IViewService viewService, Planet current, bool forward)
	{
		if (current.StarSystemNode.Planets.Count <= 1)
		{
			return false;
		}

		GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
		if (galaxyView != null)
		{
			int planetOrbit;
			if (!forward)
			{
				planetOrbit = (current.Orbit + 1) % current.StarSystemNode.Planets.Count;
			}
			else
			{
				planetOrbit = ((current.Orbit - 1) < 0) ? (current.StarSystemNode.Planets.Count - 1) : (current.Orbit - 1);
			}

			GameEntityGUID guid = current.StarSystemNode.Planets[planetOrbit].GUID;

			IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
			galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_PlanetOverview), new object[] { galaxyEntityFactoryService[guid].GetComponent<AbstractGalaxyPlanet>() });
			return true;
		}

		return false;
	}

	#region IInputHandler

	public virtual bool HandleInput(Cyrotor.StaticString inputAction)
	{
		if (inputAction == InputAction.Next)
		{
			this.OnMoveToNextPlanet();
			return true;
		}
		if (inputAction == InputAction.Previous)
		{
			this.OnMoveToPreviousPlanet();
			return true;
		}
		// Both actions are consumed even when no galaxy view exists. With one, the view returns to
		// system management for this planet.
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			IViewService viewService = Services.GetService<IViewService>();
			if (viewService != null && viewService.CurrentView != null)
			{
				GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
				if (galaxyView != null)
				{
					galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_SystemManagement), new object[] { true, this.Planet });
				}
			}
			return true;
		}

		return false;
	}

	#endregion

	#region GuiWindow

	protected override IEnumerator Load()
	{
		yield return base.Load();

		sidePanelsWindow = Gui.GuiService.GetWindow<SidePanelsWindow>(true);
		Gui.AssertNotNull(sidePanelsWindow);

		planetInfoSidePanel = sidePanelsWindow.AddSidePanel<PlanetInfoSidePanel>(PlanetInfoSidePanelPrefab);
		planetInfoSidePanel.NavigationClient = this.gameObject;
		planetPopulationSidePanel = sidePanelsWindow.AddSidePanel<PlanetPopulationSidePanel>(PlanetPopulationSidePanelPrefab);

		// The panel array is built only after two more frames have passed since the panels were
		// added.
		yield return null;
		yield return null;

		sidePanels = new SidePanel[]
		{
			planetInfoSidePanel,
			planetPopulationSidePanel,
		};

		this.PlanetLabel.Load();
	}

	protected override void Unload()
	{
		this.PlanetLabel.Unload();

		planetInfoSidePanel.NavigationClient = null;
		sidePanelsWindow.RemoveSidePanel(planetInfoSidePanel);
		planetInfoSidePanel = null;

		sidePanelsWindow.RemoveSidePanel(planetPopulationSidePanel);
		planetPopulationSidePanel = null;

		base.Unload();
	}

	protected void BindPlanet(Planet planet)
	{
		this.Planet = planet;
		
		this.PlanetLabel.BindPlanet(planet, 0.0f);

		// The info panel gets an empire only when the planet is colonized by the player's empire;
		// otherwise it receives null.
		Empire empire = null;
		if (this.Planet.IsColonized && (this.Planet.ColonizedPlanet.Empire == Gui.PlayerEmpire))
		{
			empire = this.Planet.ColonizedPlanet.Empire;
		}

		planetInfoSidePanel.Bind(this.Planet, empire);
		planetPopulationSidePanel.Bind(this.Planet);

		this.PlanetLabel.Show();
	}

	// Binding and unbinding
	protected void UnbindPlanet()
	{
		this.PlanetLabel.Hide(true);

		planetPopulationSidePanel.Unbind();
		planetInfoSidePanel.Unbind();

		this.PlanetLabel.UnbindPlanet();

		this.Planet = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		// With nothing bound and no focused planet, the method returns before the side panels are
		// shown or refreshed.
		if (this.Planet == null)
		{
			if (Gui.GuiGameWindowService.FocusedPlanet != null)
			{
				BindPlanet(Gui.GuiGameWindowService.FocusedPlanet);
			}

			if (this.Planet == null)
			{
				return;
			}
		}

		sidePanelsWindow.ShowSidePanels(sidePanels);
		this.Refresh();
		// Refreshes the panels right away so the transition does not start with stale content.
		sidePanelsWindow.RefreshVisibleSidePanelsNow();
		sidePanelsWindow.ShowTransition();
	}

	protected override void OnBeginHide(bool instant)
	{
		// Hides instantly whenever any screen is visible.
		instant |= Gui.GuiGameWindowService.IsAnyScreenVisible;
		base.OnBeginHide(instant);

		sidePanelsWindow.HideSidePanels(sidePanels);

		UnbindPlanet();
	}

	/// <summary>
	/// Only acts while visible: rebinding the same planet again checks whether the player's empire
	/// owns it.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire empire)
	{
		if (!Visible)
		{
			return;
		}
		if (this.Planet != null)
		{
			Planet planet = this.Planet;
			Gui.GuiService.HideWindow(this, true);
			UnbindPlanet();
			BindPlanet(planet);
			Gui.GuiService.ShowWindow(this, false);
		}
	}

	private void OnFocusedPlanetChanged(Planet planet, bool visible = true)
	{
		// Hides instantly when switching to another planet. The window is shown again only when
		// visible is true.
		Gui.GuiService.HideWindow(this, planet != null);
		UnbindPlanet();
		if (planet != null)
		{
			BindPlanet(planet);
			if (visible)
			{
				Gui.GuiService.ShowWindow(this, false);
			}
		}
	}

	private void OnMoveToPreviousPlanet()
	{
		IViewService viewService = Services.GetService<IViewService>();
		PlanetScreen.CyclePlanetHelper(viewService, this.Planet, false);
	}

	private void OnMoveToNextPlanet()
	{
		IViewService viewService = Services.GetService<IViewService>();
		PlanetScreen.CyclePlanetHelper(viewService, this.Planet, true);
	}

	#endregion

	#region UI2

	private void OnTitleCloseCb(GameObject obj = null)
	{
		this.HandleInput(InputAction.Exit);
	}

	#endregion
}
