/*
 * Rule that applies its policy only to orders whose Path equals the path written as the element's
 * text, which XmlSerializableContent stores in Path as a StaticString.
 */
using System.Xml.Serialization;

namespace Cyrotor.Unity.Game.Orders
{
    public class OrderPolicyPathRule : OrderPolicyRule
    {
        #region Constructors

        public OrderPolicyPathRule()
        {
        }

        #endregion Constructors

        #region Properties

        [XmlIgnore]
        public StaticString Path { get; protected set; }

        [XmlText]
        public override string XmlSerializableContent
        {
            get
            {
                return this.Path;
            }

            set
            {
                this.Path = value;
            }
        }

        #endregion Properties

        #region Public Methods and Operators

        public override bool TryResolveOrderPolicy(Order order, ref OrderPolicy policy)
        {
            // The base call writes this rule's Policy into policy before the path is compared, so
            // policy changes even when the method returns false.
            base.TryResolveOrderPolicy(order, ref policy);

            // Matches only when the comparison gives exactly 0.
            return StaticString.Compare(order.Path, this.Path) == 0;
        }

        #endregion Public Methods and Operators
    }
}
