/*
 * Notice for an unlocked technology stage. Bind drops events whose ShowNotification is false, and
 * otherwise copies the stage's name, quadrant name and stage number. The title is built from the
 * quadrant name, and the image from the quadrant plus the stage number. The number is serialized
 * as an attribute and the two names as elements.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationTechnologyStageUnlocked : GuiNotification
{
	/// <summary>
	/// Prefix for stage background textures; GetImage appends the quadrant name and the stage
	/// number.
	/// </summary>
	public static readonly string TechnologyStageBackgroundPath = "Bitmaps/Dynamic/Technology/";

	private StaticString technologyStageUnlockedName;

	private StaticString technologyStageUnlockedQuadrantName;

	private int technologyStageUnlockedStageNumber;

	public StaticString TechnologyStageUnlockedName
	{
		get
		{
			return this.technologyStageUnlockedName;
		}
		private set
		{
			this.technologyStageUnlockedName = value;
		}
	}

	public NotificationTechnologyStageUnlocked()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<TechnologyStageUnlockedNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventTechnologyStageUnlocked eventTechnologyStageUnlocked = gameEvent as EventTechnologyStageUnlocked;
		if (eventTechnologyStageUnlocked == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		if (!eventTechnologyStageUnlocked.ShowNotification)
		{
			// A suppressed event fails binding, so no notice is made.
			return false;
		}
		this.technologyStageUnlockedName = eventTechnologyStageUnlocked.StageDefinition.Name;
		this.technologyStageUnlockedQuadrantName = eventTechnologyStageUnlocked.StageDefinition.TechnologyQuadrant.Name;
		this.technologyStageUnlockedStageNumber = eventTechnologyStageUnlocked.StageDefinition.StageNumber;
		return true;
	}

	public override string GetTitle()
	{
		return Gui.Localize(this.guiElement.Title, new object[]
		{
			Gui.Localize("%" + this.technologyStageUnlockedQuadrantName + "Title")
		});
	}

	public override Texture2D GetImage()
	{
		// For quadrant "Alpha" and stage 2 this gives "Bitmaps/Dynamic/Technology/Alpha2"; the
		// number is added with no separator.
		string path = NotificationTechnologyStageUnlocked.TechnologyStageBackgroundPath + this.technologyStageUnlockedQuadrantName + this.technologyStageUnlockedStageNumber;
		Texture2D texture2D = AgeManager.Instance.FindDynamicTexture(path, true, false);
		// A missing texture falls back to Unity's white texture, so the image is never null.
		return (!(texture2D != null)) ? Texture2D.whiteTexture : texture2D;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.technologyStageUnlockedStageNumber = serializer.SerializeAttribute<int>("TechnologyStageUnlockedStageNumber", this.technologyStageUnlockedStageNumber);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.technologyStageUnlockedName = serializer.SerializeElement<StaticString>("TechnologyStageUnlockedName", this.technologyStageUnlockedName);
		this.technologyStageUnlockedQuadrantName = serializer.SerializeElement<StaticString>("TechnologyStageUnlockedQuadrantName", this.technologyStageUnlockedQuadrantName);
	}
}
