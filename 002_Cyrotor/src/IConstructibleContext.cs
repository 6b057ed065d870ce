/*
 * Build context: a cost resolution context and game entity that lists the constructible categories
 * it accepts.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
public interface IConstructibleContext : ICostResolutionContext, IGameEntity
{
	StaticString[] ConstructibleCategories { get; }
}
