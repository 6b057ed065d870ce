/*
 * Resource reward. On the client it asks the empire's treasury agency to transfer a named amount
 * of a resource to the empire's simulation object, and on the server it does nothing. Pack writes
 * the base GUID, then the name as a string, then the amount as a float, and Unpack reads them back
 * in that order.
 */
using System.IO;

public class EncounterEmpireReward_Resource : EncounterEmpireReward
{
    // PROPERTIES
    public Cyrotor.StaticString ResourceName { get; private set; }
    public float Amount { get; private set; }

    #region Constructors

    public EncounterEmpireReward_Resource(GameEntityGUID groupEncounterGUID, Cyrotor.StaticString resourceName, float amount)
        : base(groupEncounterGUID)
    {
        this.ResourceName = resourceName;
        this.Amount = amount;
    }

    #endregion

    // METHODS
    public override void ClientApplyReward(Empire empire, Encounter encounter)
    {
        DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        departmentOfTheTreasury.TryTransferResources(empire.SimulationObject, this.ResourceName, this.Amount);
    }
    public override void ServerApplyReward(Empire empire, Encounter encounter)
    { }
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // A null name is written as an empty string, and Unpack turns an empty string back into
        // null, so null survives a round trip.
        if (this.ResourceName != null)
        {
            writer.Write(this.ResourceName.ToString());
        }
        else
        {
            writer.Write(string.Empty);
        }
        writer.Write(this.Amount);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        string s = reader.ReadString();
        if (!string.IsNullOrEmpty(s))
        {
            // The string is assigned straight to the StaticString property, which compiles because
            // string converts implicitly to it.
            this.ResourceName = s;
        }
        else
        {
            this.ResourceName = null;
        }
        this.Amount = reader.ReadSingle();
    }
    public override string ToString()
    {
        return string.Format("Group {0} - Resource {1}: {2}", this.GroupEncounterGUID, this.ResourceName, this.Amount);
    }

    #region protected
    protected override void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }
        // The base call sets the disposed flag before the name is cleared, so a second Dispose
        // stops at the check above.
        base.Dispose(disposing);
        if (disposing)
        {
            this.ResourceName = null;
        }
    }
    #endregion
}
