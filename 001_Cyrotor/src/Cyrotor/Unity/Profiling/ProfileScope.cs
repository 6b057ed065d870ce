/*
 * Provides a using-style scope API with a static log-level threshold (default 3) and a static pool
 * of ProfileScope objects, which carry the pool's two index properties. Both Begin overloads
 * return null and Dispose is empty, so a using block around Begin runs its body with no profiling;
 * C# skips disposal of a null resource.
 */
using System;
using Cyrotor.Collections;
using UnityEngine;

namespace Cyrotor.Unity.Profiling
{
	public sealed class ProfileScope : IPoolable, IDisposable
	{
		#region Fields

		static int currentLogLevel = 3;

		static Pool<ProfileScope> pool = new Pool<ProfileScope>(16);

		#endregion Fields

		#region Constructors

		public ProfileScope()
		{ }

		#endregion Constructors

		#region Properties

		public static int CurrentLogLevel
		{
			get
			{
				return ProfileScope.currentLogLevel;
			}

			set
			{
				ProfileScope.currentLogLevel = value;
			}
		}

		#endregion Properties

		#region Methods

		public static ProfileScope Begin(int logLevel, string id, string format = "", object obj = null, float param0 = 0f, float param1 = 0f, float param2 = 0f, float param3 = 0f)
        {
			return null;
        }

		public static ProfileScope Begin(int logLevel, string id)
		{
			return null;
		}

		public void Dispose()
		{ }

		#endregion Methods

		#region IPoolable Interface Members

		public int IndexInPool
		{
			get;
			set;
		}

		public int NextIndexInPool
		{
			get;
			set;
		}

		#endregion IPoolable Interface Members
	}
} // namespace Cyrotor.Unity.Profiling
