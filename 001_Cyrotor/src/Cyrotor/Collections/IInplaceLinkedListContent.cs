/*
 * Items keep their own Next, Previous and InList link state, typed as themselves.
 */
namespace Cyrotor.Collections
{
	public interface IInplaceLinkedListContent<T> where T : IInplaceLinkedListContent<T>
	{
		T Next { get; set; }

		T Previous { get; set; }

		bool InList { get; set; }
	}
}
