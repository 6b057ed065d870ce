/*
 * Service registry of constructibles keyed by StaticString name, with register, unregister,
 * Try-pattern lookup, enumeration and a collection change event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
public interface IConstructibleRepositoryService : IService
{
	event CollectionChangeEventHandler ConstructibleRepositoryChange;

	bool TryGetValue(StaticString name, out IConstructible constructible);

	void Register(IConstructible constructible);

	void Unregister(IConstructible constructible);

	IEnumerable<IConstructible> GetValues();

	/// <summary>
	/// The generic overload takes a TFilter type argument with no constraint.
	/// </summary>
	IEnumerable<IConstructible> GetValues<TFilter>();
}
