/*
 * Asks to unlock a technology by name, with a flag that controls notification. Pack writes the
 * name and then the flag, Unpack reads them back in that order, and ToString shows both.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUnlockTechnology : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfScience/OrderUnlockTechnology");
	
	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	public StaticString TechnologyName { get; private set; }

	public bool Notify { get; private set; }

	/// <summary>
	/// This overload always sets Notify to true.
	/// </summary>
	public OrderUnlockTechnology(int empireIndex, StaticString technologyName) : base(empireIndex)
	{
		this.TechnologyName = technologyName;
		this.Notify = true;
	}

	public OrderUnlockTechnology(int empireIndex, StaticString technologyName, bool notify)
		: base(empireIndex)
	{
		this.TechnologyName = technologyName;
		this.Notify = notify;
	}

	/// <summary>
	/// TechnologyName must be set, because the string write comes before the flag and Unpack
	/// expects both.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.TechnologyName);
		writer.Write(this.Notify);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TechnologyName = reader.ReadString();
		this.Notify = reader.ReadBoolean();
	}

	/// <summary>
	/// Includes both fields after the base text so that log lines can tell notifying unlocks from
	/// silent ones.
	/// </summary>
	public override string ToString()
	{
		return string.Format("{0}, TechnologyName: {1}, Notify: {2}", base.ToString(), this.TechnologyName, this.Notify);
	}
}
