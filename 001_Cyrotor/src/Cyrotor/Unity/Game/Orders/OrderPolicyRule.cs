using System.Xml.Serialization;

namespace Cyrotor.Unity.Game.Orders
{
    /// <summary>
    /// The base rule matches every order. It always writes its Policy and returns true, so it works
    /// as a catch-all.
    /// </summary>
    public class OrderPolicyRule
    {
        #region Properties

        [XmlAttribute]
        public OrderPolicy Policy { get; set; }

        /// <summary>
        /// The base rule has no text content, and an assigned value is discarded. Only the rules
        /// that read a path map it to their element's text: a base type with text content could
        /// not be extended by them.
        /// </summary>
        [XmlIgnore]
        public virtual string XmlSerializableContent
        {
            get
            {
                return string.Empty;
            }

            set
            {
                return;
            }
        }

        #endregion Properties

        #region Public Methods and Operators

        public virtual bool TryResolveOrderPolicy(Order order, ref OrderPolicy policy)
        {
            policy = this.Policy;

            return true;
        }

        #endregion Public Methods and Operators
    }
}
