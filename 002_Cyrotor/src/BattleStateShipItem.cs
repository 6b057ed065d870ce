/*
 * Holds several GUI elements: a ship icon for the battle state view, a buyout button's fields, an
 * election candidate card, and chat lines and tabs. Each element keeps its data in fields or
 * properties set by Setup or Bind. It refreshes its widgets from that data and clears it on
 * Release or Unbind. Clicks and toggles are forwarded by Unity SendMessage to the battle screen
 * window or to a client object. Chat lines color text by message type and sender. Chat tabs set
 * message filters and show only when CanShow allows it.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

public class BattleStateShipItem : GuiBehaviour
{
	[SerializeField]
	public AgePrimitiveImage OutlineImage;

	[SerializeField]
	public AgePrimitiveImage FillingImage;

	[SerializeField]
	public AgePrimitiveImage ExplosionAnimation;

	[SerializeField]
	public AgeControlToggle SelectionToggle;

	[SerializeField]
	public AgePrimitiveImage SelectionCorners;

	[SerializeField]
	public AgeTooltip Tooltip;

	private bool isEnemySide;

	/// <summary>
	/// Base icon sizes keyed by ship size, filled in Awake; Setup multiplies them by the current
	/// upscale factor.
	/// </summary>
	private Dictionary<StaticString, Vector2> shipDimensionsBySize = new Dictionary<StaticString, Vector2>();

	public GuiBattleShip GuiBattleShip
	{
		get;
		private set;
	}

	public void Setup(GuiBattleShip guiBattleShip)
	{
		GuiBattleShip = guiBattleShip;
		// Outline, filling and explosion images all come from the ship's role, and all three are
		// flipped horizontally on the enemy side.
		OutlineImage.Image = Gui.GetTexture(GuiBattleShip.Role, Gui.ImageSize.Medium);
		FillingImage.Image = Gui.GetTexture(GuiBattleShip.Role, Gui.ImageSize.SmallInverted);
		ExplosionAnimation.Image = Gui.GetTexture(GuiBattleShip.Role, Gui.ImageSize.SmallInverted);
		isEnemySide = GuiBattleShip.Empire != Gui.PlayerEmpire;
		OutlineImage.FlipHorizontal = isEnemySide;
		FillingImage.FlipHorizontal = isEnemySide;
		ExplosionAnimation.FlipHorizontal = isEnemySide;
		// The tooltip anchors to the right of player ships and to the left of enemy ships.
		base.AgeTransform.AgeTooltip.AnchorMode = ((!isEnemySide) ? AgeTooltipAnchorMode.RightMiddle : AgeTooltipAnchorMode.LeftMiddle);
		ExplosionAnimation.AgeTransform.ResetAllModifiers(true, false, true);
		// A ship size other than the four keys added in Awake makes this dictionary lookup throw.
		base.AgeTransform.Width = shipDimensionsBySize[GuiBattleShip.Size].x * AgeUtils.CurrentUpscaleFactor();
		base.AgeTransform.Height = shipDimensionsBySize[GuiBattleShip.Size].y * AgeUtils.CurrentUpscaleFactor();
		Tooltip.Class = "Ship";
		Tooltip.Content = GuiBattleShip.Name;
		Tooltip.Target = GuiBattleShip;
		Refresh();
	}

	public void Release()
	{
		// After release, Refresh only logs a warning until Setup is called again.
		Tooltip.ReleaseData();
		GuiBattleShip = null;
	}

	public void Refresh()
	{
		if (GuiBattleShip == null)
		{
			Gui.LogWarning("Trying to refresh an unbound BattleStateShipItem.");
		}
		else
		{
			// In scan view every image uses the side color; otherwise the ship's own color is
			// used.
			if (Gui.GuiGameWindowService.IsInScanView)
			{
				Color tintColor = ((!isEnemySide) ? Gui.GetColor(new StaticString("ColorBattlePlayerSide")) : Gui.GetColor(new StaticString("ColorBattleEnemySide")));
				OutlineImage.TintColor = tintColor;
				FillingImage.TintColor = tintColor;
				SelectionCorners.TintColor = tintColor;
			}
			else
			{
				OutlineImage.TintColor = GuiBattleShip.Color;
				FillingImage.TintColor = GuiBattleShip.Color;
				SelectionCorners.TintColor = GuiBattleShip.Color;
			}
			if (GuiBattleShip.ShipData.Status == EncounterEntityStatus.Alive)
			{
				base.AgeTransform.Enable = true;
				SelectionToggle.State = false;
				OutlineImage.AgeTransform.Enable = true;
				// Filling opacity follows health: full health gives 0.9, half gives 0.5 and zero
				// gives 0.1, so a living ship's filling never fully disappears.
				FillingImage.AgeTransform.Alpha = 0.1f + 0.8f * GuiBattleShip.Health / GuiBattleShip.MaximumHealth;
			}
			else
			{
				// Ships that are not alive are disabled and their filling made transparent.
				base.AgeTransform.Enable = false;
				OutlineImage.AgeTransform.Enable = false;
				FillingImage.AgeTransform.Alpha = 0f;
			}
		}
	}

	public void StartDestroyAnimation()
	{
		// Plays the explosion modifiers that Setup reset.
		ExplosionAnimation.AgeTransform.StartAllModifiers(true, false);
	}

	protected override void Awake()
	{
		base.Awake();
		// Medium ships are twice as wide as small ones; large ships and motherships share one
		// size.
		shipDimensionsBySize.Add(new StaticString("ShipSizeSmall"), new Vector2(18f, 18f));
		shipDimensionsBySize.Add(new StaticString("ShipSizeMedium"), new Vector2(36f, 18f));
		shipDimensionsBySize.Add(new StaticString("ShipSizeLarge"), new Vector2(48f, 24f));
		shipDimensionsBySize.Add(new StaticString("ShipSizeMothership"), new Vector2(48f, 24f));
	}

	private void OnClickCb(GameObject obj = null)
	{
		// Forwards the click by Unity SendMessage to the battle screen window, when one is found,
		// with this item as the argument.
		BattleScreen window = Gui.GuiService.GetWindow<BattleScreen>(true);
		if (window != null)
		{
			window.SendMessage("OnBattleStateShipItemClicked", this);
		}
	}
}
/// <summary>
/// Only serialized fields: the resource spent, the cost label and a tooltip.
/// </summary>
public class BuyoutButton : GuiBehaviour
{
	public enum ResourceType
	{
		Money,
		EmpirePoint
	}

	[SerializeField]
	public ResourceType Resource;

	[SerializeField]
	public AgePrimitiveLabel CostLabel;

	[SerializeField]
	public AgeTooltip Tooltip;
}
public class CandidateCard : SenatorBaseCard
{
	[SerializeField]
	public AgeControlToggle Toggle;

	[SerializeField]
	public AgePrimitiveLabel NameLabel;

	[SerializeField]
	public AgePrimitiveLabel SurveySupportLabel;

	[SerializeField]
	public GuiHighlightShapeTarget HighlightTarget;

	/// <summary>
	/// Object that receives OnToggleCandidateCard when the toggle fires.
	/// </summary>
	private GameObject client;

	public ElectionResult.CandidateData CandidateData
	{
		get;
		private set;
	}

	public Senate Senate
	{
		get;
		private set;
	}

	public void Bind(Senate senate, PoliticsDefinition politicsDefinition, GameObject client)
	{
		// Binds the base card to the politics wrapper found by name, then stores the senate and
		// client; CandidateData is cleared, not set, and the highlight target is registered only
		// when a wrapper was found.
		Bind(Gui.GuiWrapperProviderService.GetGuiPolitics(politicsDefinition.Name));
		CandidateData = null;
		this.client = client;
		Senate = senate;
		if (GuiPolitics != null)
		{
			HighlightTarget.Specify(GuiPolitics.Name);
		}
	}

	public override void Unbind()
	{
		Senate = null;
		CandidateData = null;
		client = null;
		HighlightTarget.Unregister();
		base.Unbind();
	}

	public override void Refresh()
	{
		base.Refresh();
		if (RepresentativeGuiHero != null)
		{
			NameLabel.Text = RepresentativeGuiHero.Title;
		}
		else
		{
			// Falls back to a localization key when the politics has no representative hero.
			NameLabel.Text = "%ElectionPoliticsTitle";
		}
		float value = 0f;
		// Refresh needs Senate and GuiPolitics bound. With no survey snapshot, or no score for
		// this politics in it, the support label is left empty.
		if (Senate.LastSurveySnapshot == null || !Senate.LastSurveySnapshot.TryGetScoreByPolitics(GuiPolitics.PoliticsDefinition.Name, out value))
		{
			Gui.LogWarning("This election is held without any Survey before.");
			SurveySupportLabel.Text = string.Empty;
		}
		else
		{
			SurveySupportLabel.Text = Gui.Localize("%ElectionSurveyScoreTitle", value.ToString(0, true, false));
		}
	}

	private void OnToggleCb(GameObject obj = null)
	{
		if (client != null)
		{
			client.SendMessage("OnToggleCandidateCard", this);
		}
	}
}
public class ChatLine : GuiPanel
{
	public const float DefaultCharDisplaySpeed = 20f;

	[SerializeField]
	public AgePrimitiveLabel MessageLabel;

	[SerializeField]
	public AgeModifierTypewriter TypewriterModifier;

	[SerializeField]
	public AgeModifierSet AlphaModifierSet;

	private ChatMessage chatMessage;

	/// <summary>
	/// Position in the cleaned text where the message begins, right after the sender prefix;
	/// AnimateNewText starts typing there.
	/// </summary>
	private int messageStartPosition;

	private System.Text.StringBuilder cleanText = new System.Text.StringBuilder();

	private AgeModifierItem privateAlphaModifierItem;

	public Alliance AllianceMessage
	{
		get;
		set;
	}

	public ChatMessage ChatMessage => chatMessage;

	public float TimeSinceCreation
	{
		get
		{
			if (chatMessage != null)
			{
				// Seconds since the message's time, measured against Time.time; zero when no
				// message is bound.
				return Time.time - chatMessage.Time;
			}
			return 0f;
		}
	}

	public bool ForceOld
	{
		get;
		set;
	}

	public AgeModifierItem AlphaModifierItem
	{
		get
		{
			if (privateAlphaModifierItem == null)
			{
				// Looked up on first use and cached afterwards.
				privateAlphaModifierItem = AlphaModifierSet.GetModifierItem("AgeTransform", "Alpha");
				Gui.AssertNotNull(privateAlphaModifierItem);
			}
			return privateAlphaModifierItem;
		}
	}

	public void Bind(ChatMessage chatMessage, ILobbySlotProvider lobbySlotProvider)
	{
		this.chatMessage = chatMessage;
		ForceOld = false;
		IPlayerRepositoryService playerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerRepositoryService>();
		IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
		// The sender's alliance is found through the player matched to the sender. AllianceMessage
		// is assigned only when an alliance is found, so otherwise it keeps whatever an earlier
		// binding left.
		if (playerRepositoryService != null && allianceRepositoryService != null && this.chatMessage.From != null)
		{
			Player playerBySteamID = playerRepositoryService.GetPlayerBySteamID(this.chatMessage.From);
			if (playerBySteamID != null)
			{
				Alliance alliance = allianceRepositoryService.FindAllianceOf(playerBySteamID.Empire);
				if (alliance != null)
				{
					AllianceMessage = alliance;
				}
			}
		}
		Refresh();
	}

	public void Unbind()
	{
		MessageLabel.Text = string.Empty;
		chatMessage = null;
		ForceOld = false;
	}

	public void AnimateNewText()
	{
		// Only the text after the sender prefix types out, at a speed of 20, the same value as
		// DefaultCharDisplaySpeed.
		TypewriterModifier.SetupModifier(MessageLabel.Text, messageStartPosition, 20f);
		TypewriterModifier.StartAnimation();
	}

	protected override void Refresh()
	{
		Gui.AssertNotNull(chatMessage);
		string senderPrefix = string.Empty;
		string messageText = string.Empty;
		Color color = Color.white;
		// The first matching flag picks the color, in this order: system, global, whisper,
		// alliance, party; a message with none of them stays white.
		if ((chatMessage.Option & ChatMessageOption.TypeSystem) == ChatMessageOption.TypeSystem)
		{
			color = Gui.GetColor(new StaticString("ChatSystem"));
		}
		else if ((chatMessage.Option & ChatMessageOption.RecipientGlobal) == ChatMessageOption.RecipientGlobal)
		{
			color = Gui.GetColor(new StaticString("ChatNormal"));
		}
		else if ((chatMessage.Option & ChatMessageOption.RecipientWhisper) == ChatMessageOption.RecipientWhisper)
		{
			color = Gui.GetColor(new StaticString("ChatWhisper"));
		}
		else if ((chatMessage.Option & ChatMessageOption.RecipientAlliance) == ChatMessageOption.RecipientAlliance)
		{
			color = Gui.GetColor(new StaticString("ChatAlliance"));
		}
		else if ((chatMessage.Option & ChatMessageOption.RecipientParty) == ChatMessageOption.RecipientParty)
		{
			color = Gui.GetColor(new StaticString("ChatParty"));
		}
		if ((chatMessage.Option & ChatMessageOption.TypeSystem) == ChatMessageOption.TypeSystem)
		{
			// System messages get no sender prefix.
			senderPrefix = string.Empty;
			messageText = Gui.ColorizeText(chatMessage.Text, color);
		}
		else
		{
			// The player color index wraps around the empire color list: index 9 with 8 colors
			// uses color 1.
			senderPrefix = Gui.ColorizeText($"[{chatMessage.PlayerName}]", Gui.GuiService.EmpireColors[chatMessage.PlayerColorIndex % Gui.GuiService.EmpireColors.Count]);
			messageText = Gui.ColorizeText(chatMessage.Text, color);
		}
		Gui.Assert(!string.IsNullOrEmpty(messageText) && !string.IsNullOrEmpty(messageText));
		// A non-breaking space joins the prefix and the message.
		MessageLabel.Text = senderPrefix + "\u00a0" + messageText;
		// The prefix is cleaned into cleanText, and its length becomes the typewriter start
		// position.
		AgeUtils.CleanLine(senderPrefix, ref cleanText);
		messageStartPosition = cleanText.Length;
		// Line height is the label's height plus its top and bottom pixel margins.
		base.AgeTransform.Height = MessageLabel.AgeTransform.Height + (float)MessageLabel.AgeTransform.PixelMarginTop + (float)MessageLabel.AgeTransform.PixelMarginBottom;
	}
}
public class ChatTab : GuiPanel
{
	[SerializeField]
	public AgePrimitiveLabel TabTitle;

	[SerializeField]
	public AgePrimitiveImage BorderImage;

	[SerializeField]
	public AgePrimitiveImage NotificationImage;

	[SerializeField]
	public AgeControlToggle TabToggle;

	protected ChatMessageOption messageFilters;

	protected InGameChatPanel inGameChatPanel;

	public bool CanShowTab => CanShow();

	public ChatMessageOption MessageFilters => messageFilters;

	public virtual void Bind(InGameChatPanel chatPanel, ILobbySlotProvider lobbySlotProvider)
	{
		// The default tab shows global and whisper messages; subclasses may replace the filters
		// after calling this.
		messageFilters = ChatMessageOption.RecipientGlobal | ChatMessageOption.RecipientWhisper;
		inGameChatPanel = chatPanel;
		Refresh();
		ToggleImageNotificationVisibility(visibility: false);
	}

	public virtual void Unbind()
	{
		inGameChatPanel = null;
		messageFilters = ChatMessageOption.None;
	}

	public void ToggleImageNotificationVisibility(bool visibility)
	{
		if (NotificationImage.Visible != visibility)
		{
			NotificationImage.Visible = visibility;
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		// When CanShow is false the base show is skipped, so the tab does not appear.
		if (CanShow())
		{
			base.OnBeginShow(instant);
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
	}

	protected virtual bool CanShow()
	{
		return true;
	}

	protected override void Refresh()
	{
		base.Refresh();
	}

	private void OnTabCb()
	{
		// Focus is cleared first, then handed to the chat panel.
		AgeManager.Instance.FocusedControl = null;
		inGameChatPanel.SetFocus();
	}
}
public class ChatTabAlliance : ChatTab
{
	private IAllianceRepositoryService allianceService;

	public override void Bind(InGameChatPanel chatPanel, ILobbySlotProvider lobbySlotProvider)
	{
		base.Bind(chatPanel, lobbySlotProvider);
		// Replaces the filters set by the base Bind with alliance and whisper messages.
		messageFilters = ChatMessageOption.RecipientAlliance | ChatMessageOption.RecipientWhisper;
		allianceService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
	}

	public override void Unbind()
	{
		base.Unbind();
		allianceService = null;
	}

	protected override bool CanShow()
	{
		// Looks the service up on each call rather than using the stored field; the tab can show
		// only when the player's empire belongs to an alliance, and never when the service is
		// missing.
		IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
		if (allianceRepositoryService != null)
		{
			return allianceRepositoryService.FindAllianceOf(Gui.PlayerEmpire) != null;
		}
		return false;
	}
}
