/*
 * Fills a side panel with one colonized star system's population data: growth gauge, population
 * details, migration groups, happiness and rebellion. Bind stores the node and the colony, whose
 * property setters hook refresh events that set Dirty. Refresh then rebuilds every child group,
 * resizes the panel to fit its content, and keeps two tutorial keys in step with the colony's
 * rebellion and happiness state. Unbind detaches the sources and removes any tutorial keys the
 * panel still holds, so Bind and Unbind are meant to be called in pairs.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

public class ColonyPopulationSidePanel : SidePanel
{
	public StarSystemPopulationDetails StarSystemPopulationDetails;

	public GrowthCircularGaugeItem GrowthGaugeItem;

	public AgeTransform GrowthLine;

	public AgeTransform EmigrationGroup;

	public AgePrimitiveLabel EmigrationLabel;

	public AgeTransform ImmigrationGroup;

	public AgePrimitiveLabel ImmigrationLabel;

	public AgeTransform OutpostsGroup;

	public AgePrimitiveLabel OutpostsLabel;

	public HappinessSidePanelItem HapinessGroup;

	public RebellionGroup RebellionGroup;

	/// <summary>
	/// Each setter below first unhooks the old object and then hooks the new one, so rebinding
	/// never leaves a handler on a stale object.
	/// </summary>
	private StarSystemNode privateStarSystemNode;

	private ColonizedStarSystem privateColonizedStarSystem;

	/// <summary>
	/// Held as a weak reference and looked up again by the property below when it is null or its
	/// target has been collected.
	/// </summary>
	private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepo;

	/// <summary>
	/// Holds the tutorial key this panel last added, or null when it holds none. Refresh and Unbind
	/// use it to remove exactly that key.
	/// </summary>
	private string rebellionTutorialKey;

	/// <summary>
	/// Holds the happiness key last added, which has the form "ColonyPopulationSidePanel_" plus the
	/// status name.
	/// </summary>
	private string happinessTutorialKey;

	public StarSystemNode StarSystemNode
	{
		get
		{
			return this.privateStarSystemNode;
		}
		private set
		{
			if (this.privateStarSystemNode != null)
			{
				this.privateStarSystemNode.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedStarSystem_Refreshed);
			}
			this.privateStarSystemNode = value;
			if (this.privateStarSystemNode != null)
			{
				this.privateStarSystemNode.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedStarSystem_Refreshed);
			}
		}
	}

	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return this.privateColonizedStarSystem;
		}
		private set
		{
			if (this.privateColonizedStarSystem != null)
			{
				this.privateColonizedStarSystem.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedStarSystem_Refreshed);
				this.privateColonizedStarSystem.OnRebellionValueChanged -= new Action<object>(this.ColonizedStarSystem_Refreshed);
			}
			this.privateColonizedStarSystem = value;
			if (this.privateColonizedStarSystem != null)
			{
				this.privateColonizedStarSystem.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedStarSystem_Refreshed);
				this.privateColonizedStarSystem.OnRebellionValueChanged += new Action<object>(this.ColonizedStarSystem_Refreshed);
			}
		}
	}

	private IColonizedStarSystemRepositoryService ColonizedStarSystemRepository
	{
		get
		{
			if (this.colonizedStarSystemRepo == null || this.colonizedStarSystemRepo.Target == null)
			{
				this.colonizedStarSystemRepo = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
				Gui.AssertNotNull(this.colonizedStarSystemRepo);
				Gui.AssertNotNull(this.colonizedStarSystemRepo.Target);
			}
			return this.colonizedStarSystemRepo.Target;
		}
	}

	/// <summary>
	/// The node is asserted non-null, but the colony is not. A null colony is handled later by
	/// Refresh, which logs a warning and returns.
	/// </summary>
	public void Bind(StarSystemNode starSystemNode, ColonizedStarSystem colonizedStarSystem)
	{
		Gui.AssertNotNull(starSystemNode);
		this.StarSystemNode = starSystemNode;
		this.ColonizedStarSystem = colonizedStarSystem;
		this.StarSystemPopulationDetails.Bind(this.ColonizedStarSystem, this.StarSystemPopulationDetails.AgeTransform);
	}

	/// <summary>
	/// Bindings are cleared first so no refresh event reaches the panel while it is being torn
	/// down. Only keys this panel added are removed, and each field is reset to null so a later
	/// Unbind does nothing more.
	/// </summary>
	public void Unbind()
	{
		this.ColonizedStarSystem = null;
		this.StarSystemNode = null;
		this.StarSystemPopulationDetails.Unbind();
		this.GrowthGaugeItem.Unbind();
		if (!string.IsNullOrEmpty(this.rebellionTutorialKey))
		{
			ITutorialManagementService rebellionTutorialService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(rebellionTutorialService);
			rebellionTutorialService.RemoveKey(this.rebellionTutorialKey);
			this.rebellionTutorialKey = null;
		}
		if (!string.IsNullOrEmpty(this.happinessTutorialKey))
		{
			ITutorialManagementService happinessTutorialService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(happinessTutorialService);
			happinessTutorialService.RemoveKey(this.happinessTutorialKey);
			this.happinessTutorialKey = null;
		}
	}

	/// <summary>
	/// Both guards return before any child is touched, so a panel without a node or colony keeps
	/// its last display.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		if (this.StarSystemNode == null)
		{
			Gui.LogWarning("Trying to refresh SystemPopulationSidePanel without any StarSystemNode");
			return;
		}
		if (this.ColonizedStarSystem == null)
		{
			Gui.LogWarning("Trying to refresh SystemPopulationSidePanel without any ColonizedStarSystem");
			return;
		}
		// The gauge is bound again on every refresh rather than in Bind, so it always reflects the
		// current colony.
		this.GrowthGaugeItem.Bind(this.ColonizedStarSystem);
		this.StarSystemPopulationDetails.Refresh();
		this.RefreshMigration();
		this.HapinessGroup.Refresh(this.ColonizedStarSystem);
		this.RebellionGroup.Refresh(this.ColonizedStarSystem);
		// Children are arranged before the height is read. The panel height is the content height
		// plus one vertical spacing scaled by the upscale factor, for example 300 + 8 × 1.5 = 312.
		this.ContentGroup.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentGroup.Height + this.ContentGroup.VerticalSpacing * AgeUtils.CurrentUpscaleFactor();
		// The rebellion key is added once, when the value first rises above zero, and removed once
		// when it drops back. A value of exactly 0 counts as no rebellion.
		if (this.ColonizedStarSystem.RebellionValue > 0f)
		{
			if (string.IsNullOrEmpty(this.rebellionTutorialKey))
			{
				ITutorialManagementService rebellionTutorialService = Services.GetService<ITutorialManagementService>();
				Gui.AssertNotNull(rebellionTutorialService);
				this.rebellionTutorialKey = "ColonyPopulationSidePanel_Rebellion";
				rebellionTutorialService.AddKey(this.rebellionTutorialKey);
			}
		}
		else if (!string.IsNullOrEmpty(this.rebellionTutorialKey))
		{
			ITutorialManagementService rebellionRemovalService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(rebellionRemovalService);
			rebellionRemovalService.RemoveKey(this.rebellionTutorialKey);
			this.rebellionTutorialKey = null;
		}
		// When the status changes, for example from "Content" to "Unhappy", the old key is removed
		// before the new one is set. When the status is unchanged, the same key is passed to
		// AddKey again on each refresh.
		if (this.ColonizedStarSystem.CurrentHappinessStatus != null)
		{
			string statusTutorialKey = string.Format("ColonyPopulationSidePanel_{0}", this.ColonizedStarSystem.CurrentHappinessStatus.Name);
			ITutorialManagementService happinessTutorialService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(happinessTutorialService);
			if (!string.IsNullOrEmpty(this.happinessTutorialKey) && statusTutorialKey != this.happinessTutorialKey)
			{
				happinessTutorialService.RemoveKey(this.happinessTutorialKey);
				this.happinessTutorialKey = null;
			}
			this.happinessTutorialKey = statusTutorialKey;
			happinessTutorialService.AddKey(this.happinessTutorialKey);
			// This return ends the method after the happiness branch; the removal below runs only
			// when the colony has no current status.
			return;
		}
		if (!string.IsNullOrEmpty(this.happinessTutorialKey))
		{
			ITutorialManagementService happinessRemovalService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(happinessRemovalService);
			happinessRemovalService.RemoveKey(this.happinessTutorialKey);
			this.happinessTutorialKey = null;
		}
	}

	/// <summary>
	/// Sets up three optional rows and shows the growth line only when at least one of them is
	/// visible.
	/// </summary>
	private void RefreshMigration()
	{
		if (this.ColonizedStarSystem.IsPopulationEmigrating)
		{
			this.EmigrationGroup.Visible = true;
			int turnsBeforeMigrationDeparture = this.ColonizedStarSystem.TurnsBeforeMigrationDeparture;
			// Turns of 0 or less show "- ", more than 99 show "[infinite]", and anything else
			// shows the number, for example 5 gives "5" and 150 gives "[infinite]".
			if (turnsBeforeMigrationDeparture <= 0)
			{
				this.EmigrationLabel.Text = Gui.Localize("%StarSystemSideEmigrationFormat", new object[]
				{
					"- "
				});
			}
			else if (turnsBeforeMigrationDeparture > 99)
			{
				this.EmigrationLabel.Text = Gui.Localize("%StarSystemSideEmigrationFormat", new object[]
				{
					"[infinite]"
				});
			}
			else
			{
				this.EmigrationLabel.Text = Gui.Localize("%StarSystemSideEmigrationFormat", new object[]
				{
					turnsBeforeMigrationDeparture
				});
			}
			// An emigrating colony is expected to have a destination, whose name fills the
			// tooltip.
			Gui.AssertNotNull(this.ColonizedStarSystem.MigrationDestinationSystem);
			this.EmigrationGroup.AgeTooltip.Content = Gui.Localize("%StarSystemSideEmigrationDescription", new object[]
			{
				this.ColonizedStarSystem.MigrationDestinationSystem.LocalizedName
			});
		}
		else
		{
			this.EmigrationGroup.Visible = false;
		}
		if (this.ColonizedStarSystem.IsPopulationImmigrating)
		{
			this.ImmigrationGroup.Visible = true;
			// The label shows only the number of source systems. The tooltip lists them by name
			// through the shared formatter of ColonyInfoSidePanel.
			this.ImmigrationLabel.Text = this.ColonizedStarSystem.MigrationSourceSystems.Count.ToString();
			string content = ColonyInfoSidePanel.FormatSystemList(this.ColonizedStarSystem.MigrationSourceSystems);
			this.ImmigrationGroup.AgeTooltip.Content = Gui.Localize("%StarSystemSideImmigrationDescription", new object[]
			{
				content
			});
		}
		else
		{
			this.ImmigrationGroup.Visible = false;
		}
		if (this.ColonizedStarSystem.OutpostMigrationDestinationSystems.Count > 0)
		{
			this.OutpostsGroup.Visible = true;
			this.OutpostsLabel.Text = this.ColonizedStarSystem.OutpostMigrationDestinationSystems.Count.ToString();
			string outpostList = ColonyInfoSidePanel.FormatSystemList(this.ColonizedStarSystem.OutpostMigrationDestinationSystems);
			this.OutpostsGroup.AgeTooltip.Content = Gui.Localize("%StarSystemSideOutpostsDescription", new object[]
			{
				outpostList
			});
		}
		else
		{
			this.OutpostsGroup.Visible = false;
		}
		this.GrowthLine.Visible = (this.EmigrationGroup.Visible || this.ImmigrationGroup.Visible || this.OutpostsGroup.Visible);
	}

	private void StarSystemNode_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	private void ColonizedStarSystem_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Works only in god mode: it adds 20 to the colony's base happiness, or subtracts 20 while
	/// Left Control is held, for example 50 becomes 70 or 30. It then refreshes the colony, which
	/// fires Refreshed and so marks this panel dirty.
	/// </summary>
	private void OnHappinessGroupCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			float baseHappiness = this.ColonizedStarSystem.SimulationObject.GetPropertyBaseValue(SimulationProperties.StarSystem.Happiness);
			int direction = (!Input.GetKey(KeyCode.LeftControl)) ? 1 : -1;
			baseHappiness += 20f * direction;
			this.ColonizedStarSystem.SimulationObject.SetPropertyBaseValue(SimulationProperties.StarSystem.Happiness, baseHappiness);
			this.ColonizedStarSystem.Refresh(false);
		}
	}
}
