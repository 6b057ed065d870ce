/*
 * Base for actions that lower a star system's rebellion by paying a cost; subclasses supply the
 * resource and the cost. Tuning values come from the empire's Senate, as properties named after
 * the action's runtime type name plus a suffix. The matching SimulationDescriptor is looked up by
 * that same type name. TriggerAction applies the decrease and starts or renews the descriptor's
 * duration, StopAction removes the descriptor, and Release drops the cached references.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public abstract class RebellionSuppressionAction
{
    private static readonly StaticString SuppressionPropertySuffix = new StaticString("SuppressionValue");

    private static readonly StaticString DescriptorDurationPropertySuffix = new StaticString("Duration");

    private DepartmentOfTheInterior departmentOfTheInterior;

    private Senate senate;

    private SimulationDescriptor simulationDescriptor;

    public abstract StaticString ResourceName { get; }

    public RebellionSuppressionAction(ColonizedStarSystem starSystem)
    {
        // The runtime type name is the key for both the Senate property names and the descriptor
        // lookup, so each subclass depends on data entries named after it.
        this.Name = new StaticString(base.GetType().ToString());
        this.StarSystem = starSystem;
    }

    public int Duration { get; set; }

    public StaticString Name { get; private set; }

    public ColonizedStarSystem StarSystem { get; private set; }

    public SimulationDescriptor SimulationDescriptor
    {
        get
        {
            if (this.simulationDescriptor == null)
            {
                IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
                this.simulationDescriptor = database.GetValue(new StaticString(base.GetType().ToString()));
            }
            return this.simulationDescriptor;
        }
    }

    protected Senate Senate
    {
        get
        {
            // The Senate stays null for a star system without an empire or a
            // DepartmentOfDomesticAffairs, and the lookup is retried on the next read.
            if (this.senate == null && this.StarSystem != null && this.StarSystem.Empire != null)
            {
                DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.StarSystem.Empire.GetAgency<DepartmentOfDomesticAffairs>();
                if (departmentOfDomesticAffairs != null)
                {
                    this.senate = departmentOfDomesticAffairs.Senate;
                }
            }
            return this.senate;
        }
    }

    private DepartmentOfTheInterior DepartmentOfTheInterior
    {
        get
        {
            if (this.departmentOfTheInterior == null)
            {
                this.departmentOfTheInterior = this.StarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
            }
            return this.departmentOfTheInterior;
        }
    }

    public virtual bool CanTriggerAction()
    {
        // The conditions short-circuit left to right, so CanAffordCost is only called when a
        // Senate exists.
        return this.StarSystem.RebellionValue > 0f && !this.StarSystem.Node.IsLocked && this.Senate != null && this.CanAffordCost();
    }

    public abstract bool CanAffordCost();

    public abstract float GetCost();

    public virtual void TriggerAction()
    {
        if (this.Senate == null)
        {
            Diagnostics.LogError("Cannot trigger RebellionSuppressionAction on empires without a senate");
            return;
        }
        float decrease = this.Senate.GetPropertyValue(this.Name + RebellionSuppressionAction.SuppressionPropertySuffix);
        this.StarSystem.RebellionValue -= decrease;
        // The empire-wide rebellion is lowered only while it is positive; the star system's own
        // decrease is applied unconditionally.
        if (this.DepartmentOfTheInterior.RebellionValue > 0f)
        {
            decrease = this.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionEmpireDecreasePerSuppressionAction);
            this.DepartmentOfTheInterior.RebellionValue -= decrease;
        }
        // A Duration of 0 means the descriptor is not on the star system yet. Triggering an action
        // that is already running only renews its duration and does not add the descriptor a
        // second time.
        if (this.Duration == 0)
        {
            this.StarSystem.AddDescriptor(this.SimulationDescriptor, false);
            this.StarSystem.Refresh(false);
        }
        this.Duration = this.GetTotalDuration();
    }

    public int GetTotalDuration()
    {
        StaticString valueName = this.Name + DescriptorDurationPropertySuffix;
        // Rounds the Senate value to the nearest integer, so 3.4 gives 3.
        return UnityEngine.Mathf.RoundToInt(this.Senate.GetPropertyValue(valueName));
    }

    public virtual void StopAction()
    {
        this.StarSystem.RemoveDescriptor(this.SimulationDescriptor);
        this.StarSystem.Refresh(false);
        // Resetting Duration to 0 lets the next TriggerAction add the descriptor again.
        this.Duration = 0;
    }

    public virtual void Release()
    {
        this.senate = null;
        this.departmentOfTheInterior = null;
        this.StarSystem = null;
    }
}
