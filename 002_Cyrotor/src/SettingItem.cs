using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;

/// <summary>
/// A SettingItem is the base class for any gui elemnet that will depict a game SettingDefinition and its associated SettingDefinition.SettingItemDefinition
/// </summary>
public abstract class SettingItem : Cyrotor.Unity.Framework.Behaviour
{
	// - Public Fields
	public AgeTransform AgeTransform;
	public AgePrimitiveLabel SettingTitle;
	public GuiReadOnlyModifier ReadOnlyModifier;
	// These are agemodifiers used to convery information to the tooltip
	public List<AgeModifier> DetailsModifiers = new List<AgeModifier>();

	// - Protected Fields
	protected ISettingObserver				settingObserver;
	protected Cyrotor.WeakReference<ISessionService> sessionService;
	protected Cyrotor.WeakReference<IGameSettingService> gameSettingService;
	/// <summary>
	/// Filled by ApplyRestrictions and read by subclasses; it stays stale until ApplyRestrictions
	/// runs again.
	/// </summary>
	protected List<GameSettingDefinition.ItemDefinition>		disabledSettingItems = new List<GameSettingDefinition.ItemDefinition>();


	// - Public Properties

	public GameSettingDefinition SettingDefinition
	{
		get;
		private set;
	}

	// - Public Virtual Functions

	public virtual void Bind(GameSettingDefinition settingDefinition, NewGameScreenGuiElement.Category.NewGameEntry entry, ISettingObserver settingObserver)
	{
		SettingDefinition = settingDefinition;
		this.settingObserver = settingObserver;

		// Weak references: Target may become null, which is why subclasses check it before use.
		sessionService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<ISessionService>();
		gameSettingService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IGameSettingService>();

		// Base key "Setting" + setting name; item keys append the item name to it.
		SettingTitle.Text = Gui.GetTitle("Setting" + SettingDefinition.Name);
		SettingTitle.AgeTransform.AgeTooltip.Content = Gui.GetDescription("Setting" + SettingDefinition.Name);
	}

	/// <summary>
	/// After Unbind, Refresh must not run until Bind is called again, since it dereferences
	/// gameSettingService.
	/// </summary>
	public virtual void Unbind()
	{
		SettingDefinition = null;
		settingObserver = null;
		sessionService = null;
		gameSettingService = null;
	}

	public virtual void Refresh()
	{
		Gui.LogDebug("Refreshing SettingItem value '{0}'", new object[]{base.name });
		AgeTransform.Visible = gameSettingService.Target.IsSettingVisible(SettingDefinition);
		// Hidden settings skip the read-only update.
		if (AgeTransform.Visible)
		{
			// Read-only when the observer may not modify this setting or the service reports it
			// disabled.
			this.ReadOnlyModifier.SetReadOnly(!this.settingObserver.CanModifyGameSettings(this.SettingDefinition) || !this.gameSettingService.Target.IsSettingEnabled(this.SettingDefinition));
		}
	}

	// Gathers disabled item sub-types, for controller-level restrictions, as options 
	// are potentialy enabled/disabled based on performances,
	// Concretely: the set of disabled item types is used differently by GUI subtypes to translate restrictions to the GUI.
	public virtual void ApplyRestrictions()
	{
		if (this.gameSettingService != null && this.gameSettingService.Target != null)
		{
			// Cleared before the service fills it, so earlier restrictions do not linger.
			this.disabledSettingItems.Clear();
			this.gameSettingService.Target.GetDisabledSettingItemsForSetting(this.SettingDefinition, ref this.disabledSettingItems);
		}
	}
}
