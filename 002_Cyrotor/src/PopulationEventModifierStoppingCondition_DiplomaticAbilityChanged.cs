/// <summary>
/// Ends the modifier when the current empire's diplomatic ability toward the instigating empire
/// changes in the configured way. Action and the ability name come from XML, with the name
/// converted through a string property. Bind requires an instigator distinct from the current
/// empire and hooks the current empire's foreign affairs agency if it has one. The handler compares
/// four event fields before requesting the end.
/// </summary>
public class PopulationEventModifierStoppingCondition_DiplomaticAbilityChanged : PopulationEventModifierStoppingCondition
{
	public override bool IsContextBased
	{
		get
		{
			return false;
		}
	}

	[global::System.Xml.Serialization.XmlAttribute("Action")]
	public DiplomaticAbilityChangeEventArgs.ChangeAction Action { get; set; }

	[global::System.Xml.Serialization.XmlAttribute("DiplomaticAbilityName")]
	public string XmlSerializableDiplomaticAbilityName
	{
		get
		{
			return this.DiplomaticAbilityName;
		}
		set
		{
			this.DiplomaticAbilityName = value;
		}
	}

	[global::System.Xml.Serialization.XmlIgnore]
	public global::Cyrotor.StaticString DiplomaticAbilityName { get; private set; }

	public override void Bind(PopulationEventModifier populationEventModifier, PopulationEventRaisingContext populationEventRaisingContext)
	{
		base.Bind(populationEventModifier, populationEventRaisingContext);
		// Asserted because the handler matches events against the instigator, which must be a
		// different empire.
		Game.Assert(this.context.Instigator != null && this.context.Instigator != this.context.CurrentEmpire);
		DepartmentOfForeignAffairs departmentOfForeignAffairs = this.context.CurrentEmpire.GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs != null)
		{
			departmentOfForeignAffairs.OnDiplomaticAbilityChanged += this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
		}
	}

	public override void Unbind()
	{
		// Unbind resolves the agency the same way Bind did, so it detaches from the same agency.
		DepartmentOfForeignAffairs departmentOfForeignAffairs = this.context.CurrentEmpire.GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs != null)
		{
			departmentOfForeignAffairs.OnDiplomaticAbilityChanged -= this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
		}
		base.Unbind();
	}

	private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
	{
		// Example: with name X configured, a change of X toward a third empire is ignored. So is a
		// change of another ability toward the instigator, or a change whose Action differs from
		// the configured one.
		if (e.EmpireWithWhichTheAbilityChanged == this.context.Instigator && e.Empire == this.context.CurrentEmpire && e.Action == this.Action && e.DiplomaticAbilityDefinition.Name == this.DiplomaticAbilityName)
		{
			base.RequestModifierEnd();
		}
	}
}
