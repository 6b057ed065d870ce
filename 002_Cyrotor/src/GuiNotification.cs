using System;
using Cyrotor;
using Cyrotor.Interop;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Framework;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A notification is a persistent message to be presented to the player.
/// </summary>
[SerializationVersion(1u)]
public abstract class GuiNotification : ISerializable, ISerializationFilter
{
    /// <summary>
    /// Looked up by the notification's full type name. The title, description, icon and image
    /// getters below all handle a null element.
    /// </summary>
    protected ExtendedGuiElement guiElement;

    /// <summary>
    /// Holds at most one component per concrete type. Stays null until the first RegisterComponent
    /// call or a load that brings components.
    /// </summary>
    private Dictionary<Type, GuiNotificationComponent> components;

    ~GuiNotification()
    {
        if (this.components != null)
        {
            this.components.Clear();
            this.components = null;
        }
    }

    /// <summary>
    /// Constructs a new instance of a <see cref="GuiNotification" />.
    /// </summary>
    public GuiNotification()
    {
        this.NotificationWindow = null;

        this.guiElement = Gui.GetExtendedGuiElement(this.GetType().ToString());
        // By default the notification lasts one turn. AddLifeIfTurnIsPending can raise this.
        this.TurnsBeforeAutoDismiss = 1;
        this.CanBeDelayed = true;
    }

    public static class SoundTag
    {
        public static StaticString OnLoadEvent = new StaticString("OnLoadEvent");
        public static StaticString OnFirstShow = new StaticString("OnFirstShow");
        public static StaticString OnShow = new StaticString("OnShow");
        public static StaticString OnHide = new StaticString("OnHide");
    }

    #region ISerializationFilter Members

    public virtual bool SkipSerialization
    {
        get { return false; }
    }

    #endregion

    /// <summary>
    /// Gets the (glaobal database) GUI element that describes this notification.
    /// </summary>
    public virtual ExtendedGuiElement GuiElement
    {
        get { return this.guiElement; }
    }

    /// <summary>
    /// Gets the notification window that is showing this notification.
    /// </summary>
    public INotificationWindow NotificationWindow { get; protected set; }

    public bool AlreadyRead { get; set; }

    public virtual bool AutoPopUp
    {
        // The setting is stored per notification type, so changing it on one instance affects
        // every notification of the same type.
        get { return Gui.GuiNotificationSettingsService.GetAutoPopupStatus(this.GetType().ToString()); }
        set { Gui.GuiNotificationSettingsService.SetAutoPopupStatus(this.GetType().ToString(), value); }
    }

