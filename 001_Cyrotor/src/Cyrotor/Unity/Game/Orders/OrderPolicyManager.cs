/*
 * Registers itself as the IOrderPolicyService and works out which OrderPolicy applies to an order.
 * A lookup takes the setup by name from the OrderPolicySetup database, falls back to the setup
 * named Fallback when that name is missing, then lets the setup resolve the policy for the
 * requested chain type. The database is fetched on the first lookup and cached in a field.
 * ResolveOrderPolicy is the form that cannot fail and returns OrderPolicy.Unset whenever
 * resolution fails.
 */
using System.Collections;

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Game.Orders
{
    public class OrderPolicyManager : Manager, IOrderPolicyService
    {
        #region Fields

        private static readonly StaticString FallbackSetup = new StaticString("Fallback");

        private IDatabase<OrderPolicySetup> setupDatabase;

        #endregion Fields

        #region Constructors

        public OrderPolicyManager()
        {
        }

        #endregion Constructors

        #region Manager Members

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            // Runs only after the base class's BindServices has been yielded.
            Services.AddService<IOrderPolicyService>(this);
        }

        #endregion Manager Members

        #region IOrderPolicyService Members

        /// <summary>
        /// The success flag is dropped: a missing setup, a missing chain and an unmatched rule all
        /// give OrderPolicy.Unset.
        /// </summary>
        public OrderPolicy ResolveOrderPolicy(Order order, StaticString setupName, OrderPolicyChainType chainType)
        {
            OrderPolicy orderPolicy;
            this.TryResolveOrderPolicy(order, setupName, chainType, out orderPolicy);
            return orderPolicy;
        }

        public bool TryResolveOrderPolicy(Order order, StaticString setupName, OrderPolicyChainType chainType, out OrderPolicy policy)
        {
            policy = OrderPolicy.Unset;

            // Fetched on first use instead of in the constructor; later calls reuse the cached
            // database.
            if (this.setupDatabase == null)
            {
                this.setupDatabase = Databases.GetDatabase<OrderPolicySetup>();
            }

            OrderPolicySetup setup;
            if (!this.setupDatabase.TryGetValue(setupName, out setup))
            {
                // A missing setup is only a warning when Fallback exists, and an error that
                // returns false when it doesn't.
                if (!this.setupDatabase.TryGetValue(FallbackSetup, out setup))
                {
                    Diagnostics.LogError("OrderPolicySetup '{0}' not found. No fallback.", setupName);
                    return false;
                }

                Diagnostics.LogWarning("OrderPolicySetup '{0}' not found. Using fallback instead.", setupName);
            }

            if (setup.TryResolveOrderPolicy(chainType, order, ref policy))
            {
                return true;
            }

            // A rule assigns its policy through ref even when it then reports no match, so policy
            // is reset to keep a failed lookup Unset.
            policy = OrderPolicy.Unset;
            return false;
        }

        #endregion IOrderPolicyService Members
    }
}
