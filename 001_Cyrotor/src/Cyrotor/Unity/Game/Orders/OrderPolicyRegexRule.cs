/*
 * Rule whose element text is a regular expression; it matches an order when the pattern is found
 * anywhere in the order's Path, and the text is kept in PathPattern.
 */
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Game.Orders
{
    public class OrderPolicyRegexRule : OrderPolicyRule
    {
        #region Constructors

        public OrderPolicyRegexRule()
        {
        }

        #endregion Constructors

        #region Properties

        [XmlIgnore]
        public StaticString PathPattern { get; protected set; }

        [XmlText]
        public override string XmlSerializableContent
        {
            get
            {
                return this.PathPattern;
            }

            set
            {
                this.PathPattern = value;
            }
        }

        #endregion Properties

        #region Public Methods and Operators

        public override bool TryResolveOrderPolicy(Order order, ref OrderPolicy policy)
        {
            // As in the base rule, policy is overwritten with this rule's Policy before matching,
            // whether or not the pattern then matches.
            base.TryResolveOrderPolicy(order, ref policy);

            // Regex.IsMatch searches rather than anchoring, so a pattern such as Move matches any
            // path containing it unless ^ and $ are used; an invalid pattern throws
            // ArgumentException here.
            return Regex.IsMatch(order.Path, this.PathPattern);
        }

        #endregion Public Methods and Operators
    }
}
