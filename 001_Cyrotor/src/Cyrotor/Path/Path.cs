using System;


using System.Text;

using System.Collections.Generic;

namespace Cyrotor.Path
{
	/// <summary>
	/// Defines a path on a tree of objects implementing the IPathCompliant<T> interfaces in order to validate object using Tags attached on them
	/// Path format follow the following arborescent principle:
	///    szfe
	///    /  |
	///   sdf e
	///  /   / \
	/// asd t g
	/// 
	/// to the path root pathString = "......."
	/// 
	/// it is possible to represent this four using path like this : 
	/// first: pathString = "....;."
	/// second: pathString = "....;..;...;t"
	/// third: pathString = "....;..;...;g/[NOT]f"
	/// 
	/// it is also possible to select a branch of an element, for examples :
	/// fourth: pathString = "."
	/// 
	/// to be able to make all 4 pathes possible in one this pathing would look like this :
	/// final string-Path: "....;(.;[.;t/ .;g]/[NOT]f/.)"
	/// 
	/// </summary>
	public class Path<T> where T : IPathCompliant<T>
	{
		#region Constructor.
		
		public Path(string path)
		{
			// Spaces, newlines and tabs are removed before splitting on '/'. Each segment becomes
			// one PathTokens, and ToString rebuilds the path without that whitespace.
			path = ValidateString(path);

			string[] pathes = path.Split('/');

			Internaltokens = new PathTokens[pathes.Length];
			InternalLength = pathes.Length;

			for (int i = 0; i < pathes.Length; ++i)
			{
				if (i > 0)
				{
					pathes[i].Replace(".", string.Empty);
				}

				Internaltokens[i] = new PathTokens();
				Internaltokens[i].Parse(pathes[i]);
			}
		}

		#endregion

		#region Destructor.

		~Path()
		{
		}

		#endregion

		#region Properties.

		public static int RootHandle       = StaticString.GetHandleFromString("...");
		public static int FirstParentHandle = StaticString.GetHandleFromString("..");
		public static int ParentHandle      = StaticString.GetHandleFromString(".");

		
		public int Length { get { return InternalLength; } }

		public PathTokens this[int index]
		{
			get { return Internaltokens[index]; }
		}
		#endregion

		#region Public Methods.

		/// <summary>
		/// Counts the objects validated from a start point and a path.
		/// </summary>
		/// <param name="start">Start point.</param>
		/// <returns>Number of objects validated from a start point and a path.</returns>
		public float CountValidatedObjects(T start)
		{
			return CountValidatedObjects(start, PathNavigatorSemantic.CheckValidity);
		}

		/// <summary>
		/// Gets the first validated object.
		/// </summary>
		/// <param name="start">Start point.</param>
		/// <returns>First object validated from a start point and a path.</returns>
		public T GetFirstValidatedObject(T start)
		{
			return GetFirstValidatedObject(start, PathNavigatorSemantic.CheckValidity);
		}

		/// <summary>
		/// Gets the first validated object.
		/// </summary>
		/// <param name="start">Start point.</param>
		/// <returns>First object validated from a start point and a path.</returns>
		public T GetFirstValidatedObject(T start, PathNavigatorSemantic semantic)
		{
			// An empty path returns the start object itself.
			if (Internaltokens == null || Internaltokens.Length == 0)
				return start;

			T firstObject;
			firstObject = default(T);
			PathNavigator<T> navigator = semantic == PathNavigatorSemantic.CheckValidity ? this.simulationObjectValidNavigator : new PathNavigator<T>(null, semantic);
			firstObject = navigator.FindFirst(start, this, 0, firstObject);

			return firstObject;
		}

		/// <summary>
		/// Gets all objects validated from a start point and a path.
		/// Do not write in the resulting array.
		/// </summary>
		/// <param name="start">Start point.</param>
		/// <returns>Array of objects validated from a start point and a path.</returns>
		public T[] GetValidatedObjects(T start)
		{
			return GetValidatedObjects(start, PathNavigatorSemantic.CheckValidity);
		}

