/*
 * Exposes a single StaticString resource name.
 */
using Cyrotor;

public interface ICostResourceNameProvider
{
	StaticString ResourceName { get; }
}
