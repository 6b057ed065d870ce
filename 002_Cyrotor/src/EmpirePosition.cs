/*
 * Holds one estimated empire position with its update time and the previous position and time,
 * plus whether the estimate comes from a system the viewer can actually see; only Known and the
 * position are saved.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;

public class EmpirePosition : ISerializable
{
	public GalaxyPosition GalaxyPosition { get; private set; }

	public double UpdateTime { get; private set; }

	public GalaxyPosition LastGalaxyPosition { get; private set; }

	public double LastUpdateTime { get; private set; }

	public bool Known { get; set; }

	public EmpirePosition(GalaxyPosition position, double time, bool known)
	{
		this.GalaxyPosition = position;
		this.UpdateTime = time;
		// -1.0 marks that no earlier update has happened yet.
		this.LastUpdateTime = -1.0;
		this.Known = known;
	}

	public EmpirePosition()
	{
		// After loading, the times stay at these defaults because serialization writes only Known
		// and GalaxyPosition.
		this.UpdateTime = 0.0;
		this.LastUpdateTime = -1.0;
	}

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"[",
			this.GalaxyPosition.X.ToString(1, false, false),
			",",
			this.GalaxyPosition.Y.ToString(1, false, false),
			"] (",
			((float)this.UpdateTime).ToString(1, false, false),
			")"
		});
	}

	/// <summary>
	/// Shifts the current values into the Last* pair before storing the new ones. Example: at (3,4)
	/// since time 10, moving to (6,4) at 15 leaves Last at (3,4) and 10.
	/// </summary>
	public void SetPosition(GalaxyPosition position, double time)
	{
		this.LastGalaxyPosition = this.GalaxyPosition;
		this.LastUpdateTime = this.UpdateTime;
		this.GalaxyPosition = position;
		this.UpdateTime = time;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Known = serializer.SerializeAttribute<bool>("Known", this.Known);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.GalaxyPosition = serializer.SerializeElement<GalaxyPosition>("GalaxyPosition", this.GalaxyPosition);
	}
}
