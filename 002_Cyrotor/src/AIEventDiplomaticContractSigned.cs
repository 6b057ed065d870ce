/// <summary>
/// AI event carrying a signed diplomatic contract, both as a base parameter and as a typed
/// property.
/// </summary>
public class AIEventDiplomaticContractSigned : AIEvent
{
    public AIEventDiplomaticContractSigned(DiplomaticContract diplomaticContract) : base(diplomaticContract)
    {
        DiplomaticContract = diplomaticContract;
    }

    public DiplomaticContract DiplomaticContract { get; private set; }
}
