/*
 * Holds an empire's agencies, one per concrete type. It drives them through initialize, load and
 * load-game coroutines, each of which yields every agency's enumerator in dictionary order, and
 * through a synchronous release. Agencies added through AddAgency also declare by attribute which
 * order types they handle, and PreprocessOrder and ProcessOrder route each order to that handler
 * by its exact runtime type. Named passes are grouped by context and run in dependency order by
 * DoPasses. Both serialization paths initialize the empire before reading agency data back, so its
 * agencies exist to receive that data.
 */
namespace Cyrotor.Unity.Game
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using Cyrotor.Serialization;
    using Cyrotor.Unity.Game.Orders;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Utilities;
    using Cyrotor.Xml;
    using Cyrotor.Xml.Serialization;

    public class Empire : SimulationObjectWrapper, ISerializable, IXmlSerializable
    {
        #region Private Structs

        [StructLayout(LayoutKind.Sequential)]
        private struct Pass
        {
            #region Nested Types

            /// <summary>
            /// Tells the topological sort how to identify a pass (by its Name) and which passes it
            /// must follow (the names in its Dependencies).
            /// </summary>
            public class TopologicalMapper : TopologicalMapper<Pass, string>
            {
                #region Public Methods

                public override IEnumerable<string> GetDependencies(Pass pass)
                {
                    // A pass built with a null dependency array is treated as having no
                    // dependencies.
                    if (pass.Dependencies != null)
                    {
                        for (int i = 0; i < pass.Dependencies.Length; i++)
                        {
                            yield return pass.Dependencies[i];
                        }
                    }
                }


                public override string GetIndex(Pass t)
                {
                    return t.Name;
                }

                #endregion
            }

            #endregion

            #region Constructor

            public Pass(string name, Agency.Action action, params string[] dependencies)
                : this()
            {
                this.Name = name;
                this.Action = action;
                this.Dependencies = dependencies;
            }

            #endregion

            #region Public Properties

            public Agency.Action Action { get; private set; }

            public string[] Dependencies { get; private set; }

            public string Name { get; private set; }

            #endregion
        }

        #endregion

        #region Private Fields

        private bool empireDisposed = false;
        /// <summary>
        /// Passes keyed by context name; RegisterPass fills these lists and OnRelease empties them.
        /// </summary>
        private Dictionary<string, TopologicalSortedList<Pass, string>> passesByContext = new Dictionary<string, TopologicalSortedList<Pass, string>>();
        
        #endregion

        #region Protected Fields

        protected Dictionary<System.Type, Agency> agenciesByType = new Dictionary<System.Type, Agency>();
        /// <summary>
        /// Keyed by the exact order type named in an OrderProcessorAttribute, so an order of a
        /// derived type does not match its base type's entry.
        /// </summary>
        private Dictionary<System.Type, OrderProcessorInfo> orderProcessorInfoByType = new Dictionary<System.Type, OrderProcessorInfo>();

        #endregion

        #region Constructor

        public Empire(StaticString name) :
            base(name)
        {
        }

        protected Empire()
        {
        }

        #endregion

        #region Implementation of ISerializable

        public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            base.SerializeAttributes(serializer, versionProvider);

            // The same call serves both writing and reading, and its return value is stored back
            // into Index.
            this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
        }

        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            base.SerializeElements(serializer, versionProvider);

            // Initialization is forced here, synchronously, before the Agencies element is merged
            // into the existing agencies.
            if (this.HasBeenInitialized == false)
            {
                Coroutine coroutine = Coroutine.StartCoroutine(this.Initialize(this.Index));
                coroutine.RunUntilIsFinished();
            }

            this.agenciesByType = serializer.SerializeElement<System.Type, Agency>("Agencies", this.agenciesByType, SerializationOption.SerializeTypeName | SerializationOption.AppendContent);
        }

        #endregion

        #region Implementation of IXmlSerializable

        public override void ReadXml(XmlReader reader)
        {
            // Index is taken from the attributes first because initialization needs it before any
            // agency is read.
            int index = reader.GetAttribute<int>("Index");

            base.ReadXml(reader);

            if (this.HasBeenInitialized == false)
            {
                // Runs the whole initialization coroutine to completion during this call rather
                // than across frames.
                Coroutine coroutine = Coroutine.StartCoroutine(this.Initialize(index));
                coroutine.RunUntilIsFinished();
            }

            reader.ReadStartElement("Agencies");
            while (reader.IsStartElement())
            {
                string assemblyQualifiedName = reader.GetAttribute("AssemblyQualifiedName");
                System.Type type = System.Type.GetType(assemblyQualifiedName);
                // Only an agency that already exists for the saved type receives data. An unknown
                // type name, or a type with no agency, causes the element to be skipped. Agencies
                // absent from the save keep their current state.
                Agency agency = (type != null) ? this.GetAgency(type) : null;
                if (agency != null)
                {
                    reader.ReadElementSerializable<Agency>(ref agency);
                }
                else
                {
                    reader.Skip();
                }
            }
            reader.ReadEndElement("Agencies");
        }

        public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("AssemblyQualifiedName", GetType().AssemblyQualifiedName);
            writer.WriteAttributeString("Index", this.Index.ToString());
            writer.WriteAttributeString("Name", this.Name.ToString());

            base.WriteXml(writer);

            writer.WriteStartElement("Agencies");
            // Each agency writes its own AssemblyQualifiedName attribute, and ReadXml uses it to
            // match the element back to an agency.
            foreach (Agency subject in this.Agencies)
            {
                IXmlSerializable k = subject;

                writer.WriteElementSerializable<IXmlSerializable>(ref k);
            }
            writer.WriteEndElement();
        }

        #endregion

        #region Public Methods

        public IEnumerator DoPasses(string context)
        {
            if (this.passesByContext.ContainsKey(context))
            {
                var list = this.passesByContext[context];
                // The list is sorted on every run using Pass.TopologicalMapper, so passes
                // registered since the previous run are placed by their dependencies as well.
                list.Sort<Pass.TopologicalMapper>();
                for (int i = 0; i < list.Count; i++)
                {
                    // Each pass receives the context and its own name; a context with no
                    // registered passes yields nothing.
                    yield return list[i].Action(context, list[i].Name);
                }
            }
        }

        /// <summary>
        /// Creates the context's list on first use. Registering the same name twice adds a second
        /// pass, because nothing here checks for duplicates.
        /// </summary>
        public void RegisterPass(string context, string name, Agency.Action action, params string[] dependencies)
        {
            TopologicalSortedList<Pass, string> list = null;
            if (!this.passesByContext.TryGetValue(context, out list))
            {
                list = new TopologicalSortedList<Pass, string>();
                this.passesByContext.Add(context, list);
            }
            list.Add(new Pass(name, action, dependencies));
        }

        #endregion

        #region Public Properties

        public IEnumerable<Agency> Agencies
        {
            get { return this.agenciesByType.Values; }
        }

        public virtual long Bits { get; private set; }

        public bool HasBeenInitialized { get; private set; }

        public bool HasBeenLoaded { get; private set; }

        public int Index { get; set; }

        #endregion

        #region Public Methods

        public Agency GetAgency(System.Type type)
        {
            Agency agency;
            if (this.agenciesByType.TryGetValue(type, out agency))
            {
                return agency;
            }
            return null;
        }

        public T GetAgency<T>() where T : Agency
        {
            Agency agency;
            if (this.agenciesByType.TryGetValue(typeof(T), out agency))
            {
                return agency as T;
            }
            return default(T);
        }

        public IEnumerator Initialize(int index)
        {
            this.Index = index;
            // Produces a mask with only the bit at Index set; for example, Index 3 gives 8 (binary
            // 1000). C# masks a long shift count to its low six bits, so Index 64 gives 1 again.
            this.Bits = (long)1 << this.Index;

            yield return this.OnInitialize();

            this.HasBeenInitialized = true;
        }

        public IEnumerator Load()
        {
            // Because this method is an iterator, the check and the exception happen on the first
            // MoveNext, not when Load is called.
            if (this.HasBeenInitialized == false)
            {
                throw new InvalidOperationException("Empire must be initialized first.");
            }

            yield return this.OnLoad();

            this.HasBeenLoaded = true;
        }

        public IEnumerator LoadGame(Game game)
        {
            if (this.HasBeenInitialized == false)
            {
                throw new InvalidOperationException("Empire must be initialized first.");
            }

            yield return this.OnLoadGame(game);
        }

        public bool PreprocessOrder(Cyrotor.Unity.Game.Orders.Order order)
        {
            if (order == null)
            {
                throw new System.ArgumentNullException("order");
            }

            OrderProcessorInfo orderProcessorInfo;
            // An order with no registered processor passes preprocessing, and the method returns
            // true.
            if (this.orderProcessorInfoByType.TryGetValue(order.GetType(), out orderProcessorInfo))
            {
                return orderProcessorInfo.Preprocess(order);
            }

            return true;
        }

        public IEnumerator ProcessOrder(Cyrotor.Unity.Game.Orders.Order order)
        {
            if (order == null)
            {
                // As in Load, this throw is deferred until the enumerator is first advanced.
                throw new System.ArgumentNullException("order");
            }

            OrderProcessorInfo orderProcessorInfo;
            if (this.orderProcessorInfoByType.TryGetValue(order.GetType(), out orderProcessorInfo))
            {
                // An order with no registered processor completes at once and does nothing.
                yield return orderProcessorInfo.Process(order);
            }
        }

        public void Release()
        {
            this.OnRelease();

            // HasBeenLoaded is left unchanged.
            this.HasBeenInitialized = false;
        }

        #endregion

        #region Protected Methods

        protected virtual void AddAgency(Agency agency)
        {
            // Only one agency per concrete type is allowed; a second agency of the same type
            // throws before anything is changed.
            if (this.agenciesByType.ContainsKey(agency.GetType()))
            {
                throw new InvalidOperationException(string.Format("An agency of type '{0}' is already contained in the collection.", agency.GetType().ToString()));
            }

            this.agenciesByType.Add(agency.GetType(), agency);

            OrderProcessorAttribute[] orderProcessorAttributes = agency.GetType().GetCustomAttributes(typeof(OrderProcessorAttribute), true) as OrderProcessorAttribute[];

            // Each OrderProcessorAttribute on the agency's type or its base types (inherit is
            // true) registers one processor. Two processors for the same order type make
            // Dictionary.Add throw.
            for (int i = 0; i < orderProcessorAttributes.Length; i++)
            {
                OrderProcessorInfo processorInfo = new OrderProcessorInfo();
                processorInfo.Initialize(agency, orderProcessorAttributes[i]);

                this.orderProcessorInfoByType.Add(orderProcessorAttributes[i].OrderType, processorInfo);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // A separate flag makes the empire's own cleanup run once, while base.Dispose is still
            // called on every call.
            if (!this.empireDisposed)
            {
                if (disposing)
                {
                    foreach(Agency subject in this.Agencies)
                    {
                        // The empire disposes its agencies along with itself, then clears both
                        // lookup tables.
                        subject.Dispose();
                    }
                    this.agenciesByType.Clear();
                    this.orderProcessorInfoByType.Clear();
                }
                this.empireDisposed = true;
            }
            base.Dispose(disposing);
        }

        protected virtual IEnumerator OnInitialize()
        {
            // Agencies run one after another in dictionary enumeration order; no declared
            // dependency affects that order.
            foreach (KeyValuePair<System.Type, Agency> kvp in this.agenciesByType)
            {
                yield return kvp.Value.Initialize();
            }
        }

        protected virtual IEnumerator OnLoad()
        {
            foreach (KeyValuePair<System.Type, Agency> kvp in this.agenciesByType)
            {
                yield return kvp.Value.Load();
            }
        }

        protected virtual IEnumerator OnLoadGame(Game game)
        {
            foreach (KeyValuePair<System.Type, Agency> kvp in agenciesByType)
            {
                yield return kvp.Value.LoadGame(game);
            }
        }

        protected virtual void OnRelease()
        {
            foreach (KeyValuePair<System.Type, Agency> kvp in this.agenciesByType)
            {
                kvp.Value.Release();
            }

            // Registered passes are dropped on release, so they must be registered again after the
            // next initialization.
            this.passesByContext.Clear();
        }

        #endregion
    }
}
