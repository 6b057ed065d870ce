/*
 * Holds an ordered list of policy rules loaded through System.Xml.Serialization and resolves an
 * order's policy from the first rule that accepts it.
 */
namespace Cyrotor.Unity.Game.Orders
{
    using System.Xml.Serialization;

    public class OrderPolicyChain
    {
        #region Public Properties
        
        /// <summary>
        /// Each element name maps to one rule class, so Rule, PathRule and RegexRule elements
        /// deserialize into those types in document order.
        /// </summary>
        [XmlElement(typeof(OrderPolicyRule), ElementName = "Rule")]
        [XmlElement(typeof(OrderPolicyPathRule), ElementName = "PathRule")]
        [XmlElement(typeof(OrderPolicyRegexRule), ElementName = "RegexRule")]
        public OrderPolicyRule[] Rules
        {
            get;
            set;
        }
        
        [XmlAttribute]
        public OrderPolicyChainType Type
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        public OrderPolicyChain()
        {
        }

        #endregion

        #region Public Methods

        public virtual bool TryResolveOrderPolicy(Order order, ref OrderPolicy policy)
        {
            var result = false;
            for (int index = 0; index < Rules.Length; index++)
            {
                result = Rules[index].TryResolveOrderPolicy(order, ref policy);
                // Stops at the first rule that reports success; with no rules, or none succeeding,
                // the result is false.
                if (result == true)
                {
                    break;
                }
            }

            return result;
        }
        
        #endregion
    }
}
