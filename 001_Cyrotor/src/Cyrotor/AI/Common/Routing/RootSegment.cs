/*
 * Builds routes from the static methods of a type that carry RestAttribute, then answers a GET or
 * POST by choosing one route and invoking its method. Populate fills the route list. Get and Post
 * hand the request segments to Answer, which asks every route of that method to match and convert
 * its captures, keeps the best by CompareTo, and invokes that handler with the converted
 * arguments. Before Populate every request answers an empty sequence.
 */
namespace Cyrotor.AI.Common.Routing
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using System.Text.RegularExpressions;

	using Cyrotor.AI.Common.Http;

	/// <summary>
	/// The routes of the REST handlers of a type, answered in process. A request matches the
	/// routes of its method and depth whose segments match; among them the route with the most
	/// literal segments wins, then the one with the most typed (non-string) captures. The handler's
	/// result is enumerated when it is a sequence; a void handler answers nothing.
	/// </summary>
	public class RootSegment
	{
		/// <summary>
		/// Finds {name} placeholders in a route segment; the word inside becomes the capture name
		/// and must equal a handler parameter name.
		/// </summary>
		private static readonly Regex Capture = new Regex(@"\{(\w+)\}");

		private readonly List<Route> routes = new List<Route>();

		public void Populate(Type type)
		{
			// Only static methods are taken, because handlers are invoked with a null target;
			// FlattenHierarchy adds public and protected static methods of base types.
			BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			foreach (MethodInfo method in type.GetMethods(flags))
			{
				foreach (RestAttribute rest in method.GetCustomAttributes(typeof(RestAttribute), false))
				{
					this.routes.Add(new Route(rest, method));
				}
			}
		}

		public IEnumerable<object> Get(string[] segments)
		{
			return this.Answer(HttpMethod.GET, segments, null);
		}

		public IEnumerable<object> Post(string[] segments, IDataModel model)
		{
			return this.Answer(HttpMethod.POST, segments, model);
		}

		private IEnumerable<object> Answer(HttpMethod method, string[] segments, IDataModel model)
		{
			Route best = null;
			object[] bestArguments = null;
			foreach (Route route in this.routes)
			{
				object[] arguments;
				// The strict > keeps the earlier route on a tie, so among routes with equal counts
				// the first one found by Populate wins.
				if (route.Method == method && route.TryMatch(segments, model, out arguments) && (best == null || route.CompareTo(best) > 0))
				{
					best = route;
					bestArguments = arguments;
				}
			}

			if (best == null)
			{
				return Enumerable.Empty<object>();
			}

			object result = best.Handler.Invoke(null, bestArguments);
			if (best.Handler.ReturnType == typeof(void))
			{
				return Enumerable.Empty<object>();
			}

			IEnumerable sequence = result as IEnumerable;
			if (sequence != null && !(result is string))
			{
				// ToList runs a lazy handler sequence now; a string, though enumerable, stays a
				// single result.
				return sequence.Cast<object>().ToList();
			}

			return new[] { result };
		}

		private class Route
		{
			private readonly Regex[] patterns;
			private readonly int literalCount;
			private readonly int typedCount;

			public Route(RestAttribute rest, MethodInfo handler)
			{
				this.Method = rest.Method;
				this.Handler = handler;
				string[] segments = Uri.ComputeSegments(rest.Path);
				this.patterns = new Regex[segments.Length];
				for (int index = 0; index < segments.Length; index++)
				{
					if (Capture.IsMatch(segments[index]))
					{
						// For the segment item{id}, escaping gives item\{id}, the brace is
						// unescaped again, and the placeholder becomes a lazy named group, so the
						// pattern is ^item(?<id>.+?)$; each capture needs at least one character.
						string pattern = "^" + Capture.Replace(Regex.Escape(segments[index]).Replace(@"\{", "{"), "(?<$1>.+?)") + "$";
						this.patterns[index] = new Regex(pattern);
					}
					else
					{
						this.patterns[index] = new Regex("^" + Regex.Escape(segments[index]) + "$");
						this.literalCount++;
					}
				}

				// Strings and the data model are not counted as typed, so a route taking an int id
				// outranks one taking a string id at the same depth and literal count.
				this.typedCount = handler.GetParameters().Count(parameter => parameter.ParameterType != typeof(string) && !typeof(IDataModel).IsAssignableFrom(parameter.ParameterType));
			}

			public HttpMethod Method { get; private set; }

			public MethodInfo Handler { get; private set; }

			public int CompareTo(Route other)
			{
				if (this.literalCount != other.literalCount)
				{
					return this.literalCount.CompareTo(other.literalCount);
				}

				return this.typedCount.CompareTo(other.typedCount);
			}

			public bool TryMatch(string[] segments, IDataModel model, out object[] arguments)
			{
				arguments = null;
				if (segments.Length != this.patterns.Length)
				{
					return false;
				}

				Dictionary<string, string> captures = new Dictionary<string, string>();
				for (int index = 0; index < segments.Length; index++)
				{
					Match match = this.patterns[index].Match(segments[index]);
					if (!match.Success)
					{
						return false;
					}

					foreach (string name in this.patterns[index].GetGroupNames())
					{
						// GetGroupNames also yields the numbered group 0, which is skipped; a name
						// repeated in two segments keeps the later segment's value.
						if (!char.IsDigit(name[0]))
						{
							captures[name] = match.Groups[name].Value;
						}
					}
				}

				ParameterInfo[] parameters = this.Handler.GetParameters();
				arguments = new object[parameters.Length];
				for (int index = 0; index < parameters.Length; index++)
				{
					ParameterInfo parameter = parameters[index];
					string value;
					if (typeof(IDataModel).IsAssignableFrom(parameter.ParameterType))
					{
						// Any IDataModel parameter receives the request model, which is null for
						// GET.
						arguments[index] = model;
					}
					else if (!captures.TryGetValue(parameter.Name, out value))
					{
						// A parameter with no capture of its name rejects the route instead of
						// getting a default value.
						return false;
					}
					else
					{
						try
						{
							// A failed conversion rejects only this route, so /items/abc can fall
							// through from an int id route to a string id route.
							arguments[index] = Convert.ChangeType(value, parameter.ParameterType, CultureInfo.InvariantCulture);
						}
						catch (FormatException)
						{
							return false;
						}
						catch (InvalidCastException)
						{
							return false;
						}
						catch (OverflowException)
						{
							return false;
						}
					}
				}

				return true;
			}
		}
	}
}
