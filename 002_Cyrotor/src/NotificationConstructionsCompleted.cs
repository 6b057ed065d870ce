using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Xml;
using UnityEngine;

/// <summary>
/// A notification that is raised when an empire completes a constructible element.
/// </summary>
public class NotificationConstructionsCompleted : GuiNotification, IStackableNotification
{
	#region ConstructionCompleted Class
	/// <summary>
	/// One completed item as saved: the context entity GUID and the constructible name, kept as
	/// keys so that both can be looked up again after a load.
	/// </summary>
	public class ConstructionCompleted : ISerializable
	{
		public GameEntityGUID ContextGUID;
		public StaticString ConstructibleName;
		public ConstructionCompleted(EventConstructionCompleted gameEvent)
		{
			ContextGUID = gameEvent.Context.GUID;
			ConstructibleName = gameEvent.Constructible.Name;
		}
		/// <summary>
		/// Parameterless constructor, so an instance can exist before its attributes are read.
		/// </summary>
		protected ConstructionCompleted()
		{}
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			ContextGUID = serializer.SerializeAttribute<GameEntityGUID>("ContextGUID", this.ContextGUID);
			ConstructibleName = serializer.SerializeAttribute<StaticString>("ConstructibleName", ConstructibleName);
		}
		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{}
	}
	#endregion

	#region Static data
	public static readonly StaticString HideNotificationTag = "HideNotification";
	#endregion

	#region attributes
	public List<ConstructionCompleted> ConstructionsCompleted = new List<ConstructionCompleted>();
	#endregion

	#region Private and Protected Members
	private List<StarSystemNode> starSystemNodes = new List<StarSystemNode>();
	#endregion

	public NotificationConstructionsCompleted()
		: base()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<ConstructionCompletedNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	#region GuiNotification Members
	/// <summary>
	/// Queue an <see cref="EventConstructionCompleted"/> to this notification.
	/// </summary>
	/// <param name="gameEvent">The event.</param>
	/// <returns>true if the event is successfully bound to this notification.</returns>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="gameEvent"/> argument is <c>null</c>.
	/// </exception>
	public override bool Bind(GameEvent gameEvent)
	{
		if (false == base.Bind(gameEvent))
		{
			return false;
		}
		EventConstructionCompleted eventConstructiblCompleted = gameEvent as EventConstructionCompleted;
		if (eventConstructiblCompleted == null)
		{
			Gui.LogError(
				"Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		Game.AssertNotNull(ConstructionsCompleted);
		// Constructibles tagged HideNotification are refused. A null tag set counts as untagged.
		if (eventConstructiblCompleted.Constructible.Tags != null &&
			 eventConstructiblCompleted.Constructible.Tags.Contains(HideNotificationTag))
		{
			return false;
		}

		// No deduplication. Completing the same constructible twice adds two entries.
		ConstructionsCompleted.Add(new ConstructionCompleted(eventConstructiblCompleted));
		return true;
	}
	/// <summary>
	/// Loads this instance.
	/// </summary>
	public override bool Load()
	{
		if (false == base.Load())
		{
			return false;
		}

		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		// Each entry's context may be the star system itself or one of its planets. Both lead to
		// the same star system node. Entities missing from the repository, or of other types, are
		// skipped.
		for (int index = 0; index < this.ConstructionsCompleted.Count; index++)
		{
			IGameEntity gameEntity;
			if (gameEntityRepositoryService.TryGetValue(this.ConstructionsCompleted[index].ContextGUID, out gameEntity))
			{
				ColonizedStarSystem colony = null;
				if (gameEntity is ColonizedStarSystem)
				{
					colony = gameEntity as ColonizedStarSystem;
				}
				else if (gameEntity is ColonizedPlanet)
				{
					colony = (gameEntity as ColonizedPlanet).ColonizedStarSystem;
				}
				// A node is subscribed only once even when several entries share a system. This
				// keeps Clear's single unsubscribe per node balanced.
				if (colony != null && false == this.starSystemNodes.Contains(colony.Node))
				{
					this.starSystemNodes.Add(colony.Node);
					colony.Node.OnColonizationChanged += this.StarSystemNode_OnColonizationChanged;
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Unloads this instance.
	/// </summary>
	public override void Unload()
	{
		// Clear detaches the node handlers. Without it, the nodes would keep calling into this
		// notification after unload.
		this.Clear();
		base.Unload();
	}
	/// <summary>
	/// Determines if this notification is relevant to the given event.
	/// </summary>
	/// <param name="gameEvent"></param>
	/// <returns>True if the event is relevant to this notification.</returns>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="gameEvent"/> argument is <c>null</c>.
	/// </exception>
	/// <remarks>
	/// Always returns true.
	/// </remarks>
	public bool IsRelated(GameEvent gameEvent)
	{
		return true;
	}
	public void Clear()
	{
		for (int index = 0; index < this.starSystemNodes.Count; index++)
		{
			// This must mirror the subscriptions made in Load, one per node in starSystemNodes.
			this.starSystemNodes[index].OnColonizationChanged -= this.StarSystemNode_OnColonizationChanged;
		}
		this.starSystemNodes.Clear();
		this.ConstructionsCompleted.Clear();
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
	/// * ConstructionsCompleted : the list of constructions completed.
	/// </remarks>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="serializer"/> argument is <c>null</c>.
	/// </exception>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.ConstructionsCompleted = serializer.SerializeElement<ConstructionCompleted>("ConstructionsCompleted", this.ConstructionsCompleted, "ConstructionCompleted");
	}
	#endregion

	#region Event Handlers
	/// <summary>
	/// Runs whenever a watched star system's colonization changes, and re-checks whether anything
	/// here is still resolvable.
	/// </summary>
	private void StarSystemNode_OnColonizationChanged(object sender)
	{
		// The notification stays while at least one entry still has both its context entity and
		// its constructible resolvable. If none do, or the list is empty, it is dismissed.
		bool visible = false;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		for (int index = 0; index < this.ConstructionsCompleted.Count; index++)
		{
			IGameEntity gameEntity;
			if (gameEntityRepositoryService.TryGetValue(this.ConstructionsCompleted[index].ContextGUID, out gameEntity))
			{
				IConstructible constructible = null;
				if (Services.GetService<IConstructibleRepositoryService>().TryGetValue(this.ConstructionsCompleted[index].ConstructibleName, out constructible))
				{
					visible = true;
					break;
				}
			}
		}
		if (visible == false)
		{
			Gui.GuiNotificationService.DismissGuiNotification(this, false);
		}
	}
	#endregion
}
