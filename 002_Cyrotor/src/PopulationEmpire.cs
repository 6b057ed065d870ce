/*
 * Empire-level population whose simulation object carries the political trait descriptors listed
 * in its PopulationDefinition. Building runs the base build first, then adds each non-null trait
 * descriptor, and logs a warning for a null descriptor or a missing list. It refreshes only if
 * something was added, and finally refreshes active aspirations. The owning Empire is not stored
 * at construction; it is derived lazily from ParentObject.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class PopulationEmpire : Population
{
	/// <summary>
	/// Hides the inherited SimulationClass; DefaultSimulationClass returns this one for empire
	/// populations.
	/// </summary>
	private static new readonly StaticString SimulationClass = new StaticString("ClassPopulationEmpire");

	private Empire empire;

	public PopulationEmpire(Empire empire, PopulationDefinition populationDefinition):base(empire, populationDefinition, true)
	{
		
	}

	protected PopulationEmpire() { }


    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
    }

	public override StaticString DefaultSimulationClass
	{
		get
		{
			return PopulationEmpire.SimulationClass;
		}
	}

	public Empire Empire
	{
		get
		{
			if (this.empire == null)
			{
                // This stays null when the parent is not an Empire, and the cast is then retried
                // on every read.
                this.empire = ParentObject as Empire;
            }
			return this.empire;
		}
	}

    protected override void Dispose(bool disposing)
	{
		if (!this.disposed && disposing)
		{
			base.Dispose(disposing);
		}
	}

	protected override void CreateSimulationObject()
	{
        // The object name joins the fixed prefix with Affinity, so populations of different
        // affinities get distinct names.
        this.SimulationObject = new SimulationObject("PopulationEmpire" + this.Affinity);
    }

	protected override void BuildSimulationObject(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition, bool doBind = true)
	{
        base.BuildSimulationObject(parentObject, populationDefinition, doBind);
        bool hasAddedDescriptors = false;
		if (this.PopulationDefinition.PopulationPoliticalTraitDefinitions != null)
		{
			for (int i = 0; i < this.PopulationDefinition.PopulationPoliticalTraitDefinitions.Length; i++)
			{
                var populationPoliticalTraitDefinition = this.PopulationDefinition.PopulationPoliticalTraitDefinitions[i];

				if (populationPoliticalTraitDefinition.Descriptor != null)
				{
					base.AddDescriptor(populationPoliticalTraitDefinition.Descriptor, false);
                    hasAddedDescriptors = true;
				}
				else
				{
					Diagnostics.LogWarning(Diagnostics.Flags.Simulation, "Empire population '{0}' has an null political trait descriptor in '{1}'.", new object[]
					{
						this.PopulationDefinition.Name,
						populationPoliticalTraitDefinition.Name
					});
				}
			}
		}
		else
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Simulation, "Empire population '{0}' has no political trait references.", new object[]
			{
				this.PopulationDefinition.Name
			});
		}
		// Refresh(true) is skipped when every descriptor was null or the list was missing, since
		// nothing was added to the object.
		if (hasAddedDescriptors)
		{
			this.Refresh(true);
		}
        this.RefreshActiveAspirations();
	}
}
