/*
 * Named set of policy chains read from a Setup XML element; the manager finds one by name and asks
 * it to resolve a policy for one chain type. Resolution takes the first chain whose Type equals
 * the requested type and hands the order to it.
 */
using System;
using System.Xml.Serialization;

using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Game.Orders
{
    /// <summary>
    /// Serialized under the XML type name Setup instead of the class name.
    /// </summary>
    [XmlType("Setup")]
    public class OrderPolicySetup : IDatatableElement
    {
        #region Constructors

        public OrderPolicySetup()
        {
        }

        #endregion Constructors

        #region Properties

        [XmlIgnore]
        public StaticString Name { get; set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        [XmlElement("Chain")]
        public OrderPolicyChain[] Chains { get; set; }

        #endregion Properties

        #region Public Methods and Operators

        public virtual void PostDeserialization()
        {
        }

        public virtual bool TryResolveOrderPolicy(OrderPolicyChainType chainType, Order order, ref OrderPolicy policy)
        {
            OrderPolicyChain chain = null;
            // Linear scan that stops at the first chain of the requested type, so later chains of
            // the same type are never used; Chains must be set before this is called.
            for (int i = 0; i < this.Chains.Length; i++)
            {
                if (this.Chains[i].Type == chainType)
                {
                    chain = this.Chains[i];
                    break;
                }
            }

            // No chain of that type means no policy, and policy is left as the caller passed it.
            if (chain == null)
            {
                return false;
            }

            return chain.TryResolveOrderPolicy(order, ref policy);
        }

        #endregion Public Methods and Operators
    }
}
