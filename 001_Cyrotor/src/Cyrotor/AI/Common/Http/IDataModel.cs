namespace Cyrotor.AI.Common.Http
{
	/// <summary>
	/// The body of a POST request, handed to the route's handler parameter of this type.
	/// </summary>
	public interface IDataModel
	{
	}
}