		/// <summary>
		/// Gets all objects validated from a start point and a path.
		/// User can write safely in the resulting array.
		/// </summary>
		/// <param name="start">Start point.</param>
		/// <returns>Array of objects validated from a start point and a path.</returns>
		public T[] GetValidatedObjectsWrite(T start)
		{
			return GetValidatedObjects(start, PathNavigatorSemantic.WriteModifier);
		}

		/// <summary>
		/// Fills a given list with validated objects.
		/// </summary>
		/// <param name="start">Start index.</param>
		/// <param name="result">List to fill.</param>
		public void FillValidatedObjects(T start, List<T> result)
		{
			FillValidatedObjects(start, result, PathNavigatorSemantic.CheckValidity);
		}

		/// <summary>
		/// Fills a given list with validated objects.
		/// </summary>
		/// <param name="start">Start index.</param>
		/// <param name="result">List to fill.</param>
		/// <param name="semantic">Path navigator semantic.</param>
		public void FillValidatedObjects(T start, List<T> result, PathNavigatorSemantic semantic)
		{
			if (Internaltokens == null || Internaltokens.Length == 0)
				return;

			// Found objects are appended; the list is not cleared first.
			PathNavigator<T> navigator = new PathNavigator<T>(delegate(T foundItem, int pathIndex) { result.Add(foundItem); return PathNavigator<T>.Result.Continue; }, semantic);
			navigator.Traverse(start, this, 0);
		}

		/// <summary>
		/// Determines if the described path is valid from the provided simulation object.
		/// </summary>
		/// <param name="start">Staring point.</param>
		/// <returns>'true' if the path is valid from the provided simulation object, 'false' otherwise.</returns>
		public bool IsSimulationObjectValid(T start)
		{
			return this.IsSimulationObjectValid(start, PathNavigatorSemantic.CheckValidity);
		}

		/// <summary>
		/// Determines if the described path is valid from the provided simulation object.
		/// </summary>
		/// <param name="start">Staring point.</param>
		/// <returns>'true' if the path is valid from the provided simulation object, 'false' otherwise.</returns>
		public bool IsSimulationObjectValid(T start, PathNavigatorSemantic semantic)
		{
			// An empty path is valid from any start, while IsDestinationValid returns false for
			// it.
			if (Internaltokens == null || Internaltokens.Length == 0)
				return true;

			PathNavigator<T> navigator = semantic == PathNavigatorSemantic.CheckValidity ? this.simulationObjectValidNavigator : new PathNavigator<T>(null, semantic);
			bool exist = navigator.Exists(start, this, 0);

			return exist;
		}

		/// <summary>
		/// Determines whether the path is valid for the navigator semantic @CheckValidity.
		/// </summary>
		/// <param name="start">Starting point.</param>
		/// <param name="destination">Destination.</param>
		/// <returns><c>true</c>, if the path is valid, <c>false</c> otherwise.</returns>
		public bool IsDestinationValid(T start, T destination)
		{
			return IsDestinationValid(start, destination, PathNavigatorSemantic.CheckValidity);
		}
		
		/// <summary>
		/// Determines whether the path is valid for a given navigator semantic.
		/// </summary>
		/// <param name="start">Starting point.</param>
		/// <param name="destination">Destination.</param>
		/// <param name="semantic">Path navigator semantic.</param>
		/// <returns><c>true</c>, if the path is valid, <c>false</c> otherwise.</returns>
		public bool IsDestinationValid(T start, T destination, PathNavigatorSemantic semantic)
		{
			if (Internaltokens == null || Internaltokens.Length == 0)
				return false;

			bool found = false;
			// Break stops the traversal at the first object equal to destination.
			PathNavigator<T> navigator = new PathNavigator<T>(delegate(T foundItem, int pathIndex) { if (foundItem.Equals(destination)) { found = true; return PathNavigator<T>.Result.Break; } return PathNavigator<T>.Result.Continue; }, semantic);
			navigator.Traverse(start, this, 0);

			return found;
		}

		
		public bool IsDestinationValid(T start, T destination, out T firstValidDestination)
		{
			return IsDestinationValid(start, destination, PathNavigatorSemantic.CheckValidity, out firstValidDestination);
		}


