/*
 * Wraps a temporary effect definition for tooltips, optionally with a live effect instance and the
 * empire that owns it. The total duration comes from the definition for the owner empire.
 * Remaining turns come from the live instance, or are -1 when there is none. Passing showDuration
 * as false blanks DurationLocalizationKey, while the remaining-turns key is always returned.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class GuiTemporaryEffect : GuiWrapper, ITitleProvider, IDescriptionProvider, IDescriptorEffectProvider, IDurationProvider
{
	public GuiTemporaryEffect(TemporaryEffectDefinition temporaryEffectDefinition, Empire empire, TemporaryEffect effect = null, bool showDuration = true) : base(temporaryEffectDefinition.Name)
	{
		this.Definition = temporaryEffectDefinition;
		this.ownerEmpire = empire;
		this.temporaryEffect = effect;
		this.privateShowDuration = showDuration;
	}

	public TemporaryEffectDefinition Definition { get; private set; }

	public override string TooltipClass
	{
		get
		{
			return "TemporaryEffect";
		}
	}

	public override string Description
	{
		get
		{
			// Without a gui element the description is empty and a warning is logged on every
			// read.
			if (this.guiElement == null)
			{
				Gui.LogWarning("Missing GuiElement for GuiTemporaryEffect " + this.Name);
				return string.Empty;
			}
			return Gui.Localize(this.guiElement.Description);
		}
	}

	public StaticString DurationLocalizationKey
	{
		get
		{
			if (this.privateShowDuration)
			{
				return PanelFeatureDuration.DurationLocalization;
			}
			return string.Empty;
		}
	}

	public StaticString RemainingTurnsLocalizationKey
	{
		get
		{
			return PanelFeatureDuration.RemainingTurnsLocalization;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return "ClassPlanet";
		}
	}

	public int DurationTurns
	{
		get
		{
			return this.Definition.GetDuration(this.ownerEmpire);
		}
	}

	public int RemainingTurns
	{
		get
		{
			if (this.temporaryEffect != null)
			{
				return this.temporaryEffect.RemainingTurns;
			}
			// -1 marks that no live effect instance was given.
			return -1;
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.Definition.GetDescriptors();
	}

	private Empire ownerEmpire;

	private TemporaryEffect temporaryEffect;

	private bool privateShowDuration;
}
