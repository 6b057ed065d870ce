using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using UnityEngine;

/// <summary>
/// A notification that is raised when a curiosity resolution failed.
/// </summary>
public class NotificationCuriosityFailed : GuiNotification
{
	#region attributes
	/// <summary>
	/// Gets the controller.
	/// </summary>
	public ICuriosityController CuriosityController
	{
		get
		{
			// Resolved lazily by GUID, as in the discovered notification. A failed lookup logs an
			// error and returns null, and the lookup is retried on the next access.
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
			this.curiosityControllerGUID = value != null ? value.GUID : GameEntityGUID.Zero;
		}
	}

	public StaticString CuriosityType { get; private set; }
	#endregion

	#region Private And Protected Members
	/// <summary>
	/// Protected so that NotificationCuriosityGuardian shares the same saved state.
	/// </summary>
	protected GameEntityGUID curiosityControllerGUID;
	protected ICuriosityController privateCuriosityController;
	#endregion

	public NotificationCuriosityFailed()
		: base()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	#region GuiNotification Members
	/// <summary>
	/// Queue an <see cref="EventCuriosityFailed"/> to this notification.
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

		EventCuriosityFailed eventCuriosityFailed = gameEvent as EventCuriosityFailed;
		if (eventCuriosityFailed == null)
		{
			Gui.LogError(
				"Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}

		// Only the controller and displayed type are kept. They are all that the title and
		// description need.
		this.CuriosityController = eventCuriosityFailed.Curiosity.CuriosityController;
		this.CuriosityType = eventCuriosityFailed.Curiosity.CuriosityDefinition.DisplayedType;
		return true;
	}
	/// <summary>
	/// Gets the description of this instance to be displayed.
	/// </summary>
	/// <returns>The description of the notification.</returns>
	public override string GetDescription()
	{
		// The base description is formatted with the highlighted type, then the controller name.
		// Here the name is localized again before highlighting.
		return Gui.Localize(base.GetDescription(), Gui.HighlightText(Gui.GetLocalizedTitle(this.CuriosityType)), Gui.HighlightText(Gui.Localize(this.CuriosityController.LocalizedName)));
	}
	/// <summary>
	/// Gets the title of this instance to be displayed.
	/// </summary>
	/// <returns>The title of the notification.</returns>
	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(), Gui.HighlightText(Gui.Localize(this.CuriosityController.LocalizedName)));
	}
	/// <summary>
	/// Serializes the attributes of this element.
	/// </summary>
	/// <param name="serializer">The object serializer.</param>
	/// <remarks>
	/// Does nothing.
	/// </remarks>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="serializer"/> argument is <c>null</c>.
	/// </exception>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}
	/// <summary>
	/// Serializes the elements of this element.
	/// </summary>
	/// <param name="serializer">The object serializer.</param>
	/// <remarks>
	/// * CuriosityType: the type of the curiosity resolved.
	/// * CuriosityControllerGUID: the GUID of the controller of the curiosity;
	/// </remarks>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="serializer"/> argument is <c>null</c>.
	/// </exception>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.CuriosityType = serializer.SerializeElement<StaticString>("CuriosityType", this.CuriosityType);
		// Only the GUID is written. The controller is resolved again on first access after load.
		this.curiosityControllerGUID = serializer.SerializeElement<GameEntityGUID>("CuriosityControllerGUID", this.curiosityControllerGUID);
	}
	#endregion
}