		public bool IsDestinationValid(T start, T destination, PathNavigatorSemantic semantic, out T firstValidDestination)
		{
			if (Internaltokens == null || Internaltokens.Length == 0)
			{
				// Error
				firstValidDestination = default(T);
				return false;
			}
			
			bool found = false;
			bool foundAny = false;
			// Holds the first object the traversal reports, even when destination is never found.
			// The traversal stops at the first match.
			T firstValidItem = default(T);
			PathNavigator<T> navigator = new PathNavigator<T>(delegate (T foundItem, int pathIndex)
				{
					if (!foundAny)
					{
						foundAny = true;
						firstValidItem = foundItem;
					}
					if (foundItem.Equals(destination))
					{
						found = true; 
						return PathNavigator<T>.Result.Break;
					}

					return PathNavigator<T>.Result.Continue;
				}, 
				semantic);

			navigator.Traverse(start, this, 0);

			firstValidDestination = firstValidItem;
			return found;
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			for (int i = 0; i < Internaltokens.Length; ++i)
			{
				if (i > 0)
				{
					builder.Append("/");
				}

				builder.Append(Internaltokens[i].ToString());
			}

			return builder.ToString();
		}

		public bool ValidateTagsAt(Tags tags, int pathIndex)
		{
			if (pathIndex < 0 || pathIndex >= Internaltokens.Length)
				throw new ArgumentOutOfRangeException("pathIndex", "Invalid path index value '" + pathIndex + "'");

			PathTokens tokens = Internaltokens[pathIndex];
			for ( int j = 0; j < tokens.InternalLength; ++j )
			{
				// Flags are packed eight per element, so token 10 reads bit 2 of element 1.
				int tokenIndex      = j >> 3;
				int tokenLocalIndex = j & (ModuloMask);

				bool valid;
				// A global token is checked with GlobalTagsContains instead of the object's tags,
				// and the inverted flag then negates either result. Every token must pass, so a
				// segment with no tokens accepts any tags.
				if ( (tokens.InternalGlobalTokens[ tokenIndex ] & (1 << tokenLocalIndex)) > 0)
				{
					valid = GlobalTagsContains(tokens.InternalPathTokens[j]);
				}
				else
				{
					valid = tags.Contains(tokens.InternalPathTokens[j]); 
				}

				if ( (tokens.InternalInvertedTokens[ tokenIndex ] & (1 << tokenLocalIndex)) > 0)
				{
					valid = !valid;
				}

				if (!valid)
					return false;
			}

			return true;
		}

		/// <summary>
		/// The default reports no global tag, so a global token fails unless it is inverted or a
		/// subclass overrides this.
		/// </summary>
		protected virtual bool GlobalTagsContains(int tagHandle)
		{
			return false;
		}

		private string ValidateString(string input)
		{
			input = input.Replace(" ", string.Empty);
			input = input.Replace("\n", string.Empty);
			input = input.Replace("\t", string.Empty);
			return input;
		}

		private float CountValidatedObjects(T start, PathNavigatorSemantic semantic)
		{
			return this.simulationObjectValidNavigator.Count(start, this, 0);
		}

		private T[] GetValidatedObjects(T start, PathNavigatorSemantic semantic)
		{
			// A new list is filled on every call, so the returned array is never shared between
			// calls.
			if (Internaltokens == null || Internaltokens.Length == 0)
				return new T[0];

			List<T> result = new List<T>();
			PathNavigator<T> navigator = new PathNavigator<T>(
				delegate(T foundItem, int pathIndex)
				{
					result.Add(foundItem);
					return PathNavigator<T>.Result.Continue;
				},
				semantic);

			navigator.Traverse(start, this, 0);
			return result.ToArray();
		}

		#endregion

		#region Fields.

		// Count of tokens in the path.
		internal int InternalLength;

		internal PathTokens[] Internaltokens;

		private const int ModuloMask = (1 << 3) - 1;

		// Shared navigator instance to avoid delegate (and finally class) creation each time a path is used.
		private PathNavigator<T> simulationObjectValidNavigator = new PathNavigator<T>(null, PathNavigatorSemantic.CheckValidity);

		#endregion
	}
}