    public bool ForceAutoPopup
    {
        get
        {
            ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
            // Returns false when no tutorial service is registered.
            if (tutorialManagementService != null && tutorialManagementService.ForceAutoPopup(this))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance can be delayed (by an 'end turn conformation dialog box').
    /// </summary>
    /// <value><c>true</c> if this instance can be delayed; otherwise, <c>false</c>.</value>
    public bool CanBeDelayed { get; protected set; }

    /// <summary>
    /// Returns true if this notification has a location.
    /// </summary>
    public virtual bool HasLocation
    {
        get { return false; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="GuiNotification" /> is dismissible.
    /// </summary>
    public virtual bool IsDismissible
    {
        get { return true; }
    }

    /// <summary>
    /// Gets or sets the turns before this notification will be automatically dismissed.
    /// </summary>
    public int TurnsBeforeAutoDismiss { get; set; }

    public virtual bool SoftEndTurnBlocker
    {
        get { return false; }
    }

    public virtual bool HardEndTurnBlocker
    {
        get { return false; }
    }

    public virtual StaticString NotificationItemIconSize
    {
        get { return Gui.ImageSize.Small; }
    }

    #region Static Methods

    /// <summary>
    /// Checks silencing by type alone, so callers can skip creating a notification that would fail
    /// Bind anyway.
    /// </summary>
    public static bool IsSilent<T>() where T : GuiNotification
    {
        ITutorialNotificationSilencer tutorialNotificationDisabler = Services.GetService<ITutorialNotificationSilencer>();
        if (tutorialNotificationDisabler != null && tutorialNotificationDisabler.IsSilenced<T>())
        {
            Gui.Log("[Notification] Skipping {0}: ITutorialNotificationDisabler", typeof (T));
            return true;
        }

        return false;
    }

    #endregion

    /// <summary>
    /// RegisterComponents method registers all notification components.
    /// Should be overridden by derived classes to register their components.
    /// </summary>
    public virtual void RegisterComponents() { }

    /// <summary>
    /// Loads this instance.
    /// </summary>
    /// <returns>A value indicating whether operation succeeded or not.</returns>
    public virtual bool Load()
    {
        return true;
    }

    /// <summary>
    /// Releases any external ressources.
    /// </summary>
    public virtual void Unload() { }

    /// <summary>
    /// Binds this notification to the specified <see cref="GameEvent" />.
    /// </summary>
    /// <param name="gameEvent">The <see cref="GameEvent" /> to bind to.</param>
    /// <returns>A value indicating whether binding operation could succeeded or not.</returns>
    public virtual bool Bind(GameEvent gameEvent)
    {
        // disabled by tutorial silencer ?
        ITutorialNotificationSilencer tutorialNotificationDisabler = Services.GetService<ITutorialNotificationSilencer>();
        // A silenced notification fails binding before any component is bound.
        if (tutorialNotificationDisabler != null && tutorialNotificationDisabler.IsSilenced(this))
        {
            Gui.Log("[Notification] Skipping {0}: ITutorialNotificationDisabler", this.GetType().ToString());
            return false;
        }

        if (this.components != null)
        {
            foreach (KeyValuePair<Type, GuiNotificationComponent> entry in this.components)
            {
                // Stops at the first component that fails. Components already bound stay bound;
                // this method does not unbind them.
                if (!entry.Value.Bind(gameEvent)) { return false; }
            }
        }
        return true;
    }

    /// <summary>
    /// Unbinds this notification from the specified <see cref="GameEvent" />.
    /// </summary>
    public virtual void Unbind()
    {
        if (this.components != null)
        {
            foreach (KeyValuePair<Type, GuiNotificationComponent> entry in this.components)
            {
                entry.Value.Unbind();
            }
        }
    }

    /// <summary>
    /// Titles this instance with placeholders potentially fill by the component driven by this instance.
    /// </summary>
    /// <returns>The title of this instance.</returns>
    public string GetRawTitle()
    {
        if (this.guiElement != null)
        {
            return this.guiElement.Title;
        }
        else
        {
            // Colored fallback text that names the type, shown when the database has no element
            // for it.
            return Gui.ColorizeText(this.GetType().ToString() + " (missing title)", Color.magenta);
        }
    }

    /// <summary>
    /// Titles this instance with resolved placeholders if any.
    /// </summary>
    /// <returns>The title of this instance.</returns>
    public virtual string GetTitle()
    {
        return this.GetRawTitle();
    }

    /// <summary>
    /// Gets the raw description.
    /// </summary>
    /// <returns></returns>
    public string GetRawDescription()
    {
        if (this.guiElement != null)
        {
            return this.guiElement.Description;
        }
        else
        {
            return Gui.ColorizeText(this.GetType().ToString() + " (missing description)", Color.magenta);
        }
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <returns></returns>
    public virtual string GetDescription()
    {
        return this.GetRawDescription();
    }

    /// <summary>
    /// Gets the icon.
    /// </summary>
    /// <returns>
    /// The icon.
    /// </returns>
    public virtual Texture2D GetIcon(StaticString imageSize)
    {
        if (this.guiElement != null)
        {
            return Gui.GetTexture(this.guiElement, imageSize, null);
        }
        // When there is no element, the icon falls back to the default dynamic texture, then to
        // Unity's white texture.
        Texture2D dynamicTexture = AgeManager.Instance.FindDynamicTexture("NotificationDefault", false, false);
        if (dynamicTexture != null)
        {
            return dynamicTexture;
        }
        return Texture2D.whiteTexture;
    }

    /// <summary>
    /// Gets the image.
    /// </summary>
    /// <returns>
    /// The image.
    /// </returns>
    public virtual Texture2D GetImage()
    {
        if (this.guiElement != null)
        {
            return Gui.GetTexture(this.guiElement, Gui.ImageSize.Large, null);
        }
        Texture2D dynamicTexture = AgeManager.Instance.FindDynamicTexture("NotificationDefault", false, false);
        if (dynamicTexture != null)
        {
            return dynamicTexture;
        }
        return Texture2D.whiteTexture;
    }

    /// <summary>
    /// Show the location of what this notification is about.
    /// </summary>
    public virtual void ShowLocation()
    {
        // The base class has no location (HasLocation is false), so this only logs a warning.
        Game.LogWarning("No Location available for {0}", this.GetTitle());
    }

    /// <summary>
    /// Dismisses this instance.
    /// </summary>
    protected void Dismiss()
    {
        IGuiNotificationService guiNotificationService = Services.GetService<IGuiNotificationService>();
        Game.AssertNotNull(guiNotificationService);
        guiNotificationService.DismissGuiNotification(this, false);
    }

    protected T RegisterComponent<T>() where T : GuiNotificationComponent, new()
    {
        if (this.components == null)
        {
            this.components = new Dictionary<Type, GuiNotificationComponent>();
        }

        T component = default(T);
        GuiNotificationComponent guiNotificationComponent = null;
        Type type = typeof(T);
        // An existing component of this type is returned as is. Calling this again, for example
        // from RegisterComponents after a load, keeps that instance and its loaded state instead
        // of replacing it.
        if (this.components.TryGetValue(type, out guiNotificationComponent))
        {
            component = (T)guiNotificationComponent;
        }
        else
        {
            component = new T();
            this.components.Add(type, component);
        }

        return component;
    }


    /// <summary>
    /// While the turn is finished (locked or not), the countdown gets one extra turn. The default 1
    /// becomes 2.
    /// </summary>
    protected void AddLifeIfTurnIsPending()
    {
        if (Gui.GuiGameWindowService.CurrentGameClientStateType == typeof(GameClientState_Turn_Finished)
            || Gui.GuiGameWindowService.CurrentGameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked))
        {
            TurnsBeforeAutoDismiss++;
        }
    }

    #region ISerializable Members

    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // These attribute names are keys in save data. Renaming them stops existing saves from
        // restoring these values.
        this.AlreadyRead = serializer.SerializeAttribute("AlreadyRead", this.AlreadyRead);
        this.TurnsBeforeAutoDismiss = serializer.SerializeAttribute("TurnsBeforeAutoDismiss", this.TurnsBeforeAutoDismiss);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // Data at version 0 has no components element, so components are neither read nor written
        // for it.
        if (versionProvider.GetVersionNumber() >= 1u)
        {
            // On load this replaces the dictionary with the deserialized one.
            this.components = serializer.SerializeElement("Components", this.components, SerializationOption.SerializeTypeName | SerializationOption.Collapse);

            if (serializer.Mode == Serializer.SerializationMode.Load)
            {
                // Runs after the dictionary has been restored. RegisterComponent then reuses the
                // loaded entries by type and only creates the ones the save lacked.
                this.RegisterComponents();
            }
        }
    }

    #endregion
}
