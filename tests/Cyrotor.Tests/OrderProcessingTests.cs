/*
 * Builds a treasury empire by hand. An EmpireMoney resource definition places its stock on the
 * ClassEmpire simulation class, and a ClassEmpire descriptor gives a stock of 10 with a minimum of
 * 0. An end-turn manager is registered as a service for the test and is removed, along with the
 * database rollback, in finally. Each transfer order is first preprocessed, which may refuse it,
 * and is then processed by running its coroutine to completion.
 */
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Xunit;
using static Cyrotor.Tests.Definitions;

namespace Cyrotor.Tests
{
	// An order reaches the department that claims it through the empire: its preprocessor may
	// refuse it, and its processor changes the empire.
	public class OrderProcessingTests
	{
		[Fact]
		public void ATransferTheTreasuryAcceptsChangesTheStockAndOneItCannotAffordIsRefused()
		{
			int revision = Databases.CurrentRevision;
			Services.AddService<IEndTurnService>(new GameObject("EndTurn").AddComponent<EndTurnManager>());
			try
			{
				ResourceLocationDefinition location = new ResourceLocationDefinition { LocationPath = new SimulationPath("ClassEmpire"), XmlSerializableName = "EmpireMoney" };
				ResourceDefinition money = Assign(new ResourceDefinition { ResourceLocationDefinitions = new[] { location } }, "Name", "EmpireMoney");
				Databases.GetDatabase<ResourceDefinition>(true).Add(money);
				// The resource definition is committed before the empire is initialized.
				Databases.Commit();

				TreasuryEmpire empire = new TreasuryEmpire();
				Coroutine.StartCoroutine(empire.Initialize(0)).RunUntilIsFinished();
				SimulationPropertyDescriptor stock = Assign(Assign(Assign(new SimulationPropertyDescriptor(), "Name", "EmpireMoneyStock"), "BaseValue", 10f), "IsSealed", true);
				SimulationPropertyDescriptor minimum = Assign(Assign(new SimulationPropertyDescriptor(), "Name", "MinimumEmpireMoneyStock"), "BaseValue", 0f);
				empire.AddDescriptor(Assign(new SimulationDescriptor { SimulationPropertyDescriptors = new[] { stock, minimum } }, "Name", "ClassEmpire"));
				// Refresh runs after the descriptor is added and before any order is checked
				// against the stock.
				empire.Refresh(false);

				// Spending more than the stock holds would take it below its minimum: the preprocessor refuses it.
				Assert.False(empire.PreprocessOrder(new OrderTransferResource(0, "EmpireMoney", -25f)));

				OrderTransferResource income = new OrderTransferResource(0, "EmpireMoney", 5f);
				Assert.True(empire.PreprocessOrder(income));
				Coroutine.StartCoroutine(empire.ProcessOrder(income)).RunUntilIsFinished();
				// 10 + 5 = 15.
				Assert.Equal(15f, empire.GetPropertyValue("EmpireMoneyStock"));

				OrderTransferResource spending = new OrderTransferResource(0, "EmpireMoney", -15f);
				// Spending 15 from a stock of 15 lands exactly on the minimum of 0 and is
				// accepted, so the minimum itself is allowed; spending 25 from 10 was refused.
				Assert.True(empire.PreprocessOrder(spending));
				Coroutine.StartCoroutine(empire.ProcessOrder(spending)).RunUntilIsFinished();
				// 15 - 15 = 0.
				Assert.Equal(0f, empire.GetPropertyValue("EmpireMoneyStock"));
			}
			finally
			{
				Services.RemoveService<IEndTurnService>();
				Databases.RollbackTo(revision);
			}
		}
	}
}
