/*
 * Debug window for adding or removing population of a chosen affinity for the active player's
 * empire, on the star system or planet currently shown in the galaxy view. Initialize runs once
 * through BuildContext and builds parallel arrays of affinity names. Each pass, DrawSettings turns
 * the combo box selection and the typed count into selectedAffinity and populationsCount.
 * RefreshCurrentStarSystem then derives the star system from the current view. The management
 * sections use these values to call the interior department's transfer method or to post a
 * colonize order. Nothing below the settings appears until an affinity is picked and a star system
 * or planet view is open.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.UI;
using System.Linq;
using UnityEngine;

using Services = Cyrotor.Unity.Framework.Services;
using GUILayout = UnityEngine.GUILayout;

public class DebugUIWindow_Population : DebugUIWindow_Draggable
{
	#region Fields

	private bool initialized;

	private Empire empire;

	private ComboBoxState affinityComboBoxState;
	private string[] localizedAffinityList;
	private string[] affinityList;
	private StaticString selectedAffinity;

	private int populationsCount = 1;

	private StarSystemNode currentStarSystem;

	private Planet currentPlanet;

	#endregion

	#region Methods

	public override bool BuildContext()
	{
		// The affinity arrays are built only once, but a failed Initialize is retried on every
		// call. The empire is looked up again on each call.
		if (!initialized)
		{
			initialized = Initialize();
			if (!initialized)
			{
				return false;
			}
		}

		if (base.BuildContext() == false)
			return false;

		IPlayerControllerRepositoryService playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
			return false;
		// The cast uses as, so an empire of any other type fails the context.
		this.empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		if (this.empire == null)
			return false;

		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		size = new Vector2(300, 400);
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;

		if (!this.IsPinned)
		{
			Color guiColor = GUI.color;
			GUI.color = this.empire.Color;
			GUILayout.Box(this.empire.Name, DebugUIController.ContentSkin.GetStyle("ClearBox"), new GUILayoutOption[0]);
			GUI.color = guiColor;
		}

		this.DrawSettings();

		// Recomputed on every pass, so the sections follow the view as it changes.
		this.RefreshCurrentStarSystem();

		if (currentStarSystem != null)
		{
			this.DrawStarSystemPopulationManagement(currentStarSystem);
		}

		// Resets to the default skin for GUI drawn after this window.
		GUI.skin = null;
	}

	private bool Initialize()
	{
		Cyrotor.Unity.Framework.IDatabase<PopulationDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<PopulationDefinition>(false);
		if (database == null)
			return false;

		var values = database.GetValues();
		if (values == null || values.Length == 0)
			return false;

		if (AgeLocalizer.Instance == null)
			return false;

		// Both arrays are built from the same values in the same order, so a combo box index
		// selects the localized title for display and the raw name at the same position. The raw
		// name is passed as the localizer's default.
		this.localizedAffinityList = Enumerable
			.Select<PopulationDefinition, string>(values, (PopulationDefinition a) => AgeLocalizer.Instance.LocalizeStringDefaults(Gui.GetTitle(a.Name), a.Name.ToString()))
			.ToArray();
		this.affinityList = Enumerable
			.Select<PopulationDefinition, string>(values, (PopulationDefinition a) => a.Name.ToString())
			.ToArray();

		return true;
	}

	private void DrawSettings()
	{
		// Title.
		GUILayout.Box("Settings", DebugUIController.ContentSkin.GetStyle("Title"), GUILayout.ExpandWidth(true));

		// Expanded and ScrollPos are passed by ref so the combo box keeps its open state and
		// scroll position in this field across passes.
		this.affinityComboBoxState.SelectedIdx = Cyrotor.Unity.UI.GUILayout.ComboBox(affinityComboBoxState.SelectedIdx, "Select an Affinity", localizedAffinityList, ref affinityComboBoxState.Expanded, ref affinityComboBoxState.ScrollPos, 106f);

		GUILayout.BeginHorizontal();
		GUILayout.Label("Population Count");
		var tf = GUILayout.TextField(this.populationsCount.ToString(), GUILayout.Width(150));
		// TryParse sets the count to 0 when the text is not a whole number, such as an empty
		// field, and the box then shows "0" on the next pass. A negative number is kept as typed.
		int.TryParse(tf, out this.populationsCount);
		GUILayout.EndHorizontal();


		// The index is range-checked before use. Until it falls in range, selectedAffinity keeps
		// its previous value, which is null at first.
		if (0 <= this.affinityComboBoxState.SelectedIdx && this.affinityComboBoxState.SelectedIdx < this.localizedAffinityList.Length)
		{
			this.selectedAffinity = this.affinityList[this.affinityComboBoxState.SelectedIdx];
		}
	}

	private void DrawStarSystemPopulationManagement(StarSystemNode starSystem)
	{
		// Title.
		GUILayout.Box("Star System Management", DebugUIController.ContentSkin.GetStyle("Title"), GUILayout.ExpandWidth(true));

		// StarSystem Population Managment
		var colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		// Looks up this empire's colonized entry at the node position. When it is null, the system
		// row and its buttons are skipped, but the planets are still listed.
		var colonizedStarSystem = colonizedStarSystemRepositoryService.GetValue(this.empire, starSystem.NodePosition);
		if (colonizedStarSystem != null)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(this.currentStarSystem.LocalizedName);
			if (GUILayout.Button("Add", GUILayout.Width(75)))
			{
				DepartmentOfTheInterior departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
				// Add passes the count and Remove passes its negation, with no planet as target.
				departmentOfTheInterior.TransferPopulationOnStarSystem(colonizedStarSystem, new TransitingPopulation(selectedAffinity, populationsCount, true), null, true, false);
			}
			if (GUILayout.Button("Remove", GUILayout.Width(75)))
			{
				DepartmentOfTheInterior departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
				departmentOfTheInterior.TransferPopulationOnStarSystem(colonizedStarSystem, new TransitingPopulation(selectedAffinity, -populationsCount, true), null, true, false);
			}
			GUILayout.EndHorizontal();
		}

		// Title.
		GUILayout.Box("Planets Management", DebugUIController.ContentSkin.GetStyle("Title"), GUILayout.ExpandWidth(true));

		// Iterate the planets
		for (int i = 0; i < starSystem.Planets.Count; ++i)
		{
			var planet = starSystem.Planets[i];
			this.DrawPlanetPopulationManagement(planet);
		}
		
	}

	private void DrawPlanetPopulationManagement(Planet planet)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(planet.LocalizedName);
		// The button is evaluated first so it is always drawn. Testing the count first would skip
		// drawing it whenever the count is zero or less, shifting the layout.
		if (GUILayout.Button("Add", GUILayout.Width(75)) && populationsCount > 0)
		{
			// A planet that is already colonized gets a transfer aimed at it. Otherwise a colonize
			// order with the count is posted through the empire's client controller.
			if (planet.ColonizedPlanet != null  && 
                 planet.IsColonized == true)
			{
				DepartmentOfTheInterior departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
				departmentOfTheInterior.TransferPopulationOnStarSystem(planet.ColonizedPlanet.ColonizedStarSystem, new TransitingPopulation(selectedAffinity, populationsCount, false), planet.ColonizedPlanet, true, false);
			}
			else
			{
				OrderColonize order = new OrderColonize(this.empire.Index, planet.GUID, selectedAffinity, populationsCount);
				this.empire.PlayerControllers.Client.PostOrder(order);
			}
		}
		// Remove does anything only for planets that have a colonized entry.
		if (GUILayout.Button("Remove", GUILayout.Width(75)) && planet.ColonizedPlanet != null)
		{
			DepartmentOfTheInterior departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
			departmentOfTheInterior.TransferPopulationOnStarSystem(planet.ColonizedPlanet.ColonizedStarSystem, new TransitingPopulation(selectedAffinity, -populationsCount, false), planet.ColonizedPlanet, true, false);
		}
		GUILayout.EndHorizontal();
	}

	private void RefreshCurrentStarSystem()
	{
		// Both fields are cleared first, so any view other than a star system or planet level
		// leaves nothing to manage.
		this.currentStarSystem = null;
		this.currentPlanet = null;

		var viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
		// Requiring selectedAffinity here is what hides the management sections until an affinity
		// is chosen.
		if (viewService != null && viewService.CurrentView != null && this.selectedAffinity != null)
		{
			GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
			if (galaxyView != null && galaxyView.GalaxyViewLevelCurrent != null)
			{
				if (galaxyView.GalaxyViewLevelCurrent is IStarSystemGalaxyViewLevel)
				{
					IStarSystemGalaxyViewLevel starSystemGalaxyViewLevel = galaxyView.GalaxyViewLevelCurrent as IStarSystemGalaxyViewLevel;
					if (starSystemGalaxyViewLevel.StarSystem != null)
					{
						GalaxyStarSystem galaxyStarSystem = starSystemGalaxyViewLevel.StarSystem;
						this.currentStarSystem = galaxyStarSystem.StarSystemNode;
					}
				}
				else if (galaxyView.GalaxyViewLevelCurrent is IPlanetGalaxyViewLevel)
				{
					IPlanetGalaxyViewLevel planetGalaxyViewLevel = galaxyView.GalaxyViewLevelCurrent as IPlanetGalaxyViewLevel;
					if (planetGalaxyViewLevel.Planet != null)
					{
						// A planet view also selects that planet's star system, so the other
						// planets in it are listed as well.
						this.currentPlanet = planetGalaxyViewLevel.Planet.Planet;
						this.currentStarSystem = this.currentPlanet.StarSystemNode;
					}
				}
			}
		}
	}
	#endregion
}
