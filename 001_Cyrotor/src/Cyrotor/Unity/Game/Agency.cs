/*
 * Provides a base for per-empire subsystems that an Empire holds and drives through initialize,
 * load, load-game and release steps, and that are saved with it. The internal Initialize, Load,
 * LoadGame and Release methods wrap the protected virtual On* hooks, which subclasses override.
 * The state flags are set only after a hook has run. XML output records the concrete type name so
 * that the owning empire can match saved data back to an existing agency instance.
 */
namespace Cyrotor.Unity.Game
{
    using System;
    using System.Collections;
    using System.Text;

    using Cyrotor.Serialization;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Xml;
    using Cyrotor.Xml.Serialization;

    public class Agency : ISerializable, IXmlSerializable, IDisposable, IDumpable
    {
        #region Public Delegates

        /// <summary>
        /// Signature for a pass step registered on an Empire: it receives the pass context and the
        /// pass name, and returns an enumerator that runs as a coroutine.
        /// </summary>
        public delegate IEnumerator Action(string context, string name);

        #endregion

        #region Private Fields

        // Disposal.
        private bool disposed = false;
        private bool disposing = false;

        #endregion

        #region Constructor

        public Agency(Empire empire)
        {
            this.Empire = empire;
        }

        #endregion

        #region Implementation of ISerializable

        public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
        }

        public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
        }

        #endregion

        #region Implementation of IXmlSerializable

        public virtual void ReadXml(XmlReader reader)
        {
            // Consumes only the start element, so a subclass that adds content must read it in its
            // own override.
            reader.ReadStartElement();
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            // Empire.ReadXml resolves this name with Type.GetType to choose the agency to load
            // into; an element whose name resolves to no held agency is skipped.
            writer.WriteAttributeString("AssemblyQualifiedName", GetType().AssemblyQualifiedName);
        }

        #endregion

        #region Destructor

        ~Agency()
        {
            // Finalizer path: passing false means only the shared cleanup in Dispose(bool) runs.
            this.Dispose(false);
        }

        #endregion

        #region Public Properties

        public Empire Empire { get; private set; }

        public bool HasBeenInitialized { get; private set; }

        public bool HasBeenLoaded { get; private set; }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion

        #region Implementation of IDumpable

        public virtual void DumpAsText(StringBuilder content, string indent)
        {
        }

        public virtual byte[] DumpAsBytes()
        {
            return new byte[0];
        }

        #endregion

        #region Internal Methods

        internal IEnumerator Initialize()
        {
            // HasBeenInitialized becomes true only when this enumerator resumes after the hook's
            // yield, so it stays false while the subclass work is pending.
            yield return this.OnInitialize();

            this.HasBeenInitialized = true;
        }

        internal IEnumerator Load()
        {
            yield return this.OnLoad();

            this.HasBeenLoaded = true;
        }

        internal IEnumerator LoadGame(Game game)
        {
            yield return this.OnLoadGame(game);
        }

        internal void Release()
        {
            this.OnRelease();

            // Only the initialized flag is cleared; HasBeenLoaded keeps its value across a
            // release.
            this.HasBeenInitialized = false;
        }

        #endregion

        #region Protected Methods

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this.disposing = disposing;

                if (disposing)
                {
                }

                // Runs on both the explicit path and the finalizer path, dropping the reference to
                // the owning empire.
                this.Empire = null;

                this.disposed = true;
            }
        }

        protected virtual IEnumerator OnInitialize()
        {
            yield break;
        }

        protected virtual IEnumerator OnLoad()
        {
            yield break;
        }

        protected virtual IEnumerator OnLoadGame(Game game)
        {
            yield break;
        }

        protected virtual void OnRelease()
        {
        }

        #endregion
    }
}
