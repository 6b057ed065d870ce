/*
 * Binds a resource to a simulation location and a treasury department, and keeps a snapshot of its
 * stock and net values there.
 */
#region Usings

using Cyrotor;
using Cyrotor.Unity.Simulation;

#endregion

public class GuiLocatedResource : GuiResource
{
	#region Fields

	private float stockValueCache;
	private float netValueCache;

	#endregion

	#region Constructors

	/// <summary>
	/// Both constructors store the same location and treasury; they differ only in whether the name
	/// comes from a definition.
	/// </summary>
	public GuiLocatedResource(ResourceDefinition resourceDefinition, SimulationObject location, DepartmentOfTheTreasury departmentOfTheTreasury) : base(resourceDefinition.Name)
	{
		this.Location = location;
		this.DepartmentOfTheTreasury = departmentOfTheTreasury;
	}

	public GuiLocatedResource(StaticString resourceName, SimulationObject location, DepartmentOfTheTreasury departmentOfTheTreasury) : base(resourceName)
	{
		this.Location = location;
		this.DepartmentOfTheTreasury = departmentOfTheTreasury;
	}

	#endregion

	#region Properties

	public SimulationObject Location { get; private set; }
	public DepartmentOfTheTreasury DepartmentOfTheTreasury { get; private set; }

	#endregion

	#region Methods

	/// <summary>
	/// The cached getters return whatever the last refresh stored, or 0 before the first call.
	/// Callers must refresh whenever the underlying values may have changed.
	/// </summary>
	public void RefreshValuesCache()
	{
		this.stockValueCache = this.GetStockValue(this.Location, this.DepartmentOfTheTreasury);
		this.netValueCache = this.GetNetValue(this.Location, this.DepartmentOfTheTreasury);
	}

	public float GetStockValueFromCache()
	{
		return this.stockValueCache;
	}

	public float GetNetValueFromCache()
	{
		return this.netValueCache;
	}

	#endregion
}
