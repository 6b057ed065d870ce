namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Marks a service: an interface that a manager or an ancillary registers in <see cref="Services"/>
	/// (or in an <see cref="IServiceContainer"/>) under its own type, and that others look up by that type.
	/// </summary>
	public interface IService
	{
	}
}
