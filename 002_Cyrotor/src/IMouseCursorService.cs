/*
 * Service that takes cursor keys, added and removed by StaticString name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IMouseCursorService : IService
{
	void AddKey(StaticString key);

	void RemoveKey(StaticString key);
}
