/*
 * Notification for a completed or failed quest. Bind accepts EventQuestCompleted for active
 * participants, skipping deed, hidden and instant quests, and stores the quest and the empire. For
 * metaplot quests it sets a flag to show a video once the metaplot state is no longer Unfinished.
 * A failed quest switches the title key and uses inverted icon sizes. The video flag is saved from
 * serialization version 1 on and is consumed by ShouldShowVideo.
 */
using UnityEngine;

/// <summary>
/// Handles notifications of type QuestCompleted.
/// </summary>
[Cyrotor.Serialization.SerializationVersion(1u)]
public class NotificationQuestCompleted : NotificationQuest
{
	public static readonly Cyrotor.StaticString QuestFailedTitleLocalization = new Cyrotor.StaticString("%NotificationQuestFailedTitle");

	private bool showMetaplotVideo;

	public override Cyrotor.StaticString NotificationItemIconSize
	{
		get
		{
            Gui.AssertNotNull(Quest);
			// Failed quests use the inverted small icon size; every other state uses the plain
			// small size.
			return this.Quest.State == QuestState.Failed ? Gui.ImageSize.SmallInverted : Gui.ImageSize.Small;
		}
	}

	public override Texture2D GetIcon(Cyrotor.StaticString imageSize)
	{
		if (imageSize == Gui.ImageSize.Medium)
		{
			// Only a Medium request is remapped, to MediumInverted for a failed quest; other sizes
			// pass through unchanged.
			return base.GetIcon(this.Quest.State == QuestState.Failed ? Gui.ImageSize.MediumInverted : Gui.ImageSize.Medium);
		}
		return base.GetIcon(imageSize);
	}

	#region Serialization

	public NotificationQuestCompleted()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<QuestCompletedNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventQuestCompleted eventQuestCompleted = gameEvent as EventQuestCompleted;
		if (eventQuestCompleted == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString()
                , gameEvent.GetType().ToString()
            });
			return false;
		}
		if (!eventQuestCompleted.Quest.IsParticipantActive)
		{
			return false;
		}
		if (eventQuestCompleted.Quest.QuestDefinition.Category == QuestDefinition.CategoryDeed || eventQuestCompleted.Quest.QuestDefinition.Hidden)
		{
			return false;
		}
		if (eventQuestCompleted.Quest.QuestDefinition.IsInstant)
		{
			return false;
		}
		this.Quest = eventQuestCompleted.Quest;
		this.Empire = (eventQuestCompleted.Empire as Empire);
		Gui.AssertNotNull(this.Empire);
		this.showMetaplotVideo = false;
		if (this.Quest.SubCategory == QuestDefinition.SubCategoryMetaplot)
		{
			Quest.MetaplotState metaplotState = Quest.MetaplotState.Unfinished;
			bool success = false;
			// The flag depends on the metaplot state alone: any state other than Unfinished sets
			// it.
			Quest.FindMetaplotState(this.Empire, out metaplotState, out success);
			this.showMetaplotVideo = (metaplotState != Quest.MetaplotState.Unfinished);
		}
		return true;
	}

	public override string GetTitle()
	{
		Cyrotor.StaticString titleKey = this.GetRawTitle();
		// A failed quest replaces the raw title key with the shared failure key. Either key
		// receives the localized quest type and the quest title.
		if (this.Quest.State == QuestState.Failed)
		{
			titleKey = NotificationQuestCompleted.QuestFailedTitleLocalization;
		}
		return Gui.Localize(titleKey, new object[]
		{
			this.GuiQuest.LocalizedQuestType,
			this.GuiQuest.Title
		});
	}

	/// <summary>
	/// Gets the show metaplot video flag value and sets it to false to ensure it is showed once.
	/// </summary>
	public bool ShouldShowVideo()
	{
		bool result = this.showMetaplotVideo;
		this.showMetaplotVideo = false;
		return result;
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Saves of version 0 have no ShowMetaplotVideo attribute, so the flag stays false when
		// they are read.
		if (versionNumber >= 1u)
		{
			this.showMetaplotVideo = serializer.SerializeAttribute<bool>("ShowMetaplotVideo", this.showMetaplotVideo);
		}
	}


	#endregion
}
