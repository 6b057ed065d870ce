/*
 * Wraps an Empire as a member of an Alliance, saving only the empire's index. The Empire and
 * Alliance references are rebuilt by LoadGame, which Alliance.LoadGame calls for each member after
 * deserialization. The foreign affairs agency is fetched from the Empire on first use and then
 * cached.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class AllianceEmpire : ISerializable
{
    /// <summary>
    /// The only state that is saved. It is copied from Empire.Index at construction and resolved
    /// back to an Empire in LoadGame.
    /// </summary>
    private int empireIndex;
    private DepartmentOfForeignAffairs cachedDepartmentOfForeignAffairs;

    public AllianceEmpire()
    {
    }

    public AllianceEmpire(Empire empire, Alliance alliance)
        : this()
    {
        this.Empire = empire;
        this.empireIndex = empire.Index;
        this.Alliance = alliance;
    }

    public Empire Empire { get; private set; }
    public Alliance Alliance { get; private set; }

    public DepartmentOfForeignAffairs DepartmentOfForeignAffairs
    {
        get
        {
            // Caches the first non-null result. A null lookup is repeated on the next access.
            return this.cachedDepartmentOfForeignAffairs ??
                   (this.cachedDepartmentOfForeignAffairs = this.Empire.GetAgency<DepartmentOfForeignAffairs>());
        }
    }

    public Color Color
    {
        get
        {
            return this.Empire.Color;
        }
    }

    public void LoadGame(Game game, Alliance alliance)
    {
        // The saved index is used as a position in game.Empires, and the assertion reports when
        // that slot yields no empire.
        this.Empire = game.Empires[this.empireIndex];
        this.Alliance = alliance;
        Game.AssertNotNull(this.Empire);
    }

    public override string ToString()
    {
        return "AllianceEmpire#" + this.Empire.Index;
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.empireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.empireIndex);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // Nothing here.
    }
}
