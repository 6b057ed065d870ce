/*
 * Reports that a minigame objective was secured. Bind stores the objective's node position, winner
 * and minigame name; only these are serialized, and the GameNode is looked up from the position on
 * demand. Title, description, icon and image all put the minigame name and winner into templates
 * with string.Format first. After that, localization adds the node's name, or the texture is
 * loaded by the formatted path.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class NotificationMinigameObjectiveSecured : GuiNotification
{
	public NotificationMinigameObjectiveSecured()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public StaticString MinigameName { get; private set; }

	public StaticString Winner { get; private set; }

	public GameNode GameNode
	{
		get
		{
			// Resolved lazily through the positioning service, so a deserialized notification that
			// only has nodePosition can still reach its node.
			if (this.gameNode == null)
			{
				IPositioningService positioningService = Services.GetService<IPositioningService>();
				Game.AssertNotNull(positioningService);

				this.gameNode = positioningService.GetGameNode(this.nodePosition);
			}

			return this.gameNode;
		}
	}

	public override bool HasLocation
	{
		get
		{
			return true;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}

		EventMinigameObjectiveSecured eventMinigameObjectiveSecured = gameEvent as EventMinigameObjectiveSecured;
		if (eventMinigameObjectiveSecured == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}

		this.nodePosition = eventMinigameObjectiveSecured.Objective.GameNode.NodePosition;
		this.Winner = eventMinigameObjectiveSecured.Objective.Winner;
        this.MinigameName = eventMinigameObjectiveSecured.Objective.Minigame.MinigameDefinition.Name;
		return true;
	}

	public override string GetTitle()
	{
		// Two-stage formatting: string.Format fills placeholders 0 and 1 with the minigame name
		// and winner, then Gui.Localize receives the node's localized name; string.Format throws
		// FormatException if the base title uses an index above 1.
		string text = string.Format(base.GetTitle(), this.MinigameName, this.Winner);

        return Gui.Localize(text, new object[] { this.GameNode.LocalizedName });
	}

	public override string GetDescription()
	{
		string text = string.Format(base.GetDescription(), this.MinigameName, this.Winner);

        return Gui.Localize(text, new object[] { this.GameNode.LocalizedName });
    }

	public override Texture2D GetIcon(StaticString imageSize)
	{
        // The icon entry for the requested size is used as a format pattern, so each
        // name-and-winner pair maps to its own dynamic texture.
        string texture = string.Format(this.GuiElement.Icons[imageSize], this.MinigameName, this.Winner);

		return AgeManager.Instance.FindDynamicTexture(texture, false, false);
	}

	public override Texture2D GetImage()
	{
        string texture = string.Format(this.GuiElement.Icons[Gui.ImageSize.Large], this.MinigameName, this.Winner);

        return AgeManager.Instance.FindDynamicTexture(texture, false, false);
	}

	public override void ShowLocation()
	{
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.GameNode);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		this.nodePosition = serializer.SerializeAttribute<NodePosition>("NodePosition", this.nodePosition);
		this.Winner = serializer.SerializeAttribute("Winner", this.Winner);
        this.MinigameName = serializer.SerializeAttribute("MinigameName", this.MinigameName);
	}

	private GameNode gameNode;

	private NodePosition nodePosition;
}
