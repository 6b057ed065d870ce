/*
 * Exposes the StaticString name of the politics that are impacted.
 */
using Cyrotor;

public interface IPoliticalImpactProvider
{
	StaticString ImpactedPoliticsName { get; }
}
