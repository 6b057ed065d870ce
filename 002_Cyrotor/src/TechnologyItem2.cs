/*
 * Draws one technology node of a research tree: a disk tinted by research state, a progress gauge,
 * its queue position, remaining turns, a cost-modifier badge and a ring of unlock icons around it.
 * Bind (tree use) or BindAsHelper (standalone use) attaches a technology and a science department.
 * Refresh then rebuilds the state from the department and the shared queue list and runs status,
 * progress, cost, animation and visibility steps in that order. UpdateVisibility then hides nodes
 * that are filtered out or off screen. Clicks go to an ITechnologyItemClient, or in helper mode by
 * SendMessage to a GameObject, and static flags shared by every item steer dragging, unlock
 * display and pulses.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using UnityEngine.UI;

public class TechnologyItem2 : GuiBehaviour
{
	/// <summary>
	/// Tooltip target for the cost badge that explains the omniscience bonus. The constructor
	/// settles Description and Descriptor once. It exits early with no descriptor when the
	/// technology has the no-omniscience tag, is already researched, or the department returns no
	/// omniscience descriptor. Otherwise it keeps the descriptor and picks the monopoly text when
	/// no empire has unlocked the technology, or the text with the unlock count out of the major
	/// empire count otherwise.
	/// </summary>
	private class OmniscienceInfo : ITitleProvider, IDescriptionProvider, IDescriptorEffectProvider
	{
		public Cyrotor.Unity.Simulation.SimulationDescriptor Descriptor { get; private set; }

		public string Description { get; private set; }

		public string Title => "%PanelFeatureOmniscienceTitle";

		public Cyrotor.StaticString DefaultClass => "ClassEmpire";

		public OmniscienceInfo(Empire empire, TechnologyDefinition technologyDefinition)
		{
			DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
			Game.AssertNotNull(departmentOfScience);
			if (technologyDefinition.Tags.Contains(ConstructibleTags.TagNoOmniscience))
			{
				Description = "%PanelFeatureOmniscienceBonusDisabledDescription";
				Descriptor = null;
				return;
			}
			int empiresTechnologyUnlocks = global::DepartmentOfScience.GetEmpiresTechnologyUnlocks(technologyDefinition.Name);
			if (departmentOfScience.GetTechnologyState(technologyDefinition) == ScienceConstructibleElement.State.Researched)
			{
				Description = Gui.Localize("%PanelFeatureOmniscienceBonusShortDescription", empiresTechnologyUnlocks, Gui.Game.MajorEmpiresCount);
				Descriptor = null;
				return;
			}
			SimulationDescriptor omniscienceDescriptor = departmentOfScience.GetOmniscienceDescriptor(technologyDefinition);
			if (omniscienceDescriptor == null)
			{
				Description = Gui.Localize("%PanelFeatureOmniscienceBonusNoneDescription", empiresTechnologyUnlocks, Gui.Game.MajorEmpiresCount);
				Descriptor = null;
				return;
			}
			Descriptor = omniscienceDescriptor;
			if (empiresTechnologyUnlocks == 0)
			{
				Description = Gui.Localize("%PanelFeatureOmniscienceBonusMonopolyShortDescription");
			}
			else
			{
				Description = Gui.Localize("%PanelFeatureOmniscienceBonusShortDescription", empiresTechnologyUnlocks, Gui.Game.MajorEmpiresCount);
			}
		}

		public string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
		{
			return Title;
		}

		/// <summary>
		/// Yields zero or one descriptor, so consumers never see a null entry.
		/// </summary>
		public IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptors()
		{
			if (Descriptor != null)
			{
				yield return Descriptor;
			}
		}
	}

	/// <summary>
	/// Same value as the literal 16 used for node width and height in SetPosition.
	/// </summary>
	public const float TechnologyNormalizedSize = 16f;

	public const float UnlockAngleSpread = 45f;

	public const float GaugeJitterAngle = 3f;

	/// <summary>
	/// Same bounds as the 0.6 and 1.25 literals RefreshCost uses to scale the cost badge.
	/// </summary>
	public const float MinGainScale = 0.6f;

	public const float MaxGainScale = 1.25f;

	/// <summary>
	/// Same 45-degree step the unlock binding callbacks use between neighbouring icons on one side.
	/// </summary>
	public const float UnlockArcAngle = 45f;

	/// <summary>
	/// Static, so the flag is shared by every item; RefreshAnims reads it to pulse the in-progress
	/// node without sound.
	/// </summary>
	public static bool ContainerNewlyShown;

	/// <summary>
	/// Shared by every item; while set, OnToggleCb undoes the click instead of acting on it.
	/// </summary>
	public static bool Dragging;

	public static readonly string TechnologyStateBackgroundPrefix = "TechnologyState2Background";

	public static readonly string TechnologyStateIconPrefix = "TechnologyState2Icon";

	/// <summary>
	/// Shared by every item; RefreshStatus and both hover callbacks skip all unlock container work
	/// when it is false.
	/// </summary>
	public static bool DisplayUnlocks = true;

	public AgePrimitiveSector MainDisk;

	public AgePrimitiveSector Hover;

	public AgeTransform MinimizedGroup;

	public AgeTransform DetailedGroup;

	public AgeControlToggle Toggle;

	public AgeTooltip Tooltip;

	public AgeTransform TitleGroup;

	public AgePrimitiveLabel TitleLabel;

	public AgeTransform FirstInQueueGroup;

	public AgeTransform PositionInQueueGroup;

	public AgePrimitiveLabel PositionInQueueLabel;

	public AgePrimitiveArc PulseCircle1;

	public AgePrimitiveArc PulseCircle2;

	public AgePrimitiveImage TechnologyImage;

	public AgePrimitiveImage MinimalTechnologyImage;

	public AgePrimitiveSector OuterCircle;

	public AgePrimitiveSector ProgressGauge;

	public AgeTransform AffinityGroup;

	public AgeTransform TopSuggestionGroup;

	public AgeTransform BottomSuggestionGroup;

	public AgePrimitiveLabel BottomSuggestionTitle;

	public AgeTooltip BottomSuggestionTooltip;

	public AgeTooltip AffinityTooltip;

	public AgePrimitiveImage AffinityIcon;

	public AgeTransform CostModifierGroup;

	public AgeTransform CostModifierReduced;

	public AgeTransform CostModifierIncreased;

	public AgeTransform TechnologyUnlocksContainer;

	public Transform TechnologyUnlockItemPrefab;

	public AgeTransform TechnologyUnlockArcsContainer;

	public Transform TechnologyUnlockArcPrefab;

	public AudioMaterial TechnologyDiscoveredAudioMaterial;

	public AgeControlHoverArea TechnologyUnlocksHover;

	public AgeTransform BlinkingFrame;

	public GuiValueObserverMultiplier ZoomMultiplier;

	public GuiHighlightBaseTarget HighlightTarget;

	public AgeTransform TurnsGroup;

	public AgePrimitiveLabel TurnsLabel;

	/// <summary>
	/// True only on the first Refresh that sees the technology as researched, because it compares
	/// against the previous TechnologyState.
	/// </summary>
	private bool newlyResearched;

	/// <summary>
	/// Index in GuiTechnologiesQueue, or -1 when the technology is not queued.
	/// </summary>
	private int positionInQueue;

	private float cost;

	private float stock;

	private bool offUnlocksNumber;

	private int leftUnlocksNumber;

	private int rightUnlocksNumber;

	/// <summary>
	/// Next angle, in degrees, for the left and right unlock icons. BindUnlocks sets them, and each
	/// binding callback uses one and moves it by 45 degrees.
	/// </summary>
	private float leftUnlockAngle;

	private float rightUnlockAngle;

	private readonly List<GuiUnlock> availableGuiUnlocks = new List<GuiUnlock>();

	private string turnValue = string.Empty;

	public ScienceConstructibleElement.State TechnologyState { get; private set; }

	public GuiTechnology2 GuiTechnology { get; private set; }

	public bool VisibleByDefinition { get; set; }

	private List<GuiTechnology2> GuiTechnologiesQueue { get; set; }

	private DepartmentOfScience DepartmentOfScience { get; set; }

	private ITechnologyItemClient Client { get; set; }

	private GameObject HelperClient { get; set; }

	/// <summary>
	/// Full tree binding. It is the only binder that sets GuiTechnologiesQueue and Client, which
	/// ComputeTechnologyState and OnToggleCb read. A node bound with BindAsHelper must therefore
	/// not go through Refresh.
	/// </summary>
	public void Bind(GuiTechnology2 guiTechnology, List<GuiTechnology2> guiTechnologiesQueue, DepartmentOfScience departmentOfScience, ITechnologyItemClient client, GuiValueController zoomController)
	{
		CommonBind(guiTechnology, departmentOfScience);
		ZoomMultiplier.Bind(zoomController);
		TechnologyUnlocksHover.GetComponent<GuiValueObserverMultiplier>().Bind(zoomController);
		DetailedGroup.GetComponent<GuiValueObserverBlender>().Bind(zoomController);
		MinimizedGroup.GetComponent<GuiValueObserverBlender>().Bind(zoomController);
		GuiTechnologiesQueue = guiTechnologiesQueue;
		Client = client;
		if (HighlightTarget != null)
		{
			HighlightTarget.FrameOverride = Client.HighlightFrameOverride;
			HighlightTarget.Specify(guiTechnology.TechnologyDefinition.Name);
		}
		BlinkingFrame.Visible = false;
	}

	/// <summary>
	/// Standalone binding. It reads the state once, routes toggles to OnToggleHelperCb, and forces
	/// the title, outer ring and unlocks (start alpha 1) visible instead of running Refresh.
	/// RefreshTurns is only called here.
	/// </summary>
	public void BindAsHelper(GuiTechnology2 guiTechnology, DepartmentOfScience departmentOfScience, GameObject client)
	{
		CommonBind(guiTechnology, departmentOfScience);
		Toggle.OnSwitchMethod = "OnToggleHelperCb";
		HelperClient = client;
		TechnologyState = DepartmentOfScience.GetTechnologyState(GuiTechnology.TechnologyDefinition);
		Toggle.State = false;
		Toggle.Enable = true;
		// Colour keys are the prefix plus the enum name, so each state needs matching colour
		// entries.
		Cyrotor.StaticString staticString = TechnologyStateBackgroundPrefix + TechnologyState;
		MainDisk.TintColor = Gui.GetColor(staticString);
		staticString = TechnologyStateIconPrefix + TechnologyState;
		TechnologyImage.TintColor = Gui.GetColor(staticString);
		TitleGroup.Visible = true;
		OuterCircle.AgeTransform.Visible = true;
		TechnologyUnlocksContainer.Visible = true;
		TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, 1f);
		TechnologyUnlocksContainer.ResetAllModifiers();
		RefreshTurns();
	}

	/// <summary>
	/// Shared part of both binders. It must run first because BindUnlocks and the tooltip read
	/// GuiTechnology and DepartmentOfScience.
	/// </summary>
	public void CommonBind(GuiTechnology2 guiTechnology, DepartmentOfScience departmentOfScience)
	{
		GuiTechnology = guiTechnology;
		DepartmentOfScience = departmentOfScience;
		TechnologyImage.Image = GuiTechnology.GetImage(Gui.ImageSize.Small);
		Tooltip.Class = GuiTechnology.TooltipClass;
		Tooltip.Content = GuiTechnology.Title;
		Tooltip.Target = GuiTechnology;
		Tooltip.Context = DepartmentOfScience.Empire;
		BindUnlocks();
		string affinity = GuiTechnology.Affinity;
		// The affinity icon and tooltip are only filled when the technology names an affinity.
		AffinityGroup.Visible = !string.IsNullOrEmpty(affinity);
		if (AffinityGroup.Visible)
		{
			AffinityIcon.Image = Gui.GetTexture(affinity, Gui.ImageSize.Small);
			AffinityTooltip.Content = Gui.Localize("%TechnologyItemAffinityDescription", Gui.Localize(Gui.GetTitle(affinity)));
		}
		TitleLabel.Text = GuiTechnology.Title;
		Gui.ForceRealTextureSize(TechnologyImage);
	}

	/// <summary>
	/// Reverses Bind: it detaches the highlight target and the four zoom observers and releases the
	/// cost tooltip before the shared teardown.
	/// </summary>
	public void Unbind()
	{
		if (HighlightTarget != null)
		{
			HighlightTarget.Unregister();
			HighlightTarget.FrameOverride = null;
		}
		TechnologyUnlocksHover.GetComponent<GuiValueObserverMultiplier>().Unbind();
		MinimizedGroup.GetComponent<GuiValueObserverBlender>().Unbind();
		DetailedGroup.GetComponent<GuiValueObserverBlender>().Unbind();
		ZoomMultiplier.Unbind();
		CostModifierGroup.AgeTooltip.ReleaseData();
		CommonUnbind();
	}

	public void UnbindAsHelper()
	{
		CommonUnbind();
	}

	/// <summary>
	/// Unbinds every unlock child and clears the technology and department, so the item must be
	/// bound again before any refresh. It also hides the whole node.
	/// </summary>
	public void CommonUnbind()
	{
		foreach (UnlockableItem child in TechnologyUnlocksContainer.GetChildren<UnlockableItem>())
		{
			child.Unbind();
		}
		Tooltip.ReleaseData();
		GuiTechnology = null;
		DepartmentOfScience = null;
		AgeTransform.Visible = false;
	}

	/// <summary>
	/// Takes the node centre in zoom-normalised units. The node is 16 by 16, so x 100, y 40 gives a
	/// top-left of 92, 32. The unlock hover area is 32 wide and starts at -8, reaching 8 units past
	/// each side of the disk.
	/// </summary>
	public void SetPosition(float x, float y)
	{
		ZoomMultiplier.MultiplyX = true;
		ZoomMultiplier.MultiplyY = true;
		ZoomMultiplier.MultiplyWidth = true;
		ZoomMultiplier.NormalizedWidth = 16f;
		ZoomMultiplier.MultiplyHeight = true;
		ZoomMultiplier.NormalizedHeight = 16f;
		ZoomMultiplier.NormalizedX = x - 8f;
		ZoomMultiplier.NormalizedY = y - 8f;
		GuiValueObserverMultiplier component = TechnologyUnlocksHover.GetComponent<GuiValueObserverMultiplier>();
		component.MultiplyX = true;
		component.MultiplyY = true;
		component.MultiplyWidth = true;
		component.NormalizedWidth = 32f;
		component.MultiplyHeight = true;
		component.NormalizedHeight = 16f;
		component.NormalizedX = -8f;
		component.NormalizedY = 0f;
	}

	/// <summary>
	/// The order matters: ComputeTechnologyState fills state, cost, stock, queue position and
	/// newlyResearched, and every later step reads them.
	/// </summary>
	public void Refresh()
	{
		ComputeTechnologyState();
		RefreshStatus();
		RefreshQueueAndProgress();
		RefreshCost();
		RefreshAnims();
		RefreshVisibilityByDefinition();
	}

	/// <summary>
	/// Depends on VisibleByDefinition, so it is only meaningful after Refresh. It hides nodes whose
	/// global rectangle does not overlap the screen, and pulse rings whose alpha has already faded
	/// to zero.
	/// </summary>
	public void UpdateVisibility()
	{
		if (!VisibleByDefinition)
		{
			AgeTransform.Visible = false;
		}
		else if (!new Rect(0f, 0f, Screen.width, Screen.height).Overlaps(AgeTransform.GetGlobalPosition()))
		{
			AgeTransform.Visible = false;
		}
		else
		{
			AgeTransform.Visible = true;
			if (PulseCircle1.AgeTransform.Alpha == 0f)
			{
				PulseCircle1.AgeTransform.Visible = false;
			}
			if (PulseCircle2.AgeTransform.Alpha == 0f)
			{
				PulseCircle2.AgeTransform.Visible = false;
			}
		}
	}

	public void UpdateSuggestionTop(bool suggested)
	{
		if (TopSuggestionGroup != null)
		{
			TopSuggestionGroup.Visible = suggested;
		}
	}

	/// <summary>
	/// Does nothing unless both bottom suggestion widgets exist. guiElement itself is not
	/// null-checked.
	/// </summary>
	public void UpdateSuggestionBottom(Cyrotor.Unity.Gui.GuiElement guiElement)
	{
		if (BottomSuggestionTitle != null && BottomSuggestionTooltip != null)
		{
			BottomSuggestionTitle.Text = guiElement.Title;
			BottomSuggestionTooltip.Content = guiElement.Description;
		}
	}

	/// <summary>
	/// Pulses both rings in yellow and plays the discovery sound, whatever the current state.
	/// </summary>
	public void FocusTechnology()
	{
		AnimatePulseCircle(PulseCircle1, Color.yellow, TechnologyDiscoveredAudioMaterial);
		AnimatePulseCircle(PulseCircle2, Color.yellow, TechnologyDiscoveredAudioMaterial);
	}

	protected override void Awake()
	{
		base.Awake();
		// Replaces any inspector-assigned multiplier with the one on this GameObject.
		ZoomMultiplier = GetComponent<GuiValueObserverMultiplier>();
	}

	/// <summary>
	/// Resets the ring's modifiers before starting them, so a pulse already running restarts from
	/// the beginning.
	/// </summary>
	private void AnimatePulseCircle(AgePrimitiveArc circle, Color color, Cyrotor.Unity.Audio.AudioMaterial audioMaterial = null)
	{
		circle.AgeTransform.Visible = true;
		circle.TintColor = color;
		circle.AgeTransform.ResetAllModifiers();
		circle.AgeTransform.StartAllModifiers();
		if (audioMaterial != null)
		{
			Gui.PlaySound(audioMaterial);
		}
	}

	/// <summary>
	/// Keeps only unlocks whose prerequisites pass for the empire, or that have none, and splits
	/// them between the sides, with the extra one on the left. With 5 unlocks: left 3, right 2,
	/// leftUnlockAngle 270 + 45 = 315, rightUnlockAngle 90 - 22.5 = 67.5. This centres the left
	/// group on 270 degrees and the right group on 90. The angle fields must be reset here before
	/// the children are bound, because the callback changes them.
	/// </summary>
	private void BindUnlocks()
	{
		availableGuiUnlocks.Clear();
		for (int i = 0; i < GuiTechnology.TechnologyUnlocks.Count; i++)
		{
			GuiUnlock guiUnlock = GuiTechnology.TechnologyUnlocks[i];
			if (guiUnlock.Unlock is IPrerequisiteProvider prerequisiteProvider && !Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(DepartmentOfScience.Empire.SimulationObject, prerequisiteProvider, ConstructionFlags.UnlockAvailability))
			{
				continue;
			}
			availableGuiUnlocks.Add(guiUnlock);
		}
		offUnlocksNumber = availableGuiUnlocks.Count % 2 == 1;
		leftUnlocksNumber = availableGuiUnlocks.Count / 2 + (offUnlocksNumber ? 1 : 0);
		rightUnlocksNumber = availableGuiUnlocks.Count / 2;
		leftUnlockAngle = 270f + 22.5f * (leftUnlocksNumber - 1);
		rightUnlockAngle = 90f - 22.5f * (rightUnlocksNumber - 1);
		TechnologyUnlocksContainer.ReserveChildren(availableGuiUnlocks.Count, TechnologyUnlockItemPrefab, "TechnologyUnlock");
		TechnologyUnlocksContainer.RefreshChildrenIList(availableGuiUnlocks, BindTechnologyUnlock);
	}

	/// <summary>
	/// A place in the shared queue overrides the department state: index 0 becomes InProgress and
	/// any later index becomes Queued. With no construction, cost 1 and stock 0 give an empty
	/// gauge. A zero cost becomes 1 of 1, so the gauge reads full and nothing divides by zero.
	/// </summary>
	private void ComputeTechnologyState()
	{
		ScienceConstructibleElement.State technologyState = DepartmentOfScience.GetTechnologyState(GuiTechnology.TechnologyDefinition);
		newlyResearched = technologyState == ScienceConstructibleElement.State.Researched && TechnologyState != ScienceConstructibleElement.State.Researched;
		positionInQueue = -1;
		for (int i = 0; i < GuiTechnologiesQueue.Count; i++)
		{
			if (GuiTechnologiesQueue[i] == GuiTechnology)
			{
				technologyState = ((i != 0) ? ScienceConstructibleElement.State.Queued : ScienceConstructibleElement.State.InProgress);
				positionInQueue = i;
				break;
			}
		}
		cost = 1f;
		stock = 0f;
		if (GuiTechnology.Construction != null)
		{
			GuiTechnology.GetCostAndStock(out cost, out stock);
			if (cost == 0f)
			{
				cost = 1f;
				stock = 1f;
			}
		}
		TechnologyState = technologyState;
	}

	private void RefreshStatus()
	{
		// The toggle is on for queued and in-progress nodes and clickable only when the node is
		// also available. The hover highlight follows whether the toggle is clickable.
		Toggle.State = TechnologyState == ScienceConstructibleElement.State.Queued || TechnologyState == ScienceConstructibleElement.State.InProgress;
		Toggle.Enable = TechnologyState == ScienceConstructibleElement.State.InProgress || TechnologyState == ScienceConstructibleElement.State.Queued || TechnologyState == ScienceConstructibleElement.State.Available;
		Hover.AgeTransform.Visible = Toggle.Enable;
		Cyrotor.StaticString staticString = TechnologyStateBackgroundPrefix + TechnologyState;
		MainDisk.TintColor = Gui.GetColor(staticString);
		staticString = TechnologyStateIconPrefix + TechnologyState;
		TechnologyImage.TintColor = Gui.GetColor(staticString);
		MinimalTechnologyImage.TintColor = TechnologyImage.TintColor;
		// The title is hidden for researched, disabled and zero-valued states.
		TitleGroup.Visible = TechnologyState != ScienceConstructibleElement.State.Researched && TechnologyState != 0 && TechnologyState != ScienceConstructibleElement.State.Disabled;
		OuterCircle.AgeTransform.Visible = TechnologyState == ScienceConstructibleElement.State.Available || TechnologyState == ScienceConstructibleElement.State.Queued || TechnologyState == ScienceConstructibleElement.State.InProgress;
		TechnologyUnlocksContainer.Visible = DisplayUnlocks;
		TechnologyUnlockArcsContainer.Visible = DisplayUnlocks;
		// Researched and disabled nodes keep their unlocks at start alpha 0 and show them only on
		// hover. Other nodes disable that hover and keep the unlocks at alpha 1. The modifiers are
		// reset so they start from the new value.
		if (DisplayUnlocks)
		{
			if (TechnologyState == ScienceConstructibleElement.State.Researched || TechnologyState == ScienceConstructibleElement.State.Disabled)
			{
				TechnologyUnlocksHover.AgeTransform.Enable = true;
				TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, 0f);
				TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, 0f);
			}
			else
			{
				TechnologyUnlocksHover.AgeTransform.Enable = false;
				TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, 1f);
				TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, 1f);
			}
			TechnologyUnlocksContainer.ResetAllModifiers();
			TechnologyUnlockArcsContainer.ResetAllModifiers();
		}
	}

	private void RefreshQueueAndProgress()
	{
		PositionInQueueGroup.Visible = positionInQueue >= 0 && (TechnologyState == ScienceConstructibleElement.State.Queued || TechnologyState == ScienceConstructibleElement.State.InProgress);
		// Shows a one-based position: queue index 2 displays "3".
		PositionInQueueLabel.Text = (positionInQueue + 1).ToString();
		ProgressGauge.AgeTransform.Visible = TechnologyState == ScienceConstructibleElement.State.InProgress || (TechnologyState != ScienceConstructibleElement.State.Researched && cost > 0f);
		if (ProgressGauge.AgeTransform.Visible && cost > 0f)
		{
			// Sweep angle is the stock's share of a full turn: stock 30 of cost 120 gives 90
			// degrees.
			float sweepAngle = 360f * (stock / cost);
			ProgressGauge.MinAngle = 0f;
			ProgressGauge.MaxAngle = sweepAngle;
		}
	}

	/// <summary>
	/// costPercent is the cost as a percentage of normal. The summed modifier values are fractions,
	/// so 0.25 gives 75%, which is shown as reduced.
	/// </summary>
	private void RefreshCost()
	{
		float costPercent = 100f;
		// Only an empire with omniscience gets a modifier, and only for technologies that are
		// neither researched nor in the zero state. All modifier values of the omniscience
		// descriptor are summed for the player empire.
		if (DepartmentOfScience.HasOmniscience && TechnologyState != ScienceConstructibleElement.State.Researched && TechnologyState != 0)
		{
			float costModifier = 0f;
			OmniscienceInfo omniscienceInfo = new OmniscienceInfo(Gui.PlayerEmpire, GuiTechnology.TechnologyDefinition);
			if (omniscienceInfo.Descriptor != null)
			{
				SimulationModifierDescriptor[] simulationModifierDescriptors = omniscienceInfo.Descriptor.SimulationModifierDescriptors;
				if (simulationModifierDescriptors != null)
				{
					for (int i = 0; i < simulationModifierDescriptors.Length; i++)
					{
						costModifier += simulationModifierDescriptors[i].ComputeValue(Gui.PlayerEmpire, Gui.PlayerEmpire, SimulationPropertyRefreshContext.GetContext());
					}
				}
			}
			float modifierPercent = costModifier * 100f;
			costPercent = 100f - modifierPercent;
			if (costModifier != 0f)
			{
				// The tooltip target is only replaced when the modifier is non-zero.
				CostModifierGroup.AgeTooltip.Target = omniscienceInfo;
			}
		}
		if (costPercent != 100f)
		{
			CostModifierGroup.Visible = true;
			CostModifierReduced.Visible = costPercent < 100f;
			CostModifierIncreased.Visible = costPercent > 100f;
			// The badge grows with the deviation and reaches full size at 50 points. 75% gives t =
			// 25/50 = 0.5 and scale 0.6 + 0.5 × 0.65 = 0.925. 40% clamps t to 1, giving scale
			// 1.25.
			float t = Mathf.Clamp(Mathf.Abs(costPercent - 100f) / 50f, 0f, 1f);
			float uniformScale = 0.6f + t * (1.25f - 0.6f);
			CostModifierReduced.UniformScale = uniformScale;
			CostModifierIncreased.UniformScale = uniformScale;
		}
		else
		{
			CostModifierGroup.Visible = false;
		}
	}

	private void RefreshTurns()
	{
		int technologyRemainingTurn = DepartmentOfScience.GetTechnologyRemainingTurn(GuiTechnology.TechnologyDefinition);
		// A negative or int.MaxValue turn count is shown as infinite.
		turnValue = ((technologyRemainingTurn < 0 || technologyRemainingTurn >= int.MaxValue) ? "[infinite][turnColored]" : string.Format("{0}[turnColored]", technologyRemainingTurn));
		// The group width is the text width plus the label margins, and the negative half-width
		// offset centres it under the node.
		TurnsGroup.Width = TurnsLabel.AgeTransform.PixelMarginLeft + TurnsLabel.Font.ComputeTextWidth(turnValue, TurnsLabel.UsedSize, TurnsLabel.ForceCaps) + TurnsLabel.AgeTransform.PixelMarginRight;
		TurnsGroup.PixelOffsetLeft = -0.5f * TurnsGroup.Width;
		TurnsLabel.AgeTransform.ComputeExtents();
		TurnsLabel.Text = turnValue;
	}

	private void RefreshAnims()
	{
		// The researched pulse plays the discovery sound, and only on the refresh where the state
		// first became researched.
		if (newlyResearched)
		{
			AnimatePulseCircle(PulseCircle1, Gui.GetColor(TechnologyStateIconPrefix + ScienceConstructibleElement.State.Researched), TechnologyDiscoveredAudioMaterial);
			AnimatePulseCircle(PulseCircle2, Gui.GetColor(TechnologyStateIconPrefix + ScienceConstructibleElement.State.Researched), TechnologyDiscoveredAudioMaterial);
		}
		if (TechnologyState == ScienceConstructibleElement.State.InProgress)
		{
			// The in-progress pulse is silent and only runs while the container is flagged as
			// newly shown.
			if (ContainerNewlyShown)
			{
				AnimatePulseCircle(PulseCircle1, Gui.GetColor(TechnologyStateIconPrefix + ScienceConstructibleElement.State.InProgress), null);
				AnimatePulseCircle(PulseCircle2, Gui.GetColor(TechnologyStateIconPrefix + ScienceConstructibleElement.State.InProgress), null);
			}
			FirstInQueueGroup.Visible = true;
			FirstInQueueGroup.StartAllModifiers();
		}
		else
		{
			FirstInQueueGroup.Visible = false;
		}
	}

	/// <summary>
	/// A technology is hidden when its prerequisites fail under the discard flag, or when it is
	/// only visible once unlocked and is not researched yet.
	/// </summary>
	private void RefreshVisibilityByDefinition()
	{
		VisibleByDefinition = true;
		if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(DepartmentOfScience.Empire, GuiTechnology.TechnologyDefinition, ConstructionFlags.Discard))
		{
			VisibleByDefinition = false;
		}
		else if (GuiTechnology.TechnologyDefinition.Visibility == TechnologyDefinitionVisibility.VisibleWhenUnlocked && TechnologyState != ScienceConstructibleElement.State.Researched)
		{
			VisibleByDefinition = false;
		}
	}

	/// <summary>
	/// Even indexes go to the left side and odd ones to the right, each side stepping 45 degrees
	/// from its start angle. With 5 unlocks the indexes 0 to 4 land at 315, 67.5, 270, 112.5 and
	/// 225 degrees. This relies on the callback running once per item in index order after
	/// BindUnlocks. The icon centre sits 12 + 24 - 2 = 34 units (times the upscale factor) from the
	/// node centre, so the icon overlaps the disk edge by 2.
	/// </summary>
	private void BindTechnologyUnlock(AgeTransform tableItem, GuiUnlock guiUnlock, int index)
	{
		UnlockableItem component = tableItem.GetComponent<UnlockableItem>();
		component.Bind(guiUnlock, DepartmentOfScience.Empire as Empire);
		float angle = ((index % 2 == 0) ? leftUnlockAngle : rightUnlockAngle);
		float unlockCircleRadius = 12f * AgeUtils.CurrentUpscaleFactor();
		float containerCircleRadius = 24f * AgeUtils.CurrentUpscaleFactor();
		float distance = unlockCircleRadius + containerCircleRadius - 2f * AgeUtils.CurrentUpscaleFactor();
		component.SetRadialPosition(unlockCircleRadius, containerCircleRadius, distance, angle, containerCircleRadius, containerCircleRadius);
		if (index % 2 == 0)
		{
			leftUnlockAngle -= 45f;
		}
		else
		{
			rightUnlockAngle += 45f;
		}
	}

	private void BindTechnologyUnlockArc(AgeTransform tableItem, GuiUnlock guiUnlock, int index)
	{
		AgePrimitiveArc component = tableItem.GetComponent<AgePrimitiveArc>();
		component.TintColor = guiUnlock.SubCategoryColor;
		float angle = ((index % 2 == 0) ? leftUnlockAngle : rightUnlockAngle);
		if (index % 2 == 0)
		{
			leftUnlockAngle -= 45f;
		}
		else
		{
			rightUnlockAngle += 45f;
		}
		component.MinAngle = angle - 22.5f;
		component.MaxAngle = angle + 22.5f;
	}

	/// <summary>
	/// While dragging, the click is undone by flipping the toggle back. In god mode an unresearched
	/// technology is first removed from the queue if it is there, then unlocked at once through a
	/// posted order. Otherwise the node pulses when it becomes selected, and the client handles the
	/// queue change.
	/// </summary>
	private void OnToggleCb(GameObject obj = null)
	{
		if (Dragging)
		{
			Toggle.State = !Toggle.State;
			Toggle.OnResetInteraction();
			return;
		}
		if (GodGalaxyCursor.IsGuiInGodMode() && TechnologyState != ScienceConstructibleElement.State.Researched)
		{
			if (TechnologyState == ScienceConstructibleElement.State.Queued || TechnologyState == ScienceConstructibleElement.State.InProgress)
			{
				Client.DequeueTechnology(GuiTechnology);
			}
			Cyrotor.Unity.Game.Orders.Order order = new OrderUnlockTechnology(DepartmentOfScience.Empire.Index, GuiTechnology.TechnologyDefinition.Name, false);
			((Empire)(object)DepartmentOfScience.Empire).PlayerControllers.Client.PostOrder(order);
			return;
		}
		if (Toggle.State)
		{
			AnimatePulseCircle(PulseCircle1, Gui.GetColor(TechnologyStateIconPrefix + ScienceConstructibleElement.State.Queued), null);
		}
		if (Client != null)
		{
			Client.OnToggleTechnologyItem(this);
		}
		Tooltip.DirtyTarget = true;
	}

	private void OnToggleHelperCb(GameObject obj = null)
	{
		HelperClient.SendMessage("OnToggleItem", this);
	}

	/// <summary>
	/// Fades from the current alpha, so entering during a fade-out carries on smoothly instead of
	/// jumping.
	/// </summary>
	private void OnEnterHoverCb(GameObject obj)
	{
		if (DisplayUnlocks)
		{
			TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, TechnologyUnlocksContainer.Alpha);
			TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(1, 1f);
			TechnologyUnlocksContainer.StartAllModifiers();
			TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, TechnologyUnlockArcsContainer.Alpha);
			TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(1, 1f);
			TechnologyUnlockArcsContainer.StartAllModifiers();
		}
	}

	/// <summary>
	/// Mirrors the enter fade toward alpha 0, again starting from the current alpha.
	/// </summary>
	private void OnLeaveHoverCb(GameObject obj)
	{
		if (DisplayUnlocks)
		{
			TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, TechnologyUnlocksContainer.Alpha);
			TechnologyUnlocksContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(1, 0f);
			TechnologyUnlocksContainer.StartAllModifiers();
			TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(0, TechnologyUnlockArcsContainer.Alpha);
			TechnologyUnlockArcsContainer.AgeFirstModifierSet.ModifierItems[0].SetValue(1, 0f);
			TechnologyUnlockArcsContainer.StartAllModifiers();
		}
	}

	private void OnApplyHighDefinition(float scale)
	{
		Gui.ForceRealTextureSize(TechnologyImage);
	}
}
