/*
 * Ends the modifier when a hero is assigned to, or removed from, the context entity, depending on
 * Action read from XML. Bind subscribes to the context's AssignedHeroChanged event when it is an
 * IHeroAssignation. Otherwise it logs and calls Unbind at once, which is why Unbind tolerates a
 * null context. The handler reads the current assignment from the entity rather than from the
 * event arguments.
 */
using System;

public class PopulationEventModifierStoppingCondition_HeroAssignationChanged : PopulationEventModifierStoppingCondition
{
	public override bool IsContextBased
	{
		get
		{
			return true;
		}
	}

	[global::System.Xml.Serialization.XmlAttribute("Action")]
	public PopulationEventModifierStoppingCondition_HeroAssignationChanged.HeroAssignationAction Action { get; set; }

	public override void Bind(PopulationEventModifier populationEventModifier, PopulationEventRaisingContext populationEventRaisingContext)
	{
		base.Bind(populationEventModifier, populationEventRaisingContext);
		IHeroAssignation heroAssignation = this.context.Context as IHeroAssignation;
		if (heroAssignation == null)
		{
			Game.LogError("Context is not a IHeroAssignation.", new object[0]);
			this.Unbind();
			return;
		}
		heroAssignation.AssignedHeroChanged += this.IHeroAssignation_AssignedHeroChanged;
	}

	public override void Unbind()
	{
		// After a failed Bind has already unbound, context is null, so a later Unbind must not
		// dereference it.
		IHeroAssignation heroAssignation = (this.context == null) ? null : (this.context.Context as IHeroAssignation);
		if (heroAssignation != null)
		{
			heroAssignation.AssignedHeroChanged -= this.IHeroAssignation_AssignedHeroChanged;
		}
		base.Unbind();
	}

	private void IHeroAssignation_AssignedHeroChanged(object sender, EventArgs e)
	{
		IHeroAssignation heroAssignation = this.context.Context as IHeroAssignation;
		Game.AssertNotNull(heroAssignation);
		// Example: with Assigned, swapping one hero for another still ends it because AssignedHero
		// is non-null afterwards. With Unassigned, only a change that leaves no hero does.
		switch (this.Action)
		{
		case PopulationEventModifierStoppingCondition_HeroAssignationChanged.HeroAssignationAction.Assigned:
			if (heroAssignation.AssignedHero != null)
			{
				base.RequestModifierEnd();
			}
			break;
		case PopulationEventModifierStoppingCondition_HeroAssignationChanged.HeroAssignationAction.Unassigned:
			if (heroAssignation.AssignedHero == null)
			{
				base.RequestModifierEnd();
			}
			break;
		default:
			// Only the two enum members are handled; any other value, such as an out-of-range
			// integer from data, throws.
			throw new ArgumentOutOfRangeException();
		}
	}

	public enum HeroAssignationAction
	{
		Assigned,
		Unassigned
	}
}
