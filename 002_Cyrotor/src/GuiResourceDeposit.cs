/*
 * Wraps one resource deposit definition together with the simulation object where it sits. Size
 * and value are read from that location. Category and exploitability come from the definition:
 * only deposits in the "Strategic" subcategory go through the treasury's exploit check.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class GuiResourceDeposit : GuiWrapper, IDescriptorEffectProviderExtended, IBoosterProvider, IDescriptorEffectProvider
{
    private bool isStrategic;

    /// <summary>
    /// Both convenience constructors pass the deposit itself as the location, so its properties and
    /// descriptors feed DepositValue and DepositSize.
    /// </summary>
    public GuiResourceDeposit(ResourceDeposit deposit) : this(deposit.Definition, deposit)
    {
    }

    public GuiResourceDeposit(ColonizedResourceDeposit deposit) : this(deposit.Definition, deposit)
    {
    }

    public GuiResourceDeposit(ResourceDepositDefinition definition, SimulationObject location) : base((string)definition.Name)
    {
        Gui.Assert(definition != null);
        Definition = definition;
        Location = location;
        Rarity = definition.Rarity;

        if (definition.SubCategory == "Strategic")
        {
            this.isStrategic = true;
        }
    }

    public ResourceDepositDefinition Definition { get; private set; }

    public SimulationObject Location { get; private set; }

    public ResourceDepositDefinition.ResourceRarity Rarity { get; private set; }

    public override string TooltipClass
    {
        get
        {
            return "ResourceDeposit";
        }
    }

    public override string Category
    {
        get
        {
            // For example, a size descriptor named "DepositSize" plus a suffix gives
            // "CategoryResourceDeposit" plus that suffix.
            return "CategoryResourceDeposit" + FormattedDepositSize;
        }
    }

    public StaticString DefaultClass
    {
        get
        {
            return "ClassPlanet";
        }
    }

    public static readonly Tags ReadOnlyIgnoreContextTags = new Tags(new object[]
    {
        "ClassPlanet",
        "ClassColonizedPlanet"
    });

    public Tags IgnoreContextTags
    {
        get
        {
            return ReadOnlyIgnoreContextTags;
        }
    }

    public float DepositValue
    {
        get
        {
            return this.Location.GetPropertyValue((StaticString)"DepositValue");
        }
    }

    public string FormattedDepositSize
    {
        get
        {
            // Removes every "DepositSize" substring from the size descriptor's name, leaving just
            // the size suffix.
            return ((string)DepositSize).Replace("DepositSize", string.Empty);
        }
    }

    public StaticString DepositSize
    {
        get
        {
            // The location must carry a descriptor of type "DepositSize"; its name is the size.
            SimulationDescriptor descriptorFromType = this.Location.GetDescriptorFromType((StaticString)"DepositSize");
            Gui.AssertNotNull(descriptorFromType);
            return descriptorFromType.Name;
        }
    }

    StaticString IBoosterProvider.BoosterName
    {
        get
        {
            if (Definition != null && Definition.RelatedResourceDefinition != null)
            {
                return Definition.RelatedResourceDefinition.Name;
            }

            return null;
        }
    }

    /// <summary>
    /// Non-strategic deposits are always exploitable. Strategic ones defer to the treasury, which
    /// may add entries to failureInfos.
    /// </summary>
    public bool CanBeExploited(Empire empire, List<FailureInfo> failureInfos)
    {
        if (!isStrategic)
        {
            return true;
        }
        return DepartmentOfTheTreasury.CanExploitResourceDeposit(this.Name, this.Rarity, empire, failureInfos);
    }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Definition.GetDescriptors();
    }
}
