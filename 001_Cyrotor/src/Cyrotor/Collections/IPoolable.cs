/*
 * Pooled items keep their own index in the pool and a next index.
 */
namespace Cyrotor.Collections
{
	public interface IPoolable
	{
		int IndexInPool { get; set; }

		int NextIndexInPool { get; set; }
	}
}
