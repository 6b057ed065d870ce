/*
 * Holds a named luxury plus one LuxuryState per major empire, indexed by empire index. Initialize
 * sizes the array from the major empire count, serialization saves or restores it, and Release
 * removes the name from MajorEmpire's watched luxuries.
 */
using Cyrotor;
using Cyrotor.Serialization;

public class LuxuryInfo : ISerializable
{
	public LuxuryInfo(StaticString name)
    {
        this.Name = name;
    }

    public LuxuryInfo()
    {
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.stateByEmpire = serializer.SerializeElement<LuxuryState>("StateByEmpires", this.stateByEmpire);
    }

    public StaticString Name { get; private set; }
    /// <summary>
    /// For a Name of "X", StockName is "XStock" and NetName is "NetX".
    /// </summary>
    public StaticString StockName { get { return this.Name + "Stock"; } }
    public StaticString NetName { get { return "Net" + this.Name; } }

    public void Initialize(Game game)
    {
        this.stateByEmpire = new LuxuryState[game.MajorEmpiresCount];
    }

    /// <summary>
    /// An index below zero or at least the array length returns Inexistent instead of throwing; the
    /// array must already exist from Initialize or deserialization.
    /// </summary>
    public LuxuryState GetState(Empire empire)
    {
        if ((empire.Index < 0) || (empire.Index >= this.stateByEmpire.Length))
        {
            return LuxuryState.Inexistent;
        }

        return this.stateByEmpire[empire.Index];
    }

    /// <summary>
    /// Out-of-range indices are ignored without any effect.
    /// </summary>
    public void SetState(Empire empire, LuxuryState state)
    {
        if ((empire.Index < 0) || (empire.Index >= this.stateByEmpire.Length))
        {
            return;
        }

        this.stateByEmpire[empire.Index] = state;
    }

    public void Release()
    {
        MajorEmpire.RemoveWatchedLuxury(this.Name);
    }

    private LuxuryState[] stateByEmpire;
}
