/*
 * Registers an AI assembly path for a configuration and returns a bool.
 */
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.AI
{
	public interface IAILoaderService : IService
	{
		bool RegisterAIAssemblyPath(Configuration configuration, string assemblyPath);
	}
}
