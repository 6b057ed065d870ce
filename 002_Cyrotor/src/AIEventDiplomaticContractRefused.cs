/// <summary>
/// AI event carrying a refused diplomatic contract, both as a base parameter and as a typed
/// property.
/// </summary>
public class AIEventDiplomaticContractRefused : AIEvent
{
    public AIEventDiplomaticContractRefused(DiplomaticContract diplomaticContract) : base(diplomaticContract)
    {
        DiplomaticContract = diplomaticContract;
    }

    public DiplomaticContract DiplomaticContract { get; private set; }
}
