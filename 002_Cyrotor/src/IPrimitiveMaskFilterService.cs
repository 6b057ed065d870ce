/*
 * Graphics service that returns the current primitive mask as a 64-bit unsigned value.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;

public interface IPrimitiveMaskFilterService : IGraphicsService, IService
{
	ulong GetCurrentPrimitiveMask();
}
