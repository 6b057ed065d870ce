using System;
using System.Collections.Generic;

namespace Cyrotor
{
    /// <summary>
    /// Event class that keeps its handlers in a list and allows them to be added or removed while the event is being invoked.
    /// </summary>
    /// <typeparam name="T">The type of event arguments used when the event is invoked.</typeparam>
    /// <seealso cref="Cyrotor.IEventController{T}" />
    public class Event<T> : IEventController<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Event{T}" /> class.
        /// </summary>
        public Event()
        {
        }

        /// <summary>
        /// Gets the number of event handlers currently associated with the event.
        /// </summary>
        /// <value>
        /// The number of event handlers currently associated with the event.
        /// </value>
        public int Count
        {
            // Counts every registration, so a handler added twice is counted twice.
            get { return this.eventHandlers.Count; }
        }

        /// <summary>
        /// Adds the specified event handler to the event.
        /// </summary>
        /// <param name="eventHandler">The event handler.</param>
        /// <returns>The event instance.</returns>
        public static Event<T> operator +(Event<T> eventInstance, Action<object, T> eventHandler)
        {
            // Mutates and returns the same instance, so "e += h" keeps the field's object; a null
            // eventInstance throws NullReferenceException.
            eventInstance.Add(eventHandler);
            return eventInstance;
        }

        /// <summary>
        /// Removes the specified event handler from the event.
        /// </summary>
        /// <param name="eventHandler">The event handler.</param>
        /// <returns>The event instance.</returns>
        public static Event<T> operator -(Event<T> eventInstance, Action<object, T> eventHandler)
        {
            eventInstance.Remove(eventHandler);
            return eventInstance;
        }

        /// <summary>
        /// Adds the specified event handler to the event.
        /// </summary>
        /// <param name="eventHandler">The event handler.</param>
        /// <remarks>This method is the same as the '+' operator.</remarks>
        public void Add(Action<object, T> eventHandler)
        {
            if (eventHandler == null)
                throw new ArgumentNullException("eventHandler");

            this.eventHandlers.Add(eventHandler);
        }

        /// <summary>
        /// Removes the specified event handler from the event.
        /// </summary>
        /// <param name="eventHandler">The event handler.</param>
        /// <remarks>This method is the same as the '-' operator.</remarks>
        public void Remove(Action<object, T> eventHandler)
        {
            if (eventHandler == null)
                throw new ArgumentNullException("eventHandler");

            // Removing during Invoke must shift invokeIndex with the list so the loop neither
            // skips nor repeats a handler.
            if (this.isInInvoke)
            {
                // invokeIndex can be -1 here after the handler at index 0 removed itself, so the
                // bounds check guards the indexer.
                if (this.invokeIndex >= 0 && this.eventHandlers[this.invokeIndex] == eventHandler)
                {
                    // The running handler removed itself: stepping back lets the loop's increment
                    // land on the next one. For [A,B,C] running B at 1, the list becomes [A,C],
                    // the index 0, then 1, which runs C.
                    this.eventHandlers.RemoveAt(this.invokeIndex);
                    --this.invokeIndex;
                }
                else
                {
                    int index = this.eventHandlers.IndexOf(eventHandler);
                    if (index < 0)
                        return;

                    // Removing an earlier handler shifts the rest down; a later one is simply
                    // never reached. Only the first equal delegate goes.
                    if (index <= this.invokeIndex)
                        --this.invokeIndex;

                    this.eventHandlers.RemoveAt(index);
                }
            }
            else
            {
                var isRemoved = this.eventHandlers.Remove(eventHandler);
            }
        }

        /// <summary>
        /// Invokes the event.
        /// </summary>
        /// <param name="sender">The event sender instance.</param>
        /// <param name="eventArgs">The event arguments to be send with the event.</param>
        void IEventController<T>.Invoke(object sender, T eventArgs)
        {
            if (sender == null)
                throw new ArgumentNullException("sender");

            var wasInInvoke = this.isInInvoke;
            var outerIndex = this.invokeIndex;
            this.isInInvoke = true;
            this.invokeIndex = 0;

            try
            {
                // Count is reread on each pass, so handlers added by a handler run in this same
                // invocation.
                while (this.invokeIndex < this.eventHandlers.Count)
                {
                    this.eventHandlers[this.invokeIndex](sender, eventArgs);
                    ++this.invokeIndex;
                }
            }
            finally
            {
                this.invokeIndex = outerIndex;
                this.isInInvoke = wasInInvoke;
            }
        }

        #region Fields

        private bool isInInvoke = false;

        private readonly List<Action<object, T>> eventHandlers = new List<Action<object, T>>();

        private int invokeIndex = -1;

        #endregion
    }
}
