using Cyrotor.Path;

namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// A path over the simulation objects, written as steps separated by '/': a step is a list of
	/// tags separated by ',' that an object must all hold ('!' before a tag inverts it), ".." climbs
	/// to the first ancestor that matches the next step, "." to the parent, "..." to the root, and an
	/// empty step matches any descendant. Example: "../ClassEmpire" reaches the empire above the
	/// start object, "ClassEmpire/ClassColonizedStarSystem,TagCapital" the empire's capital system.
	/// </summary>
	public class SimulationPath : Path<SimulationObject>
	{
		public SimulationPath(string path)
			: base(path)
		{
		}

		/// <summary>
		/// Compares the path as written (see ToString) with a text.
		/// </summary>
		public static bool operator ==(SimulationPath path, string text)
		{
			return ReferenceEquals(path, null) ? text == null : path.ToString() == text;
		}

		public static bool operator !=(SimulationPath path, string text)
		{
			return !(path == text);
		}
	}
}
