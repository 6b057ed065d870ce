using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Xml;
using UnityEngine;

/// <summary>
/// A notification that is raised when a curiosity is discovered.
/// </summary>
[SerializationVersion(2)]
public class NotificationCuriosityDiscovered : GuiNotification
{
	#region attributes
	/// <summary>
	/// Gets the controller.
	/// </summary>
	public ICuriosityController CuriosityController
	{
		get
		{
			// Only the GUID survives a save, so the controller is resolved lazily from the entity
			// repository. If the lookup fails, an error is logged and null is returned. The cache
			// stays null, so the lookup is retried on the next access.
			if (this.privateCuriosityController == null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				Game.AssertNotNull(gameEntityRepositoryService);
				IGameEntity gameEntity;
				if (gameEntityRepositoryService.TryGetValue(this.curiosityControllerGUID, out gameEntity) == false)
				{
					Game.LogError("Could not retrieve entity #{0}", this.curiosityControllerGUID);
				}
				this.privateCuriosityController = gameEntity as ICuriosityController;
			}
			return this.privateCuriosityController;
		}
		private set
		{
			this.privateCuriosityController = value;
			// A null controller stores GameEntityGUID.Zero.
			this.curiosityControllerGUID = value != null ? value.GUID : GameEntityGUID.Zero;
		}
	}

	public StaticString CuriosityType { get; private set; }
	public StaticString SubCategory { get; private set; }
	public bool IsTrap { get; private set; }
	public List<CuriosityEffectInfo> CuriositiesEffectInfos = new List<CuriosityEffectInfo>();

	public override ExtendedGuiElement GuiElement
	{
		get
		{
			// Traps swap to the NotificationCuriosityTrapped element, which is fetched once and
			// cached. Non-traps keep the element set up by the base class.
			if (this.IsTrap)
			{
				if (this.trappedGuiElement == null)
				{
					this.trappedGuiElement = Gui.GetExtendedGuiElement((StaticString)"NotificationCuriosityTrapped");
				}
				return this.trappedGuiElement;
			}
			else
			{
				return this.guiElement;
			}
		}
	}

	public ResourceDefinition Resource
	{
		get
		{
			// Only resourceName is saved, so the definition is looked up on first access. If the
			// name or database is missing, the result stays null and the lookup is retried next
			// time.
			if (this.resource == null && this.resourceName != null)
			{
				IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
				if (database != null)
					database.TryGetValue(this.resourceName, out this.resource);
			}
			return this.resource;
		}
		private set
		{
			// The name is reset first so that assigning null also clears the saved name.
			this.resourceName = null;
			this.resource = value;
			if (value != null)
			{
				this.resourceName = value.Name;
			}
		}
	}
	#endregion

	#region Private And Protected Members
	private ResourceDefinition resource;
	private StaticString resourceName;
	private GameEntityGUID curiosityControllerGUID;
	private ICuriosityController privateCuriosityController;
	private ExtendedGuiElement trappedGuiElement;
	#endregion

	/// <summary>
	/// Initializes a new instance of the <see cref="NotificationCuriosityDiscovered"/> class.
	/// </summary>
	public NotificationCuriosityDiscovered()
		: base()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<CuriosityDiscoveredNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	#region GuiNotification Members
	/// <summary>
	/// Queue an <see cref="EventCuriosityDiscovered"/> to this notification.
	/// </summary>
	/// <param name="gameEvent">The event.</param>
	/// <returns>True if the event is successfully bound to this instance.</returns>
	/// <exception cref="System.ArgumentNullException">
	/// Thrown if the <paramref name="gameEvent"/> argument is <c>null</c>.
	/// </exception>
	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (base.Bind(gameEvent) == false)
		{
			return false;
		}

