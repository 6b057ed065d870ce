/*
 * Exposes a booster name as a StaticString.
 */
using Cyrotor;
public interface IBoosterProvider
{
	StaticString BoosterName { get; }
}
