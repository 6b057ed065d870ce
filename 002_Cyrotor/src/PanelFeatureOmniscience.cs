/*
 * Shows the omniscience bonus for a technology the context empire has not yet researched. The
 * target must be a GuiTechnology2 and the context an Empire with a DepartmentOfScience, checked in
 * that order, and each failure hides the panel. The panel also hides when the technology is
 * already researched or the empire lacks omniscience. Otherwise the description says that the
 * technology is excluded, that no bonus applies, or how many major empires have unlocked it.
 * Effects are shown only in the last case.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;

public class PanelFeatureOmniscience : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		if (context == null)
		{
			this.FailAndHide("Context is null.", new object[0]);
			return;
		}
		GuiTechnology2 guiTechnology = target as GuiTechnology2;
		if (guiTechnology == null)
		{
			this.FailAndHide("Target '{0}' is not a GuiTechnology.", new object[]
			{
				this.target
			});
			return;
		}
		Empire empire = context as Empire;
		if (empire == null)
		{
			this.FailAndHide("Context '{0}' is not an Empire", new object[]
			{
				this.context
			});
			return;
		}
		DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
		if (departmentOfScience == null)
		{
			this.FailAndHide("Context '{0}' doesn't contain any DepartmentOfScience.", new object[]
			{
				this.context
			});
			return;
		}
		if (departmentOfScience.GetTechnologyState(guiTechnology.TechnologyDefinition) == ScienceConstructibleElement.State.Researched)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		if (!departmentOfScience.HasOmniscience)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// Technologies tagged as excluded from omniscience get a fixed explanation and no effects.
		if (guiTechnology.TechnologyDefinition.Tags.Contains(ConstructibleTags.TagNoOmniscience))
		{
			this.DescriptionLabel.Text = Gui.Localize("%PanelFeatureOmniscienceBonusDisabledDescription");
			this.EffectMapper.UnloadEffects();
			base.AgeTransform.ArrangeChildren(false);
			return;
		}
		int numberOfEmpiresHavingUnlockedIt = guiTechnology.NumberOfEmpiresHavingUnlockedIt;
		SimulationDescriptor omniscienceDescriptor = departmentOfScience.GetOmniscienceDescriptor(guiTechnology.TechnologyDefinition);
		// Without a descriptor, the text still reports the count against all major empires, e.g. 2
		// of 6. The effects are unloaded so none remain from a previous bind.
		if (omniscienceDescriptor == null)
		{
			this.DescriptionLabel.Text = Gui.Localize("%PanelFeatureOmniscienceBonusNoneDescription", new object[]
			{
				numberOfEmpiresHavingUnlockedIt,
				Gui.Game.MajorEmpiresCount
			});
			this.EffectMapper.UnloadEffects();
			base.AgeTransform.ArrangeChildren(false);
			return;
		}
		List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		simulationEffectParser.ParseSimulationDescriptor(omniscienceDescriptor, ref list, "ClassEmpire", null, false, null, true, false, 0, 1f);
		this.EffectMapper.LoadEffects(list, true, false, true);
		// A count of zero selects the monopoly text; any other count is shown against the total
		// number of major empires.
		if (numberOfEmpiresHavingUnlockedIt == 0)
		{
			this.DescriptionLabel.Text = Gui.Localize("%PanelFeatureOmniscienceBonusMonopolyDescription");
		}
		else
		{
			this.DescriptionLabel.Text = Gui.Localize("%PanelFeatureOmniscienceBonusDescription", new object[]
			{
				numberOfEmpiresHavingUnlockedIt,
				Gui.Game.MajorEmpiresCount
			});
		}
		base.AgeTransform.ArrangeChildren(false);
	}

	public AgePrimitiveLabel DescriptionLabel;

	public GuiEffectMapper EffectMapper;
}
