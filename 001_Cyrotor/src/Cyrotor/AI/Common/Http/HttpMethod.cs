namespace Cyrotor.AI.Common.Http
{
	/// <summary>
	/// The request methods that a REST route answers.
	/// </summary>
	public enum HttpMethod
	{
		GET,
		POST,
	}
}
