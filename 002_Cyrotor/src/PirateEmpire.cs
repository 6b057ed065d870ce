/*
 * Represents the pirate faction's empire on top of BasicEmpire. It saves a pirates-eliminated
 * flag, reads its power level live from the pirates management service, and adds only a
 * development department beyond the base agencies.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

[SerializationVersion(2u)]
public class PirateEmpire : BasicEmpire
{
	public bool PiratesEliminated { get; set; }

	public int PowerLevel
	{
		get
		{
			// The power level is looked up from the service on each read and is not stored.
			IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
			return piratesManagementService.PowerLevel.PowerLevel;
		}
	}

	public PirateEmpire(GameEntityGUID guid, StaticString name, Faction faction, int colorIndex)
		: base(guid, name, faction, colorIndex)
	{
	}

	protected PirateEmpire()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Saves older than version 2 leave PiratesEliminated false.
		if (versionNumber >= 2u)
		{
			PiratesEliminated = serializer.SerializeAttribute<bool>("PiratesEliminated", PiratesEliminated);
		}
	}

	protected override void CreateAgencies()
	{
		base.CreateAgencies();
		AddAgency(new DepartmentOfDevelopment(this));
	}
}
