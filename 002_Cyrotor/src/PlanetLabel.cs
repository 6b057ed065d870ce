/*
 * Abstract panel that shows a label over one planet on the galaxy view. Its static helpers fill in
 * a planet's title and colonization status for any label. BindPlanet assigns the planet, colonized
 * planet, hero and science department through property setters, and each setter moves hook
 * delegates from the old object to the new one; the hooks are built in Awake, and most of them
 * only set Dirty. Showing is deferred: OnBeginShow hides the transform and starts a coroutine that
 * waits until the planet's screen position stops changing, then positions and sizes the panel and
 * calls the base show. UnbindPlanet nulls the properties, which detaches every subscription.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public abstract class PlanetLabel : GuiPanel
{
	// Statics
	public enum PlanetState
	{
		/// <summary>
		/// Returned by RefreshPlanetStatus only when the planet is colonized but its star system
		/// state is neither Colony nor Outpost.
		/// </summary>
		None,
		ColonizedByMe,
		ColonizedByEnemy,
		OutpostByMe,
		OutpostByEnemy,
		Destroyed,
		Unavailable,
		Hostile,
		Colonizable
	}

	/// <summary>
	/// Unique or user-named planets show their own localized name. Others combine the star system
	/// name with a localized orbit suffix, for example orbit 2 gives the key "%PlanetNb2", and pass
	/// it with the label width to TruncateStringWithSuffix.
	/// </summary>
	public static void RefreshPlanetTitle(Planet planet, AgePrimitiveLabel titleLabel)
	{
		if (planet.IsUnique || !string.IsNullOrEmpty(planet.UserDefinedName))
		{
			titleLabel.Text = planet.LocalizedName;
		}
		else
		{
			string truncatedTitle;
			AgeUtils.TruncateStringWithSuffix(planet.StarSystemNode.LocalizedName, " " + Gui.Localize(string.Format("%PlanetNb{0}", planet.Orbit)), titleLabel, titleLabel.AgeTransform.Width, out truncatedTitle, '.', titleLabel.ForceCaps);
			titleLabel.Text = truncatedTitle;
		}
	}

	/// <summary>
	/// Checks run in a fixed order: colonized (colony or outpost, by the player or another empire),
	/// then destroyed, then able to colonize (Hostile), then allowed to colonize (Unavailable),
	/// else Colonizable. Each case sets text, tint and, if present, the tooltip. statusButton is
	/// optional and only gets a hint in the Hostile case.
	/// </summary>
	public static PlanetState RefreshPlanetStatus(Planet planet, AgePrimitiveLabel statusLabel, AgeControlButton statusButton = null)
	{
		AgeTooltip ageTooltip = statusLabel.AgeTransform.AgeTooltip;
		if (planet.IsColonized)
		{
			if (planet.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Colony)
			{
				if (planet.ColonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
				{
					statusLabel.Text = "%PlanetStatusColonizedByMeTitle";
					statusLabel.TintColor = Gui.PlayerEmpire.Color;
					if (ageTooltip != null)
					{
						ageTooltip.Content = "%PlanetStatusColonizedByMeDescription";
					}
					return PlanetState.ColonizedByMe;
				}
				statusLabel.Text = "%PlanetStatusColonizedByEnemyTitle";
				statusLabel.TintColor = planet.ColonizedPlanet.ColonizedStarSystem.Empire.Color;
				if (ageTooltip != null)
				{
					ageTooltip.Content = "%PlanetStatusColonizedByEnemyDescription";
				}
				return PlanetState.ColonizedByEnemy;
			}
			else if (planet.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Outpost)
			{
				if (planet.ColonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
				{
					statusLabel.Text = "%PlanetStatusOutpostTitle";
					statusLabel.TintColor = Gui.PlayerEmpire.Color;
					if (ageTooltip != null)
					{
						ageTooltip.Content = "%PlanetStatusOutpostDescription";
					}
					return PlanetState.OutpostByMe;
				}
				statusLabel.Text = "%PlanetStatusOutpostByTitle";
				statusLabel.TintColor = planet.ColonizedPlanet.ColonizedStarSystem.Empire.Color;
				if (ageTooltip != null)
				{
					ageTooltip.Content = "%PlanetStatusOutpostByDescription";
				}
				return PlanetState.OutpostByEnemy;
			}
		}
		else
		{
			// Filled by the colonization checks below and used to build the Hostile and
			// Unavailable tooltips.
			List<FailureInfo> failureInfos = new List<FailureInfo>();
			if (planet.IsDestroyed)
			{
				statusLabel.Text = "%PlanetStatusDestroyedTitle";
				statusLabel.TintColor = Gui.GetColor("PlanetLabelUncolonizable", false);
				if (ageTooltip != null)
				{
					ageTooltip.Content = "%PlanetStatusDestroyedDescription";
				}
				return PlanetState.Destroyed;
			}
			if (!planet.IsEmpireAbleToColonize(Gui.PlayerEmpire, failureInfos))
			{
				statusLabel.Text = "%PlanetStatusHostileTitle";
				statusLabel.TintColor = Gui.GetColor("PlanetLabelUncolonizable", false);
				if (ageTooltip != null)
				{
					ageTooltip.Content = Gui.FormatFailureInfos("%PlanetStatusHostileDescription", failureInfos);
				}
				if (statusButton != null)
				{
					Gui.FormatButtonHint(statusButton.AgeTransform, failureInfos, false);
				}
				return PlanetState.Hostile;
			}
			if (!planet.IsEmpireAllowedToColonize(Gui.PlayerEmpire, failureInfos))
			{
				statusLabel.Text = "%PlanetStatusUnavailableTitle";
				statusLabel.TintColor = Gui.GetColor("PlanetLabelUncolonizable", false);
				if (ageTooltip != null)
				{
					ageTooltip.Content = Gui.FormatFailureInfos("%PlanetStatusUnavailableDescription", failureInfos);
				}
				return PlanetState.Unavailable;
			}
			statusLabel.Text = "%PlanetStatusColonizableTitle";
			statusLabel.TintColor = Gui.GetColor("PlanetLabelColonizable", false);
			if (ageTooltip != null)
			{
				ageTooltip.Content = "%PlanetStatusColonizableDescription";
			}
			return PlanetState.Colonizable;
		}
		return PlanetState.None;
	}

	// Properties
	public Planet Planet
	{
		get
		{
			return this.privatePlanet;
		}
		// Detaches the hooks from the old planet and its star system node before swapping, then
		// attaches them to the new one; a null value only detaches.
		private set
		{
			if (this.privatePlanet != null)
			{
				this.privatePlanet.Refreshed -= this.planetRefreshedHook;
				this.privatePlanet.CuriosityCollectionChanged -= this.planetCuriosityCollectionChangedHook;
				this.privatePlanet.OnColonizedPlanetChanged -= this.planetOnColonizedPlanetChangedHook;
				this.privatePlanet.StarSystemNode.OnColonizationChanged -= this.starSystemNodeOnColonizationChangedHook;
				this.privatePlanet.StarSystemNode.OnNameChanged -= this.starSystemNodeOnNameChangedHook;
				this.privatePlanet.StarSystemNode.Refreshed -= this.starSystemNodeRefreshedHook;
			}
			this.privatePlanet = value;
			if (this.privatePlanet != null)
			{
				this.privatePlanet.Refreshed += this.planetRefreshedHook;
				this.privatePlanet.CuriosityCollectionChanged += this.planetCuriosityCollectionChangedHook;
				this.privatePlanet.OnColonizedPlanetChanged += this.planetOnColonizedPlanetChangedHook;
				this.privatePlanet.StarSystemNode.OnColonizationChanged += this.starSystemNodeOnColonizationChangedHook;
				this.privatePlanet.StarSystemNode.OnNameChanged += this.starSystemNodeOnNameChangedHook;
				this.privatePlanet.StarSystemNode.Refreshed += this.starSystemNodeRefreshedHook;
			}
		}
	}

	public ColonizedPlanet ColonizedPlanet
	{
		get
		{
			return this.privateColonizedPlanet;
		}
		// The star system hooks are attached or detached only if ColonizedStarSystem is non-null
		// when the setter runs.
		set
		{
			if (this.privateColonizedPlanet != null)
			{
				this.privateColonizedPlanet.Refreshed -= this.colonizedPlanetRefreshedHook;
				if (this.privateColonizedPlanet.ColonizedStarSystem != null)
				{
					this.privateColonizedPlanet.ColonizedStarSystem.Refreshed -= this.colonizedStarSystemRefreshedHook;
					this.privateColonizedPlanet.ColonizedStarSystem.AssignedHeroChanged -= this.colonizedStarSystemAssignedHeroChangedHook;
				}
			}
			this.privateColonizedPlanet = value;
			if (this.privateColonizedPlanet != null)
			{
				this.privateColonizedPlanet.Refreshed += this.colonizedPlanetRefreshedHook;
				if (this.privateColonizedPlanet.ColonizedStarSystem != null)
				{
					this.privateColonizedPlanet.ColonizedStarSystem.Refreshed += this.colonizedStarSystemRefreshedHook;
					this.privateColonizedPlanet.ColonizedStarSystem.AssignedHeroChanged += this.colonizedStarSystemAssignedHeroChangedHook;
				}
			}
		}
	}

	public Hero AssignedHero
	{
		get
		{
			return this.privateAssignedHero;
		}
		// Moves the skills hook from the previous hero to the new one; null only detaches.
		set
		{
			if (this.privateAssignedHero != null)
			{
				this.privateAssignedHero.SkillsUpdated -= this.heroSkillsUpdatedHook;
			}
			this.privateAssignedHero = value;
			if (this.privateAssignedHero != null)
			{
				this.privateAssignedHero.SkillsUpdated += this.heroSkillsUpdatedHook;
			}
		}
	}

	public GameObject Client { get; set; }

	public DepartmentOfScience PlayerDepartmentOfScience
	{
		get
		{
			return this.departmentOfScience;
		}
		// Moves the technology-unlock hook, so unlocking a technology marks the label dirty while
		// bound.
		set
		{
			if (this.departmentOfScience != null)
			{
				this.departmentOfScience.TechnologyUnlocked -= this.departmentOfScienceTechnologyUnlockedHook;
			}
			this.departmentOfScience = value;
			if (this.departmentOfScience != null)
			{
				this.departmentOfScience.TechnologyUnlocked += this.departmentOfScienceTechnologyUnlockedHook;
			}
		}
	}

	public DepartmentOfTheInterior DepartmentOfTheInterior { get; private set; }

	public bool IsNodeRevealed
	{
		get
		{
			// Revealed when the player's exploration value for this node, taken as an int, is at
			// least 4.
			return (int)this.Planet.StarSystemNode.Exploration[Gui.PlayerEmpire] >= 4;
		}
	}

	private Empire OwnerEmpire
	{
		// Null while unbound or while the planet is not colonized.
		get
		{
			if (this.Planet != null && this.Planet.ColonizedPlanet != null)
			{
				return this.Planet.ColonizedPlanet.Empire;
			}
			return null;
		}
	}

	// Gui fields
	public AgeTooltip PlanetTooltipFrame;

	// Services
	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		// Assigned in OnBeginShow and cleared in OnEndHide, so turn-state changes only mark the
		// label dirty between show and end of hide.
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	// Utils fields
	protected bool focused;
	protected bool proceedFocused;
	protected Rect globalPosition;
	/// <summary>
	/// Radius in GUI units, set by RefreshPositionAndSize and used to size the tooltip frame.
	/// </summary>
	protected float planetRadius;
	protected Cyrotor.WeakReference<ICameraService> cameraService;
	protected GuiPlanet guiPlanet;
	protected AbstractGalaxyPlanet galaxyPlanet;
	protected GalaxyStarSystem galaxyStarSystem;
	protected IDatabase<AnomalyReductionDefinition> anomalyReductionDefinitionDatabase;
	private DepartmentOfScience departmentOfScience;
	private Planet privatePlanet;
	private ColonizedPlanet privateColonizedPlanet;
	private Hero privateAssignedHero;
	/// <summary>
	/// Kept so PlanetOnColonizedPlanetChanged can rebind with the same factor.
	/// </summary>
	private float radiusFactor;
	/// <summary>
	/// Screen position seen on the previous frame by ShowWhenTransitionFinished; reset to zero on
	/// unbind so the next show waits again.
	/// </summary>
	private Vector3 previousPlanetScreenPosition = Vector3.zero;
	/// <summary>
	/// Hook delegates are created once in Awake and stored, so the property setters add and remove
	/// these same instances.
	/// </summary>
	private SimulationObjectWrapper.PropertiesRefreshedEventHandler planetRefreshedHook;
	private EventHandler<System.ComponentModel.CollectionChangeEventArgs> planetCuriosityCollectionChangedHook;
	private EventHandler<ColonizedPlanetChangedArgs> planetOnColonizedPlanetChangedHook;
	private StarSystemNode.ColonizationChangedEventHandler starSystemNodeOnColonizationChangedHook;
	private StarSystemNode.NameChangedEventHandler starSystemNodeOnNameChangedHook;
	private SimulationObjectWrapper.PropertiesRefreshedEventHandler colonizedPlanetRefreshedHook;
	private SimulationObjectWrapper.PropertiesRefreshedEventHandler starSystemNodeRefreshedHook;
	private SimulationObjectWrapper.PropertiesRefreshedEventHandler colonizedStarSystemRefreshedHook;
	private EventHandler colonizedStarSystemAssignedHeroChangedHook;
	private DepartmentOfScience.TechnologyUnlockedEventHandler departmentOfScienceTechnologyUnlockedHook;
	private System.ComponentModel.CollectionChangeEventHandler heroSkillsUpdatedHook;
	private IEndTurnService privateEndTurnService;

	public override void Load()
	{
		base.Load();
		this.anomalyReductionDefinitionDatabase = Databases.GetDatabase<AnomalyReductionDefinition>(false);
	}

	/// <summary>
	/// Assigns the tracked objects through their setters, then fetches the player's departments and
	/// the camera service. Then it looks up the planet and star system objects. If a lookup fails
	/// it logs and returns, leaving the fields after it unassigned.
	/// </summary>
	public virtual void BindPlanet(Planet planet, float planetRadiusFactor)
	{
		this.Planet = planet;
		this.ColonizedPlanet = this.Planet.ColonizedPlanet;
		if (this.ColonizedPlanet != null && this.ColonizedPlanet.ColonizedStarSystem != null)
		{
			this.AssignedHero = this.ColonizedPlanet.ColonizedStarSystem.AssignedHero;
		}
		else
		{
			this.AssignedHero = null;
		}
		this.guiPlanet = new GuiPlanet(planet);
		this.radiusFactor = planetRadiusFactor;
		this.PlayerDepartmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
		this.DepartmentOfTheInterior = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
		this.cameraService = Services.GetServiceWeakRef<ICameraService>();
		Gui.Assert(this.cameraService.IsAlive && this.cameraService.Target != null);
		IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
		Gui.Assert(!(galaxyEntityFactoryService == null));
		GameObject gameObject;
		if (!galaxyEntityFactoryService.TryGetValue(this.Planet.GUID, out gameObject))
		{
			Gui.LogError("GalaxyEntity(Planet) #{0} Not Found.", new object[]
			{
				this.Planet.GUID
			});
			return;
		}
		this.galaxyPlanet = gameObject.GetComponent<AbstractGalaxyPlanet>();
		Gui.AssertNotNull(this.galaxyPlanet);
		GameObject starSystemObject;
		if (!galaxyEntityFactoryService.TryGetValue(this.Planet.StarSystemNode.GUID, out starSystemObject))
		{
			Gui.LogError("GalaxyEntity(StarSystem) #{0} Not Found.", new object[]
			{
				this.Planet.StarSystemNode.GUID
			});
			return;
		}
		this.galaxyStarSystem = starSystemObject.GetComponent<GalaxyStarSystem>();
	}

	/// <summary>
	/// Clears state, then nulls AssignedHero, ColonizedPlanet and Planet in that order; each setter
	/// detaches its hooks.
	/// </summary>
	public virtual void UnbindPlanet()
	{
		this.galaxyStarSystem = null;
		this.galaxyPlanet = null;
		this.previousPlanetScreenPosition = Vector3.zero;
		this.cameraService = null;
		this.PlayerDepartmentOfScience = null;
		this.DepartmentOfTheInterior = null;
		this.guiPlanet = null;
		this.AssignedHero = null;
		this.ColonizedPlanet = null;
		this.Planet = null;
	}

	/// <summary>
	/// Measures the radius by projecting the planet centre and a point offset along world forward
	/// by localScale.x × radiusFactor. Example: scale 2 and factor 0.5 give a point 1 unit away; if
	/// that is 30 GUI units apart vertically, planetRadius is 30 and the tooltip frame is 60 × 60,
	/// centred.
	/// </summary>
	public virtual void RefreshPositionAndSize(Camera camera)
	{
		Gui.AssertNotNull(this.galaxyPlanet);
		Vector2 planetGuiPosition = camera.WorldToGuiPoint(this.galaxyPlanet.transform.position);
		Vector3 position = this.galaxyPlanet.transform.position + Vector3.forward * this.galaxyPlanet.transform.localScale.x * this.radiusFactor;
		this.planetRadius = Mathf.Abs((planetGuiPosition - camera.WorldToGuiPoint(position)).y);
		this.AgeTransform.CenterX = planetGuiPosition.x;
		this.AgeTransform.CenterY = planetGuiPosition.y;
		this.globalPosition = this.AgeTransform.GetGlobalPosition();
		if (this.PlanetTooltipFrame != null)
		{
			this.PlanetTooltipFrame.AgeTransform.Width = 2f * this.planetRadius;
			this.PlanetTooltipFrame.AgeTransform.Height = 2f * this.planetRadius;
			this.PlanetTooltipFrame.AgeTransform.CenterOnParentHorizontally();
			this.PlanetTooltipFrame.AgeTransform.CenterOnParentVertically();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.planetRefreshedHook = new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.PlanetRefreshed);
		this.planetCuriosityCollectionChangedHook = new EventHandler<System.ComponentModel.CollectionChangeEventArgs>(this.PlanetCuriosityCollectionChanged);
		this.planetOnColonizedPlanetChangedHook = new EventHandler<ColonizedPlanetChangedArgs>(this.PlanetOnColonizedPlanetChanged);
		this.starSystemNodeOnColonizationChangedHook = new StarSystemNode.ColonizationChangedEventHandler(this.StarSystemNodeOnColonizationChanged);
		this.starSystemNodeOnNameChangedHook = new StarSystemNode.NameChangedEventHandler(this.StarSystemNodeOnNameChanged);
		this.colonizedPlanetRefreshedHook = new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedPlanetRefreshed);
		this.starSystemNodeRefreshedHook = new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.StarSystemNodeRefreshed);
		this.colonizedStarSystemRefreshedHook = new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedStarSystemRefreshed);
		this.colonizedStarSystemAssignedHeroChangedHook = new EventHandler(this.ColonizedStarSystemAssignedHeroChanged);
		this.departmentOfScienceTechnologyUnlockedHook = new DepartmentOfScience.TechnologyUnlockedEventHandler(this.DepartmentOfScienceTechnologyUnlocked);
		this.heroSkillsUpdatedHook = new System.ComponentModel.CollectionChangeEventHandler(this.HeroSkillsUpdated);
	}

	/// <summary>
	/// Does not call the base show here: the transform stays invisible until the coroutine
	/// finishes, and coroutine exceptions go to Gui.CoroutineExceptionCb.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		this.EndTurnService = Services.GetService<IEndTurnService>();
		this.AgeTransform.Visible = false;
		UnityCoroutine.StartCoroutine(this, this.ShowWhenTransitionFinished(instant), new EventHandler<CoroutineExceptionEventArgs>(Gui.CoroutineExceptionCb));
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		this.focused = false;
		this.proceedFocused = false;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.EndTurnService = null;
	}

	protected virtual IEnumerator ShowWhenTransitionFinished(bool instant)
	{
		// Stops with an error if the panel was shown before BindPlanet, or if BindPlanet failed to
		// find the planet object.
		if (this.Planet == null || this.galaxyPlanet == null)
		{
			Gui.LogError("Trying to show a PlanetLabel which is not bound to a planet.");
			yield break;
		}
		if (this.cameraService == null || this.cameraService.Target == null)
		{
			yield break;
		}
		Camera camera = this.cameraService.Target.Camera;
		if (camera == null)
		{
			yield break;
		}
		// Waits one frame at a time until the planet's screen position equals the previous
		// frame's, so the label appears only once the camera has settled.
		while (this.previousPlanetScreenPosition != camera.WorldToScreenPoint(this.galaxyPlanet.transform.position))
		{
			this.previousPlanetScreenPosition = camera.WorldToScreenPoint(this.galaxyPlanet.transform.position);
			yield return null;
			// Unbinding during the wait ends the coroutine without showing.
			if (this.Planet == null || this.galaxyPlanet == null)
			{
				yield break;
			}
		}
		this.RefreshPositionAndSize(camera);
		base.OnBeginShow(instant);
		this.focused = false;
		this.RefreshNow();
		yield break;
	}

	/// <summary>
	/// Ignored while not shown. Otherwise it rebinds to the same planet so the hooks follow the new
	/// colonized planet, then shows again.
	/// </summary>
	protected virtual void PlanetOnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
	{
		if (!base.Shown)
		{
			return;
		}
		this.ColonizedPlanet = null;
		// Captured before UnbindPlanet clears the Planet property.
		Planet planet = this.Planet;
		this.Hide(true);
		this.UnbindPlanet();
		if (planet != null)
		{
			this.BindPlanet(planet, this.radiusFactor);
			base.Show();
		}
	}

	/// <summary>
	/// This and the following handlers only set Dirty, so the label redraws on its next refresh.
	/// </summary>
	private void PlanetRefreshed(object sender)
	{
		this.Dirty = true;
	}

	private void PlanetCuriosityCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void ColonizedPlanetRefreshed(object sender)
	{
		this.Dirty = true;
	}

	private void ColonizedStarSystemRefreshed(object sender)
	{
		this.Dirty = true;
	}

	private void ColonizedStarSystemAssignedHeroChanged(object sender, EventArgs e)
	{
		// Reads the new hero from the bound system; the setter moves the skills hook to it.
		this.AssignedHero = this.ColonizedPlanet.ColonizedStarSystem.AssignedHero;
		this.Dirty = true;
	}

	private void StarSystemNodeOnColonizationChanged(object sender)
	{
		this.Dirty = true;
	}

	private void StarSystemNodeRefreshed(object sender)
	{
		this.Dirty = true;
	}

	private void StarSystemNodeOnNameChanged(object sender)
	{
		this.Dirty = true;
	}

	private void DepartmentOfScienceTechnologyUnlocked(object sender, ConstructibleElement technology)
	{
		this.Dirty = true;
	}

	private void HeroSkillsUpdated(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Only the FinishedAndLocked and Main turn states mark the label dirty.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Dirty = true;
		}
	}
}
