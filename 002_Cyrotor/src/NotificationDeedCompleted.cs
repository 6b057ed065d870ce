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
/// A notification that is raised when an empire completes a deed.
/// </summary>
public class NotificationDeedCompleted : NotificationQuest
{
	#region attributes
	/// <summary>
	/// Gets the quest of this notification as a deed.
	/// </summary>
	public GuiDeed GuiDeed
	{
		get
		{
			return this.GuiQuest as GuiDeed;
		}
	}
	public override StaticString NotificationItemIconSize
	{
		get
		{
			Gui.AssertNotNull(this.Quest);
			// Failed deeds use the inverted small icon.
			return this.Quest.State == QuestState.Failed ? Gui.ImageSize.SmallInverted : Gui.ImageSize.Small;
		}
	}

	public GuiEmpire Winner
	{
		get
		{
			// Cached once found. For a failed deed, the winner is the first participant whose
			// quest is Completed; if none is, it stays null and is searched again on the next
			// access. Otherwise it is this quest's own empire.
			if (this.winner == null)
			{
				if (this.GuiQuest.Quest.State == QuestState.Failed)
				{
					Quest[] participantQuests = this.GuiQuest.Quest.GetAllParticipantQuests();
					for (int index = 0; index < participantQuests.Length; index++)
					{
						if (participantQuests[index].State == QuestState.Completed)
						{
							this.winner = Gui.GuiWrapperProviderService.GetGuiEmpire(participantQuests[index].EmpireIndex);
							break;
						}
					}
				}
				else
				{
					this.winner = Gui.GuiWrapperProviderService.GetGuiEmpire(this.GuiQuest.Quest.EmpireIndex);
				}
			}
			return this.winner;
		}
	}

	public float WonderRefundAmount { get; private set; }
	#endregion

	#region Static data
	public static readonly StaticString DeedFailedTitleLocalization = "%NotificationDeedFailedTitle";
	#endregion

	#region Private and protected members
	private GuiEmpire winner;
	#endregion

	public NotificationDeedCompleted()
		: base()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<DeedCompletedNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	#region GuiNotification Members
	/// <summary>
	/// Queue an <see cref="EventDeedCompleted"/> to this notification.
	/// </summary>
	/// <param name="gameEvent">The event bound to this notification.</param>
	/// <returns>True if the event is successfully bound to this instance.</returns>
	/// <exception cref="System.ArgumentNullException">
	/// Thrown if the <paramref name="gameEvent"/> argument is <c>null</c>.
	/// </exception>
	public override bool Bind(GameEvent gameEvent)
	{
		if (base.Bind(gameEvent) == false)
		{
			return false;
		}

		base.Bind(gameEvent);
		EventDeedCompleted eventDeedCompleted = gameEvent as EventDeedCompleted;
		if (eventDeedCompleted == null)
		{
			Gui.LogError(
				"Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		// No notification is produced for inactive participants or instant deeds.
		if (eventDeedCompleted.Quest.IsParticipantActive == false)
		{
			return false;
		}
		if (eventDeedCompleted.Quest.QuestDefinition.IsInstant == true)
		{
			return false;
		}
		this.Quest = eventDeedCompleted.Quest;
		this.Empire = eventDeedCompleted.Empire as Empire;
		Gui.AssertNotNull(this.Empire);

		// Setup the wonder refund system.
		this.WonderRefundAmount = 0;
		// WonderRefundAmount stays 0 unless the deed has a wonder with an entry in the industry
		// department's refund table, keyed by the wonder name.
		DepartmentOfIndustry departmentOfIndustry = this.Empire.GetAgency<DepartmentOfIndustry>();
		Gui.AssertNotNull(departmentOfIndustry);
		IWonderProvider wonderProvider = this.GuiDeed;
		float refundAmount;
		if (wonderProvider.Wonder != null && departmentOfIndustry.RefundAmountByCancelledConstructible.TryGetValue(wonderProvider.Wonder.Name, out refundAmount))
		{
			this.WonderRefundAmount = refundAmount;
		}
		return true;
	}
	/// <summary>
	/// Gets the title of this instance to be displayed.
	/// </summary>
	/// <returns>The title of the notification.</returns>
	public override string GetTitle()
	{
		StaticString key = this.GetRawTitle();
		// A failed deed replaces the title key with DeedFailedTitleLocalization. The deed title is
		// still passed as the argument.
		if (this.GuiQuest.Quest.State == QuestState.Failed)
		{
			key = DeedFailedTitleLocalization;
		}
		return Gui.Localize(key, this.GuiQuest.Title);
	}

	public override Texture2D GetIcon(StaticString imageSize)
	{
		// Only the medium size is swapped. Any state other than Completed uses the inverted medium
		// icon.
		if (imageSize == Gui.ImageSize.Medium)
		{
			return base.GetIcon(this.Quest.State == QuestState.Completed ? Gui.ImageSize.Medium : Gui.ImageSize.MediumInverted);
		}
		return base.GetIcon(imageSize);
	}
	/// <summary>
	/// Serializes the attributes of this element.
	/// </summary>
	/// <param name="serializer">The object serializer.</param>
	/// <remarks>
	/// * WonderRefundAmount: the amount refunded for the cancelled wonder.
	/// </remarks>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="serializer"/> argument is <c>null</c>.
	/// </exception>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Saved as an attribute, so the refund shown after a load does not depend on the refund
		// table at that time.
		this.WonderRefundAmount = serializer.SerializeAttribute<float>("WonderRefundAmount", this.WonderRefundAmount);
	}
	#endregion
}
