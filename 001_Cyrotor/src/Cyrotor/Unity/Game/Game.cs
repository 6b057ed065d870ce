/*
 * Root behaviour of a game instance; GameManager starts it through Ignite and tears it down
 * through Release. Ignite marks the game as in progress, pushes a simulation context, starts the
 * ignition coroutine of every Ancillary found among its children and waits for all of them.
 * Release is guarded by the ignitionStarted flag: it pre-releases each ancillary, pops the
 * simulation context, unbinds and releases each ancillary, and disposes the simulation game roots.
 * Dispose and Unity's OnDestroy both lead into Release, so destroying the object ends the game.
 * Service calls made through the explicit interface are forwarded to the shared Services registry.
 */
namespace Cyrotor.Unity.Game
{
    using Debug = UnityEngine.Debug;
    using System;
    using System.Collections;

    using Cyrotor.Serialization;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Simulation;

    using UnityEngine;
    using Behaviour = Cyrotor.Unity.Framework.Behaviour;

    public class Game : Cyrotor.Unity.Framework.Behaviour, ISerializable, IServiceContainer, IGame
    {
        #region Public Fields

        public bool Verbose = true;

        #endregion

        #region Private Fields

        private Ancillary[] ancillaries;

        private bool disposed = false;

        private bool disposing = false;

        private bool ignitionStarted = false;

        #endregion

        #region Constructor

        public Game()
        {
        }

        #endregion

        #region ISerializable methods

        public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
        }

        public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            // SimulationGlobal state is serialized before the ancillary array.
            serializer.SerializeElement<SimulationGlobal>("SimulationGlobal", SimulationGlobal.Instance);

            this.ancillaries = serializer.SerializeElement<Ancillary>("Ancillaries", this.ancillaries, SerializationOption.SerializeTypeName | SerializationOption.DontInstantiateElements);
        }

        #endregion

        #region Implementation of IServiceContainer

        /// <summary>
        /// The IServiceContainer and IServiceProvider members are explicit implementations that
        /// only forward to the static Services registry.
        /// </summary>
        void IServiceContainer.AddService(System.Type type, IService service)
        {
            Services.AddService(type, service);
        }

        void IServiceContainer.AddService<T>(T service)
        {
            Services.AddService(typeof(T), service);
        }

        void IServiceContainer.RemoveService(System.Type type)
        {
            Services.RemoveService(type);
        }

        void IServiceContainer.RemoveService<T>()
        {
            Services.RemoveService(typeof(T));
        }

        IService Cyrotor.Unity.Framework.IServiceProvider.GetService(System.Type type)
        {
            return Services.GetService(type);
        }

        T Cyrotor.Unity.Framework.IServiceProvider.GetService<T>()
        {
            return Services.GetService<T>();
        }

        #endregion

        #region Destructor

        ~Game()
        {
            this.Dispose(false);
        }

        #endregion

        #region Public properties

        public bool HasBeenInitialized { get; private set; }

        protected Ancillary[] Ancillaries
        {
            get { return this.ancillaries; }
        }

        #endregion

        #region Public methods

        /// <remarks>
        /// Do not confuse this method with the MonoBehavior's Initialize method.
        /// </remarks>
        internal IEnumerator Ignite()
        {
            // The flag is set before the coroutine yields, so a Release during ignition still does
            // its work and then clears this flag.
            this.ignitionStarted = true;
            SimulationGlobal.IsGameInProgress = true;

            yield return OnIgnite();

            // Copying the flag instead of writing true keeps the game uninitialized if Release ran
            // while the ancillaries were igniting.
            HasBeenInitialized = this.ignitionStarted;
        }

        internal void Release()
        {
            // Release does nothing unless ignition started, which also makes a second call a
            // no-op.
            if (!this.ignitionStarted)
            {
                return;
            }

            if (this.ancillaries != null)
            {
                for (int i = 0; i < this.ancillaries.Length; i++)
                {
                    Ancillary ancillary = this.ancillaries[i];
                    // Every ancillary gets PreRelease before OnRelease runs; services are unbound
                    // and ancillaries released only afterwards.
                    ancillary.PreRelease();
                }
            }

            this.OnRelease();

            if (this.ancillaries != null)
            {
                for (int i = 0; i < this.ancillaries.Length; i++)
                {
                    Ancillary subject = this.ancillaries[i];
                    subject.UnbindServices(this);
                    subject.Release();
                }
            }

            HasBeenInitialized = false;
            this.ignitionStarted = false;

            SimulationGlobal.IsGameInProgress = false;
            // Game roots are disposed last, after all ancillaries have been released.
            SimulationGlobal.DisposeGameRoots();
        }

        #endregion

        #region Implementation of IDispose

        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion

        #region Protected methods

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (this.Verbose)
                {
                    UnityEngine.Debug.Log(string.Format("Disposing({0})...", disposing.ToString()));
                }

                this.disposing = disposing;

                // Only an explicit Dispose releases the game; the finalizer path skips Release and
                // just drops the ancillary array.
                if (disposing)
                {
                    Release();
                }

                this.ancillaries = null;

                this.disposed = true;
            }
        }

        protected override void OnDestroy()
        {
            // Destroying the object releases the game. When GameManager has already called
            // Release, the ignition guard makes this call a no-op.
            this.Dispose();
            base.OnDestroy();
        }

        protected virtual IEnumerator OnIgnite()
        {
            SimulationGlobal.PushContext();
            // Ancillaries are collected again from this object's children on every ignition,
            // replacing any array that was deserialized.
            this.ancillaries = base.GetComponentsInChildren<Ancillary>();

            // Starts all ancillaries
            UnityCoroutine[] coroutines = new UnityCoroutine[this.ancillaries.Length];
            for (int i = 0; i < this.ancillaries.Length; i++)
            {
                // Every coroutine is started before any is awaited, so the ancillaries ignite
                // concurrently.
                coroutines[i] = UnityCoroutine.StartCoroutine(this, this.ancillaries[i].Ignite(this));
            }

            // Checks for completion
            Diagnostics.Log("Waiting for the ignition of all game ancillaries...");
            // Waits on each coroutine in array order, checking only the one currently awaited for
            // an exception and rethrowing it into this coroutine.
            for (int i = 0; i < this.ancillaries.Length; i++)
            {
                while (!coroutines[i].IsFinished)
                {
                    if (coroutines[i].LastException != null)
                    {
                        throw coroutines[i].LastException;
                    }
                    yield return null;
                }
            }
            Diagnostics.Log("All game ancillaries have been ignited.");
        }

        protected virtual void OnRelease()
        {
            // Pairs with the PushContext call in OnIgnite.
            SimulationGlobal.ReleaseContext();
        }

        #endregion
    }
}
