namespace Cyrotor.AI.Common.Routing
{
	using System;

	/// <summary>
	/// Splits a route path into its segments.
	/// </summary>
	public static class Uri
	{
		public static string[] ComputeSegments(string uri)
		{
			return (uri ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
