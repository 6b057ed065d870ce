/*
 * Defines one Invoke call that raises an event of type T with a sender.
 */
namespace Cyrotor
{
	public interface IEventController<T>
	{
		void Invoke(object sender, T eventArgs);
	}
}
