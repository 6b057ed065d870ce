/*
 * Runs one notification window for three kinds of diplomatic notification: contract state changes,
 * a first meeting with a major empire, and mood messages. On each show all three begin-show
 * handlers run, and each acts only when the current notification is its type. The matching handler
 * stores that notification, the player's empire, the other empire and a localized message. The
 * shared Refresh then reruns the per-type refreshes, rebuilds the portrait, relation icon,
 * attitude label and message, and sets the contract buttons last. Answer buttons post a contract
 * state order and dismiss, and attitude changes refresh the mood circle while the window is shown.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class DiplomaticInteractionNotificationWindow : NotificationWindow
{
	public NegotiationContributionPanel ContributionPanel;

	public AgeTransform DefyButton;

	public AgeTransform ComplyButton;

	public AgeTransform AcceptButton;

	public AgeTransform RefuseButton;

	public AgeTransform CounterOfferButton;

	public AnimatedPortraitDisplay PortraitDisplay;

	public AgePrimitiveImage DiplomaticStatusIcon;

	public AgePrimitiveLabel AttitudeLabel;

	public AgePrimitiveLabel MoodMessageLabel;

	public AgeControlToggle EmpireInfoToggle;

	public NegotiationEmpireInfoPanel EmpireInfoPanel;

	private DiplomaticRelation diplomaticRelation;

	/// <summary>
	/// Start delay in seconds for the next typewriter animation; reset to zero on each show and
	/// advanced by increment each time ConfigureModifier runs.
	/// </summary>
	private float delay;

	/// <summary>
	/// Step added to delay per configured label, so a first label starts at 0 and a second one at
	/// 0.2.
	/// </summary>
	private float increment = 0.2f;

	private NotificationDiplomaticContractStateChange NotificationDiplomaticContractStateChange { get; set; }

	/// <summary>
	/// Asserts that both the stored notification and its contract exist before returning the
	/// contract, so it may only be read after a contract notification has been stored.
	/// </summary>
	private DiplomaticContract Contract
	{
		get
		{
			Gui.AssertNotNull(this.NotificationDiplomaticContractStateChange);
			Gui.AssertNotNull(this.NotificationDiplomaticContractStateChange.DiplomaticContract);
			return this.NotificationDiplomaticContractStateChange.DiplomaticContract;
		}
	}

	private NotificationMajorEmpireMet NotificationMajorEmpireMet { get; set; }

	private NotificationDiplomaticMoodMessage NotificationDiplomaticMoodMessage { get; set; }

	private GuiEmpire MyGuiEmpire { get; set; }

	private GuiEmpire HisGuiEmpire { get; set; }

	/// <summary>
	/// Swapping the relation moves the AttitudeChange handler from the old relation to the new one,
	/// so only one relation drives RefreshMoodCircle at a time; assigning null, as OnEndHide does,
	/// only detaches.
	/// </summary>
	private DiplomaticRelation DiplomaticRelation
	{
		get
		{
			return this.diplomaticRelation;
		}
		set
		{
			if (this.diplomaticRelation != null)
			{
				this.diplomaticRelation.AttitudeChange -= this.DiplomaticRelation_AttitudeChange;
			}
			this.diplomaticRelation = value;
			if (this.diplomaticRelation != null)
			{
				this.diplomaticRelation.AttitudeChange += this.DiplomaticRelation_AttitudeChange;
			}
		}
	}

	private string LocalizedMoodMessage { get; set; }

	private void ContractStateChange_OnBeginShow(bool instant)
	{
		// Any other notification type unbinds the contribution panel, so it keeps no contract from
		// an earlier show.
		if (!(this.GuiNotification is NotificationDiplomaticContractStateChange))
		{
			this.ContributionPanel.Unbind();
			return;
		}

		this.NotificationDiplomaticContractStateChange = this.GuiNotification as NotificationDiplomaticContractStateChange;
		Gui.Assert(this.NotificationDiplomaticContractStateChange != null);
		GuiDiplomaticTerm mainTerm = this.GetMainGuiDiplomaticTerm();
		this.MyGuiEmpire = Gui.PlayerGuiEmpire;
		// The other empire is whichever side's GUID differs from the player's: if the player
		// proposed, it is the receiver, otherwise the proposer.
		Empire otherEmpire = (this.MyGuiEmpire.Empire.GUID == this.Contract.EmpireWhichProposes.GUID) ? this.Contract.EmpireWhichReceives : this.Contract.EmpireWhichProposes;
		this.HisGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(otherEmpire);
		Gui.AssertNotNull(this.MyGuiEmpire);
		Gui.AssertNotNull(this.HisGuiEmpire);
		this.ContributionPanel.Bind(null, this.MyGuiEmpire, this.HisGuiEmpire, this.Contract, false);

		// Builds a localization key from this prefix, e.g. a gift proposed by the other empire
		// with faction name Kin gives %DiplomaticInteractionGiftSenderKin; for ignored and gift
		// contracts the fallback key equals the key.
		string messageKey = "%DiplomaticInteraction";
		string fallbackKey = null;
		if (this.Contract.State == DiplomaticContractState.Ignored)
		{
			messageKey = messageKey + this.Contract.State.ToString() + this.HisGuiEmpire.InitialFactionNameSimple;
			fallbackKey = messageKey;
		}
		else if (this.Contract.IsGift)
		{
			messageKey += "Gift";
			messageKey += (this.HisGuiEmpire.Empire.GUID == this.Contract.EmpireWhichProposes.GUID) ? "Sender" : "Receiver";
			messageKey += this.HisGuiEmpire.InitialFactionNameSimple;
			fallbackKey = messageKey;
		}
		else
		{
			// Other contracts use the main term's generic format name, or its Name when that is
			// empty, then append the term's quote format to the key and its fallback quote format
			// to the fallback key.
			string termName = string.IsNullOrEmpty(mainTerm.GenericFormatName) ? mainTerm.Name.ToString() : mainTerm.GenericFormatName;
			messageKey += termName;
			fallbackKey = messageKey;
			messageKey += this.FormatQuote(mainTerm.QuoteFormat);
			fallbackKey += this.FormatQuote(mainTerm.FallbackQuoteFormat);
		}

		ILocalizationService localizationService = Services.GetService<ILocalizationService>();
		// The fallback key is localized first and passed in along with the primary key.
		this.LocalizedMoodMessage = localizationService.Localize(messageKey, Gui.Localize(fallbackKey), null);

		// The relation change sound is sent only while the notification is unread; the three
		// definition casts run in order, so a later match replaces an earlier reference.
		if (!this.GuiNotification.AlreadyRead)
		{
			string relationStateReference = null;
			DiplomaticTermDeclareWarDefinition declareWarDefinition = mainTerm.Term.Definition as DiplomaticTermDeclareWarDefinition;
			if (declareWarDefinition != null)
			{
				relationStateReference = (string)declareWarDefinition.DiplomaticRelationStateReference;
			}
			DiplomaticTermDiplomaticRelationStateDefinition relationStateDefinition = mainTerm.Term.Definition as DiplomaticTermDiplomaticRelationStateDefinition;
			if (relationStateDefinition != null)
			{
				relationStateReference = (string)relationStateDefinition.DiplomaticRelationStateReference;
			}
			DiplomaticTermAllianceDefinition allianceDefinition = mainTerm.Term.Definition as DiplomaticTermAllianceDefinition;
			if (allianceDefinition != null)
			{
				relationStateReference = (string)allianceDefinition.DiplomaticRelationStateReference;
			}
			if (relationStateReference != null)
			{
				IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
				if (audioModulesService != null)
				{
					audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.NotificationDiplomaticRelationChange, new object[] { relationStateReference });
				}
			}
		}
	}

	private void ContractStateChange_OnEndHide()
	{
		this.ContributionPanel.Unbind();
	}

	private void ContractStateChange_Refresh()
	{
		if (this.GuiNotification is NotificationDiplomaticContractStateChange)
		{
			this.NotificationDiplomaticContractStateChange = this.GuiNotification as NotificationDiplomaticContractStateChange;
			Gui.Assert(this.NotificationDiplomaticContractStateChange != null);
			this.ContributionPanel.RefreshNow();
		}
	}

	private void ContractStateChange_RefreshButtons()
	{
		if (!(this.GuiNotification is NotificationDiplomaticContractStateChange))
		{
			this.AcceptButton.Visible = false;
			this.RefuseButton.Visible = false;
			this.CounterOfferButton.Visible = false;
			this.ComplyButton.Visible = false;
			this.DefyButton.Visible = false;
			return;
		}

		// A pending proposal hides minimize and dismiss so the player must answer with accept,
		// refuse or, against an empire not controlled by AI, counter offer.
		if (this.Contract.State == DiplomaticContractState.Proposed)
		{
			this.MinimizeButton.Visible = false;
			this.DismissButton.Visible = false;
			this.AcceptButton.Visible = true;
			this.RefuseButton.Visible = true;
			this.CounterOfferButton.Visible = !this.HisGuiEmpire.Empire.IsControlledByAI;
			this.ComplyButton.Visible = false;
			this.DefyButton.Visible = false;
			// Accept is enabled only when the contract can move to Signed with option 0; otherwise
			// its tooltip carries the ContractNoLongerValid failure text.
			if (this.Contract.IsTransitionPossible(DiplomaticContractState.Signed, 0))
			{
				this.AcceptButton.Enable = true;
				this.AcceptButton.AgeTooltip.Content = "%NotificationDiplomaticContractAcceptDescription";
			}
			else
			{
				this.AcceptButton.Enable = false;
				this.AcceptButton.AgeTooltip.Content = Gui.FormatFailure("%NotificationDiplomaticContractAcceptDescription", (string)FailureFlags.ContractNoLongerValid, null, null, null);
			}
		}
		else
		{
			// Any state other than Proposed restores minimize and dismiss and hides every answer
			// button.
			this.MinimizeButton.Visible = true;
			this.DismissButton.Visible = true;
			this.AcceptButton.Visible = false;
			this.RefuseButton.Visible = false;
			this.CounterOfferButton.Visible = false;
			this.ComplyButton.Visible = false;
			this.DefyButton.Visible = false;
		}
	}

	/// <summary>
	/// Wraps every term of the contract's selected option and returns the one FindLowest picks by
	/// Priority; the message key and the relation sound both come from this term.
	/// </summary>
	private GuiDiplomaticTerm GetMainGuiDiplomaticTerm()
	{
		Gui.AssertNotNull(this.Contract);
		ReadOnlyCollection<DiplomaticTerm> terms = this.Contract.Options[this.Contract.SelectedOptionIndex].Terms;
		List<GuiDiplomaticTerm> guiTerms = new List<GuiDiplomaticTerm>();
		for (int index = 0; index < terms.Count; index++)
		{
			guiTerms.Add(new GuiDiplomaticTerm(terms[index], null));
		}
		return ListExtension.FindLowest<GuiDiplomaticTerm>(guiTerms, term => term.Priority, null);
	}

	/// <summary>
	/// Fills the placeholders in a quote format: with a previous state whose text is
	/// DiplomaticRelationStateWar, a Signed contract and the other empire as proposer,
	/// $(PreviousRelationState)$(ContractState)$(SenderOrReceiver) becomes WarSignedSender, and
	/// $(AIContext) is always removed.
	/// </summary>
	private string FormatQuote(string format)
	{
		string previousState = this.NotificationDiplomaticContractStateChange.PreviousState.ToString().Replace("DiplomaticRelationState", string.Empty);
		string senderOrReceiver = (this.HisGuiEmpire.Empire.GUID == this.Contract.EmpireWhichProposes.GUID) ? "Sender" : "Receiver";
		return format
			.Replace("$(PreviousRelationState)", previousState)
			.Replace("$(ContractState)", this.Contract.State.ToString())
			.Replace("$(SenderOrReceiver)", senderOrReceiver)
			.Replace("$(Affinity)", this.HisGuiEmpire.InitialFactionNameSimple)
			.Replace("$(AIContext)", string.Empty);
	}

	/// <summary>
	/// Posts an order asking for the contract to enter the given state with the given option index,
	/// marks the notification force-dismissable, then dismisses the window; accept, refuse and
	/// comply use option 0, a confirmed defy signs option 1.
	/// </summary>
	private void PostContractStateAndDismiss(DiplomaticContractState state, int option)
	{
		Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractState(this.NotificationDiplomaticContractStateChange.DiplomaticContract, state, option);
		Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		this.NotificationDiplomaticContractStateChange.CanForceDismiss = true;
		this.OnDismissCb(null);
	}

	private void OnAcceptCb(GameObject obj)
	{
		this.PostContractStateAndDismiss(DiplomaticContractState.Signed, 0);
	}

	private void OnRefuseCb(GameObject obj)
	{
		this.PostContractStateAndDismiss(DiplomaticContractState.Refused, 0);
	}

	private void OnComplyCb(GameObject obj)
	{
		this.PostContractStateAndDismiss(DiplomaticContractState.Signed, 0);
	}

	/// <summary>
	/// Defy only asks for confirmation here; OnConfirmDefy posts the order when the player picks
	/// Ok, and any other result leaves the contract untouched.
	/// </summary>
	private void OnDefyCb(GameObject obj)
	{
		Gui.GuiService.ShowMessage(Gui.Localize("%NotificationDiplomaticDemandDefyConfirmation"), MessageBoxType.IMPORTANT, this.OnConfirmDefy, "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
	}

	private void OnConfirmDefy(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			this.PostContractStateAndDismiss(DiplomaticContractState.Signed, 1);
		}
	}

	/// <summary>
	/// Opens the negotiation window bound to both empires and this notification, prefilled from
	/// option 0's terms with the receiver's empire point investment passed before the proposer's,
	/// then marks the notification force-dismissable and toggles it off instead of dismissing it.
	/// </summary>
	private void OnCounterOfferCb(GameObject obj = null)
	{
		NegotiationModalWindow negotiationWindow = Gui.GuiService.GetWindow<NegotiationModalWindow>(true);
		negotiationWindow.Bind(this.MyGuiEmpire, this.HisGuiEmpire, this.NotificationDiplomaticContractStateChange);
		negotiationWindow.PreFillTermsFromOtherContract(this.Contract.Options[0].Terms, this.Contract.EmpireWhichReceivesEmpirePointInvestment, this.Contract.EmpireWhichProposesEmpirePointInvestment);
		Gui.GuiService.ShowWindow(negotiationWindow, false);
		this.NotificationDiplomaticContractStateChange.CanForceDismiss = true;
		Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
	}

	/// <summary>
	/// Uses the faction-specific greeting key, e.g. %DiplomaticInteractionGreetingsKin, and sends
	/// the meeting sound with the other empire only while the notification is unread.
	/// </summary>
	private void MajorEmpireMet_OnBeginShow(bool instant)
	{
		if (!(this.GuiNotification is NotificationMajorEmpireMet))
		{
			return;
		}

		this.NotificationMajorEmpireMet = this.GuiNotification as NotificationMajorEmpireMet;
		Gui.Assert(this.NotificationMajorEmpireMet != null);
		this.MyGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(Gui.PlayerEmpire);
		this.HisGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.NotificationMajorEmpireMet.OtherEmpire);
		this.LocalizedMoodMessage = Gui.Localize("%DiplomaticInteractionGreetings" + this.HisGuiEmpire.InitialFactionNameSimple);
		if (!this.GuiNotification.AlreadyRead)
		{
			IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
			if (audioModulesService != null)
			{
				audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.NotificationMajorEmpireMet, new object[] { this.NotificationMajorEmpireMet.OtherEmpire });
			}
		}
	}

	private void MajorEmpireMet_Refresh()
	{
		if (this.GuiNotification is NotificationMajorEmpireMet)
		{
			this.NotificationMajorEmpireMet = this.GuiNotification as NotificationMajorEmpireMet;
			Gui.Assert(this.NotificationMajorEmpireMet != null);
		}
	}

	private void MoodMessage_OnBeginShow(bool instant)
	{
		if (!(this.GuiNotification is NotificationDiplomaticMoodMessage))
		{
			return;
		}

		this.NotificationDiplomaticMoodMessage = this.GuiNotification as NotificationDiplomaticMoodMessage;
		Gui.Assert(this.NotificationDiplomaticMoodMessage != null);
		this.MyGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(Gui.PlayerEmpire);
		this.HisGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.NotificationDiplomaticMoodMessage.OtherEmpire);
		// Tries the faction-specific key first, e.g. mood Angry with faction Kin gives
		// %DiplomaticInteractionAngryKin, and falls back to the key without the faction name.
		string messageKey = "%DiplomaticInteraction" + this.NotificationDiplomaticMoodMessage.MoodMessage;
		string localized;
		if (Gui.TryLocalize(messageKey + this.HisGuiEmpire.InitialFactionNameSimple, out localized))
		{
			this.LocalizedMoodMessage = localized;
		}
		else
		{
			this.LocalizedMoodMessage = Gui.Localize(messageKey);
		}
	}

	private void MoodMessage_Refresh()
	{
		if (this.GuiNotification is NotificationDiplomaticMoodMessage)
		{
			this.NotificationDiplomaticMoodMessage = this.GuiNotification as NotificationDiplomaticMoodMessage;
			Gui.Assert(this.NotificationDiplomaticMoodMessage != null);
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Each show restarts the typewriter delays from zero.
		this.delay = 0f;
		// Each handler returns at once unless the notification matches its type; the matching one
		// sets both empires, which the panel binding and relation lookup below need.
		this.ContractStateChange_OnBeginShow(instant);
		this.MoodMessage_OnBeginShow(instant);
		this.MajorEmpireMet_OnBeginShow(instant);
		this.EmpireInfoPanel.Bind(this.HisGuiEmpire, this.MyGuiEmpire);
		DepartmentOfForeignAffairs foreignAffairs = this.HisGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
		// The relation is taken from the other empire's foreign affairs toward the player, and
		// must be set before RefreshNow because RefreshMoodCircle reads it.
		this.DiplomaticRelation = foreignAffairs.GetDiplomaticRelation(this.MyGuiEmpire.Empire);
		this.RefreshNow();
		AgeModifierTypewriter typewriter = this.MoodMessageLabel.GetComponent<AgeModifierTypewriter>();
		// The typewriter is restarted on a first show or when its earlier run did not complete;
		// otherwise it is left as it is.
		if (this.FirstShow || !typewriter.Completed)
		{
			typewriter.StartAnimation();
		}
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		// Lip sync plays only on the first show, and only when a notification and a portrait with
		// lip sync exist.
		if (this.PortraitDisplay == null || this.PortraitDisplay.Portrait == null || this.PortraitDisplay.Portrait.LipSync == null || this.GuiNotification == null || !this.FirstShow)
		{
			return;
		}

		DiplomaticDialogueType dialogueType = DiplomaticDialogueType.None;
		DiplomaticLipSyncAttitudeType attitudeType = DiplomaticLipSyncAttitudeType.Unset;
		if (this.GuiNotification is NotificationDiplomaticMoodMessage)
		{
			dialogueType = DiplomaticDialogueType.Mood;
		}
		else if (this.GuiNotification is NotificationMajorEmpireMet)
		{
			dialogueType = DiplomaticDialogueType.OneTimeGreeting;
			attitudeType = DiplomaticLipSyncAttitudeType.Warm;
		}
		else if (this.NotificationDiplomaticContractStateChange != null && this.NotificationDiplomaticContractStateChange.DiplomaticContract != null)
		{
			DiplomaticContract contract = this.NotificationDiplomaticContractStateChange.DiplomaticContract;
			switch (contract.GetPropositionMethod())
			{
			case DiplomaticContract.PropositionMethod.Negotiation:
				switch (contract.State)
				{
				case DiplomaticContractState.Signed:
					dialogueType = DiplomaticDialogueType.Accepted;
					break;
				case DiplomaticContractState.Refused:
					dialogueType = DiplomaticDialogueType.Declined;
					break;
				case DiplomaticContractState.Proposed:
					dialogueType = DiplomaticDialogueType.Proposal;
					break;
				}
				break;
			case DiplomaticContract.PropositionMethod.Declaration:
				if (contract.EmpireWhichProposes == this.MyGuiEmpire.Empire)
				{
					dialogueType = DiplomaticDialogueType.DeclarationReceived;
				}
				else
				{
					dialogueType = DiplomaticDialogueType.DeclarationSent;
				}
				foreach (DiplomaticOption option in contract.Options)
				{
					foreach (DiplomaticTerm term in option.Terms)
					{
						if (term.Definition.Name == (StaticString)"IntroduceYourself")
						{
							dialogueType = DiplomaticDialogueType.Hello;
							attitudeType = DiplomaticLipSyncAttitudeType.Suspicious;
							break;
						}
					}
				}
				break;
			case DiplomaticContract.PropositionMethod.Ultimatum:
				dialogueType = DiplomaticDialogueType.Demand;
				break;
			}
		}

		if (dialogueType != DiplomaticDialogueType.None)
		{
			((DiplomaticPortraitLipSync)this.PortraitDisplay.Portrait.LipSync).PlayDialogue(dialogueType, true, false, attitudeType);
		}
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Clearing the relation detaches the attitude handler, and the toggle and panel are reset
		// so the next show starts with empire info hidden.
		this.DiplomaticRelation = null;
		this.EmpireInfoToggle.State = false;
		this.EmpireInfoPanel.Hide(true);
		this.LocalizedMoodMessage = string.Empty;
		this.ContractStateChange_OnEndHide();
		this.PortraitDisplay.Unbind();
		this.EmpireInfoPanel.Unbind();
	}

	protected override void Refresh()
	{
		// The per-type refreshes run first so the stored notifications are current, and the
		// contract button pass runs after RefreshButtons because it overrides the minimize and
		// dismiss visibility that RefreshButtons always turns on.
		base.Refresh();
		this.ContractStateChange_Refresh();
		this.MoodMessage_Refresh();
		this.MajorEmpireMet_Refresh();
		this.RefreshPortrait();
		this.RefreshMoodCircle();
		this.RefreshMoodMessage();
		this.RefreshButtons();
		this.ContractStateChange_RefreshButtons();
	}

	private void RefreshMoodCircle()
	{
		// The icon and its tooltip both come from the relation state's name, and the attitude
		// tooltip lists each annotation on its own line.
		this.DiplomaticStatusIcon.Image = Gui.GetTexture(this.DiplomaticRelation.State.Name, Gui.ImageSize.Medium, null);
		this.DiplomaticStatusIcon.AgeTransform.AgeTooltip.Content = Gui.GetLocalizedDescription(this.DiplomaticRelation.State.Name);
		this.AttitudeLabel.Text = this.HisGuiEmpire.GetLocalizedAttitudeNameWith(this.MyGuiEmpire.Empire);
		this.AttitudeLabel.AgeTransform.AgeTooltip.Content = string.Join("\n", this.HisGuiEmpire.GetLocalizedAttitudeAnnotationsWith(this.MyGuiEmpire.Empire));
	}

	private void RefreshMoodMessage()
	{
		this.MoodMessageLabel.Text = this.LocalizedMoodMessage;
		this.MoodMessageLabel.TintColor = this.HisGuiEmpire.Color;
		// The typewriter is set up only on the first show; later refreshes only change the text
		// and tint.
		if (this.FirstShow)
		{
			this.ConfigureModifier(this.MoodMessageLabel);
		}
	}

	private void RefreshPortrait()
	{
		// When the faction model loads, it is bound as an animated portrait between the player and
		// the other empire and the static notification image is hidden; otherwise the image stays
		// visible.
		GameObject model = this.HisGuiEmpire.GuiFaction.LoadModel(false);
		if (model != null)
		{
			bool animated = true;
			this.PortraitDisplay.Bind(model, null, animated, true, null, this.MyGuiEmpire.Empire, this.HisGuiEmpire.Empire);
			this.NotificationImage.AgeTransform.Visible = false;
		}
		else
		{
			this.NotificationImage.AgeTransform.Visible = true;
		}
	}

	private void RefreshButtons()
	{
		this.DismissButton.Visible = true;
		this.MinimizeButton.Visible = true;
	}

	/// <summary>
	/// Sets up the typewriter with the label's current text, so it must run after the text is set,
	/// then gives it the current delay and advances delay by increment, giving starts of 0, 0.2 and
	/// 0.4 for three calls in one show.
	/// </summary>
	private void ConfigureModifier(AgePrimitiveLabel label)
	{
		AgeModifierTypewriter typewriter = label.GetComponent<AgeModifierTypewriter>();
		typewriter.SetupModifier(label.Text, 0, 50f);
		typewriter.StartDelay = this.delay;
		this.delay += this.increment;
	}

	/// <summary>
	/// Shows or hides the empire info panel to match the toggle's state.
	/// </summary>
	private void OnEmpireInfoCb(GameObject obj = null)
	{
		if (this.EmpireInfoToggle.State)
		{
			this.EmpireInfoPanel.Show();
		}
		else
		{
			this.EmpireInfoPanel.Hide();
		}
	}

	/// <summary>
	/// Only the mood circle shows attitude, so an attitude change refreshes just that part.
	/// </summary>
	private void DiplomaticRelation_AttitudeChange(object sender, EventArgs e)
	{
		this.RefreshMoodCircle();
	}
}
#pragma warning restore 1591
