/*
 * Service contract for finding the policy of an order by setup name and chain type, plainly or in
 * a Try form.
 */
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Game.Orders
{
    public interface IOrderPolicyService : IService
    {
        OrderPolicy ResolveOrderPolicy(Order order, StaticString setupName, OrderPolicyChainType chainType);

        bool TryResolveOrderPolicy(Order order, StaticString setupName, OrderPolicyChainType chainType, out OrderPolicy policy);
    }
}
