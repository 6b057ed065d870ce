/*
 * Maintains an intrusive doubly linked list: each element stores its own Next, Previous and InList
 * links. A cursor walk (Start, then Next until it returns null, then End) stays valid while
 * elements are added or removed, because Register and Unregister move the cursor when needed.
 */
using System;

namespace Cyrotor.Collections
{
	public class InplaceLinkedList<T> where T : IInplaceLinkedListContent<T>
	{
		private T next;

		private T first;

		private T last;

		private bool isInEnumeration;

		private int count;

		public int Count
		{
			get
			{
				return count;
			}
		}

		public void Start()
		{
			next = first;
			isInEnumeration = true;
		}

		public T Next()
		{
			T result = next;
			next = ((next != null) ? next.Next : default(T));
			return result;
		}

		public void End()
		{
			next = default(T);
			isInEnumeration = false;
		}

		public void Register(T element, bool atEnd = true)
		{
			if (element.InList)
			{
				throw new Exception("Register of an already registered element.");
			}
			if (last == null)
			{
				first = element;
				last = element;
			}
			else if (atEnd)
			{
				T val = last;
				last = element;
				element.Previous = val;
				val.Next = element;
			}
			else
			{
				T oldFirst = first;
				first = element;
				oldFirst.Previous = element;
				element.Next = oldFirst;
			}
			// After a walk has passed the old tail, the cursor is null. An element appended at the
			// end then becomes the next one returned. Elements added at the front are never
			// reached by a walk already running.
			if (atEnd && isInEnumeration && next == null)
			{
				next = element;
			}
			element.InList = true;
			count++;
		}

		public void UnregisterIFN(T element)
		{
			if (element.InList)
			{
				Unregister(element);
			}
		}

		public void Unregister(T element)
		{
			T next = element.Next;
			T previous = element.Previous;
			if (previous != null)
			{
				previous.Next = next;
			}
			if (next != null)
			{
				next.Previous = previous;
			}
			element.Previous = default(T);
			element.Next = default(T);
			element.InList = false;
			if (first.Equals(element))
			{
				first = next;
			}
			if (last.Equals(element))
			{
				last = previous;
			}
			// If the removed element is the one the cursor would return next, the cursor moves to
			// its successor. The walk then skips it instead of stopping on its cleared links.
			if (this.next != null && this.next.Equals(element))
			{
				this.next = next;
			}
			element.InList = false;
			count--;
		}
	}
}
