namespace Cyrotor.AI.Common.Routing
{
	using System;

	using Cyrotor.AI.Common.Http;

	/// <summary>
	/// Marks a static method as the handler of a route such as "/game/empire/{index}". A segment
	/// may hold captures amid literal text ("{type}-empire-{name}"); each capture is bound to the
	/// parameter of the same name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class RestAttribute : Attribute
	{
		public RestAttribute(string path, HttpMethod method)
		{
			this.Path = path;
			this.Method = method;
		}

		public string Path { get; private set; }

		public HttpMethod Method { get; private set; }
	}
}
