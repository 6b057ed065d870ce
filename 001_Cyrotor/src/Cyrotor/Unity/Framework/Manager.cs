/*
 * Base component for managers that start in two phases. Awake leaves the component disabled, and
 * the Ignite coroutine runs the BindServices coroutine supplied by subclasses before it marks the
 * manager ignited and enables it; Release undoes this through the Releasing hook. The BindService
 * helpers are coroutines that poll a service provider each frame until a service of the requested
 * type appears, optionally passing it to a callback, so a subclass's BindServices can yield them
 * in turn to wait on its dependencies.
 */
#region Using Directives

using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

#endregion

namespace Cyrotor.Unity.Framework
{
    public class Manager : Behaviour
    {

        #region Ctor

        public Manager()
            : base()
        {
        }

        #region Properties

        public bool HasBeenIgnited { get; protected set; }

        public int LastError { get; private set; }

        public string LastMessage { get; private set; }

        #endregion
        
        #region Public methods

        /// <summary>
        /// The default has nothing to bind and finishes after one frame; overrides yield the
        /// BindService coroutines they need.
        /// </summary>
        public virtual IEnumerator BindServices()
        {
            yield return null;
        }

        public IEnumerator Ignite()
        {
            // Calls made after a successful ignition end at once, so services are bound only once
            // per ignition.
            if (this.HasBeenIgnited)
            {
                yield break;
            }

            this.SetLastError(0, "Igniting...");

            // Yielding the nested enumerator makes the Unity coroutine run BindServices to
            // completion before the lines below execute, so the component is enabled only after
            // every awaited service exists.
            yield return BindServices();

            this.HasBeenIgnited = true;
            this.enabled = true;
        }

        public void Release()
        {
            if (!this.HasBeenIgnited)
            {
                return;
            }

            // The hook runs while HasBeenIgnited is still true, so overrides still see the manager
            // as ignited.
            this.Releasing();
            
            this.HasBeenIgnited = false;
            this.enabled = false;
        }

        #endregion

        #region Unity methods and coroutines

        protected override void Awake()
        {
            base.Awake();

            this.HasBeenIgnited = false;
            // Disabling here keeps Unity from calling Update and the other per-frame methods until
            // Ignite has finished.
            this.enabled = false;
        }

        #region Binds

        /// <summary>
        /// Coroutine method that waits until the given service is available.
        /// </summary>
        protected IEnumerator BindService<T>()
            where T : class, IService
        {
            // Polls once per frame with no timeout, so an Ignite waiting on a service that never
            // registers never completes; this overload only waits and does not keep the service.
            T service = Services.GetService<T>();
            while (service == null)
            {
                yield return null;
                service = Services.GetService<T>();
            }
        }

        /// <summary>
        /// Coroutine method that waits until the given service is available.
        /// </summary>
        protected IEnumerator BindService<T>(IServiceProvider serviceProvider)
            where T : class, IService
        {
            if (serviceProvider == null)
            {
                // The exception is thrown when the coroutine is first advanced, not when
                // BindService is called, because iterator bodies run lazily.
                throw new ArgumentNullException("The specified service provider is null.");
            }

            T service = serviceProvider.GetService<T>();
            while (service == null)
            {
                yield return null;
                service = serviceProvider.GetService<T>();
            }
        }

        /// <summary>
        /// Coroutine method that waits until the given service is available.
        /// </summary>
        protected IEnumerator BindService<T>(Action<T> action)
            where T : class, IService
        {
            T service = Services.GetService<T>();
            while (service == null)
            {
                yield return null;
                service = Services.GetService<T>();
            }
            if (action != null)
            {
                action(service);
            }
        }

        /// <summary>
        /// Coroutine method that waits until the given service is available.
        /// </summary>
        protected IEnumerator BindService<T>(IServiceProvider serviceProvider, Action<T> action)
            where T : class, IService
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("The specified service provider is null.");
            }

            T service = serviceProvider.GetService<T>();
            while (service == null)
            {
                yield return null;
                service = serviceProvider.GetService<T>();
            }
            if (action != null)
            {
                action(service);
            }
        }

        /// <summary>
        /// Coroutine method that waits until the given service is available.
        /// </summary>
        protected IEnumerator BindService<T>(Action<WeakReference<T>> action)
            where T : class, IService
        {
            T service = Services.GetService<T>();
            while (service == null)
            {
                yield return null;
                service = Services.GetService<T>();
            }
            if (action != null)
            {
                // The callback receives a weak reference, so holding it does not keep the service
                // alive.
                action(new WeakReference<T>(service));
            }
        }
        #endregion

        protected virtual void Releasing()
        {
        }
        #endregion

        #region Error handling methods

        protected void SetLastError(int error)
        {
            this.LastError = error;
        }

        protected void SetLastError(int error, string message)
        {
            this.LastError = error;
        }

        protected void SetLastError(int error, string format, params object[] args)
        {
            this.LastError = error;
        }
        #endregion

        #region Message handling methods
        /// <summary>
        /// Because of Conditional, calls to these methods, including the evaluation of their
        /// arguments, are removed at compile time unless ENABLE_PROFILER is defined.
        /// </summary>
        [Conditional("ENABLE_PROFILER")]
        protected void SetLastMessage(string message)
        {
            this.LastMessage = message;
        }
        [Conditional("ENABLE_PROFILER")]
        protected void SetLastMessage(string format, params object[] args)
        {
            string message = string.Format(format, args);
            this.LastMessage = message;
            // A nonzero LastError sends the message to the error log; otherwise it goes to the
            // ordinary log.
            if (this.LastError != 0)
            {
                Diagnostics.LogError(LastMessage);
            }
            else
            {
                Diagnostics.Log(LastMessage);
            }
        }

        #endregion
        #endregion
    }
}
