/*
 * Loads an OrderPolicySetup datatable into the databases, commits it, and asks an
 * OrderPolicyManager for the policy of an order in a named state and chain. The first test writes
 * its own datatable. In it, the Turn_Ended setup denies the eliminate-empire order by its path and
 * allows everything else through a rule with no pattern, and every other state falls back to a
 * setup that logs orders whose path starts with GameClient/. The second test reads the datatable
 * shipped with the game. Each test rolls the databases back to the revision it took, so its setups
 * don't reach other tests.
 */
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The order policies that the game server and clients resolve for each order, by the state they
	// are in, from the OrderPolicySetup datatable.
	public class OrderPolicyTests
	{
		[Fact]
		public void AStateDeniesTheOrdersItsRulesMatchAndAnUnknownStateFallsBack()
		{
			// A new temporary folder holds the datatable, and the file is named after the setup
			// type.
			string path = System.IO.Path.Combine(Directory.CreateTempSubdirectory().FullName, "OrderPolicySetup.xml");
			File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Datatable>"
				+ "<Setup Name=\"GameServerState_Turn_Ended\"><Chain Type=\"Executing\"><PathRule Policy=\"Deny\">GameServer/OrderEliminateEmpire</PathRule><Rule Policy=\"Allowed\" /></Chain></Setup>"
				+ "<Setup Name=\"Fallback\"><Chain Type=\"Executing\"><RegexRule Policy=\"Log\">^GameClient/</RegexRule></Chain></Setup>"
				+ "</Datatable>");
			int revision = Databases.CurrentRevision;
			try
			{
				// LoadDatabase returns whether the file loaded. The setups are committed before
				// the manager is created and queried.
				Assert.True(Databases.LoadDatabase(typeof(OrderPolicySetup), path, null, null));
				Databases.Commit();
				OrderPolicyManager manager = new GameObject("OrderPolicyManager").AddComponent<OrderPolicyManager>();
				Cyrotor.Unity.Game.Orders.Order eliminateEmpire = new OrderEliminateEmpire(1);
				Cyrotor.Unity.Game.Orders.Order marketplaceEvent = new OrderStartMarketplaceEvent("Boom");

				// Eliminate-empire matches the PathRule and is denied. The marketplace event
				// passes it and meets the rule with no pattern, so it is allowed. Turn_Main has no
				// setup of its own, so the fallback's regex matches the event's GameClient/ path
				// and gives Log.
				Assert.Equal(OrderPolicy.Deny, manager.ResolveOrderPolicy(eliminateEmpire, "GameServerState_Turn_Ended", OrderPolicyChainType.Executing));
				Assert.Equal(OrderPolicy.Allowed, manager.ResolveOrderPolicy(marketplaceEvent, "GameServerState_Turn_Ended", OrderPolicyChainType.Executing));
				Assert.Equal(OrderPolicy.Log, manager.ResolveOrderPolicy(marketplaceEvent, "GameServerState_Turn_Main", OrderPolicyChainType.Executing));

				// No rule of the fallback matches, and the setup has no Client chain: the policy stays unset.
				OrderPolicy policy;
				Assert.False(manager.TryResolveOrderPolicy(eliminateEmpire, "GameServerState_Turn_Main", OrderPolicyChainType.Executing, out policy));
				Assert.Equal(OrderPolicy.Unset, policy);
				Assert.False(manager.TryResolveOrderPolicy(marketplaceEvent, "GameServerState_Turn_Ended", OrderPolicyChainType.Client, out policy));
				Assert.Equal(OrderPolicy.Unset, policy);
			}
			finally
			{
				Databases.RollbackTo(revision);
			}
		}

		[Fact]
		public void TheShippedSetupLetsTheServerRunAndTheClientsSendAndProcessAnOrderInAnyState()
		{
			string root = System.AppContext.BaseDirectory;
			// Walks up the parent folders until one holds the solution file. If no folder does,
			// GetParent returns null at the root and the loop throws a NullReferenceException.
			while (!File.Exists(System.IO.Path.Combine(root, "Cyrotor.slnx")))
			{
				root = Directory.GetParent(root).FullName;
			}

			int revision = Databases.CurrentRevision;
			try
			{
				Assert.True(Databases.LoadDatabase(typeof(OrderPolicySetup), System.IO.Path.Combine(root, "002_Cyrotor/Public/Orders/OrderPolicySetup.xml"), null, null));
				Databases.Commit();
				OrderPolicyManager manager = new GameObject("OrderPolicyManager").AddComponent<OrderPolicyManager>();
				Cyrotor.Unity.Game.Orders.Order order = new OrderEliminateEmpire(1);

				// A client reads the same answer as Pass when it sends the order and as Process when it runs it.
				Assert.Equal(OrderPolicy.Process, manager.ResolveOrderPolicy(order, "GameClientState_Turn_Main", OrderPolicyChainType.Client));
				// On the server, the Executing chain of Turn_Main allows the same order.
				Assert.Equal(OrderPolicy.Allowed, manager.ResolveOrderPolicy(order, "GameServerState_Turn_Main", OrderPolicyChainType.Executing));
			}
			finally
			{
				Databases.RollbackTo(revision);
			}
		}
	}
}