		EventCuriosityDiscovered eventCuriosityDiscovered = gameEvent as EventCuriosityDiscovered;
		if (eventCuriosityDiscovered == null)
		{
			Gui.LogError(
				"Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		// The list is taken from the event as is, not copied.
		this.CuriositiesEffectInfos = eventCuriosityDiscovered.CuriositiesEffectInfos;
		this.CuriosityController = eventCuriosityDiscovered.Curiosity.CuriosityController;
		this.CuriosityType = eventCuriosityDiscovered.Curiosity.CuriosityDefinition.DisplayedType;
		this.SubCategory = eventCuriosityDiscovered.Curiosity.CuriosityDefinition.SubCategory;
		
		// Only the first resource-deposit effect sets the resource. Later deposit effects are
		// ignored.
		for (int index = 0; index < this.CuriositiesEffectInfos.Count; index++)
		{
			CuriosityEffectInfo_ResourceDeposit curiosityEffectInfo = this.CuriositiesEffectInfos[index] as CuriosityEffectInfo_ResourceDeposit;
			if (curiosityEffectInfo != null)
			{
				this.Resource = curiosityEffectInfo.ResourceDepositDefinition.RelatedResourceDefinition;
				this.resourceName = this.Resource.Name; 
				break;
			}
		}

		// Reset before scanning so that a rebind recomputes it. A single negative effect marks the
		// whole curiosity as a trap. An empty list leaves it false.
		this.IsTrap = false;
		for (int index = 0; index < this.CuriositiesEffectInfos.Count; index++)
		{
			if (this.CuriositiesEffectInfos[index].IsNegative)
			{
				this.IsTrap = true;
				break;
			}
		}
		return true;
	}
	/// <summary>
	/// Gets the description of this instance to be displayed.
	/// </summary>
	/// <returns>The description of the notification.</returns>
	public override string GetDescription()
	{
		// Arguments in order: the localized curiosity type, then the controller's name, both
		// highlighted.
		return Gui.Localize(this.GuiElement.Description, 
								Gui.HighlightText(Gui.GetLocalizedTitle(this.CuriosityType)), 
								Gui.HighlightText(this.CuriosityController.LocalizedName));
	}
	/// <summary>
	/// Gets the title of this instance to be displayed.
	/// </summary>
	/// <returns>The title of the notification.</returns>
	public override string GetTitle()
	{
		return Gui.Localize(this.GuiElement.Title, Gui.HighlightText(this.CuriosityController.LocalizedName));
	}
	public override UnityEngine.Texture2D GetImage()
	{
		if (this.Resource != null)
		{
			// Tries the most specific texture first. For large icon path P, sub-category S and
			// resource type R, it looks for P+S+R and falls back to P+S. This reads guiElement
			// rather than GuiElement, so traps still use the base image path.
			Texture2D bigIcon = AgeManager.Instance.FindDynamicTexture(this.guiElement.Icons[Gui.ImageSize.Large] + (string)this.SubCategory + this.Resource.ResourceType.ToString(), true, false);
			if (bigIcon != null)
			{
				return bigIcon;
			}
		}
		return AgeManager.Instance.FindDynamicTexture(this.guiElement.Icons[Gui.ImageSize.Large] + (string)this.SubCategory, false, false);
	}
	public override Texture2D GetIcon(StaticString imageSize)
	{
		// Uses GuiElement, so a trap shows the trapped element's icon.
		return Gui.GetTexture(this.GuiElement, imageSize, null);
	}
	/// <summary>
	/// Serializes the attributes of this element.
	/// </summary>
	/// <param name="serializer">The object serializer.</param>
	/// <remarks>
	/// * IsTrap: Serializes a boolean value to detect we are on a trap situation or not
	/// </remarks>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="serializer"/> argument is <c>null</c>.
	/// </exception>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.IsTrap = serializer.SerializeAttribute<bool>("IsTrap", this.IsTrap);
	}
	/// <summary>
	/// Serializes the elements of this element.
	/// </summary>
	/// <param name="serializer">The object serializer.</param>
	/// <remarks>
	/// * CuriosityType: the type of the curiosity resolved.
	/// * SubCategory: the sub category of the curiosity;
	/// * CuriosityControllerGUID: the GUID of the controller of the curiosity;
	/// * ResourceName: the name of the resource if any;
	/// * CuriositiesEffectInfos: details of what is being discovered
	/// </remarks>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="serializer"/> argument is <c>null</c>.
	/// </exception>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.CuriosityType = serializer.SerializeElement<StaticString>("CuriosityType", this.CuriosityType);
		this.SubCategory = serializer.SerializeElement<StaticString>("SubCategory", this.SubCategory);
		this.curiosityControllerGUID = serializer.SerializeElement<GameEntityGUID>("CuriosityControllerGUID", this.curiosityControllerGUID);
		// Version-0 saves lack ResourceName, so Resource stays null and the image falls back to
		// P+S. Saves before version 2 keep the empty effect list.
		uint version = versionProvider.GetVersionNumber();
		if (version >= 1)
		{
			this.resourceName = serializer.SerializeElement<StaticString>("ResourceName", this.resourceName);
		}
		if (version >= 2)
		{
			this.CuriositiesEffectInfos = serializer.SerializeElement<CuriosityEffectInfo>("CuriositiesEffectInfos", this.CuriositiesEffectInfos, SerializationOption.SerializeTypeName | SerializationOption.Aggregate);
		}
	}
	#endregion
}
